using System;

namespace DataBridge.Models
{
    namespace Enum
    {
        /// <summary>
        /// 日志中的问题级别
        /// </summary>
        public enum ExceptionLevel
        {
            /// <summary>
            /// 程序运行中的担心
            /// </summary>
            Process = 1,

            /// <summary>
            /// 程序运行中的警告
            /// </summary>
            Warning = 2,

            /// <summary>
            /// 数据前后端不同时需要备注
            /// </summary>
            Verification = 3,

            /// <summary>
            /// 程序运行中的异常
            /// </summary>
            Exception = 4,

            /// <summary>
            /// 程序运行中的错误
            /// </summary>
            Error = 5

        }
    }
}
