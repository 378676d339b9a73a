/*
 * Base class for table entities: id is left out of inserts, updates and JSON, and is the key for
 * updates and deletes.
 */
namespace DataBridge.DbProcess
{
    /// <summary>
    /// 数据库上使用的实体类
    /// </summary>
    public class SqliteModel
    {
        [Newtonsoft.Json.JsonIgnore()]
        [NonInsert, NonUpdate, UpdateWhere, DeleteWhere]
        public int id { get; set; }

        public SqliteModel()
        {

        }
    }
}
