using System;
using System.Collections.Generic;
using System.IO;
using utils;

namespace DllProcessing
{
    /// <summary>
    /// The package holds an Int32 count, then for each entry its file name, offset from the start
    /// of the file (Int64) and length (Int32), then the entries compressed with GZip.Compress.
    /// </summary>
    public static class AssemblyPacker
    {
        private static string _path;
        // File names are matched in any letter case, as Windows file names are.
        private static Dictionary<string, (long offset, int length)> _entries =
            new Dictionary<string, (long offset, int length)>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A package that is not there leaves the table empty, so the assemblies are then loaded
        /// from beside the program.
        /// </summary>
        public static void ReadHeader(string a_path)
        {
            _path = a_path;
            _entries.Clear();
            if (!File.Exists(a_path)) {
                return;
            }
            using (BinaryReader rdr = new BinaryReader(File.OpenRead(a_path))) {
                int cnt = rdr.ReadInt32();
                for (int i = 0; i < cnt; i++) {
                    string name = rdr.ReadString();
                    long offset = rdr.ReadInt64();
                    _entries[name] = (offset, rdr.ReadInt32());
                }
            }
        }

        public static bool IsAssemblyExists(string a_name)
        {
            return _entries.ContainsKey(a_name);
        }

        public static byte[] GetAssembly(string a_name)
        {
            var (offset, length) = _entries[a_name];
            using (BinaryReader rdr = new BinaryReader(File.OpenRead(_path))) {
                rdr.BaseStream.Position = offset;
                return GZip.Decompress(rdr.ReadBytes(length));
            }
        }
    }
}
