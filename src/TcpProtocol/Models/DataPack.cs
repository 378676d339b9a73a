/*
 * Frames byte messages for a socket protocol. Packaging turns values or raw bytes into frames of
 * at most PACK_MAX_LEN bytes; each frame has a 7-byte header and all frames of one message share
 * one Sn. On receipt, FromBytes parses and verifies a single frame, FromDataPacks joins the frames
 * of one message in index order, and GetValue reads one length-prefixed item back as bytes, text
 * or a JSON-deserialized object. SetValue writes the same length-prefixed layout that GetValue
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Net;

namespace DataBridge.TcpProtocol.Models
{
    /// <summary>
    /// 发送数据包-数据报文描述
    /// </summary>
    public class DataPack
    {
        /// <summary>
        /// Upper bound for a whole frame including the header, so each frame carries at most 8185
        /// data bytes.
        /// </summary>
        public const int PACK_MAX_LEN = 8192;

        /// <summary>
        /// Header layout: byte 0 function, byte 1 Sn, bytes 2-3 total packs, bytes 4-5 pack index
        /// (both big-endian), byte 6 checksum.
        /// </summary>
        private const int HEAD_LEN = 7;

        /// <summary>
        /// CheckSumming skips this position, so the checksum can be computed before it is written
        /// and checked with the received value in place.
        /// </summary>
        private const int CHECK_SUM_INDEX = 6;

        /// <summary>
        /// 功能索引
        /// </summary>
        public byte FuncIndex { get; set; }

        /// <summary>
        /// 同一条指令下的序列号 0-255
        /// </summary>
        public byte Sn { get; set; }

        /// <summary>
        /// 数据包总个数 &gt;=1
        /// </summary>
        public short TotalPackage { get; set; }

        /// <summary>
        /// 总数据包的索引号 0~TotalPack-1
        /// </summary>
        public short PackageIndex { get; set; }

        /// <summary>
        /// 校验和
        /// </summary>
        public byte CheckSum { get; set; }

        /// <summary>
        /// 数据内容
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// 远程IP
        /// </summary>
        public IPEndPoint RemoteIP;

        /// <summary>
        /// 打包后的byte列表
        /// </summary>
        public List<byte> Bytes { get; set; }

        /// <summary>
        /// 构造一个数据包
        /// </summary>
        /// <param name="funcIndex">功能索引</param>
        /// <param name="sn">序列号</param>
        /// <param name="totalPack">总包数</param>
        /// <param name="packIndex">总包序列号</param>
        /// <param name="data">包数据</param>
        private DataPack(byte funcIndex, byte sn, short totalPack, short packIndex, byte[] data)
        {
            FuncIndex = funcIndex;
            Sn = sn;
            TotalPackage = totalPack;
            PackageIndex = packIndex;
            Data = data;

            //开始打包
            Bytes = new List<byte>() { funcIndex, sn, (byte)(totalPack >> 8), (byte)(totalPack & 0xFF), (byte)(packIndex >> 8), (byte)(packIndex & 0xFF), 0x00 };
            // Position 6 starts as 0 and is filled in by SetCheckSum; Data follows the 7-byte
            // header.
            Bytes.AddRange(data);
        }

        static DataPack()
        {
            Random random = new Random((int)DateTime.Now.Ticks);
            // The starting Sn is a random value from 0 to 255.
            SnCount = (byte)random.Next(0, 256);
        }
        static byte SnCount;

        /// <summary>
        /// 计算校验和
        /// </summary>
        /// <param name="data">包</param>
        /// <returns></returns>
        private static byte CheckSumming(DataPack data)
        {
            #region 模拟作者计算校验和

            // Each byte except the checksum slot adds (~b)+1, which in int arithmetic is -b, so r
            // ends up as the negated sum of those bytes.
            int r = 0;
            for (int i = 0; i < data.Bytes.Count; i++)
            {
                if (i == CHECK_SUM_INDEX)
                {
                    continue;
                }
                byte b = data.Bytes[i];
                if (b != ~b)
                {
                    r += (~b) + 1;
                }
                else
                {
                    r += b;
                }
            }

            int q = HEAD_LEN;

            // Searches bits 30 down to 7 for the highest set bit of r. Bit 31 never qualifies,
            // because masking it gives a negative number. q stays 7 when no bit is found.
            for (int i = 31; i >= HEAD_LEN; i--)
            {
                if ((r & (1 << i)) > 1)
                {
                    q = i;
                    break;
                }
            }

            // Takes the eight bits of r that end at bit q; with all bytes zero, r is 0, q stays 7,
            // the shift is 0 and the checksum is 0.
            byte ch = (byte)(r >> (q - 8 + 1));

            return ch;



            #endregion
        }


        /// <summary>
        /// 设置校验和
        /// </summary>
        /// <param name="checkSum"></param>
        private void SetCheckSum(byte checkSum)
        {
            this.CheckSum = checkSum;
            // Keeps the property and the header byte in step.
            this.Bytes[CHECK_SUM_INDEX] = checkSum;
        }

        /// <summary>
        /// 校验数据包
        /// </summary>
        /// <param name="data">数据包</param>
        /// <param name="checkSum">包校验和</param>
        /// <returns></returns>
        private static bool Verify(DataPack data, byte checkSum)
        {
            // Recomputes the checksum from the pack's own bytes and compares it with the received
            // one.
            return checkSum == CheckSumming(data);
        }


        /// <summary>
        /// 取出数据包集合分割的多个包的数据，进行合成后抛出
        /// </summary>
        /// <param name="dps">含有相同指令头的数据包的集合</param>
        public static DataPack FromDataPacks(List<DataPack> dps)
        {
            // Total payload size; at least one pack is needed, because the result takes its header
            // fields from dps[0].
            int len = dps.Sum(dp => dp.Data.Length);
            byte[] datas = new byte[len];
            // Sorts the caller's list in place, so payloads join in PackageIndex order whatever
            // order they arrived in.
            dps.Sort((dp1, dp2) => dp1.PackageIndex.CompareTo(dp2.PackageIndex));
            for (int i = 0, cur = 0; cur < dps.Count; cur++)
            {
                for (int j = 0; j < dps[cur].Data.Length; j++)
                    datas[i++] = dps[cur].Data[j];
            }

            // The merged pack keeps the original Sn and is one whole pack: total 1, index 0.
            return new DataPack(dps[0].FuncIndex, dps[0].Sn, 0x01, 0x00, datas);
        }
        /// <summary>
        /// 通过字节流生成一段数据包，可以通过这个方法解包
        /// </summary>
        /// <param name="buffer">字节流</param>
        /// <returns></returns>
        public static DataPack FromBytes(byte[] buffer)
        {

            // Fewer than 7 bytes cannot hold a header, so null is returned.
            if (buffer.Length < HEAD_LEN)
            {
                return null;
            }
            int len = buffer.Length;
            byte[] temp = new byte[len - HEAD_LEN];

            Array.Copy(buffer, HEAD_LEN, temp, 0, len - HEAD_LEN);
            // Totals are read big-endian, as the constructor writes them.
            short totalPack = (short)((buffer[2] << 8) + buffer[3]);
            short packIndex = (short)((buffer[4] << 8) + buffer[5]);
            DataPack pack = new DataPack(buffer[0], buffer[1], totalPack, packIndex, temp);

            // A checksum mismatch also yields null.
            if (Verify(pack, buffer[CHECK_SUM_INDEX]))
            {
                //正确数据包
                pack.SetCheckSum(buffer[CHECK_SUM_INDEX]);
                return pack;
            }
            return null;
        }
        /// <summary>
        /// 根据创建的数据生成数据包集合
        /// </summary>
        /// <param name="iFunc">功能索引</param>
        /// <param name="data">发送的数据</param>
        /// <returns></returns>
        public static List<DataPack> Packaging(byte iFunc, byte[] data, IPEndPoint ip = null)
        {
            // The counter advances by one a message and wraps at 256, so all frames of one
            // message share the same Sn.
            SnCount++;
            List<DataPack> datas = new List<DataPack>();
            // Payload room per frame: 8192 - 7 = 8185 bytes.
            int packLen = PACK_MAX_LEN - HEAD_LEN;
            if (data.Length == 0)
            {
                // An empty payload still produces one frame, with total and index both 0.
                DataPack pack = new DataPack(iFunc, SnCount, 0, 0, data);
                byte checkSum = CheckSumming(pack);
                pack.SetCheckSum(checkSum);
                pack.RemoteIP = ip;
                datas.Add(pack);
            }
            else
            {
                long len = data.Length;
                int totalPack = (int)(len / packLen);
                int mod = (int)(len % packLen);
                // Example: 20000 bytes give 2 full frames plus a remainder of 3630, so totalPack
                // is 3, with payloads of 8185, 8185 and 3630 bytes.
                totalPack += mod == 0 ? 0 : 1;
                for (int packIndex = 0; packIndex < totalPack; packIndex++)
                {

                    int packTemLen = packLen;
                    if (packIndex == totalPack - 1)
                    {
                        packTemLen = mod == 0 ? packLen : mod;
                    }

                    byte[] packData = new byte[packTemLen];
                    // Each frame copies its slice starting at packIndex * 8185.
                    Array.Copy(data, packIndex * packLen, packData, 0, packTemLen);

                    DataPack pack = new DataPack(iFunc, SnCount, (short)totalPack, (short)packIndex, packData);
                    byte checkSum = CheckSumming(pack);
                    pack.SetCheckSum(checkSum);
                    // RemoteIP is only stored on the pack and is not part of its bytes.
                    pack.RemoteIP = ip;
                    datas.Add(pack);
                }
            }
            return datas;
        }

        /// <summary>
        /// 根据数据包数据和接口获取传输数据
        /// </summary>
        /// <param name="index">指令</param>
        /// <param name="t">类型</param>
        /// <returns></returns>
        public object GetValue(int index, Type t = null)
        {
            string str = string.Empty;
            try
            {
                int now = 0;//当前第几个数据
                int start = 2;//数据的开始位置
                int len = 0;//数据长度
                #region 截取数据
                // Reads 2-byte big-endian length prefixes and skips each item's payload until the
                // item numbered index is reached.
                for (int i = 0; i < Data.Length;)
                {
                    len = Data[i++] << 8;
                    len += Data[i++];
                    //特殊数据处理
                    if (i == 2 && len == 0)
                    {
                        // A zero first length, which SetValue writes for a single value or a
                        // leading byte array, means the rest of Data is one item whatever index
                        // was asked for.
                        start = i;
                        len = Data.Length - 2;
                        break;
                    }

                    // Example: Data 00 03 22 61 22 00 01 35 holds the JSON texts "a" and 5; for
                    // index 1 the first pass skips 3 bytes to i = 5, then reads length 1 and sets
                    // start to 7.
                    if (now++ == index)
                    {
                        start = i;
                        break;
                    }
                    else
                    {
                        i += len;
                    }
                }
                // A zero length at the requested item, which is how SetValue marks byte arrays,
                // takes everything from start to the end.
                if (len == 0) { len = Data.Length - start; }
                //实际数据
                byte[] temp = new byte[len];
                Array.Copy(Data, start, temp, 0, len);
                #endregion

                // The raw slice is returned for byte[]; otherwise it is decoded as UTF-8 text.
                if (t == typeof(byte[]))
                {
                    return temp;
                }

                str = Encoding.UTF8.GetString(temp);
                if (t == typeof(string))
                {
                    return str;
                }
                if (t == null)
                {
                    // Without a type, Json.NET returns an untyped result, such as a JToken for
                    // objects and arrays.
                    return JsonConvert.DeserializeObject(str);
                }

                return JsonConvert.DeserializeObject(str, t);
            }
            catch (Exception)
            {
            }
            // Any exception in slicing, decoding or deserializing is swallowed and yields null.
            return null;

        }

        /// <summary>
        /// 根据创建的数据生成数据包
        /// </summary>
        /// <param name="iFunc">功能索引</param>
        /// <param name="values">数据</param>
        /// <param name="ip">地址</param>
        /// <returns></returns>
        public static List<DataPack> Packaging(byte iFunc, List<object> values, IPEndPoint ip = null)
        {
            // SetValue flattens the values, then they are split into frames like any byte payload.
            return DataPack.Packaging(iFunc, DataPack.SetValue(values), ip);
        }

        private static byte[] SetValue(List<object> values)
        {
            List<byte[]> data = new List<byte[]>();
            for (int i = 0; i < values.Count; i++)
            {
                if (values[i] is byte[])
                {
                    // Byte arrays get a zero length prefix and are copied raw.
                    data.Add(new byte[2]);
                    data.Add(values[i] as byte[]);
                }
                else
                {
                    // Other values are sent as UTF-8 JSON text.
                    string str = JsonConvert.SerializeObject(values[i]);
                    byte[] buffer = Encoding.UTF8.GetBytes(str);
                    // A lone non-byte value also gets a zero prefix, which GetValue reads as the
                    // rest of the data.
                    if (i == 0 && values.Count == 1)
                    {
                        data.Add(new byte[2]);
                    }
                    else
                    {
                        // Otherwise the prefix is the byte count, high byte first.
                        data.Add(new byte[] { (byte)(buffer.Length >> 8), (byte)(buffer.Length & 0xFF) });
                    }
                    data.Add(buffer);
                }
            }
            int k = 0;
            // Joins prefixes and payloads in order; an empty values list gives an empty array.
            byte[] buf = new byte[data.Sum(b => b.Length)];
            for (int l = 0; l < data.Count; l++)
            {
                for (int c = 0; c < data[l].Length; c++)
                    buf[k++] = data[l][c];
            }
            return buf;
        }




    }
}
