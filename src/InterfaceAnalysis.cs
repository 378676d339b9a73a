/*
 * Maps the numeric function index carried in DataPacks to interface entries read from
 * Interface.json, and converts between packs and named parameter dictionaries. The static
 * constructor loads the list once; INTFs stays null if the file is missing. Incoming packs become
 * dictionaries keyed by the entry's ParametersName in order. HTTP entries forward those values as
 * a request to the entry's URL. In the other direction, BuildDataPacks orders dictionary values by
 * ParametersName and passes them to DataPack.Packaging with the index cast to a byte function
 * code.
 */
using DataBridge.TcpProtocol.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using static CommonUtils.Common.JsonUtils;

namespace DataBridge
{
    public class InterfaceAnalysis
    {
        /// <summary>
        /// Resolved against the application base directory, not the current working directory.
        /// </summary>
        const string FileName = "Interface.json";

        /// <summary>
        /// Each entry's position in this list is the function index carried in DataPack.FuncIndex,
        /// so entry order in the JSON defines the codes used on the wire.
        /// </summary>
        public static List<INTF> INTFs;

        static bool isExit;
        static InterfaceAnalysis()
        {
            isExit = false;
            ReadFile();
        }

        ~InterfaceAnalysis()
        {
            isExit = true;
        }

        static void ReadFile()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
            if (File.Exists(file))
            {
                var text = File.ReadAllText(file);
                INTFs = JsonConvert.DeserializeObject<List<INTF>>(text);
            }
        }

        /// <summary>
        /// Returns -1 when no entry has this exact name; if names repeat, the first match wins.
        /// </summary>
        public static int GetINTFIndex(string Name) => INTFs.FindIndex(i => i.Name == Name);

        public static INTF GetINTF(int funIndex) => INTFs[funIndex];

        /// <summary>
        /// Pairs each parameter name with the pack value at the same position. A value that fails
        /// to read is logged and stored as null, so a returned dictionary has every name. An
        /// out-of-range FuncIndex or a repeated parameter name makes the whole call return null.
        /// </summary>
        public static Dictionary<string, object> GetDataPackDatas(DataPack dp)
        {
            try
            {
                var intf = InterfaceAnalysis.INTFs[dp.FuncIndex];
                Dictionary<string, object> datas = new Dictionary<string, object>();
                for (int i = 0; i < intf.ParametersName.Count; i++)
                {
                    var key = intf.ParametersName[i];
                    object value = null;
                    try
                    {
                        value = dp.GetValue(i);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("GetDataPackDatas{0},{1}", i, key);
                        Console.WriteLine("intf.ParametersName.Count{0}",intf.ParametersName.Count);
                    }
                    
                    datas.Add(key, value);
                }
                return datas;
            }
            catch (Exception e)
            {
                Console.WriteLine("GetDataPackDatas：{0}", e.ToString());
                return null;
            }
           
        }

        /// <summary>
        /// Uses the same pairing as GetDataPackDatas, but reads each value as a string. Here any
        /// read failure aborts the call and yields null rather than a null entry.
        /// </summary>
        public static Dictionary<string, string> GetDataPackDatas_String(DataPack dp)
        {
            try
            {
                var intf = InterfaceAnalysis.INTFs[dp.FuncIndex];
                Dictionary<string, string> datas = new Dictionary<string, string>();
                for (int i = 0; i < intf.ParametersName.Count; i++)
                {
                    var key = intf.ParametersName[i];
                    var value = dp.GetValue(i, typeof(string));
                    datas.Add(key, value as string);
                }
                return datas;
            }
            catch (Exception e)
            {
                Console.WriteLine("GetDataPackDatas_String：{0}", e.ToString());
                return null;
            }
            
        }

        /// <summary>
        /// An entry counts as HTTP when its Url is non-empty; an index past the end of the list is
        /// logged and gives false.
        /// </summary>
        public static bool IsHttp(DataPack dp)
        {
            if (INTFs.Count <= dp.FuncIndex)
            {
                Console.WriteLine("非法数据包：不能解析为HTTP接口");
                return false;
            }
            var intf = INTFs[dp.FuncIndex];
            return !string.IsNullOrEmpty(intf.Url);
        }

        public static bool IsParameterCorrect(int func, Dictionary<string, object> datas)
        {
            try
            {
                if (datas == null)
                {
                    if (INTFs.Count == 0)
                        return true;
                    else
                        return false;
                }
                if (INTFs.Count <= func)
                {
                    Console.WriteLine("非法数据包：不能解析为Tcp接口");
                    return true;
                }
                var intf = INTFs[func];
                return intf.ParametersName.Intersect(datas.Keys).Count() != intf.ParametersName.Count;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return false;
            }
          
        }

        public static bool IsParameterCorrect(string name,Dictionary<string, object> datas)
        {
            var func = GetINTFIndex(name);
            return IsParameterCorrect(func, datas);
        }

        /// <summary>
        /// 尝试将DataPack解析到HTTP中；如果不是HTTP，直接返回null；
        /// </summary>
        /// <param name="dp"></param>
        /// <returns></returns>
        public static async Task<string> HttpRequest(DataPack dp)
        {
            if (INTFs.Count <= dp.FuncIndex)
            {
                Console.WriteLine($"非法数据包：不能解析为HTTP接口,INTFs.Count:{INTFs.Count} dp.FuncIndex:{dp.FuncIndex}"); 
                return null;
            }
            if(IsHttp(dp)==false)
            {
                return null;
            }
            INTF intf = InterfaceAnalysis.INTFs[dp.FuncIndex];
            
            string requestData = "";
            string result="";
            try
            {
                // Entries with parameters send named values. Type 1 passes the typed dictionary;
                // every other type reads each value as a string and serialises it to JSON first.
                if (intf.ParametersName.Count != 0)//如果参数列表不为空。
                {
                    if (intf.Type != 1)
                    {
                        var data = InterfaceAnalysis.GetDataPackDatas_String(dp);  //data接收包参数Dictionay）
                        // String values that start with a quote, brace or bracket are wrapped in
                        // JRaw so they are embedded as raw JSON rather than quoted again; for
                        // example, a value of [1,2] is sent as an array, while abc stays a JSON
                        // string.
                        string jsonData = CommonUtils.Common.JsonUtils.ToJSON(data.ToDictionary(kv => kv.Key, kv => kv.Value != null && kv.Value.Length > 0 && "\"{[".IndexOf(kv.Value[0]) >= 0 ? new JRaw(kv.Value) : (object)kv.Value));  //将包转为json数据
                        requestData = jsonData;
                        result = await CommonUtils.Common.NetUtils.HttpRequest(intf.Url, jsonData, intf.Type != 1, null);
                    }
                    else
                    {
                        Dictionary<string, object> data = InterfaceAnalysis.GetDataPackDatas(dp);
                        requestData = data.ToJSON();
                        // The flag passed here is always false, because this branch runs only when
                        // Type is 1.
                        result = await CommonUtils.Common.NetUtils.HttpRequest(intf.Url, data, intf.Type != 1, null);//接口地址url 和 要发送的数据data
                    }
                    Console.WriteLine("HTTP REQUESTED : " + result);
                }              
                else
                {
                    //如果参数列表为空，就将DataPack中的第一个string作为json传过去
                    result = await CommonUtils.Common.NetUtils.HttpRequest(intf.Url, dp.GetValue(0) as string, intf.Type != 1, null);
                    // The "as string" cast gives null when value 0 is not a string, so both the
                    // request body and the logged request are then null.
                    requestData = dp.GetValue(0) as string;
                    Console.WriteLine("HTTP REQUESTED : " + result);
                } 
                //如果发送采集器心跳数据，将发送数据写入到本地txt文件中
                if(intf.Name== "上传采集器心跳数据")
                {
                    try
                    {
                        // Runs only for the entry name checked above. Each call overwrites the
                        // file with the latest request body, and a write failure is only logged so
                        // the HTTP result is still returned.
                        File.WriteAllText(@"D://JSFile//采集器心跳数据.txt", requestData);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                // A failure in unpacking or in the request is logged with the function index and
                // returns null, the same result a non-HTTP pack gets.
                Console.WriteLine("上传采集器状态异常: {0}", dp.FuncIndex);    
                Console.WriteLine(e);
                return null;
            }
        }

        public static List<DataPack> BuildDataPacks(int func, Dictionary<string, object> datas, IPEndPoint ip = null)
        {
            if (INTFs.Count <= func)
                Console.WriteLine("非法数据包：不能解析为Tcp接口()");
            var intf = INTFs[func];
            if (InterfaceAnalysis.IsParameterCorrect(func, datas) == true)
                Console.WriteLine("非法数据包：接口(" + intf.Name + ")参数不对应"); ;
            // Values are collected in ParametersName order, matching the positions
            // GetDataPackDatas later reads with GetValue(i); a name absent from datas throws
            // KeyNotFoundException.
            var paraList = new List<object>();
            foreach (var p in intf.ParametersName)
                paraList.Add(datas[p]);
            return DataPack.Packaging((byte)func, paraList, ip);
        }

        public static List<DataPack> BuildDataPacks(string name, Dictionary<string, object> datas, IPEndPoint ip = null)
        {
            var func = InterfaceAnalysis.GetINTFIndex(name);
            if (func == -1)
                Console.WriteLine("执行操作时出错：配置中找不到对应名称（" + name + "）的接口。");
            return BuildDataPacks(func, datas, ip);
        }

        /// <summary>
        /// Sends the whole JSON text as the single value of the named entry. This matches
        /// HttpRequest's empty-parameter path, which forwards value 0 as the request body.
        /// </summary>
        public static List<DataPack> BuildDataPacks(string name, string json, IPEndPoint ip = null)
        {
            var func = InterfaceAnalysis.GetINTFIndex(name);
            if (func == -1)
                Console.WriteLine("执行操作时出错：配置中找不到对应名称（" + name + "）的接口。");
            if (INTFs.Count <= func)
                Console.WriteLine("非法数据包：不能解析为Tcp接口()");
            var paraList = new List<object>();
            paraList.Add(json);
            return DataPack.Packaging((byte)func, paraList, ip);
        }
    }
}
