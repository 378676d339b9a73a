using System;
using System.Collections.Generic;

namespace DataBridge.Model
{
    /// <summary>
    /// Container for the message-queue payload types; the lowercase property names follow the JSON
    /// field names.
    /// </summary>
    public class TaskModel
    {
        /// <summary>
        /// 数据集返回
        /// </summary>
        public class TaskDataResponse
        {
            /// <summary>
            /// 错误信息
            /// </summary>
            public string msg { get; set; }

            /// <summary>
            /// 状态码
            /// </summary>
            public string code { get; set; }

            /// <summary>
            /// 数据集
            /// </summary>
            public MQParam data { get; set; }
        }

        /// <summary>
        /// 实质内容
        /// </summary>
        [Serializable]
        public class MQParam
        {
            /// <summary>
            /// 患者ID
            /// </summary>
            public string patientId { get; set; }

            /// <summary>
            /// 就诊号
            /// </summary>
            public string jzh { get; set; }

            /// <summary>
            /// 记录类型,归档时：ARCHIVE
            /// </summary>
            public string recordType { get; set; }

            /// <summary>
            /// 创建时间
            /// </summary>
            public DateTime? createTime { get; set; }

            /// <summary>
            /// 病人信息
            /// </summary>
            public MQPatient patient { get; set; }

            /// <summary>
            /// 就诊记录
            /// </summary>
            public List<MQHospital> hospitals { get; set; }

            /// <summary>
            /// 采集任务
            /// </summary>
            public List<MQTasks> tasks { get; set; }
        }

        /// <summary>
        /// 病人
        /// </summary>
        [Serializable]
        public class MQPatient
        {
            /// <summary>
            /// 住院号
            /// </summary>
            public string inpatientNo { get; set; }

            /// <summary>
            /// 病人姓名
            /// </summary>
            public string name { get; set; }

            /// <summary>
            /// 病人ID
            /// </summary>
            public string patientId { get; set; }
        }

        /// <summary>
        /// 就诊
        /// </summary>
        [Serializable]
        public class MQHospital
        {
            /// <summary>
            /// 病人ID
            /// </summary>
            public string patientId { get; set; }

            /// <summary>
            /// 几次住院
            /// </summary>
            public int? admissTimes { get; set; }

            /// <summary>
            /// 住院时间
            /// </summary>
            public DateTime? admissDate { get; set; }

            /// <summary>
            /// 出院时间
            /// </summary>
            public DateTime? disDate { get; set; }

            /// <summary>
            /// 出院科室名称
            /// </summary>
            public string disDeptName { get; set; }

            /// <summary>
            /// 住院ID
            /// </summary>
            public string admissId { get; set; }
        }

        /// <summary>
        /// 任务
        /// </summary>
        [Serializable]
        public class MQTasks
        {
            /// <summary>
            /// 采集器ID
            /// </summary>
            public string collectorId { get; set; }

            /// <summary>
            /// 任务ID
            /// </summary>
            public string taskId { get; set; }

            /// <summary>
            /// 患者ID
            /// </summary>
            public string patientId { get; set; }
        }
    }
}
