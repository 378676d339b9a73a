/*
 * Each test takes a free loopback port and runs a TcpScheduler on a background thread with a
 * TcpTerminal connected to it. Their callbacks feed blocking queues, which Take waits on with a
 * timeout. The tests check messages in both directions, disconnect reporting, a send from
 * OnTcpConnected, rebuilding a split task, UnConnect and Close, and a terminal reconnecting to a
 * restarted scheduler.
 */
using DataBridge.TcpProtocol;
using DataBridge.TcpProtocol.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace DataBridge.Tests
{
    public class TcpTests
    {
        const string HeartbeatJson = "{\"key\":\"k1\",\"state\":1}";
        static readonly Dictionary<string, object> CollectTask = new Dictionary<string, object> { ["collectorId"] = "c1", ["taskId"] = "t1", ["patientId"] = "p1" };

        /// <summary>
        /// Callbacks add to these queues from transport threads while the test thread takes from
        /// them.
        /// </summary>
        readonly BlockingCollection<DataPack> atScheduler = new BlockingCollection<DataPack>(), atTerminal = new BlockingCollection<DataPack>();
        readonly BlockingCollection<IPEndPoint> connected = new BlockingCollection<IPEndPoint>(), disconnected = new BlockingCollection<IPEndPoint>();

        TcpScheduler StartScheduler(int port)
        {
            var scheduler = new TcpScheduler("127.0.0.1", port);
            // Handlers are set before Start so the first connection and data are not missed.
            scheduler.OnDataReceived = atScheduler.Add;
            scheduler.OnTcpConnected = connected.Add;
            scheduler.OnTcpDisconnected = disconnected.Add;
            new Thread(scheduler.Start) { IsBackground = true }.Start();
            return scheduler;
        }

        TcpTerminal StartTerminal(int port)
        {
            // Connecting is retried every 100 ms while the scheduler is still starting. After 50
            // caught failures, the exception filter turns false and the next SocketException fails
            // the test.
            for (int i = 0; ; i++)
            {
                try
                {
                    var terminal = new TcpTerminal("127.0.0.1", port);
                    terminal.OnDataReceived = atTerminal.Add;
                    terminal.Start();
                    return terminal;
                }
                catch (SocketException) when (i < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        static int FreePort()
        {
            // Port 0 makes the system choose a free port. Stopping the listener releases it for
            // the scheduler.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Fails with "nothing arrived" if no item comes within the timeout; a timeout of 0 means
        /// the item must already be queued.
        /// </summary>
        static T Take<T>(BlockingCollection<T> from, int seconds = 5)
        {
            Assert.True(from.TryTake(out T item, TimeSpan.FromSeconds(seconds)), "nothing arrived");
            return item;
        }

        /// <summary>A heartbeat from the terminal reaches the scheduler with its RemoteIP; a task sent back to it reaches the terminal.</summary>
        void AssertBothWays(TcpScheduler scheduler, TcpTerminal terminal)
        {
            // The endpoint reported on connect must equal the RemoteIP of packs from that
            // terminal. It is also the address the task is sent back to.
            var terminalIP = Take(connected);
            var sent = InterfaceAnalysis.BuildDataPacks("上传采集器心跳数据", HeartbeatJson);
            terminal.SendDataPack(sent);
            var dp = Take(atScheduler);
            Assert.Equal(terminalIP, dp.RemoteIP);
            // The small heartbeat fits in one frame, so the received bytes equal that frame.
            Assert.Equal(sent[0].Bytes, dp.Bytes);
            Assert.Equal(HeartbeatJson, dp.GetValue(0) as string);

            scheduler.SendDataPack(InterfaceAnalysis.BuildDataPacks("下发采集任务", CollectTask, dp.RemoteIP));
            Assert.Equal(CollectTask, InterfaceAnalysis.GetDataPackDatas(Take(atTerminal)));
        }

        [Fact]
        public void MessagesFlowBothWays()
        {
            int port = FreePort();
            var scheduler = StartScheduler(port);
            var terminal = StartTerminal(port);
            AssertBothWays(scheduler, terminal);
            terminal.Close();
            scheduler.Close();
        }

        [Fact]
        public void ClosedTerminalIsReportedAndSendsNothingMore()
        {
            int port = FreePort();
            var scheduler = StartScheduler(port);
            var terminal = StartTerminal(port);
            var terminalIP = Take(connected);
            terminal.Close();

            Assert.Equal(terminalIP, Take(disconnected));
            // After the disconnect, nothing may arrive for 1.5 seconds and no new connection may
            // be reported.
            Assert.False(atScheduler.TryTake(out _, 1500));
            Assert.False(connected.TryTake(out _, 0));
            // Sending to the closed terminal's endpoint throws KeyNotFoundException, showing the
            // scheduler dropped it.
            Assert.Throws<KeyNotFoundException>(() => scheduler.SendDataPack(InterfaceAnalysis.BuildDataPacks("下发采集任务", CollectTask, terminalIP)));
            scheduler.Close();
        }

        [Fact]
        public void TaskSentOnConnectArrives()
        {
            int port = FreePort();
            var scheduler = StartScheduler(port);
            // This handler replaces the queue before the terminal connects, so the task is sent
            // from inside the connect callback itself.
            scheduler.OnTcpConnected = ip => scheduler.SendDataPack(InterfaceAnalysis.BuildDataPacks("下发采集任务", CollectTask, ip));
            var terminal = StartTerminal(port);
            Assert.Equal(CollectTask, InterfaceAnalysis.GetDataPackDatas(Take(atTerminal)));
            terminal.Close();
            scheduler.Close();
        }

        [Fact]
        public void SplitTaskIsRebuiltEachTimeItArrives()
        {
            int port = FreePort();
            var scheduler = StartScheduler(port);
            var terminal = StartTerminal(port);
            // A 9000-character patientId makes the task two frames.
            var task = new Dictionary<string, object>(CollectTask) { ["patientId"] = new string('p', 9000) };
            var frames = InterfaceAnalysis.BuildDataPacks("下发采集任务", task);
            Assert.Equal(2, frames.Count);
            // The frames are fed straight to DataPackrocess twice. Each full set must rebuild one
            // pack, and Take with no wait requires the callback to have run before DataPackrocess
            // returned.
            for (int i = 0; i < 2; i++)
                frames.ForEach(terminal.DataPackrocess);

            Assert.Equal(task, InterfaceAnalysis.GetDataPackDatas(Take(atTerminal, 0)));
            Assert.Equal(task, InterfaceAnalysis.GetDataPackDatas(Take(atTerminal, 0)));
            terminal.Close();
            scheduler.Close();
        }

        [Fact]
        public void UnConnectDropsTerminalAndCloseStopsListening()
        {
            int port = FreePort();
            var scheduler = StartScheduler(port);
            var terminal = StartTerminal(port);
            var terminalIP = Take(connected);
            // An equal but separate IPEndPoint is passed, so the scheduler has to find the
            // connection by value.
            scheduler.UnConnect(new IPEndPoint(terminalIP.Address, terminalIP.Port));

            Assert.Equal(terminalIP, Take(disconnected));
            terminal.Close();
            scheduler.Close();
            // After Close nothing listens on the port, so connecting throws.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
        }

        [Fact]
        public void TerminalReconnectsToRestartedScheduler()
        {
            int port = FreePort();
            var first = StartScheduler(port);
            var terminal = StartTerminal(port);
            // The first connection is taken here so that AssertBothWays sees the reconnection to
            // the second scheduler.
            Take(connected);
            first.Close();

            var second = StartScheduler(port);
            AssertBothWays(second, terminal);
            terminal.Close();
            second.Close();
        }
    }
}
