/*
 * Checks DataPack framing. Packaging splits a long payload into frames within PACK_MAX_LEN,
 * FromBytes parses each frame, FromDataPacks joins them, and GetValue reads values back by index.
 */
using DataBridge.Model;
using DataBridge.TcpProtocol.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace DataBridge.Tests
{
    public class DataPackTests
    {
        [Fact]
        public void LongPayloadSplitsParsesJoinsAndReadsBack()
        {
            // 9000 characters are enough to make Packaging produce exactly two frames.
            var text = new string('x', 9000);
            var task = new TaskModel.MQTasks { collectorId = "c1", taskId = "t1", patientId = "p1" };
            var bytes = new byte[] { 1, 2, 3 };
            var frames = DataPack.Packaging(7, new List<object> { text, 42, task, bytes });

            Assert.Equal(2, frames.Count);
            Assert.All(frames, f => Assert.True(f.Bytes.Count <= DataPack.PACK_MAX_LEN));
            // The frames are reversed before joining, so FromDataPacks must not depend on arrival
            // order.
            var parsed = frames.Select(f => DataPack.FromBytes(f.Bytes.ToArray())).Reverse().ToList();
            Assert.DoesNotContain(null, parsed);

            var dp = DataPack.FromDataPacks(parsed);
            Assert.Equal(7, dp.FuncIndex);
            // A string read back as string gives its JSON serialization, with quotes.
            Assert.Equal(JsonConvert.SerializeObject(text), dp.GetValue(0, typeof(string)));
            // An integer read back without a type comes back as long.
            Assert.Equal(42L, dp.GetValue(1));
            Assert.Equal("t1", ((TaskModel.MQTasks)dp.GetValue(2, typeof(TaskModel.MQTasks))).taskId);
            Assert.Equal(bytes, dp.GetValue(3, typeof(byte[])));
        }

        [Fact]
        public void CorruptedOrShortFrameGivesNull()
        {
            var frame = DataPack.Packaging(1, new List<object> { "abc" })[0].Bytes.ToArray();
            // Changing one byte must make FromBytes reject the frame; six bytes are too few to
            // parse.
            frame[6] ^= 0x5A;
            Assert.Null(DataPack.FromBytes(frame));
            Assert.Null(DataPack.FromBytes(new byte[6]));
        }
    }
}
