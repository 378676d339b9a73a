/*
 * Wraps one shared SQLite connection that Init opens and Close closes; every other member builds
 * its command on that connection, so Init must run first. Raw helpers run SQL text and return row
 * counts, readers, tables or scalars, and ExecuteReader<T> maps result columns onto properties of
 * the same name. The Insert, Update and Delte extension methods use reflection on a SqliteModel
 * subclass to build parameterized statements: the class name is the table, its public properties
 * are the columns, and the NonInsert, NonUpdate, UpdateWhere and DeleteWhere attributes decide
 * which properties are used where. DateTime values are written as DateFormat text and compared as
 * strftime seconds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Text;

namespace DataBridge.DbProcess
{
    /// <summary>
    /// 操作Where的类型
    /// </summary>
    public enum SQLWhereType
    {
        /// <summary>
        /// 操作类型：Equal
        /// </summary>
        Equal,
        /// <summary>
        /// 操作类型：NotEqual
        /// </summary>
        NotEqual,
        /// <summary>
        /// 操作类型：Less Than
        /// </summary>
        LessThan,
        /// <summary>
        /// 操作类型：GreaterThan
        /// </summary>
        GreaterThan,
        /// <summary>
        /// 操作类型：LessThan or Equal
        /// </summary>
        LessThanOrEqual,
        /// <summary>
        /// 操作类型：GreaterThan or Equal
        /// </summary>
        GreaterThanOrEqual
    }

    public static class SqliteTools
    {
        #region init
        private static string connStr;//初始化一次连接字符串就够了

        /// <summary>
        /// Null until Init runs; each helper below creates its command on this same connection
        /// object.
        /// </summary>
        private static SQLiteConnection db;//创建一个连接实例，在执行数据库操作时尽量少的创建和销毁数据库实例
        /// <summary>
        /// repace tool of datatime
        /// </summary>
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// 数据库表的初始化
        /// </summary>
        /// <param name="dbPath">数据库路径</param>
        public static void Init(string dbPath)
        {
            // The connection string carries only the Data Source key, so every other setting is
            // the provider default.
            connStr = "Data Source=" + dbPath;
            db = new SQLiteConnection(connStr);
            // The connection stays open until Close; calling Init again puts a new open connection
            // in the field.
            db.Open();
        }
        #endregion

        #region tools
        public static void Close()
        {
            // The null-conditional call makes Close before Init a no-op; the field keeps the
            // closed connection, so Init has to run again before further commands.
            db?.Close();
        }

        /// <summary>
        /// 将datetime转换为秒
        /// </summary>
        /// <param name="dt">时间点</param>
        public static string DateCompare(DateTime dt)
        {
            // Uses the stored format, so the time of day counts as it does for the column.
            return string.Format("CAST(strftime('%s', '{0}') AS integer) ", dt.ToString(DateFormat));
        }
        /// <summary>
        /// 将datetime转换为秒
        /// </summary>
        /// <param name="colName">秒</param>
        public static string DateCompare(string colName)
        {
            // The column name goes into the SQL text unquoted. Update and Delte pair this with
            // DateCompare(DateTime) so both sides become integer Unix seconds; text strftime
            // cannot parse becomes NULL, and that row does not match.
            return "CAST(strftime('%s', " + colName + ") AS integer) ";
        }
        /// <summary>
        /// 执行一个SQL查询语句
        /// </summary>
        /// <param name="sql">要执行的sql语句</param>
        /// <returns>
        /// 执行后收影响的行数
        /// 如果是delete,Insert,update-1
        ///     成功则为影响的行数
        ///     失败则为-1
        /// 如果是create 则为0
        /// </returns>
        public static int ExecuteNonQuery(string sql)
        {
            using SQLiteCommand cmd = new SQLiteCommand(db);
            cmd.CommandText = sql;
            // Returns the provider's affected-row count; Insert, Update and Delte treat exactly 1
            // as success.
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 执行一个带参数的SQL语句
        /// </summary>
        /// <param name="sql">要执行的sql语句</param>
        /// <param name="parameters">命令参数</param>
        /// <returns>执行后收影响的行数</returns>
        private static int ExecuteNonQuery(string sql, SQLiteParameter[] parameters)
        {
            using SQLiteCommand cmd = new SQLiteCommand(db);
            cmd.CommandText = sql;
            // Parameters are bound by name, so each name must match a placeholder in sql.
            cmd.Parameters.AddRange(parameters);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 执行一个查询语句
        /// </summary>
        /// <param name="sql">要执行的查询语句</param>
        /// <returns>
        /// 返回一条结果集
        /// 该方法有效性问题
        /// 连接释放问题
        /// return null设置
        /// </returns>
        public static SQLiteDataReader ExecuteReader(string sql)
        {
            // While the returned reader is open, disposing the command leaves it to the reader, which
            // disposes it when closed.
            using SQLiteCommand cmd = new SQLiteCommand(db);
            cmd.CommandText = sql;
            // The caller owns the returned reader and must close it; it stays tied to the shared
            // connection.
            return cmd.ExecuteReader();
        }
        /// <summary>
        /// 读取所有数据，并转换为List列表，-需要添加表头
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <returns>所有字段的数据</returns>
        public static List<T> ExecuteReader<T>(string sql) where T : new()
        {
            // Declared outside the try so the finally block can close it even when reading or
            // mapping throws.
            SQLiteDataReader reader = null;
            try
            {
                using SQLiteCommand cmd = new SQLiteCommand(db);
                cmd.CommandText = sql;
                reader = cmd.ExecuteReader();
                List<T> result = new List<T>();
                while (reader.Read())
                {
                    T item = new T();
                    Type t = typeof(T);
                    // Every public property of T is tried against every row, so the schema lookup
                    // in ReaderExists runs once per property per row.
                    foreach (var propertyInfo in t.GetProperties())
                    {
                        // Properties with no column of the same name keep whatever T's constructor
                        // gave them.
                        if (ReaderExists(reader, propertyInfo.Name))
                        {
                            if (reader[propertyInfo.Name] == DBNull.Value)
                            {
                                propertyInfo.SetValue(item, null);
                            }
                            else
                            {
                                // Non-null values are set as their ToString text, so each matched
                                // property must be of type string; an integer column holding 5 is
                                // set as "5".
                                propertyInfo.SetValue(item, reader[propertyInfo.Name].ToString());
                            }
                        }
                    }
                    result.Add(item);
                }
                // An empty result gives an empty list, not null.
                return result;
            }
            finally
            {
                reader?.Close();
            }
        }
        /// <summary>
        ///  执行SQL语句，返回结果
        /// </summary>
        /// <param name="sqlString">带参数的SQL语句</param>
        /// <param name="parameters">命令参数</param>
        /// <returns>操作成功返回影响的行数，出现错误情况返回-1</returns>
        public static DataTable GetDataTable(string sqlString, params SQLiteParameter[] parameters)
        {
            using SQLiteCommand cmd = new SQLiteCommand(db);
            cmd.CommandText = sqlString;
            foreach (SQLiteParameter para in parameters)
            {
                // Parameters are added in the order given; an empty params array runs the SQL as
                // it is.
                cmd.Parameters.Add(para);
            }
            DataSet ds = new DataSet();
            using SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
            // Fill adds one DataTable for each result set the SQL returns; only the first is
            // returned.
            adapter.Fill(ds);
            return ds.Tables[0];
        }
        /// <summary>
        /// 执行一个查询,并返回第一行第一列的结果
        /// </summary>
        /// <param name="sql">执行的查询语句</param>
        /// <returns></returns>
        public static object ExecuteScalar(string sql)
        {
            using SQLiteCommand cmd = new SQLiteCommand(db);
            cmd.CommandText = sql;
            // Returns the first column of the first row; ADO.NET gives null when the query returns
            // no rows.
            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// 执行一个带参数的查询,并返回第一行第一列的结果
        /// </summary>
        /// <param name="sql">执行的查询语句</param>
        /// <param name="parameters">命令参数</param>
        /// <returns></returns>
        private static object ExecuteScalar(string sql, SQLiteParameter[] parameters)
        {
            using SQLiteCommand cmd = new SQLiteCommand(db);
            cmd.CommandText = sql;
            cmd.Parameters.AddRange(parameters);
            return cmd.ExecuteScalar();
        }
        /// <summary>
        /// 表是否存在
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>存在或者不存在</returns>
        public static bool TableExist(string tableName)
        {
            string sql = "SELECT count(*) FROM sqlite_master WHERE type='table' AND name = @name";
            // count(*) always yields one row, so the text parses to the number of matching tables;
            // the name is bound as a parameter rather than placed in the SQL text.
            string result = ExecuteScalar(sql, new SQLiteParameter[] { new SQLiteParameter("@name", tableName) }).ToString();
            if (!int.TryParse(result, out int r))
                return false;
            return r > 0;
        }
        /// <summary>
        /// 视图是否存在
        /// </summary>
        /// <param name="viewName">视图名</param>
        /// <returns>存在或者不存在</returns>
        public static bool ViewExist(string viewName)
        {
            // Same check as TableExist, run against the view entries of sqlite_master.
            string sql = "SELECT count(*) FROM sqlite_master WHERE type = \"view\" AND name = @name";
            string result = ExecuteScalar(sql, new SQLiteParameter[] { new SQLiteParameter("@name", viewName) }).ToString();
            if (!int.TryParse(result, out int r))
                return false;
            return r > 0;
        }


        #endregion
        #region operation
        /// <summary>
        /// 向数据库中插入一条数据
        /// </summary>
        /// <typeparam name="T">一个数据表的实体类</typeparam>
        /// <param name="model">一个实体对象</param>
        public static bool Insert<T>(this T model) where T : SqliteModel
        {
            // The table name comes from the compile-time type T, so a call through a variable
            // typed as a base class targets that base class's table.
            Type t = typeof(T);
            PropertyInfo[] ps = t.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            foreach (PropertyInfo p in ps)
            {
                // NonInsert properties, such as the inherited id, are left out of both the column
                // list and the value list.
                if (p.GetCustomAttribute<NonInsertAttribute>() != null)
                {
                    continue;
                }

                // Every value is bound as text or DBNull: null stays null, DateTime becomes
                // DateFormat text, and anything else uses ToString, so an enum value such as
                // ExceptionLevel.Warning is stored as the text Warning.
                string pStr = p.GetValue(model) != null ? (p.PropertyType == typeof(DateTime) ? ((DateTime)p.GetValue(model)).ToString(DateFormat) : p.GetValue(model).ToString()) : null;
                // Both lists below walk this same dictionary, so the columns and placeholders line
                // up.
                keyValues.Add(p.Name, pStr);
            }

            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            StringBuilder sb = new StringBuilder("INSERT INTO " + t.Name + " (");
            foreach (var kv in keyValues)
                sb.Append(kv.Key + ",");
            // Drops the trailing comma left by the loop.
            sb.Remove(sb.Length - 1, 1);
            sb.Append(") Values (");
            foreach (var kv in keyValues)
            {
                sb.Append("@" + kv.Key + ",");
                // Null values are bound as DBNull.Value, so the column receives SQL NULL.
                parameters.Add(new SQLiteParameter("@" + kv.Key, (object)kv.Value ?? DBNull.Value));
            }
            sb.Remove(sb.Length - 1, 1);
            sb.Append(')');

            // True only when the statement reports exactly one affected row.
            return ExecuteNonQuery(sb.ToString(), parameters.ToArray()) == 1;
        }
        /// <summary>
        /// 更新数据库中一条数据
        /// </summary>
        /// <typeparam name="T">数据集对应的实体类</typeparam>
        /// <param name="model">实体对象</param>
        public static bool Update<T>(this T model) where T : SqliteModel
        {
            Type t = typeof(T);
            PropertyInfo[] ps = t.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            StringBuilder sb = new StringBuilder("UPDATE " + t.Name + " SET ");
            foreach (PropertyInfo p in ps)
            {
                if (p.GetCustomAttribute<NonUpdateAttribute>() != null)
                {
                    continue;
                }

                // A null value is written as the literal NULL with no parameter; DateTime values
                // go in as quoted DateFormat text; anything else is bound as text under an @set_
                // name.
                object pObj = p.GetValue(model);
                sb.Append(p.Name + " = ");
                if (pObj == null)
                    sb.Append("NULL");
                else
                {
                    if (p.PropertyType == typeof(DateTime))
                    {
                        DateTime dt = (DateTime)p.GetValue(model);
                        sb.Append("'" + dt.ToString(DateFormat) + "'");
                    }
                    else
                    {
                        // The @set_ and @where_ prefixes stop a property used in both SET and
                        // WHERE from producing two parameters with the same name.
                        sb.Append("@set_" + p.Name);
                        parameters.Add(new SQLiteParameter("@set_" + p.Name, pObj.ToString()));
                    }
                }
                sb.Append(',');
            }
            sb.Remove(sb.Length - 1, 1);
            // The fixed 1=1 lets every condition be appended followed by AND; whereStart marks
            // where the first condition would begin.
            sb.Append(" WHERE 1=1 AND ");
            int whereStart = sb.Length;
            foreach (PropertyInfo p in ps)
            {
                // Only properties marked UpdateWhere take part, and their whereType picks the
                // operator.
                UpdateWhereAttribute uwAttr = p.GetCustomAttribute<UpdateWhereAttribute>();
                if (uwAttr == null)
                {
                    continue;
                }

                object itemObj = p.GetValue(model);
                // Properties still at their type's default, such as id 0, are dropped from the
                // WHERE clause; a null reference value is matched with "Is NULL" below.
                if (itemObj != null && itemObj.Equals(GetDefaultValue(itemObj.GetType()))) continue;
                // DateTime columns are compared as strftime seconds on both sides, not as text.
                if (p.PropertyType == typeof(DateTime))
                    sb.Append(DateCompare(p.Name) + " ");
                else
                    sb.Append(p.Name + " ");
                // A null value turns Equal into Is NULL and NotEqual into Is Not Null, with
                // nothing on the right-hand side.
                sb.Append(SqlWhereTypeToStr(uwAttr.whereType, itemObj == null) + " ");
                if (itemObj != null)
                {
                    if(p.PropertyType == typeof(DateTime))
                    {
                        DateTime dt = (DateTime)p.GetValue(model);
                        sb.Append(DateCompare(dt));
                    }
                    else
                    {
                        sb.Append("@where_" + p.Name);
                        parameters.Add(new SQLiteParameter("@where_" + p.Name, itemObj.ToString()));
                    }
                }

                sb.Append(" AND ");
            }
            // With no active condition nothing is updated.
            if (sb.Length == whereStart)
                return false;
            // Removes the final " AND " (five characters).
            sb.Remove(sb.Length - 5, 5);
            // For a LogMessage whose id is 7, the statement ends in WHERE 1=1 AND id = @where_id
            // once the trailing AND is trimmed.
            return ExecuteNonQuery(sb.ToString(), parameters.ToArray()) == 1;
        }
        /// <summary>
        /// 删除数据库中的一条数据
        /// </summary>
        /// <typeparam name="T">数据集对应的实体类</typeparam>
        /// <param name="model">实体对象</param>
        public static bool Delte<T>(this T model) where T : SqliteModel
        {
            Type t = typeof(T);
            PropertyInfo[] ps = t.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            // Unlike Update there is no 1=1 prefix, so whereStart sits right after WHERE and the
            // first condition follows it directly.
            StringBuilder sb = new StringBuilder("DELETE FROM " + t.Name + " WHERE ");
            int whereStart = sb.Length;
            foreach (PropertyInfo p in ps)
            {
                // Only DeleteWhere properties form the condition; a model whose id is 0 and that
                // has no other marked non-default property deletes nothing and returns false.
                DeleteWhereAttribute dwAttr = p.GetCustomAttribute<DeleteWhereAttribute>();
                if (dwAttr == null)
                {
                    continue;
                }

                var value = p.GetValue(model);
                // Value-type properties at their default, such as 0 or DateTime.MinValue, are
                // skipped, while any non-null string, even an empty one, is kept.
                if (value != null && value.Equals(GetDefaultValue(value.GetType()))) continue;
                if (p.PropertyType == typeof(DateTime))
                    sb.Append(DateCompare(p.Name) + " ");
                else
                    sb.Append(p.Name + " ");
                sb.Append(SqlWhereTypeToStr(dwAttr.whereType, value == null) + " ");
                if (value != null)
                {
                    if(p.PropertyType == typeof(DateTime))
                    {
                        DateTime dt = (DateTime)p.GetValue(model);
                        sb.Append(DateCompare(dt));
                    }
                    else
                    {
                        sb.Append("@where_" + p.Name);
                        parameters.Add(new SQLiteParameter("@where_" + p.Name, value.ToString()));
                    }
                }

                sb.Append(" AND ");
            }
            // Success means exactly one row was deleted; with no active condition nothing is
            // deleted.
            if (sb.Length == whereStart)
                return false;
            sb.Remove(sb.Length - 5, 5);
            return ExecuteNonQuery(sb.ToString(), parameters.ToArray()) == 1;
        }
        #endregion
        /// <summary>
        /// 是否存在该列
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        private static bool ReaderExists(IDataReader dr, string columnName)
        {
            // Builds a DataView over the reader's schema table and filters its rows by ColumnName,
            // with the name placed in single quotes inside the filter text.
            DataView schema = dr.GetSchemaTable().DefaultView;
            schema.RowFilter = "ColumnName= '" + columnName + "'";
            // True when at least one result column has that name.
            return (schema.Count > 0);
        }

        /// <summary>
        /// SQLWhereType to string
        /// </summary>
        /// <param name="type"></param>
        /// <param name="isValueNull">value is null:cmd string "is null" "is not null"</param>
        /// <returns></returns>
        private static string SqlWhereTypeToStr(SQLWhereType type, bool isValueNull = false)
        {
            // For a null value only Equal and NotEqual have a SQL form.
            if (isValueNull)
            {
                switch (type)
                {
                    case SQLWhereType.Equal:
                        return "Is NULL";
                    case SQLWhereType.NotEqual:
                        return "Is Not Null";
                }
            }
            else
            {
                switch (type)
                {
                    case SQLWhereType.Equal:
                        return "=";
                    case SQLWhereType.NotEqual:
                        return "!=";
                    case SQLWhereType.LessThan:
                        return "<";
                    case SQLWhereType.GreaterThan:
                        return ">";
                    case SQLWhereType.LessThanOrEqual:
                        return "<=";
                    case SQLWhereType.GreaterThanOrEqual:
                        return ">=";
                }
            }
            // Reached for a null value with any of the ordering types, and for any value outside
            // the enum.
            return null;
        }

        private static object GetDefaultValue(Type t)
        {
            // Value types yield a boxed default instance, such as a boxed 0 for int, which Equals
            // a boxed 0 read from the model; reference types yield null.
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }

            return null;
        }
    }
}
