/*
 * Builds a package file in a fresh temp folder, with the table from Header followed by the
 * GZip-compressed blobs back to back. It checks that AssemblyPacker finds entries by name in any
 * letter case and unpacks each one byte for byte. It also checks that reading a path that does not
 * exist empties the table filled before. A second test checks that GZip.Decompress throws
 * InvalidDataException on bytes that are not GZip.
 */
using System.IO;
using System.Linq;
using System.Text;
using DllProcessing;
using utils;
using Xunit;

namespace cv.Tests;

public class AssemblyPackerTests
{
    // The table as the package holds it: count, then name, offset and length of each entry.
    private static byte[] Header(string[] names, byte[][] packed, long offset)
    {
        var sm = new MemoryStream();
        var writer = new BinaryWriter(sm);
        writer.Write(names.Length);
        for (int i = 0; i < names.Length; i++) {
            writer.Write(names[i]);
            writer.Write(offset);
            writer.Write(packed[i].Length);
            // Each entry starts where the previous one ends, so the blobs follow the table in
            // order.
            offset += packed[i].Length;
        }
        return sm.ToArray();
    }

    [Fact]
    public void PackedAssembliesAreFoundByNameAndUnpacked()
    {
        string[] names = { "OxyPlot.dll", "Ude.NetStandard.dll" };
        // The second payload is 5000 bytes counting 0 to 255 over and over, so it is larger than
        // the first and does not simply repeat one byte.
        byte[][] data = { Encoding.ASCII.GetBytes("first assembly"), Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray() };
        byte[][] packed = data.Select(GZip.Compress).ToArray();
        // The table's size does not depend on the offsets it holds.
        byte[] header = Header(names, packed, Header(names, packed, 0).Length);
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        string path = Path.Combine(dir, "cv.bin");
        File.WriteAllBytes(path, header.Concat(packed.SelectMany(p => p)).ToArray());
        try {
            AssemblyPacker.ReadHeader(path);

            Assert.True(AssemblyPacker.IsAssemblyExists("OxyPlot.dll"));
            // This name differs only in letter case from the stored one and still matches.
            Assert.True(AssemblyPacker.IsAssemblyExists("ude.netstandard.DLL"));
            Assert.False(AssemblyPacker.IsAssemblyExists("cv.dll"));
            Assert.Equal(data[0], AssemblyPacker.GetAssembly("OxyPlot.dll"));
            Assert.Equal(data[1], AssemblyPacker.GetAssembly("Ude.NetStandard.dll"));

            // The table read above must be gone after this call.
            AssemblyPacker.ReadHeader(Path.Combine(dir, "missing.bin"));
            Assert.False(AssemblyPacker.IsAssemblyExists("OxyPlot.dll"));
        } finally {
            // The folder is deleted even when an assertion fails.
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void DecompressOfBytesThatAreNotGzipThrows()
    {
        Assert.Throws<InvalidDataException>(() => GZip.Decompress(Encoding.ASCII.GetBytes("not gzip at all")));
    }
}
