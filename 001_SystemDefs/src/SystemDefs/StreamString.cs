using System;
using System.Text;
using System.IO.Pipes;
using System.IO;

namespace SystemDefs
{
    /// <summary>
    /// Convenience class for send and receiving string streams
    /// </summary>
    public class StreamString
    {
        private Stream ioStream;
        private UnicodeEncoding streamEncoding;

        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
            streamEncoding = new UnicodeEncoding();
        }

        /// <summary>
        /// A frame is a two-byte big-endian length followed by that many bytes of UTF-16LE text; a
        /// length of 300 arrives as 0x01, 0x2C. A zero length gives an empty string.
        /// </summary>
        public string ReadString()
        {
            int len = 0;
            //exceed to get bytes
            len = ioStream.ReadByte() * 256;
            //exceed to get bytes
            len += ioStream.ReadByte();
            //a negative length means the stream ended
            if (len < 0)
            {
                throw new EndOfStreamException();
            }
            //numb bytes availbale shopild be lem
            byte[] inBuffer = new byte[len];
            //a read may return fewer bytes than asked for, so read until all len have come
            int read = 0;
            while (read < len)
            {
                int n = ioStream.Read(inBuffer, read, len - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return streamEncoding.GetString(inBuffer);
        }

        public int WriteString(string outString)
        {
            byte[] outBuffer = streamEncoding.GetBytes(outString);
            int len = outBuffer.Length;
            // The prefix holds at most 65535, so longer text is cut to its first 65534 bytes
            // (32767 characters) and the rest is never sent.
            if (len > UInt16.MaxValue)
            {
                //an even count, so no character is cut in half
                len = UInt16.MaxValue - 1;
            }
            ioStream.WriteByte((byte)(len / 256));
            ioStream.WriteByte((byte)(len & 255));
            ioStream.Write(outBuffer, 0, len);
            ioStream.Flush();

            // Bytes written, counting the two-byte prefix.
            return len + 2;
        }
    }
}
