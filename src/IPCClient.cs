/*
 * Client side of a .NET Remoting IPC link. It registers an unnamed IPC channel and returns proxies
 * for objects that a server publishes under a port name. Call Register before GetObject, and call
 * Unregister when done.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;

namespace DataBridge
{
    public class IPCClient
    {
        string PortName;
        IpcChannel Channel;

        public IPCClient(string portName)
        {
            this.PortName = portName;
            this.Channel = new IpcChannel();
        }

        public void Register()
        {
            ChannelServices.RegisterChannel(Channel, false);
        }

        public T GetObject<T>(string objName)
        {
            return (T)Activator.GetObject(typeof(T), "ipc://" + PortName + "/" + objName);
        }

        public void Unregister()
        {
           ChannelServices.UnregisterChannel(Channel);
        }
    }
}
