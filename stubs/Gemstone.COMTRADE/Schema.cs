// Replacement of Gemstone.COMTRADE.Schema (package Gemstone.COMTRADE is not served here): reads the
// configuration of a COMTRADE record (IEEE C37.111-1991, -1999, -2013), a .cfg or the CFG section
// of a .cff, with only the members that the viewer calls.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Gemstone.COMTRADE
{
    public enum FileType { Ascii, Binary, Binary32, Float32 }

    public class AnalogChannel
    {
        public string Name { get; set; }
        public string Units { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        // a and b of the standard: a value is Multiplier * x + Adder.
        public double Multiplier { get; set; }
        public double Adder { get; set; }
    }

    public class DigitalChannel
    {
        public string Name { get; set; }
    }

    public class SampleRate
    {
        public double Rate { get; set; }
        public long EndSample { get; set; }
    }

    public class Schema
    {
        internal const string SectionHeader = "--- file type:";

        public string StationName { get; }
        public string DeviceID { get; }
        public int Version { get; }
        public int TotalAnalogChannels { get; }
        public AnalogChannel[] AnalogChannels { get; }
        public DigitalChannel[] DigitalChannels { get; }
        public double NominalFrequency { get; }
        /// <summary>
        /// Null when the configuration gives no sample rate (nrates is 0).
        /// </summary>
        public SampleRate[] SampleRates { get; }
        public long TotalSamples { get; }
        public DateTime StartTime { get; }
        public DateTime TriggerTime { get; }
        public FileType FileType { get; }

        public Schema(string fileName, bool useRelaxedValidation)
        {
            // A .cff starts with the CFG section's header, and its configuration ends at the next one.
            string[] lines = File.ReadLines(fileName, Encoding.UTF8)
                .SkipWhile(line => line.StartsWith(SectionHeader))
                .TakeWhile(line => !line.StartsWith(SectionHeader))
                .ToArray();
            int row = 0;

            string field(int index)
            {
                string[] fields = row < lines.Length ? lines[row].Split(',') : Array.Empty<string>();
                if (index >= fields.Length)
                    throw new InvalidDataException($"Файл конфигурации: нет поля {index + 1} в строке {row + 1}");
                return fields[index].Trim();
            }

            double number(int index, string text = null)
            {
                text ??= field(index);
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    throw new InvalidDataException($"Файл конфигурации: поле {index + 1} в строке {row + 1} не число: '{text}'");
                return value;
            }

            DateTime timestamp()
            {
                try
                {
                    DateTime date = DateTime.ParseExact(field(0), Version == 1991 ? "M/d/yy" : "d/M/yyyy", CultureInfo.InvariantCulture);
                    string[] time = field(1).Split(':');
                    double seconds = double.Parse(time[2], CultureInfo.InvariantCulture);
                    return date.AddHours(int.Parse(time[0])).AddMinutes(int.Parse(time[1]))
                        .AddTicks((long)Math.Round(seconds * TimeSpan.TicksPerSecond));
                }
                catch (Exception ex) when (!(ex is InvalidDataException))
                {
                    if (useRelaxedValidation)
                        return default;
                    throw new InvalidDataException($"Файл конфигурации: неверная метка времени в строке {row + 1}", ex);
                }
            }

            StationName = field(0);
            DeviceID = field(1);
            Version = lines[0].Split(',').Length > 2 ? (int)number(2) : 1991;

            row++;
            TotalAnalogChannels = (int)number(1, field(1).TrimEnd('A', 'a'));
            int digitalCount = (int)number(2, field(2).TrimEnd('D', 'd'));

            AnalogChannels = new AnalogChannel[TotalAnalogChannels];
            for (int i = 0; i < AnalogChannels.Length; i++)
            {
                row++;
                AnalogChannels[i] = new AnalogChannel
                {
                    Name = field(1),
                    Units = field(4),
                    Multiplier = number(5),
                    Adder = number(6),
                    MinValue = number(8),
                    MaxValue = number(9)
                };
            }

            DigitalChannels = new DigitalChannel[digitalCount];
            for (int i = 0; i < DigitalChannels.Length; i++)
            {
                row++;
                DigitalChannels[i] = new DigitalChannel { Name = field(1) };
            }

            row++;
            NominalFrequency = number(0);

            row++;
            int rateCount = (int)number(0);
            if (rateCount == 0)
            {
                // With no rate, one line "0,endsamp" still gives the sample count.
                row++;
                TotalSamples = (long)number(1);
            }
            else
            {
                SampleRates = new SampleRate[rateCount];
                for (int i = 0; i < rateCount; i++)
                {
                    row++;
                    SampleRates[i] = new SampleRate { Rate = number(0), EndSample = (long)number(1) };
                }
                TotalSamples = SampleRates[rateCount - 1].EndSample;
            }

            row++;
            StartTime = timestamp();
            row++;
            TriggerTime = timestamp();

            row++;
            if (!Enum.TryParse(field(0), true, out FileType fileType))
                throw new InvalidDataException($"Файл конфигурации: неизвестный тип файла данных в строке {row + 1}: '{field(0)}'");
            FileType = fileType;
        }
    }
}
