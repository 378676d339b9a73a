/*
 * Checks the IPC layer in two ways. A server registers an EchoIPCObject as "echo", and a client in
 * its own AppDomain calls it through a proxy and reads the echo back. Separately, SendToClient and
 * GetData are run concurrently on one object, and no item may be lost.
 */
using DataBridge.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace DataBridge.Tests
{
    public class EchoIPCObject : IPCObject
    {
        /// <summary>
        /// The reply goes back through SendToClient with "re:" prepended, so the client can tell it
        /// passed through the server's object.
        /// </summary>
        public override void SendToServer(IPCTransObj obj) => SendToClient(new IPCTransObj(obj.sFunc, "re:" + obj.jsonData));

        public override void HeartBeat() { }
    }

    /// <summary>The client side, run in its own AppDomain as a client process would hold its own channel.</summary>
    public class IPCClientSide : MarshalByRefObject
    {
        /// <summary>
        /// Returns the echoed sFunc and jsonData, then the result of a second GetData. That second
        /// call gives null once the single queued reply has been taken.
        /// </summary>
        public string[] Call(string portName)
        {
            var client = new IPCClient(portName);
            client.Register();
            try
            {
                var proxy = client.GetObject<EchoIPCObject>("echo");
                proxy.HeartBeat();
                proxy.SendToServer(new IPCTransObj("f", "{}"));
                var got = proxy.GetData();
                return new[] { got.sFunc, got.jsonData, proxy.GetData()?.jsonData };
            }
            finally
            {
                client.Unregister();
            }
        }
    }

    public class IPCTests
    {
        [Fact]
        public void ClientReachesServerObject()
        {
            var server = new IPCServer("DataBridgeTest");
            server.Register();
            server.RegisterObject<EchoIPCObject>("echo");
            // The new domain reuses the current setup so the test assembly resolves there. Because
            // IPCClientSide is a MarshalByRefObject, CreateInstanceAndUnwrap returns a proxy, and
            // Call runs in that domain.
            var domain = AppDomain.CreateDomain("client", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var side = (IPCClientSide)domain.CreateInstanceAndUnwrap(typeof(IPCClientSide).Assembly.FullName, typeof(IPCClientSide).FullName);
                Assert.Equal(new[] { "f", "re:{}", null }, side.Call("DataBridgeTest"));
            }
            finally
            {
                // The client domain is unloaded before the server channel is unregistered.
                AppDomain.Unload(domain);
                server.Unregister();
            }
        }

        [Fact]
        public void ConcurrentSendsAndGetsLoseNothing()
        {
            var obj = new EchoIPCObject();
            // 20000 sends from Parallel.For run while four readers drain the same object.
            var sending = Task.Run(() => Parallel.For(0, 20000, i => obj.SendToClient(new IPCTransObj("f", i.ToString()))));
            var getting = Enumerable.Range(0, 4).Select(_ => Task.Run(() =>
            {
                var got = new List<string>();
                // done takes sending.IsCompleted after each pass, before the next GetData. A
                // reader stops only when GetData returns null after sending had already finished,
                // so items added late are still read.
                for (bool done = false; ; done = sending.IsCompleted)
                {
                    var data = obj.GetData();
                    if (data != null)
                        got.Add(data.jsonData);
                    else if (done)
                        return got;
                }
            })).ToArray();
            // Readers split the items in any order, so both sides are sorted. A lost or duplicated
            // item makes the sequences differ.
            Assert.Equal(Enumerable.Range(0, 20000).Select(i => i.ToString()).OrderBy(i => i), getting.SelectMany(t => t.Result).OrderBy(i => i));
        }
    }
}
