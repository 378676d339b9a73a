/*
 * Tests InterfaceAnalysis by interface name. BuildDataPacks turns named values into packs, and
 * GetDataPackDatas reads them back as a name-to-value dictionary. A missing parameter makes the
 * build throw. An HTTP interface is posted to a WebBackend, whose answer echoes back the body it
 * received.
 */
using Newtonsoft.Json;
using Stubs;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace DataBridge.Tests
{
    public class InterfaceAnalysisTests
    {
        const string HeartbeatName = "上传采集器心跳数据", TaskName = "下发采集任务";

        [Fact]
        public void TcpInterfaceBuildsAndReadsBackByName()
        {
            var values = new Dictionary<string, object> { ["collectorId"] = "c1", ["taskId"] = "t1", ["patientId"] = "p1" };
            var packs = InterfaceAnalysis.BuildDataPacks(TaskName, values);

            // A pack's FuncIndex is the interface's position found by GetINTFIndex.
            Assert.Equal(InterfaceAnalysis.GetINTFIndex(TaskName), packs[0].FuncIndex);
            Assert.False(InterfaceAnalysis.IsHttp(packs[0]));
            // The values come back keyed by parameter name and equal the input.
            Assert.Equal(values, InterfaceAnalysis.GetDataPackDatas(packs[0]));
        }

        [Fact]
        public void MissingParameterIsReportedAndThrows()
        {
            var values = new Dictionary<string, object> { ["collectorId"] = "c1", ["taskId"] = "t1" };
            // patientId is missing. IsParameterCorrect still reports true here, while
            // BuildDataPacks throws KeyNotFoundException when it looks the name up.
            Assert.True(InterfaceAnalysis.IsParameterCorrect(TaskName, values));
            Assert.Throws<KeyNotFoundException>(() => InterfaceAnalysis.BuildDataPacks(TaskName, values));
        }

        [Fact]
        public async Task HttpInterfaceIsForwardedToTheBackend()
        {
            // HttpRequest writes the posted body to a file in this folder, which is checked below.
            Directory.CreateDirectory("D:/JSFile");
            var backend = new WebBackend(InterfaceAnalysis.GetINTF(InterfaceAnalysis.GetINTFIndex(HeartbeatName)).Url);
            try
            {
                var json = "{\"key\":\"k1\",\"state\":1}";
                var answer = await InterfaceAnalysis.HttpRequest(InterfaceAnalysis.BuildDataPacks(HeartbeatName, json)[0]);

                // The backend's received field is the raw body, so equality shows the JSON string
                // was posted unchanged.
                Assert.Equal(json, (string)JsonConvert.DeserializeObject<dynamic>(answer).received);
                Assert.Equal(json, File.ReadAllText("D:/JSFile/采集器心跳数据.txt"));
                var tcpOnly = InterfaceAnalysis.BuildDataPacks(TaskName, new Dictionary<string, object> { ["collectorId"] = "c", ["taskId"] = "t", ["patientId"] = "p" });
                // The task interface is TCP only, so HttpRequest gives null.
                Assert.Null(await InterfaceAnalysis.HttpRequest(tcpOnly[0]));

                // Adds a two-parameter interface pointing at the first interface's Url, so the
                // backend receives it. The check avoids adding it twice if this test runs again.
                if (InterfaceAnalysis.GetINTFIndex("上传采集结果") == -1)
                    InterfaceAnalysis.INTFs.Add(new INTF { Name = "上传采集结果", Url = InterfaceAnalysis.INTFs[0].Url, ParametersName = new List<string> { "note", "task" } });
                // An empty string and text with quotes and braces must still be posted as exactly
                // Newtonsoft's serialization of the whole dictionary.
                var values = new Dictionary<string, object> { ["note"] = "", ["task"] = new { name = "x\"{y}", empty = "" } };
                answer = await InterfaceAnalysis.HttpRequest(InterfaceAnalysis.BuildDataPacks("上传采集结果", values)[0]);
                Assert.Equal(JsonConvert.SerializeObject(values), (string)JsonConvert.DeserializeObject<dynamic>(answer).received);
            }
            finally
            {
                backend.Stop();
            }
        }
    }
}
