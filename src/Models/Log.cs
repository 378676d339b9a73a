/*
 * LogMessage is a SqliteModel, so SqliteTools.Insert stores it in a table named LogMessage and
 * skips its inherited id. The attribute classes declared here mark which properties the
 * SqliteTools statement builders skip, and which they use as WHERE conditions.
 */
using System;
using DataBridge.Models.Enum;
using DataBridge.DbProcess;

namespace DataBridge.Models
{
    /// <summary>
    /// 日志基本类
    /// </summary>
    [System.Serializable]
    public class LogMessage : SqliteModel
    {
        public string description { get; set; }
        public string exceptionInfo { get; set; }
        public string screenBase64 { get; set; }
        public string taskId { get; set; }
        /// <summary>
        /// Defaults to Process; Insert stores the enum's name as text.
        /// </summary>
        public ExceptionLevel level { get; set; } = ExceptionLevel.Process;
        /// <summary>
        /// These three times default to the moment the object is constructed, not the moment it is
        /// inserted.
        /// </summary>
        public System.DateTime createTime { get; set; } = System.DateTime.Now;

        public System.DateTime beginTime { get; set; } = System.DateTime.Now;
        public System.DateTime endTime { get; set; } = System.DateTime.Now;

        /// <summary>
        /// Left out of JSON only; it has no NonInsert mark, so it is still inserted.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore()]
        public string patientSn { get; set; }
        public string takeUpTime { get; set; }

        #region 构造函数

        public LogMessage()
        {
        }

        /// <summary>
        /// 重新定义构造函数只有描述
        /// </summary>
        public LogMessage(string Description)
        {
            this.description = Description;
        }

        /// <summary>
        /// 重新定义构造函数有描述和等级
        /// </summary>
        /// <param name="description">描述</param>
        /// <param name="level">等级</param>
        public LogMessage(string description, ExceptionLevel level)
        {
            this.description = description;
            this.level = level;
        }

        /// <summary>
        /// 重新定义构造函数有描述和等级
        /// </summary>
        /// <param name="description">描述</param>
        /// <param name="ex">SERROR</param>
        ///  <param name="level">等级</param>
        public LogMessage(string description, System.Exception ex, ExceptionLevel level)
        {
            this.description = description;
            // ex must not be null; its ToString text includes the type, message and stack trace.
            this.exceptionInfo = ex.ToString();
            this.level = level;
        }
        #endregion   

        public override string ToString()
        {
            // Example: level Warning, taskId t1 and description x give "[日志级别:Warning] (ID:t1)
            // MSG: x".
            return string.Format("[日志级别:{0}] (ID:{1}) MSG: {2}", level, taskId, description);
        }
    }
}

namespace DataBridge.DbProcess
{
    /// <summary>
    /// 标记字段不进行插入
    /// </summary>
    public class NonInsertAttribute : Attribute
    {
        public NonInsertAttribute()
        {
        }
    }

    /// <summary>
    /// 标记字段不进行更新
    /// </summary>
    public class NonUpdateAttribute : Attribute
    {
        public NonUpdateAttribute()
        {
        }
    }

    /// <summary>
    /// 更新数据时的Where进行标记
    /// </summary>
    public class UpdateWhereAttribute : Attribute
    {
        /// <summary>
        /// Read by SqliteTools.Update to choose the operator; the parameterless constructor sets
        /// Equal, which is the form used on SqliteModel.id.
        /// </summary>
        public SQLWhereType whereType;

        public UpdateWhereAttribute()
        {
            whereType = SQLWhereType.Equal;
        }

        public UpdateWhereAttribute(SQLWhereType type)
        {
            whereType = type;
        }
    }


    /// <summary>
    /// 删除数据时的Where进行标记
    /// </summary>
    public class DeleteWhereAttribute : Attribute
    {
        /// <summary>
        /// Read by SqliteTools.Delte in the same way; the default is Equal.
        /// </summary>
        public SQLWhereType whereType;

        public DeleteWhereAttribute()
        {
            whereType = SQLWhereType.Equal;
        }

        public DeleteWhereAttribute(SQLWhereType type)
        {
            whereType = type;
        }
    }
}
