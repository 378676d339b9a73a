using System;
using System.Collections.Generic;
namespace DataBridge.TcpProtocol.Models
{
    /// <summary>
    /// 需要重新组建的数据
    /// </summary>
    public class RebuildData
    {
        /// <summary>
        /// 功能索引
        /// </summary>
        public byte FuncIndex { get; set; }

        /// <summary>
        /// 同一条指令下的序列号 0-255
        /// </summary>
        public byte Sn { get; set; }

        /// <summary>
        /// 数据包总个数 &gt;=1
        /// </summary>
        public int TotalPackage { get; set; }

        /// <summary>
        /// 最后一次更新事件
        /// </summary>
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// 已经接受到的数据包
        /// </summary>
        public List<DataPack> Dps { get; set; }

        /// <summary>
        /// 需要重组的数据部分
        /// </summary>
        /// <param name="funcIndex">功能索引</param>
        /// <param name="sn">同一条指令下的序列号</param>
        /// <param name="totalPackage">总包数</param>
        public RebuildData(byte funcIndex, byte sn, int totalPackage)
        {
            FuncIndex = funcIndex;
            Sn = sn;
            TotalPackage = totalPackage;
            // Set at creation; presumably refreshed as frames arrive so stale partial messages can
            // be aged out.
            LastUpdate = DateTime.Now;
            Dps = new List<DataPack>();
        }
    }


    /// <summary>
    /// 特殊功能
    /// </summary>
    public enum SpecialFuncEnum
    {
        //功能0-253
        /// <summary>
        /// 接口列表
        /// </summary>
        接口列表 = 0xFF,

        /// <summary>
        /// 心跳
        /// </summary>
        心跳 = 0xFE
    }


}
