using DataBridge.Models;
using System;
using Xunit;

namespace DataBridge.Tests
{
    public class EchoIPCObject : IPCObject
    {
        public override void SendToServer(IPCTransObj obj) => SendToClient(new IPCTransObj(obj.sFunc, "re:" + obj.jsonData));

        public override void HeartBeat() { }
    }

    /// <summary>The client side, run in its own AppDomain as a client process would hold its own channel.</summary>
    public class IPCClientSide : MarshalByRefObject
    {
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
            var domain = AppDomain.CreateDomain("client", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var side = (IPCClientSide)domain.CreateInstanceAndUnwrap(typeof(IPCClientSide).Assembly.FullName, typeof(IPCClientSide).FullName);
                Assert.Equal(new[] { "f", "re:{}", null }, side.Call("DataBridgeTest"));
            }
            finally
            {
                AppDomain.Unload(domain);
                server.Unregister();
            }
        }
    }
}
