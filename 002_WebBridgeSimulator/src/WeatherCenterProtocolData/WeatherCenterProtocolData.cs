using System;
using System.Linq;
using System.IO;
using System.IO.Pipes;
using usbSupport.usbFiles;
using WCSMonitor;

namespace WeatherCenterProtocolData
{
    public class WeatherCenterDataDump
    {

        /// <summary>
        /// Frames start with Byte0 then Byte1; the group number is 2 bytes after the preamble and
        /// the packet count is a big-endian value at offsets 5 and 6.
        /// </summary>
        public const int msgSize = 32;
        public const byte Byte0 = 0xAA;
        public const byte Byte1 = 0x55;
        public const int maxDT4Size = 2024;
        public const int DATA_GROUPS_PER_DUMP = 7;
        public static int GROUP_NUM_OFFSET = 2;
        public static int PACK_COUNT_H = 5;
        public static int PACK_COUNT_L = 6;
        public static int packetSize = 8;
        public static int preambleSize = 8;

        public DataGroup[] dts = new DataGroup[DATA_GROUPS_PER_DUMP];
        private bool done = false;
        public bool Done
        {
            get
            {
                return done;
            }
            private set
            {
                done = value;
            }
        }

        public DataGroup dg;

        internal DataGroup getDataGroup(ref byte[] msg)
        {
            DataGroup dg = new DataGroup(ref msg);

            // GroupNumber comes from device bytes; a frame with a group above 6 has no slot and is
            // not kept.
            if (dg.GroupNumber < dts.Length)
            {
                dts[dg.GroupNumber] = dg;
            }
            if ((byte)WCProtocolDataGroups.currentRecord == dg.GroupNumber)
            {
                Done = true;
            }
            return dg;
        }
        /// <summary>
        /// Returns 1 once group 6 has been seen, 0 when more data is needed, and 2 when no preamble
        /// was found in the first message.
        /// </summary>
        public int update(byte[] msg)
        {
            if (null == dg)
            {
                bool bFound = findPreamble(ref msg);
                if (bFound)
                {
                    dg = getDataGroup(ref msg);
                    while (msg != null)
                    {
                        dg = getDataGroup(ref msg);
                    }
                    if (Done)
                        return 1;
                    return 0;
                }
                else
                {
                    return 2;
                }
            }

            bool added = dg.update(ref msg);

            /*
             * 3 cases
             * !added && msg, means we're done with this data group, and the preamble was in this message so make a new data group and continue
             * !added, !msg, need more
             * added && !msg end of the message return
             * added - it's all been assigned need fall through to done
             */
            if (!added && msg == null)
            {
                return 0;
            }

            if (!added && (msg != null))
            {
                dg = getDataGroup(ref msg);
                while (msg != null)
                {
                    dg = getDataGroup(ref msg);
                }
                if (Done)
                    return 1;
                return 0;
            }

            if (added)
            {
                dg = null;
            }

			
            
            if (Done)
                return 1;
            return 0;

        }
        public static bool findPreamble(ref byte[] msg)
        {
            int ret = findStartPreamble(msg);
            if (ret < 0)
            {
                return false;
            }
            /* remove the bytes before the preamble */
            Array.Reverse(msg);
            Array.Resize(ref msg, (msg.Length - ret));  
            Array.Reverse(msg);

            return true;
        }
        public static int findStartPreamble(byte[] msg)
        {
            int ret;
            int ret1;

            // The preamble is the first 0xAA directly followed by 0x55; a lone 0xAA or 0x55 in the
            // data before it is skipped.
            ret = Array.IndexOf(msg, Byte0);
            while (ret >= 0)
            {
                ret1 = Array.IndexOf(msg, Byte1, ret + 1);
                if ((ret + 1) == ret1)
                {
                    return ret;
                }
                ret = Array.IndexOf(msg, Byte0, ret + 1);
            }
            return -1;
        }

        public static WeatherCenterDataDump readStream(Stream instream)
        {
            WeatherCenterDataDump wcdd = new WeatherCenterDataDump();

            try
            {
                using (BinaryReader br = new BinaryReader(instream))
                {

                    // Groups 1 to 6 are read in order, matching writeStream; group 0 stays null.
                    for (int itr = (int)WCProtocolDataGroups.maxMinDay; itr < DATA_GROUPS_PER_DUMP; ++itr)
                    {
                        DataGroup dg = DataGroup.readStream(br);
                        wcdd.dts[itr] = dg;
                    }
                    wcdd.done = true;
                }
            }
            catch(Exception e)
            { 
                EventMon.LogWarning("Server error on reading weather center data dump" + e.Message);
            }
            return wcdd;

        }
        public void writeStream(Stream onstream)
        {
            using (BinaryWriter bw = new BinaryWriter(onstream))
            {

                // Writes groups 1 to 6 in order; a group the device never sent goes out empty, as
                // group 0.
                for (int itr = (int)WCProtocolDataGroups.maxMinDay; itr < DATA_GROUPS_PER_DUMP; ++itr)
                {
                    (dts[itr] ?? new DataGroup()).writeStream(bw);
                }
             }
        }
    }
    /*  WeatherCenter Data dump consists of up to 7 groups
     *  0 - The first packet with the Belvono Logger
     *  1 - Indoor / Outdoor Temperature 
     *  2 - Rain Gauge
     *  3 - Anemometer
     *  4 - Pressure
     *  6 - End of Message
     * 1 - 4 are the groups of interest.  
     * Group 4 (pressure) is variable length
     * 
     */
    public class DataGroup
    {
        
        public ushort packetCount = 0;
        private byte groupNumber;
        public byte[] data = new byte[0];
        public int count = 0;

        public byte GroupNumber
        {
            get
            {
                return groupNumber;
            }
            set
            {
                groupNumber = value;
            }
        }
        public static DataGroup readStream(BinaryReader br)
        {
            DataGroup dg = new DataGroup();
            try
            {
                dg.GroupNumber = br.ReadByte();
                dg.count = br.ReadInt32();
                dg.data = new byte[dg.count];
                for (int itr = 0; itr < dg.count; ++itr)
                {
                    dg.data[itr] = br.ReadByte();
                }
            }
            catch (Exception e)
            {
                WCSMonitor.EventMon.LogWarning(e.Message);
                // A group cut short ends the dump's read, so the dump is not taken as done.
                throw;
            }
            return dg;
        }
        public void writeStream(BinaryWriter bw)
        {
            bw.Write(GroupNumber);
            bw.Write(count);

            foreach (byte b in data.Take(count))
            {
                bw.Write(b);
            }
        }

        public DataGroup()
        {
            count = 0;
            groupNumber = 0;
            packetCount = 0;
            data = new byte[0];
        }

        public DataGroup(ref byte[] msg)
        {
            int start = WeatherCenterDataDump.findStartPreamble(msg);
            if (start < 0)
            {
                // No preamble, so the message holds no group; it is used up.
                msg = null;
                return;
            }
            /* We have a preamble, followed by the groupNumber and the packet count */
            groupNumber = msg[start + WeatherCenterDataDump.GROUP_NUM_OFFSET];
            // Example: high byte 0x01 and low byte 0x02 give 258 packets.
            ushort countHigh = (ushort)(msg[start + WeatherCenterDataDump.PACK_COUNT_H] << 8);
            ushort countLow = msg[start + WeatherCenterDataDump.PACK_COUNT_L];
            packetCount = (ushort)(countHigh + countLow);

            if (groupNumber == (byte)WCProtocolDataGroups.intervalData)
            {
                // Pressure groups carry four times the stated count, so 10 becomes 40 packets, or
                // 320 bytes.
                packetCount *= 4;
            }

            if (groupNumber == (byte)WCProtocolDataGroups.currentRecord)
            {
                packetCount = 0;
            }

            // The buffer holds packetCount packets of 8 bytes each; bytes beyond that size are
            // dropped.
            data = new byte[packetCount * WeatherCenterDataDump.packetSize];

            /* remove the preamble bytes and count the rest if more then 0*/
            int shift = msg.Length - start - WeatherCenterDataDump.preambleSize;
            if (shift > 0)
            {
                Array.Reverse(msg);
                Array.Resize(ref msg, shift);   // remove the preamble
                Array.Reverse(msg);

                /*  and try to find the next preamble */
                start = WeatherCenterDataDump.findStartPreamble(msg);
                if (start < 0)
                {
                    /* didn't find it, maybe the next call to update we'll find the next preamble; so add the rest and return */
                    count = Math.Min(shift, data.Length);
                    Array.Copy(msg, 0, data, 0, count);
                    // packetCount now counts only the packets still expected.
                    packetCount = packetsLeft();

                    msg = null;
                    return;
                }
                /* else found the next start preamble, so copy in the rest (up to that preamble) return ptr to that preamble, tell me whether we found one */
                count = Math.Min(start, data.Length);
                Array.Copy(msg, 0, data, 0, count);
                packetCount = packetsLeft();
                Array.Reverse(msg);
                Array.Resize(ref msg, (msg.Length - start));   // remove the bytes before the preamble
                Array.Reverse(msg);
            }
            else
            {
                msg = null;
            }
        }

        public bool update(ref byte[] msg)
        {
            // Returns false when no packets remain, so the caller treats the message as the start
            // of a new group.
            if (0 == packetCount)
            {
                return false;
            }

            int index;

            /* this is a new message packet ...look for a new preamble */
            index = WeatherCenterDataDump.findStartPreamble(msg);

            /* no preamble so add the whole and return */
            if (index < 0)
            {
                // A message holding more bytes than remain fills the group, and the bytes beyond
                // it, which belong to no group, are dropped.
                int length = Math.Min(msg.Length, data.Length - count);
                Array.Copy(msg, 0, data, count, length);
                count += length;

                packetCount = packetsLeft();
                msg = null;
                if (0 == packetCount)
                {
                    return true;
                }


                return false;
            }
            else
            {

                /* copy in the stuff up to the preamble */
                int length = Math.Min(index, data.Length - count);
                Array.Copy(msg, 0, data, count, length);
                count += length;


                packetCount = packetsLeft();
                Array.Reverse(msg);
                Array.Resize(ref msg, (msg.Length - index));   // remove the bytes before the preamble
                Array.Reverse(msg);

                return false;
            }
        }

        /// <summary>
        /// The packets still expected, a partly received one included.
        /// </summary>
        private ushort packetsLeft()
        {
            return (ushort)((data.Length - count + WeatherCenterDataDump.packetSize - 1) / WeatherCenterDataDump.packetSize);
        }
    }


}
