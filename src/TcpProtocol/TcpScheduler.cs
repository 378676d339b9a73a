/*
 * Runs a TCP server that accepts terminals and exchanges DataPacks with each one. Start blocks in
 * the accept loop. Each connection gets a read task, which decodes incoming bytes and raises
 * OnDataReceived with the sender's endpoint attached, and a write task that drains that endpoint's
 * outgoing queue. SendDataPack routes packs into those queues by their RemoteIP. A dropped
 * connection is closed through UnConnect, and Close stops the listener and every tracked client.
 */
using DataBridge.TcpProtocol.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Console = System.Console;

namespace DataBridge.TcpProtocol
{
    public class TcpScheduler
    {
        bool isExit;
        int _listenPort;
        /// <summary>
        /// Used for both ReadTimeout and WriteTimeout, in milliseconds, so 20 seconds.
        /// </summary>
        const int TIMEOUT = 20000;
        TcpListener _listener;
        /// <summary>
        /// One outgoing queue per remote endpoint; a new connection from the same address and port
        /// replaces the previous queue.
        /// </summary>
        ConcurrentDictionary<IPEndPoint, ConcurrentQueue<DataPack>> queues;
        /// <summary>
        /// Guarded by a lock on itself, because the accept loop, read tasks through UnConnect, and
        /// Close all change it from different threads.
        /// </summary>
        List<TcpClient> tcpClients;

        public Action<IPEndPoint> OnTcpConnected;
        public Action<IPEndPoint> OnTcpDisconnected;
        /// <summary>
        /// 终端发来的数据包回调
        /// 参数0:数据包
        /// </summary>
        public Action<DataPack> OnDataReceived;

        public TcpScheduler(string ip,int listenPort)
        {
            _listenPort = listenPort;
            IPAddress address = IPAddress.Parse(ip);
            _listener = new TcpListener(address, listenPort);
            tcpClients = new List<TcpClient>();
            queues = new ConcurrentDictionary<IPEndPoint, ConcurrentQueue<DataPack>>();
        }

        /// <summary>
        /// Blocks the calling thread until Close stops the listener; AcceptTcpClient then throws,
        /// and the exception is logged.
        /// </summary>
        public void Start()
        {
            
            try
            {
                Console.WriteLine("准备监听");
                _listener.Start();
                Console.WriteLine("监听已开启");

                while (!isExit)
                {
                    var tcpClient = _listener.AcceptTcpClient();   //接受TCP连接。
                    var remoteIP = (tcpClient.Client.RemoteEndPoint as IPEndPoint);    //获得远程IP

                    var stream = tcpClient.GetStream();
                    stream.ReadTimeout = TIMEOUT;
                    stream.WriteTimeout = TIMEOUT;
                    lock (tcpClients)
                        tcpClients.Add(tcpClient);
                    ConcurrentQueue<DataPack> queue = new ConcurrentQueue<DataPack>();
                    queues[remoteIP] = queue;

                    //启动两个线程A，B。A线程读取socket的内容并回调，B线程发送socket消息
                    Task.Run(async () => 
                    {
                        try
                        {
                            while (!isExit)
                            {
                                // Each read is passed to FromBytes on its own, trimmed to the
                                // bytes received; a null result is ignored, and no bytes carry
                                // over to the next read.
                                byte[] buffer = new byte[DataPack.PACK_MAX_LEN];//读取缓冲区
                                int read = await stream.ReadAsync(buffer, 0, buffer.Length);
                                // A zero-byte read means the peer closed the connection; throwing
                                // sends it down the same disconnect path as a socket error.
                                if (read == 0)
                                    throw new SocketException((int)SocketError.ConnectionReset);
                                Array.Resize(ref buffer, read);
                                DataPack dp = DataPack.FromBytes(buffer);//从socket缓冲区读取的字节数组转换为DataPack
                                if (dp != null)
                                {
                                    dp.RemoteIP = remoteIP;
                                    OnDataReceived?.Invoke(dp);
                                }
                                await Task.Delay(100);
                            }
                        }
                        catch(Exception ex)
                        {
                            // Any read or decode error ends this connection: subscribers are
                            // notified first, and then the client is closed and removed from
                            // tcpClients.
                            Console.WriteLine("终端断开连接{0}",remoteIP);
                            OnTcpDisconnected?.Invoke(remoteIP);
                            UnConnect(remoteIP);
                        }
                    });  

                    //再起一个线程用于发送socket消息。
                    Task.Run(async () =>
                    {
                        try
                        {

                            // Stops when Close sets isExit or once the client is closed, then
                            // drops the endpoint's queue; at most one pack is written every 100
                            // ms.
                            while (!isExit && tcpClient.Connected)
                            {
                                if (queue.TryDequeue(out DataPack dp))
                                    await stream.WriteAsync(dp.Bytes.ToArray(), 0, dp.Bytes.Count);
                                await Task.Delay(100);
                            }
                        }
                        catch(Exception ex)
                        {
                            Console.WriteLine("发送数据线程报错{0}", ex.ToString());
                        }
                        queues.TryRemove(remoteIP, out _);
                    });



                    // Raised after both tasks are started and the queue exists, so a handler can
                    // already send packs to this endpoint.
                    OnTcpConnected?.Invoke(remoteIP);
                    
                }
                   
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// 停止TCP服务
        /// </summary>
        public void Close()
        {
            // Setting the flag first lets the read and write loops stop at their next check; the
            // one-second sleep gives them time before the clients are closed.
            isExit = true;
            _listener.Stop();
            Thread.Sleep(1000);
            TcpClient[] clients;
            lock (tcpClients)
            {
                // Clients are copied and cleared under the lock and closed outside it, so a read
                // task that calls UnConnect during shutdown finds nothing and returns.
                clients = tcpClients.ToArray();
                tcpClients.Clear();
            }
            foreach (var client in clients)
                client.Close();
        }
        ~TcpScheduler()
        {
            // 进程退出时Mono可能已清空字段，终结器不得抛出异常
            try
            {
                Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 发包
        /// </summary>
        /// <param name="dps"></param>
        public void SendDataPack(List<DataPack> dps)
        {
            // Each pack goes to the queue of its own RemoteIP, so one call can address several
            // terminals; an endpoint without a queue throws KeyNotFoundException, and the
            // remaining packs in the list are not queued.
            foreach (var dp in dps)
            {
                queues[dp.RemoteIP].Enqueue(dp);
            }
        }


        /// <summary>
        /// 关闭与某个终端之间的TCP连接
        /// </summary>
        /// <param name="ip"></param>
        public void UnConnect(EndPoint ip)
        {
            lock (tcpClients)
            {
                // Endpoints match by address and port through Equals; no match means the client
                // was already removed, for example by Close.
                var index = tcpClients.FindIndex(c => Equals(c.Client.RemoteEndPoint, ip));
                if (index == -1)
                    return;
                tcpClients[index].Close();
                tcpClients.RemoveAt(index);
            }
        }
    }
}
