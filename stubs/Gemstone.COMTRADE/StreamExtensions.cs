// Replacement of Gemstone.IO.StreamExtensions (package Gemstone.COMTRADE is not served here):
// only the member that the viewer calls.
using System.IO;

namespace Gemstone.IO.StreamExtensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads until length bytes are in the buffer or the stream ends; returns the count read.
        /// </summary>
        public static int ReadAll(this Stream stream, byte[] buffer, int startIndex, int length)
        {
            int total = 0;
            while (total < length)
            {
                int read = stream.Read(buffer, startIndex + total, length - total);
                if (read == 0)
                    break;
                total += read;
            }
            return total;
        }
    }
}
