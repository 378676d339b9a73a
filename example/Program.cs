/*
 * Runs a TcpScheduler and one TcpTerminal over loopback TCP in one process. The scheduler runs on
 * a background thread. The terminal sends a heartbeat, and the scheduler posts it over HTTP to a
 * local WebBackend, prints the answer, and sends a collect task back to the terminal's address.
 * The exit code is 0 if the terminal receives that task within 15 seconds, else 1.
 */
using DataBridge;
using DataBridge.Models;
using DataBridge.TcpProtocol;
using Newtonsoft.Json;
using Stubs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Example
{
    /// <summary>
    /// 示例：调度器与一个采集器终端，一次心跳转发到后台，再下发一个采集任务
    /// </summary>
    class Program
    {
        const string Heartbeat = "上传采集器心跳数据", CollectTask = "下发采集任务";
        const int Port = 5090;

        static int Main()
        {
            // The backend listens on the scheme, host and port of the heartbeat interface's Url,
            // so forwarding that interface reaches it.
            var backend = new WebBackend(InterfaceAnalysis.GetINTF(InterfaceAnalysis.GetINTFIndex(Heartbeat)).Url);
            // Forwarding the heartbeat also writes its JSON to a file in this folder, as
            // InterfaceAnalysisTests checks, so the folder has to exist first.
            Directory.CreateDirectory("D:/JSFile");

            var scheduler = new TcpScheduler("127.0.0.1", Port);
            scheduler.OnDataReceived = async dp =>
            {
                var json = dp.GetValue(0) as string;
                Console.WriteLine("调度器收到({0}) {1}: {2}", dp.RemoteIP, InterfaceAnalysis.GetINTF(dp.FuncIndex).Name, json);
                Console.WriteLine("后台应答: {0}", await InterfaceAnalysis.HttpRequest(dp));
                // The heartbeat's key becomes the task's collectorId. Passing dp.RemoteIP to
                // BuildDataPacks addresses the task to the connection it came from.
                var collector = JsonConvert.DeserializeObject<CollectorInfo>(json);
                var task = new Dictionary<string, object> { ["collectorId"] = collector.key, ["taskId"] = "T0001", ["patientId"] = "P0001" };
                scheduler.SendDataPack(InterfaceAnalysis.BuildDataPacks(CollectTask, task, dp.RemoteIP));
            };
            new Thread(scheduler.Start) { IsBackground = true }.Start();

            TcpTerminal terminal = null;
            // The listener starts on another thread, so connecting can throw SocketException at
            // first; it is retried every 100 ms.
            while (terminal == null)
            {
                try { terminal = new TcpTerminal("127.0.0.1", Port); }
                catch (SocketException) { Thread.Sleep(100); }
            }
            var received = new ManualResetEventSlim();
            terminal.OnDataReceived = dp =>
            {
                Console.WriteLine("终端收到 {0}: {1}", InterfaceAnalysis.GetINTF(dp.FuncIndex).Name, JsonConvert.SerializeObject(InterfaceAnalysis.GetDataPackDatas(dp)));
                received.Set();
            };
            terminal.Start();
            var heartbeat = new CollectorInfo { key = "collector-01", state = 1, type = "扫描", virtualId = "v01", beforeTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
            terminal.SendDataPack(InterfaceAnalysis.BuildDataPacks(Heartbeat, JsonConvert.SerializeObject(heartbeat)));

            // Wait returns false after 15 seconds if the terminal's handler never ran, giving exit
            // code 1.
            bool done = received.Wait(TimeSpan.FromSeconds(15));
            terminal.Close();
            scheduler.Close();
            backend.Stop();
            return done ? 0 : 1;
        }
    }
}
