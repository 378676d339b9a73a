using System;

namespace DataBridge.TaskFailed
{
    /// <summary>
    /// Serializable so the record can cross process boundaries.
    /// </summary>
    [Serializable]
    public class TaskFailedInfo
    {
        /// <summary>
        /// 异常等级 1 基本拷贝异常 2 图片上传不完成
        /// 
        /// </summary>
        public string level { get; set; } = "1";

        /// <summary>
        /// 任务ID
        /// </summary>
        public string taskId { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string description { get; set; }

        /// <summary>
        /// 异常信息
        /// </summary>
        public string exceptionInfo { get; set; }

        /// <summary>
        /// 文件存储的位置
        /// </summary>
        public string fileFolder { get; set; }

        /// <summary>
        /// 出错的文件名
        /// </summary>
        public string filename { get; set; }
    }
}
