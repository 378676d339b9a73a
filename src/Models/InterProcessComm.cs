using System;
using System.Collections.Generic;

namespace DataBridge.Models
{
    /// <summary>
    /// InteProcess Object
    /// </summary>
    public abstract class IPCObject : MarshalByRefObject
    {
        /// <summary>
        /// 初始化
        /// </summary>
        protected IPCObject()
        {
        }

        /// <summary>
        /// volatile only covers the field reference; Queue itself is not thread-safe, so SendToClient
        /// and GetData lock it against concurrent remoting calls.
        /// </summary>
        protected volatile Queue<IPCTransObj> Datas = new Queue<IPCTransObj>();

        /// <summary>
        /// 数据是由客户端发送
        /// </summary>
        public abstract void SendToServer(IPCTransObj obj);

        /// <summary>
        /// 数据由服务端发送
        /// </summary>
        /// <param name="obj"></param>
        public void SendToClient(IPCTransObj obj)
        {
            lock (Datas)
                Datas.Enqueue(obj);
        }

        /// <summary>
        /// 客户端（服务端）获取命令
        /// </summary>
        /// <returns></returns>
        public IPCTransObj GetData()
        {
            // Returns null when nothing is queued instead of blocking or throwing.
            lock (this.Datas)
            {
                if (this.Datas.Count == 0) return null;
                else return this.Datas.Dequeue();
            }
        }

        /// <summary>
        /// 告诉服务端客户端保持连接
        /// </summary>
        public abstract void HeartBeat();
    }

    /// <summary>
    /// Passed by value across the remoting boundary; the payload is JSON text keyed by the function
    /// name.
    /// </summary>
    [Serializable]
    public class IPCTransObj
    {
        public string sFunc;
        public string jsonData;
        public IPCTransObj(string _sFunc, string _jsonData)
        {
            sFunc = _sFunc;
            jsonData = _jsonData;
        }
    }
}
