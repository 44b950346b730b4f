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

            // A state file that can't be read is made anew from the mode asked for.
            File.WriteAllText(Path.Combine(Bin, "AppStates.xml"), "not xml");
            Assert.Equal(WeatherCenterDefs.WeatherCenterModes.Mode4, new WeatherServiceState(WeatherCenterDefs.WeatherCenterModes.Mode4).commandedMode);
            Assert.Equal(WeatherCenterDefs.WeatherCenterModes.Mode4, new WeatherServiceState(WeatherCenterDefs.WeatherCenterModes.Mode1).commandedMode);
        }

        /// <summary>
        /// A group's frame: the preamble, its group number and packet count, then its bytes.
        /// </summary>
        private static byte[] Frame(byte group, byte packets, params byte[] data)
        {
            return new byte[] { 0xAA, 0x55, group, 0, 0, 0, packets, 0 }.Concat(data).ToArray();
        }

        private static byte[] Bytes(int count, int first)
        {
            return Enumerable.Range(first, count).Select(b => (byte)b).ToArray();
        }

        [Fact]
        public void UpdateTakesStrayBytesOddReadsOverlongChunksAndUnknownGroups()
        {
            WeatherCenterDataDump dump = new WeatherCenterDataDump();
            // maxMinDay ends in its own frame; a following read with no preamble is used up, not spun on.
            Assert.Equal(0, dump.update(Frame(1, 1, Bytes(8, 0x11))));
            Task<int> stray = Task.Run(() => dump.update(Bytes(3, 0x01)));
            Assert.True(stray.Wait(5000), "update did not return");
            Assert.Equal(0, stray.Result);
            // AllRecordsComplete, group 7, has no slot and is not kept.
            Assert.Equal(0, dump.update(Frame(7, 0)));
            // maxMinHistory expects 16 bytes: reads of 5, 5 and 7 fill it, and the last byte belongs to no group.
            Assert.Equal(0, dump.update(Frame(2, 2)));
            Assert.Equal(new[] { 0, 0, 0 }, new[] { Bytes(5, 0x21), Bytes(5, 0x26), Bytes(7, 0x2B) }.Select(dump.update));
            // timeLastRecord expects 24 bytes: two reads of 12 end it, so 8 more bytes start no group.
            Assert.Equal(0, dump.update(Frame(3, 3)));
            Assert.Equal(0, dump.update(Bytes(12, 0x31)));
            Assert.Equal(0, dump.update(Bytes(12, 0x3D)));
            Assert.Equal(2, dump.update(Bytes(8, 0x01)));
            // currentRecord declares no packets, so the bytes after it are not stored; it ends the dump.
            Assert.Equal(1, dump.update(Frame(6, 0, Bytes(8, 0x61))));
            Assert.Equal(Bytes(16, 0x21), dump.dts[2].data);
            Assert.Equal(Bytes(24, 0x31), dump.dts[3].data);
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
        public void APartlyReceivedDumpIsWrittenWholeAndACutStreamIsNotDone()
        {
            WeatherCenterDataDump dump = new WeatherCenterDataDump();
            // intervalData gets 8 of its 32 bytes, CurrenetTime never comes, then currentRecord ends the dump.
            dump.update(Frame(1, 1, Bytes(8, 0x11)).Concat(Frame(2, 1, Bytes(8, 0x21))).ToArray());
            dump.update(Frame(3, 1, Bytes(8, 0x31)).Concat(Frame(4, 1, Bytes(8, 0x41))).ToArray());
            Assert.Equal(1, dump.update(Frame(6, 0)));
            MemoryStream stream = new MemoryStream();
            dump.writeStream(stream);
            byte[] written = stream.ToArray();
            WeatherCenterDataDump read = WeatherCenterDataDump.readStream(new MemoryStream(written));
            Assert.True(read.Done);
            Assert.Equal(new[] { 1, 2, 3, 4, 0, 6 }, read.dts.Skip(1).Select(g => (int)g.GroupNumber));
            Assert.Equal(Bytes(8, 0x41), read.dts[4].data);
            // Cut inside intervalData's bytes.
            Assert.False(WeatherCenterDataDump.readStream(new MemoryStream(written, 0, 48)).Done);
        }

        /// <summary>
        /// A stream that hands out at most three bytes a read, as a pipe may.
        /// </summary>
        private sealed class TrickleStream : MemoryStream
        {
            public TrickleStream(byte[] bytes) : base(bytes) { }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return base.Read(buffer, offset, Math.Min(count, 3));
            }
        }

        [Fact]
        public void StreamStringReadsShortReadsWholeAndEndsAtTheEndOfTheStream()
        {
            MemoryStream written = new MemoryStream();
            new StreamString(written).WriteString("&mt=5inOne&windspeed=6");
            StreamString reader = new StreamString(new TrickleStream(written.ToArray()));
            Assert.Equal("&mt=5inOne&windspeed=6", reader.ReadString());
            Assert.Throws<EndOfStreamException>(() => reader.ReadString());
            Assert.Throws<EndOfStreamException>(() => new StreamString(new MemoryStream(written.ToArray(), 0, 10)).ReadString());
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
