using System;
using System.Text;

namespace test
{
    public static class CffCnv
    {
        /// <summary>
        /// A line break followed by the next section's header ends the CFG section of a .cff; the
        /// CFG header itself stands at offset 0 and so is not matched.
        /// </summary>
        public static readonly byte[] _ptrnCfgEnd = Encoding.ASCII.GetBytes("\n--- file type:");

        /// <summary>
        /// Index of the first whole occurrence of a_pattern at or after a_start, or -1. A pattern
        /// cut off by the end of a_src is no match.
        /// </summary>
        public static int IndexOfPatternSafe(byte[] a_src, byte[] a_pattern, int a_start)
        {
            int indx = a_src.AsSpan(a_start).IndexOf(a_pattern);
            return indx == -1 ? -1 : indx + a_start;
        }
    }
}
