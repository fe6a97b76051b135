/*
 * Checks that IndexOfPatternSafe finds the line break before each later section header, and gives
 * -1 when the pattern is cut off or absent.
 */
using System.Text;
using test;
using Xunit;

namespace cv.Tests;

public class CffCnvTests
{
    [Fact]
    public void IndexOfPatternSafe_FindsTheNextSectionWithinTheBuffer()
    {
        byte[] cff = Encoding.ASCII.GetBytes("--- file type: CFG ---\nst,dev,1999\n--- file type: INF ---\n--- file type: HDR ---\n");
        byte[] pattern = CffCnv._ptrnCfgEnd;

        // "\n" ends the CFG data line at 34 and the INF header line at 57, so starting at 35 skips
        // the first match.
        Assert.Equal(34, CffCnv.IndexOfPatternSafe(cff, pattern, 0));
        Assert.Equal(57, CffCnv.IndexOfPatternSafe(cff, pattern, 35));
        Assert.Equal(-1, CffCnv.IndexOfPatternSafe(cff[..40], pattern, 0));
        Assert.Equal(-1, CffCnv.IndexOfPatternSafe(Encoding.ASCII.GetBytes("st,dev,1999\n"), pattern, 0));
    }
}
