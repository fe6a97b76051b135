using System;
using System.IO;
using System.IO.Compression;

namespace utils;
public static class GZip
{
    /// <summary>
    /// Compress a buffer.
    /// </summary>
    /// <param name="Buff">Buffer array.</param>
    /// <returns>Byte array that is produced by compressing passed buffer.</returns>
    public static byte[] Compress(byte[] Buff)
    {
        MemoryStream memSource = new MemoryStream();

        //We MUST close GZipStream object before we can copy the destination
        //stream to the array, that's why the "using" statement:
        using (GZipStream gZipStream = new GZipStream(memSource, CompressionMode.Compress))
        {
            // A null Buff throws here.
            gZipStream.Write(Buff, 0, Buff.Length);
            gZipStream.Close();
            // MemoryStream.ToArray still works after Close, so closing memSource here does not
            // lose the compressed bytes.
            memSource.Close();
            gZipStream.Dispose();
        }
        //Return memSource.
        return memSource.ToArray();
    }

    /// <summary>
    /// Dekomprimiert Puffer.
    /// </summary>
    /// <param name="Buff">Quellpuffer mit komprimiertem Inhalt.</param>
    /// <returns>Retrurnt den dekomprimierten Inhalt als byte-Array.</returns>
    public static byte[] Decompress(byte[] Buff)
    {
        MemoryStream msDest = new MemoryStream();

        // Any failure, such as input that is not gzip or a null Buff, is passed on to the caller
        // rather than an empty or partial array.
        var msSrc = new MemoryStream(Buff);
        GZipStream gzDecompressingStream = new GZipStream(msSrc, CompressionMode.Decompress);
        var binReader = new BinaryReader(gzDecompressingStream);
        var binWriter = new BinaryWriter(msDest);

        while (true)
        {
            // Reads chunks of up to 1,000,000 bytes; an empty read marks the end of the
            // decompressed data.
            byte[] buff = binReader.ReadBytes(1000000);
            if (buff == null || buff.Length == 0) break;
            binWriter.Write(buff);
        }

        binWriter.Flush();
        msDest.Flush();
        gzDecompressingStream.Close();
        msSrc.Close();
        msDest.Close();
        gzDecompressingStream.Dispose();
        msSrc.Dispose();
        GC.Collect();
        return msDest.ToArray();
    }
}
