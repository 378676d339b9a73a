/*
 * Plain serializable data holders for patient visits, running collector status, deploy packages,
 * finished task timings and lists of inpatient numbers. Only TaskCompletedState computes anything:
 * its constructor derives the duration.
 */
using System;

namespace DataBridge.Models
{
    /// <summary>
    /// admiss_date and dis_date are non-nullable DateTime, so an unset date holds
    /// DateTime.MinValue, while is_dead is nullable.
    /// </summary>
    [System.Serializable]
    public class BasicData
    {
        /// <summary>
        /// 就诊号
        /// </summary>
        public string jzh { get; set; }
        /// <summary>
        /// 住院号
        /// </summary>
        public string inpatient_no { get; set; }
        /// <summary>
        /// 住院次数
        /// </summary>
        public int admiss_times { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 性别
        /// </summary>
        public int sex { get; set; }
        /// <summary>
        /// 入院时间
        /// </summary>
        public System.DateTime admiss_date { get; set; }
        /// <summary>
        /// 入院科室
        /// </summary>
        public string admiss_dept { get; set; }
        /// <summary>
        /// 入院科室名称
        /// </summary>
        public string admiss_dept_name { get; set; }
        /// <summary>
        /// 科室医师
        /// </summary>
        public string attending { get; set; }
        /// <summary>
        /// 科室医师名称
        /// </summary>
        public string attending_name { get; set; }
        /// <summary>
        /// 年龄
        /// </summary>
        public string age { get; set; }
        /// <summary>
        /// 身份证号
        /// </summary>
        public string id_card { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string telphone { get; set; }
        /// <summary>
        /// 出院日期
        /// </summary>
        public System.DateTime dis_date { get; set; }
        /// <summary>
        /// 出院科室
        /// </summary>
        public string dis_dept { get; set; }
        /// <summary>
        /// 出院科室名称
        /// </summary>
        public string dis_dept_name { get; set; }
        /// <summary>
        /// 死亡日期
        /// </summary>
        public Nullable<System.DateTime> is_dead { get; set; }
    }
    /// <summary>
    /// 当前正在运行的采集器状态
    /// </summary>
    [Serializable]
    public class SpySituation
    {
        public System.Collections.Generic.List<CollectorInfo> collectors { get; set; }
        public System.Collections.Generic.Dictionary<int, string> urlMap { get; set; }
    }

    /// <summary>
    /// 采集器信息
    /// </summary>
    [Serializable]
    public class CollectorInfo
    {
        public string beforeTime { get; set; }
        public string key { get; set; }
        public int state { get; set; }
        /// <summary>
        /// isClose starts at 0 unless it is set.
        /// </summary>
        public int isClose { get; set; } = 0;
        public string type { get; set; }
        public string virtualId { get; set; }
    }

    public class DeployPackInfo
    {
        /// <summary>
        /// Files starts as an empty list, so entries can be added without a null check.
        /// </summary>
        public System.Collections.Generic.List<DeployFileInfo> Files { get; set; } = new System.Collections.Generic.List<DeployFileInfo>();

        public string cType { get; set; }
        public int UpdateCount { get; set; }
        public System.DateTime UpdateTime { get; set; }
    }

    public class DeployFileInfo
    {
        public string FileName { get; set; }

        public DateTime UpdateTime { get; set; }
    }
    /// <summary>
    /// FilesPath is left out of Json.NET output and is not set by the constructor, so it stays null
    /// until assigned.
    /// </summary>
    [Serializable]
    public class TaskCompletedState
    {
        //任务ID
        public string taskId { get; set; }
        //开始时间
        public DateTime startTime { get; set; }
        //结束时间
        public DateTime endTime { get; set; }
        //任务消耗时间
        public int consumingTime { get; set; }

        //包含的文件路径
        [Newtonsoft.Json.JsonIgnore()]
        public System.Collections.Generic.List<string> FilesPath { get; set; }

        /// <summary>
        /// Stores the times and derives consumingTime from them once, so changing startTime or
        /// endTime later does not update it.
        /// </summary>
        public TaskCompletedState(string taskId, DateTime startTime, DateTime endTime)
        {
            this.taskId = taskId;
            this.startTime = startTime;
            this.endTime = endTime;
            // Elapsed milliseconds, truncated toward zero by the int cast: times 1.5 s apart give
            // 1500, and an endTime before startTime gives a negative value.
            consumingTime = (int)(endTime - startTime).TotalMilliseconds;
        }
    }
    /// <summary>
    /// Wraps an array of inpatient numbers in a single property.
    /// </summary>
    public class InpatientNo
    {
        public string[] inpatientnos { get; set; }
    }

}
