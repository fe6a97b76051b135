// Replacement of Gemstone.COMTRADE.Parser (package Gemstone.COMTRADE is not served here): reads the
// samples of a COMTRADE record, a .dat or the DAT section of a .cff, in ASCII, BINARY, BINARY32 or
// FLOAT32 form, with only the members that the viewer calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Gemstone.IO.StreamExtensions;

namespace Gemstone.COMTRADE
{
    public class Parser
    {
        private Stream m_stream;
        private bool m_dataFound;
        // Bytes of the data left to read: a .cff gives the size of its binary section.
        private long m_remaining;

        public string FileName { get; set; }

        public Schema Schema { get; set; }

        /// <summary>
        /// The current sample: the analog values scaled, then each digital channel as 0 or 1.
        /// </summary>
        public double[] Values { get; private set; }

        public void OpenFiles()
        {
            m_stream = File.OpenRead(FileName);
            m_dataFound = false;
        }

        public void CloseFiles()
        {
            m_stream?.Dispose();
            m_stream = null;
        }

        public bool ReadNext()
        {
            if (!m_dataFound)
            {
                FindData();
                m_dataFound = true;
            }
            Values = new double[Schema.AnalogChannels.Length + Schema.DigitalChannels.Length];
            return Schema.FileType == FileType.Ascii ? ReadAscii() : ReadBinary();
        }

        // A .cff starts with a section header; its data follows the DAT one. A .dat is data from the start.
        private void FindData()
        {
            m_remaining = long.MaxValue;
            string line = ReadLine();
            if (line is null || !line.StartsWith(Schema.SectionHeader))
            {
                m_stream.Position = 0;
                return;
            }
            while (!(line is null) && !(line.StartsWith(Schema.SectionHeader) && line.Contains("DAT")))
                line = ReadLine();
            if (line is null)
                throw new InvalidDataException("В файле нет раздела DAT");
            if (line.Contains("BINARY"))
                m_remaining = long.Parse(line.Substring(line.LastIndexOf(':') + 1).Trim(' ', '-'), CultureInfo.InvariantCulture);
        }

        private string ReadLine()
        {
            List<byte> bytes = new List<byte>();
            int value;
            while ((value = m_stream.ReadByte()) != -1 && value != '\n')
                bytes.Add((byte)value);
            if (value == -1 && bytes.Count == 0)
                return null;
            return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
        }

        // A line is: sample number, timestamp, the analog values, then the digital ones.
        private bool ReadAscii()
        {
            string line = ReadLine();
            if (string.IsNullOrWhiteSpace(line))
                return false;
            string[] fields = line.Split(',');
            int analogs = Schema.AnalogChannels.Length;
            if (fields.Length < 2 + Values.Length)
                throw new InvalidDataException($"В строке данных {fields[0]} меньше значений, чем каналов");
            for (int i = 0; i < Values.Length; i++)
            {
                double value = double.Parse(fields[2 + i], NumberStyles.Float, CultureInfo.InvariantCulture);
                Values[i] = i < analogs ? Scale(i, value) : (value != 0 ? 1 : 0);
            }
            return true;
        }

        // A record is: sample number and timestamp (two UInt32), the analog values, then the digital
        // channels in 16-bit status words, lowest bit first; all little-endian.
        private bool ReadBinary()
        {
            int analogs = Schema.AnalogChannels.Length;
            int digitals = Schema.DigitalChannels.Length;
            int analogSize = Schema.FileType == FileType.Binary ? 2 : 4;
            int size = 8 + analogs * analogSize + (digitals + 15) / 16 * 2;
            byte[] record = new byte[size];
            if (m_remaining < size || m_stream.ReadAll(record, 0, size) < size)
                return false;
            m_remaining -= size;
            for (int i = 0; i < analogs; i++)
            {
                int offset = 8 + i * analogSize;
                double value = Schema.FileType switch
                {
                    FileType.Binary => BitConverter.ToInt16(record, offset),
                    FileType.Binary32 => BitConverter.ToInt32(record, offset),
                    _ => BitConverter.ToSingle(record, offset)
                };
                Values[i] = Scale(i, value);
            }
            for (int i = 0; i < digitals; i++)
            {
                ushort word = BitConverter.ToUInt16(record, 8 + analogs * analogSize + i / 16 * 2);
                Values[analogs + i] = (word >> (i % 16)) & 1;
            }
            return true;
        }

        private double Scale(int channel, double value) =>
            Schema.AnalogChannels[channel].Multiplier * value + Schema.AnalogChannels[channel].Adder;
    }
}
