using System;
using System.Linq;
using System.IO;
using WCSMonitor;


namespace WeatherCenterProtocolData
{
    /// <summary>
    /// Values are the group numbers sent in the header and index WeatherCenterDataDump.dts, so only
    /// 0 to 6 have a slot.
    /// </summary>
    public enum WCProtocolDataGroups
    {   unInitailized = 0,
        maxMinDay = 1,
        maxMinHistory = 2,
        timeLastRecord = 3,
        intervalData = 4,
        CurrenetTime = 5,
        currentRecord = 6,
        AllRecordsComplete = 7,
        invalid= 0xFF
    };
    /// <summary>
    /// Collects the data groups of one dump, arriving in chunks of any size, into dts by group
    /// number.
    /// </summary>
    public class WeatherCenterDataDump 
    {
        /// <summary>
        /// Defines constants used in this data class
        /// </summary>
        public static int GROUP_NUM_OFFSET = 2;
        /// <summary>
        /// Header layout from the preamble's first byte: 0xAA 0x55 at 0 and 1, group number at 2,
        /// packet count high and low bytes at 5 and 6, 8 bytes in all; data follows in 8-byte
        /// packets.
        /// </summary>
        public static int PACK_COUNT_H = 5;
        public static int PACK_COUNT_L = 6;
        public static int packetSize = 8;
        public static int preambleSize = 8;
        public const int msgSize = 32;
        public const byte Byte0 = 0xAA;
        public const byte Byte1 = 0x55;
        public const int maxDT4Size = 2024;
        /// <summary>
        /// Slots 0 to 6; readStream and writeStream use only 1 to 6, currentRecord being the last.
        /// </summary>
        public const int DATA_GROUPS_PER_DUMP = 7;

        private bool done;
        public DataGroup[] dts;
        public DataGroup dg;

       public bool Done
        {
            get { return done; }
            private set { done = value; }
        }
        public WeatherCenterDataDump()
        {
            dts = new DataGroup[DATA_GROUPS_PER_DUMP];
        }


        /// <summary>
        /// Builds a group from msg and leaves msg starting at the next preamble, or null once used
        /// up.
        /// </summary>
        internal DataGroup getDataGroup(ref byte[] msg)
        {
            DataGroup dg = new DataGroup(ref msg);
            //a group above currentRecord, or an invalid one, has no slot and is not kept
            if (dg.GroupNumber < dts.Length)
            {
                dts[dg.GroupNumber] = dg;
            }
            if (dg.GroupNumber == (byte)WeatherCenterProtocolData.WCProtocolDataGroups.currentRecord)
            {
                //this group completes the dump
                Done = true;
            }
            return dg;
        }

        /// <summary>
        /// Look for the first preamble and start a datagroup from there ignore any remaining bytes not associated with a preamble
        /// When we find a preamble additional bytes then create the DataGroup object will start storing hte data here
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public int update(byte[] msg)
        {
            //needs to work on a stream of data;

            if (this.dg == null)         // need a new DataGroup;
            {
                // With no group open, everything before the first preamble is discarded; a chunk
                // with none returns 2 and is dropped whole. msg must not be null.
                bool found = findPreamble(ref msg);
                if (!found)
                {
                    //There were no preambles found so break and quit;
                    return 2;
                }
                //Have data, good read and preamble so make a new data group and also load it with any remaining data;

                dg = getDataGroup(ref msg);
                // Each pass takes one group off the front of msg; dg ends as the last one, which
                // may still await packets.
                while (msg != null)
                {
                    dg = getDataGroup(ref msg);
                }
            }
            else
            {
                //If we are here the dataGroup is not NULL but is not complete and Data is not NULL;                
                bool done = dg.update(ref msg);
                if (done == false && msg == null)
                {
                    //Have to wait for more data to come in
                    return 0;
                }

                if (done == false && msg != null)
                {
                    //Found a preamble in the middle of a datagroup,
                    //calculate the remaining bytes for the serial msg pull out 

                    //Have data good read and preamble so make a new data group and also load it with any remaining data;

                    dg = getDataGroup(ref msg);
                    while (msg != null)
                    {
                        dg = getDataGroup(ref msg);
                    }
                }
                else
                {
                    //Data group is done and there is no more Data
                    if (done) { dg = null; }
                }

            }
            // 1 once currentRecord has arrived, on this or any earlier call; 0 means more data is
            // wanted.
            if (Done)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// this will take a message and look for the preamble
        /// if it finds it then it will slice the buffer to return the count of bytes including the
        ///preamble
        /// if it fails to find a preamble it will return false and the message buffer will be Null
        /// </summary>
        public static bool findPreamble(ref byte[]msg)
        {
            int start = findStartPreamble(msg);
            if (start < 0)
            {
                //found no preamble or error
                return false;
            }
            //start is the index of the preamble, h0 should be at index 0 of the returned message
            Array.Reverse(msg);
            // Reversing, resizing and reversing back keeps the last Length - start bytes: a
            // 20-byte chunk with the preamble at 5 becomes 15 bytes starting 0xAA 0x55.
            Array.Resize<byte>(ref msg, msg.Length - start);
            Array.Reverse(msg);
            //msg should be all data on return;
            return true;
        }
       /// <summary>
       /// Returns -1 when there is no preamble; in AA 00 AA 55 it is found at 2.
       /// </summary>
       public static int findStartPreamble(byte[] msg)
        {
            //the preamble is the first Byte0 directly followed by Byte1, a lone Byte0 or Byte1 in the data is skipped
            int start = Array.IndexOf(msg, Byte0);
            while (start >= 0)
            {
                int end = Array.IndexOf(msg, Byte1, start + 1);
                if (start+1 == end)
                    return start;
                start = Array.IndexOf(msg, Byte0, start + 1);
            }
            return -1;            
        }

      
       /// <summary>
       /// Reads groups 1 to 6 in order, in writeStream's format. Disposing the reader closes
       /// instream. If any group fails, the reason is logged and the groups read so far are
       /// returned with Done false.
       /// </summary>
       public static WeatherCenterDataDump readStream(Stream instream)
        {
            WeatherCenterDataDump dump = new WeatherCenterDataDump();
            try
            {
                using (BinaryReader br = new BinaryReader(instream))
                {
                    for (int i = (int)WCProtocolDataGroups.maxMinDay; i < WeatherCenterDataDump.DATA_GROUPS_PER_DUMP; ++i)
                    {
                        DataGroup bdg = DataGroup.readStream(br);
                        dump.dts[i] = bdg;
                    }
                    dump.done = true;
                }//using
            }
            catch (Exception ex)
            {
                EventMon.LogWarning("Server error on reading weather center data dump" + ex.Message);
            }
            return dump;

        }
        /// <summary>
        /// Each group goes out as its number byte, count as a four-byte little-endian Int32, then
        /// count data bytes. Disposing the writer closes onstream.
        /// </summary>
        public void writeStream(Stream onstream)
        {
            using (BinaryWriter bw = new BinaryWriter(onstream))
            {
                for (int i = (int)WCProtocolDataGroups.maxMinDay; i < WeatherCenterDataDump.DATA_GROUPS_PER_DUMP; ++i)
                {
                    //a group that never came goes out empty, as unInitailized
                    (dts[i] ?? new DataGroup()).writeStream(bw);
                }
            }//using
        }/////writeStream
    }

    public class DataGroup
    {
        // everything needed to store a data group, a data group consists of a bytestream in which some of it is preamble, and
        // contains info about logger number, number of packets plus pakcet by packet data
        public ushort packetCount;

        ////  the numbackets is (latched * 256) + latchByte, latch bytes in the reply are 5 and 6

        private byte groupNumber;   //key
        /// <summary>
        /// Sized packetCount * 8 at construction; count says how much of it has arrived and never
        /// exceeds its length.
        /// </summary>
        public byte[] data;     //multiply by 8 to get length in bytes  
        public int count; //number of bytes to the data.
        public byte GroupNumber
        {
            get
            {
                return groupNumber;
            }
            set
            {
                this.groupNumber = value;
            }
        }

        public static DataGroup readStream(BinaryReader br)
        {
            DataGroup dg = new DataGroup();
            try
            {
                dg.GroupNumber = br.ReadByte();
                dg.count = br.ReadInt32();
                if (dg.count < 0)
                {
                    throw new InvalidDataException("Invalid data group length " + dg.count);
                }
                using (MemoryStream ms = new MemoryStream())
                {
                    // Read in 4 KB pieces rather than allocating count bytes at once, so a
                    // corrupt, huge count fails at end of stream instead of being allocated up
                    // front.
                    byte[] chunk = new byte[4096];
                    int remaining = dg.count;
                    while (remaining > 0)
                    {
                        int n = br.Read(chunk, 0, Math.Min(chunk.Length, remaining));
                        if (n <= 0)
                        {
                            throw new EndOfStreamException();
                        }
                        ms.Write(chunk, 0, n);
                        remaining -= n;
                    }
                    dg.data = ms.ToArray();
                }
            }
            catch (Exception ex)
            {
                EventMon.LogWarning(ex.Message);
                //a group cut short ends the dump's read, so the dump is not taken as done
                throw;
            }
            return dg;
        }

        public void writeStream(BinaryWriter bw)
        {
            //write the group num;
            bw.Write(this.GroupNumber);
            //write the num bytes to send
            bw.Write(this.count);
            // Only the bytes received are written, not the unfilled tail of data.
            foreach (byte b in this.data.Take(this.count))
            {
                bw.Write(b);
            }
        }///writeStream

        /// <summary>
        /// An empty group 0, written as a zero byte followed by a zero count.
        /// </summary>
        public DataGroup()
        {
            this.count = 0;
            this.groupNumber = 0;
            this.packetCount = 0;
            this.data = new byte[0];
        }
        /// <summary>
        /// Expects a message containing a preamble, finds the start index of the preamlbe uses that and creates this data group object from the message
        /// called immediately upon returning fromthe serial port
        /// the message should contain a preamble with data or dat ormore bytes or it wouldn't be here
        /// </summary>
        /// <param name="msg"></param>
        public DataGroup(ref byte[] msg)
        {
            // msg must hold at least 7 bytes from the preamble on, or reading the header throws
            // IndexOutOfRangeException.
            int start = WeatherCenterDataDump.findStartPreamble(msg);
            if (start < 0)
            {
                //no preamble, so the message holds no group; it is used up
                msg = null;
                return;
            }
            this.groupNumber = msg[start + WeatherCenterDataDump.GROUP_NUM_OFFSET];
            ushort countHigh = (ushort)(msg[start + WeatherCenterDataDump.PACK_COUNT_H] << 8);
            ushort countLow = (msg[start + WeatherCenterDataDump.PACK_COUNT_L]);

            // High byte 0x01 and low byte 0x2C give 300 packets, 2400 data bytes.
            this.packetCount = (ushort)(countHigh + countLow);
            switch (groupNumber)
            {
                case (int)WCProtocolDataGroups.intervalData:
                    // Interval data counts four packets per unit: 300 becomes 1200. Above 16383
                    // the product wraps when cast back to ushort.
                    packetCount = (ushort)(4 * packetCount);
                    break;
                case (int)WCProtocolDataGroups.currentRecord:
                    // The current record carries no packets, so its header alone completes it.
                    packetCount = 0;
                    break;
                default:break;
            }

            this.data = new byte[this.packetCount * WeatherCenterDataDump.packetSize];

            //this could be only have the preamble in the message then there are no other bytes
            //if there are bytes
            int extra = msg.Length - start - WeatherCenterDataDump.preambleSize;   //the header so far
            if (extra > 0)
            {
                // Keeps only those trailing bytes, so msg now starts at the first data byte.
                Array.Reverse(msg);
                Array.Resize<byte>(ref msg, extra);
                Array.Reverse(msg);
                start = WeatherCenterDataDump.findStartPreamble(msg);
                if (start < 0)
                {
                    //load all the bytes the group expects and return;
                    this.count = Math.Min(extra, this.data.Length);
                    Array.Copy(msg, 0, this.data, 0, this.count);
                    // From here packetCount means packets still expected, not the total.
                    this.packetCount = packetsLeft();
                    msg = null;
                    return;

                }
                //else found another preamble in the middle, only save the bytes until you find it;
                this.count = Math.Min(start, this.data.Length);
                Array.Copy(msg, 0, this.data, 0, this.count);
                this.packetCount = packetsLeft();
                Array.Reverse(msg);
                // msg now starts at the next preamble, for the caller to build the next group
                // from.
                Array.Resize<byte>(ref msg, msg.Length - start);
                Array.Reverse(msg);
                return; // current msg is a partial completion of the data group
            }
            //End of the data found ( msg was only the header),  entire message processed so set msg to null
            msg = null;
            return;
        }///constructor

        public bool update(ref byte[] msg)
        {
            // msg is left untouched, so the caller treats it as the start of a new group.
            if (this.packetCount == 0) { return false; }      // already done here  shouldn't get here!

            int start = WeatherCenterDataDump.findStartPreamble(msg);
            if (start < 0)
            {
                //no preamble found or msg is empty, so add all the bytes to the end of the data array and return false;
                //more bytes than the group expects fill it, the bytes beyond belong to no group
                int ctoEnd = Math.Min(msg.Length, this.data.Length - this.count);
                Array.Copy(msg, 0, this.data, this.count, ctoEnd);
                this.count += ctoEnd;
                this.packetCount = packetsLeft();
                msg = null;
                if (this.packetCount == 0) { return true; }   //the group is full
                return false;  // data not done but message is gone
            }//else found another preamble in the middle, only save the bytes until you find it;
            else
            {
                int length = Math.Min(start, this.data.Length - this.count);
                Array.Copy(msg, 0, this.data, this.count, length);
                this.count += length;
                this.packetCount = packetsLeft();
                Array.Reverse(msg);
                Array.Resize<byte>(ref msg, msg.Length - start);
                Array.Reverse(msg);
                return false; // if found preamble then cannot be done
            }
        }

        /// <summary>
        /// the packets still expected, a partly received one included
        /// </summary>
        private ushort packetsLeft()
        {
            // Ceiling of missing bytes over 8: 24 expected and 10 received give (14 + 7) / 8 = 2.
            return (ushort)((this.data.Length - this.count + WeatherCenterDataDump.packetSize - 1) / WeatherCenterDataDump.packetSize);
        }
    }////class DataGroup

    /// <summary>
    /// Conversion class for decoding weather data
    /// </summary>
    class ccalc
    {

        /// <summary>
        /// Raw tenths offset by 1480, printed directly by temperatureF: 2200 gives 72.0 °F, 22.22
        /// °C.
        /// </summary>
        public static double convertT(int i)
        {
            return (i - 1480) / 10.0;
        }
        public static double convertWS(int i)
        {
            // Raw sixteenths, printed directly by ws_kph: 160 gives 10.00 km/h, 6.21 mph.
            return i / 16.0;
        }
        public static double convertRF(int i)
        {
            // Hundredths of an inch: 125 gives 1.25 in, 31.75 mm.
            return i * RFtoInches;
        }
        public static double ftoc(double f)
        {
            return ((f - 32.0) * 5.0 / 9.0);
        }
        /// <summary>
        /// Indexed by the raw direction value, which does not run clockwise; north is 360.0, not 0.
        /// A value above 15 throws IndexOutOfRangeException.
        /// </summary>
        public static double[] directions = { 315.0, 247.5, 292.5, 270.0, 337.5, 225.0, 360.0, 202.5, 67.5, 135.0, 90.0, 112.5, 45.0, 157.5, 22.5, 180.0 };

        public static string temperatureF(int t)
        {
            return (ccalc.convertT(t)).ToString("F2",
                                                System.Globalization.CultureInfo.InvariantCulture);
        }
        public static string temperatureC(int t)
        {
            return (ccalc.ftoc(ccalc.convertT(t))).ToString("F2",
                    System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string ws_kph(int ws)
        {
            // "F" with the invariant culture prints two decimals.
            return (ccalc.convertWS(ws)).ToString("F",
                System.Globalization.CultureInfo.InvariantCulture);
        }


        public static string ws_mph(int ws)
        {
            return (KMToMiles * ccalc.convertWS(ws)).ToString("F",
                System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string ws_knots(int ws)
        {
            return (KMtoKnots * ccalc.convertWS(ws)).ToString("F",
                System.Globalization.CultureInfo.InvariantCulture);
        }
        public static string rf_inches(int rf)
        {
            return ccalc.convertRF(rf).ToString("F",
                System.Globalization.CultureInfo.InvariantCulture);
        }
        public static string rf_mm(int rf)
        {
            return (ccalc.convertRF(rf) * RFInchesToMM).ToString("F",
                System.Globalization.CultureInfo.InvariantCulture);
        }
        public static string rf_cm(int rf)
        {
            return (ccalc.convertRF(rf) * RFInchesToCM).ToString("F",
                System.Globalization.CultureInfo.InvariantCulture);
        }
        public static string hpa_inches(int p)
        {
            // 1013 hPa gives 29.91 inHg.
            return ((HpaToInchesHG * p)).ToString("F",
                System.Globalization.CultureInfo.InvariantCulture);
        }
        public static string windir(byte d)
        {
            return (directions[d].ToString("F1",
                System.Globalization.CultureInfo.InvariantCulture));
        }
        public static string TwoDigits = "{0,F2}";
        public static double KMToMiles = 0.6213711;
        public static double KMtoKnots = 0.539956;
        public static double RFtoInches = 0.01;
        public static double RFInchesToMM = 25.4;
        public static double RFInchesToCM = 2.54;
        public static double HpaToInchesHG = 0.029528;


    }
}
