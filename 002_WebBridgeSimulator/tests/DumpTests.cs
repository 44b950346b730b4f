using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WeatherCenterProtocolData;
using Xunit;

namespace service_rev2.Tests
{
    /// <summary>
    /// The service's data dump parser, fed as usbSupport.usbFiles.belvonoUSB.readData feeds it, and
    /// written as the dump pipe writes it.
    /// </summary>
    public class DumpTests
    {
        private static byte[] Frame(byte group, byte packets, params byte[] data)
        {
            return new byte[] { 0xAA, 0x55, group, 0, 0, 0, packets, 0 }.Concat(data).ToArray();
        }

        private static byte[] Bytes(int count, int first)
        {
            return Enumerable.Range(first, count).Select(b => (byte)b).ToArray();
        }

        [Fact]
        public void UpdateTakesStrayBytesOverlongChunksAndUnknownGroups()
        {
            WeatherCenterDataDump dump = new WeatherCenterDataDump();
            // Group 1 ends in its own frame; a following message with no preamble is used up, not spun on.
            Assert.Equal(0, dump.update(Frame(1, 1, Bytes(8, 0x11))));
            Task<int> stray = Task.Run(() => dump.update(Bytes(3, 0x01)));
            Assert.True(stray.Wait(5000), "update did not return");
            // A group byte above 6 has no slot and is not kept.
            Assert.Equal(0, dump.update(Frame(9, 0)));
            // Group 2 expects 8 bytes and gets 16 with no preamble: it takes 8, the rest belong to no group.
            Assert.Equal(0, dump.update(Frame(2, 1)));
            Assert.Equal(0, dump.update(Bytes(16, 0x21)));
            // Group 6 followed by more bytes than it declares still ends the dump.
            Assert.Equal(1, dump.update(Frame(6, 0, Bytes(8, 0x61))));
            Assert.Equal(Bytes(8, 0x21), dump.dts[2].data);
        }

        [Fact]
        public void APartlyReceivedDumpWithoutGroup5IsWrittenWholeAndACutStreamIsNotDone()
        {
            WeatherCenterDataDump dump = new WeatherCenterDataDump();
            // Group 4 gets 8 of its 32 bytes, group 5 never comes, then group 6 ends the dump.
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
            // Cut inside group 4's bytes.
            Assert.False(WeatherCenterDataDump.readStream(new MemoryStream(written, 0, 48)).Done);
        }
    }
}
