using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using SystemDefs;
using WeatherCenterApp.weatherStream;
using WeatherCenterProtocolData;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SystemDefs.Tests
{
    public class LibraryTests
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The device stand-in's data dump: four 32-byte chunks.
        /// </summary>
        private static byte[][] DumpChunks()
        {
            return File.ReadAllLines(Path.Combine(Bin, "device", "report3.txt"))
                .Select(line => line.Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray()).ToArray();
        }

        [Fact]
        public void AppStateIsCreatedWithDefaultsThenRestored()
        {
            File.Delete(Path.Combine(Bin, "AppStates.xml"));
            WeatherServiceState created = new WeatherServiceState(WeatherCenterDefs.WeatherCenterModes.Mode3);
            Assert.Equal(WeatherCenterDefs.WeatherCenterModes.Mode3, created.commandedMode);
            Assert.True(created.mph);
            Assert.False(created.kph || created.knots || created.useMetric || created.sendWebPortal);

            created.MacAddress = "00-11-22-33-44-55";
            created.knots = true;
            created.sendThirdParty = true;
            WeatherServiceState.Serialize(created);
            WeatherServiceState restored = new WeatherServiceState(WeatherCenterDefs.WeatherCenterModes.Mode1);
            Assert.Equal(WeatherCenterDefs.WeatherCenterModes.Mode3, restored.commandedMode);
            Assert.Equal("00-11-22-33-44-55", restored.MacAddress);
            Assert.True(restored.knots && restored.sendThirdParty && restored.mph);
        }

        [Fact]
        public void UpdateParsesGroupsSplitAcrossChunksAndSkipsA55DataByte()
        {
            WeatherCenterDataDump dump = new WeatherCenterDataDump();
            // Group 4 ends in the third chunk, after a 0x55 data byte; group 5 ends in the fourth.
            Assert.Equal(new[] { 0, 0, 0, 1 }, DumpChunks().Select(chunk => dump.update(chunk)));
            Assert.Equal(new[] { 8, 8, 8, 32, 24, 0 }, dump.dts.Skip(1).Select(g => g.count));
            Assert.Equal(0x55, dump.dts[4].data[20]);
            Assert.Equal(0x61, dump.dts[5].data[0]);
            Assert.Equal(2, new WeatherCenterDataDump().update(new byte[] { 0x55, 0xAA, 0x01 }));
        }

        [Fact]
        public void DumpWrittenToAStreamIsReadBack()
        {
            WeatherCenterDataDump dump = new WeatherCenterDataDump();
            foreach (byte[] chunk in DumpChunks())
            {
                dump.update(chunk);
            }
            MemoryStream stream = new MemoryStream();
            dump.writeStream(stream);
            WeatherCenterDataDump read = WeatherCenterDataDump.readStream(new MemoryStream(stream.ToArray()));
            for (int group = 1; group < WeatherCenterDataDump.DATA_GROUPS_PER_DUMP; ++group)
            {
                Assert.Equal(group, read.dts[group].GroupNumber);
                Assert.Equal(dump.dts[group].data.Take(dump.dts[group].count), read.dts[group].data);
            }
            Assert.True(read.Done);
        }

        [Fact]
        public void NotifyStreamReturnsAfterTheServerWrites()
        {
            string pipe = "SystemDefsTestNotifyPipe";
            Task server = Task.Run(() =>
            {
                using (NamedPipeServerStream stream = new NamedPipeServerStream(pipe, PipeDirection.Out))
                {
                    stream.WaitForConnection();
                    new StreamString(stream).WriteString("&mt=5inOne");
                }
            });
            Task client = Task.Run(() => new applicationNotifyStream(pipe).streaming());
            Assert.True(client.Wait(10000));
            Assert.True(server.IsCompleted || server.Wait(1000));
        }
    }
}
