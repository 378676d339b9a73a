/*
 * Client side of the same protocol: it connects to the scheduler and, once Start is called, runs
 * three background loops. The read loop decodes packs and raises OnDataReceived for each. It also
 * passes each pack to DataPackrocess, which groups multi-part messages by function index, serial
 * number and total count and raises OnDataReceived again with the rebuilt pack. The send loop
 * writes one queued pack per second, and the heartbeat loop queues a heartbeat roughly every 20
 * seconds. Read failures trigger reconnect attempts to the same host and port until Close sets the
 * exit flag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DataBridge.TcpProtocol.Models;

namespace DataBridge.TcpProtocol
{
    public class TcpTerminal
    {
        /// <summary>
        /// Counted in one-second delays, so the actual gap between heartbeats is slightly over 20
        /// seconds.
        /// </summary>
        const int HeartBeatTimedOutSec = 20;//设置20s
        bool isConnect = true;
        bool isExit;

        TcpClient _client;
        ConcurrentQueue<DataPack> queue;
        ConcurrentQueue<DataPack> dataPacks = new ConcurrentQueue<DataPack>();
        ConcurrentQueue<DataPack> noProcessDPs = new ConcurrentQueue<DataPack>();
        /// <summary>
        /// Partly received multi-part messages, each keyed by function index, serial number and
        /// total package count, and filled by DataPackrocess.
        /// </summary>
        List<RebuildData> RebuildDatas = new List<RebuildData>();
        public Action<DataPack> OnDataReceived;

        string Ip;
        int Port;

            
        
        


        public TcpTerminal(string ip, int port)
        {
            Ip = ip;
            Port = port;

            // Connects immediately, so an unreachable host throws from the constructor rather than
            // from Start.
            _client = new TcpClient(ip, port);
            queue = new ConcurrentQueue<DataPack>();
          
        }

        public void Start()
        {



            //承载一个异步线程A，用于读取socket中的数据内容
            Task.Run(async () => 
            {

                while (!isExit) //异步线程开启
                {
                    try
                    {
                        byte[] buffer = new byte[DataPack.PACK_MAX_LEN];//读取缓冲区
                        // The stream is fetched on each read because the reconnect path below may
                        // replace _client.
                        int read = await _client.GetStream().ReadAsync(buffer, 0, buffer.Length);
                        if (read == 0)
                            throw new SocketException((int)SocketError.ConnectionReset);
                        Array.Resize(ref buffer, read);
                        DataPack dp = DataPack.FromBytes(buffer);//将读取的字节转换为数据（dp）保存
                        if (dp != null)
                        {
                            OnDataReceived?.Invoke(dp);
                            DataPackrocess(dp);//对其中数据进行处理
                            // After a valid pack the loop waits a second before reading again; a
                            // pack that fails to decode is logged, and the next read starts at
                            // once.
                            await Task.Delay(1000);//等待1s
                        }
                        else
                        {
                            Console.WriteLine("调度器发送包信息为空包，拒绝处理！");
                        }
                    }
                    catch(Exception ex)
                    {
                        // Close sets isExit before closing the client, so the read failure that
                        // Close causes ends the loop here instead of reconnecting.
                        if (isExit)
                            break;
                        Console.WriteLine("调度器掉线，无法连接，终端已捕获该异常，尝试自动重连,错误{0}", ex.ToString());
                        try
                        {
                            // First tries to reconnect the existing client. If that throws, the
                            // client is closed and replaced with a new one; if the replacement
                            // also fails, the next pass retries after one second.
                            _client.Connect(Ip, Port);
                        }
                        catch (Exception e)
                        {
                            _client.Close();
                            try
                            {
                                _client = new TcpClient(Ip, Port);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        await Task.Delay(1000);
                    }
                  
                } 
            });

            //开启一个异步线程B，用于读取待发送消息并转为字节流发送
            Task.Run(async () =>  //task  创建一个异步线程  发送消息socket
            {
                while (!isExit)
                {
                    try
                    {
                        // Heartbeats share this queue, so all traffic together goes out at most
                        // one pack per second; a pack whose write fails is logged and is not
                        // queued again.
                        if (queue.TryDequeue(out DataPack dp))
                            await _client.GetStream().WriteAsync(dp.Bytes.ToArray(), 0, dp.Bytes.Count);//将要发送的数据转为字节数组
                    }
                    catch(Exception ex)
                    {
                        Console.WriteLine("发送数据{0}", ex.ToString());
                    }
                    await Task.Delay(1000);//等待1s
                }
        
            });



            //开启一个HeatBeat异步线程C，定时发送心跳包
            Task.Run(() => HeartBeat());
       
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void Close()
        {
            isExit = true;
            // Gives the loops up to a second to see isExit before the client is closed under them.
            Thread.Sleep(1000);
            _client.Close();
        }
        ~TcpTerminal()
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
        /// 终端心跳线程，定时发送心跳包
        /// </summary>
        private async void HeartBeat()
        {
            try
            {
                while (!isExit)
                {
                    var now = DateTime.Now;
                    // Polls once a second until 20 seconds have passed since the start of this
                    // cycle.
                    while (DateTime.Now <= (now + TimeSpan.FromSeconds(HeartBeatTimedOutSec)))
                    {
                        await Task.Delay(1000);
                    }
                    // A heartbeat is a pack with the heartbeat function code and an empty payload;
                    // Packaging returns a list, and only its first pack is used.
                    var dp = DataPack.Packaging((byte)SpecialFuncEnum.心跳, new byte[0])[0];
                    queue.Enqueue(dp);
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine("HeartBeat{0}", ex.ToString());
            }
          
        }

        /// <summary>
        /// 发包
        /// </summary>
        /// <param name="dps"></param>
        public void SendDataPack(List<DataPack> dps)
        {
            try
            {
                foreach (var dp in dps) 
                    queue.Enqueue(dp);
            }
            catch (Exception ex)
            {
                Console.WriteLine("SendDataPack{0}", ex.ToString());
            }


        }


        /// <summary>
        /// 收到服务端发来的消息后进行处理
        /// </summary>
        /// <param name="dp"></param>
        public void DataPackrocess(DataPack dp)                  //收到的数据包按分包信息重组。
        {
            try
            {

                dataPacks.Enqueue(dp);
                noProcessDPs.Enqueue(dp);
                if (dataPacks.TryDequeue(out dp))
                {
                    if (noProcessDPs.TryDequeue(out dp))
                    {
                        // A single-part pack needs no rebuilding and goes back into dataPacks
                        // unchanged.
                        if (dp.TotalPackage == 1)
                        {
                            dataPacks.Enqueue(dp);
                            return;
                        }

                        // Parts belong together when function index, serial number and total count
                        // all match; a part with a new key starts a new RebuildData.
                        var r = RebuildDatas.Find(i => i.FuncIndex == dp.FuncIndex && i.Sn == dp.Sn && i.TotalPackage == dp.TotalPackage);

                        if (r == null)
                        {
                            r = new RebuildData(dp.FuncIndex, dp.Sn, dp.TotalPackage);
                            RebuildDatas.Add(r);
                        }

                        r.Dps.Add(dp);
                        r.LastUpdate = DateTime.Now;

                        // Once the number of collected parts reaches the total, the entry is
                        // removed, the parts are merged with FromDataPacks, and the merged pack is
                        // raised; for example, with TotalPackage 3 this fires on the third
                        // matching part. A repeated part also counts toward the total.
                        if (r.TotalPackage == r.Dps.Count)
                        {
                            RebuildDatas.Remove(r);
                            var d = DataPack.FromDataPacks(r.Dps);
                            this.dataPacks.Enqueue(d);
                            OnDataReceived?.Invoke(d);
                        }

                    }
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine("DataPackrocess{0}", ex.ToString());
            }
        }
    }
}
