using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;

namespace DataBridge
{
    public class IPCServer
    {
        string PortName;
        IpcChannel Channel;
        public List<string> ObjsName = new List<string>();
        public IPCServer(string portName)
        {
            this.PortName = portName;

        }

        public void Register()
        {
            Channel = new IpcChannel(PortName);
            ChannelServices.RegisterChannel(Channel,false);
        }

        public void RegisterObject<T>(string objName)
        {
            // Singleton mode sends every client call on this name to one shared server-side
            // instance.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(T), objName, WellKnownObjectMode.Singleton);
            ObjsName.Add(objName);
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
