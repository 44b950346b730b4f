// Stand-in for the weather center on USB and the Windows HID API, which this machine lacks.
// The device is found when the environment variable BELVONO_HID names a folder; reading feature
// report N gives the next line of reportN.txt in that folder (hex bytes, spaces between), and an
// empty report once its lines are used up.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace WindowsHid
{
    public class HidDevice
    {
        private readonly string folder;
        private readonly Dictionary<int, int> linesRead = new Dictionary<int, int>();

        private HidDevice(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// The attached device with these IDs, or null when there is none.
        /// </summary>
        public static HidDevice Open(int vendorId, int productId)
        {
            string folder = Environment.GetEnvironmentVariable("BELVONO_HID");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return null;
            }
            return new HidDevice(folder);
        }

        /// <summary>
        /// Reads one feature report; empty when the device has nothing more. Safe from several threads.
        /// </summary>
        public byte[] GetFeatureReport(int reportId)
        {
            lock (linesRead)
            {
                string path = Path.Combine(folder, "report" + reportId + ".txt");
                string[] lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
                int line;
                linesRead.TryGetValue(reportId, out line);
                if (line >= lines.Length)
                {
                    return new byte[0];
                }
                linesRead[reportId] = line + 1;
                string[] hex = lines[line].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                return Array.ConvertAll(hex, h => byte.Parse(h, NumberStyles.HexNumber));
            }
        }
    }
}
