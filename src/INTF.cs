/*
 * Holds one configured interface: its name, a type code, an optional URL and its ordered parameter
 * names.
 */
using DataBridge.TcpProtocol.Models;
using System;
using System.Collections.Generic;

namespace DataBridge
{
    public class INTF
    {
        public string Name { get; set; }

        public int Type { get; set; }

        public string Url { get; set; }

        public List<string> ParametersName { get; set; }
    }

}
