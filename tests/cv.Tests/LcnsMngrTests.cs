/*
 * Signs a sample licence with a freshly made RSA key and gives LcnsMngr only the public half. The
 * signed file must be read into its fields and kept in _Params. An edited signed file, an unsigned
 * one and a missing one must each give an exception and no parameters. A second test dates a temp
 * file after the end date and expects clock manipulation to be reported only while that file
 * exists.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using ComtradeViewer;
using Xunit;

namespace cv.Tests;

public class LcnsMngrTests
{
    private const string Licence = "<License><LicenseType>Триал</LicenseType><EndData>2030-01-31</EndData></License>";

    // Signs the licence with the test's own key; the program's key has no private half anywhere.
    private static void WriteSigned(string path, RSA key)
    {
        var doc = new XmlDocument() { PreserveWhitespace = true };
        doc.LoadXml(Licence);
        var signed = new SignedXml(doc) { SigningKey = key };
        // The empty Uri makes the reference cover the whole document, the one form ReadLicence
        // accepts. The enveloped transform leaves the Signature element out of the hash, so
        // appending it after signing keeps the signature valid.
        var reference = new Reference("");
        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        signed.AddReference(reference);
        signed.ComputeSignature();
        doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
        doc.Save(path);
    }

    [Fact]
    public void OnlyAnUnchangedSignedLicenceIsRead()
    {
        using RSA key = RSA.Create(2048);
        // ToXmlString(false) exports the public parameters only.
        var mngr = new LcnsMngr(key.ToXmlString(false));
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        string path = Path.Combine(dir, "cvlic.xml");
        try {
            WriteSigned(path, key);
            var (prms, ex) = mngr.ReadLicence(path);
            Assert.Null(ex);
            Assert.Equal("Триал", prms.LicenseType);
            Assert.Equal(new DateTime(2030, 1, 31), prms.EndData);
            Assert.Same(prms, mngr._Params);

            // Changing the date after signing makes the digest differ, so this file must be
            // refused.
            File.WriteAllText(path, File.ReadAllText(path).Replace("2030-01-31", "2099-01-31"));
            string unsigned = Path.Combine(dir, "unsigned.xml");
            File.WriteAllText(unsigned, Licence);
            foreach (string refused in new[] { path, unsigned, Path.Combine(dir, "missing.xml") }) {
                (prms, ex) = new LcnsMngr(key.ToXmlString(false)).ReadLicence(refused);
                Assert.Null(prms);
                Assert.NotNull(ex);
            }
        } finally {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void ClockManipulationIsDetectedByATempFileWrittenAfterTheEndDate()
    {
        // With the end date 50 years ahead, the file dated an hour into the following day is the
        // newest in the temp folder, so it is among the 100 checked.
        DateTime endDate = DateTime.Now.Date.AddYears(50);
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        File.WriteAllText(path, "");
        File.SetLastWriteTime(path, endDate.AddDays(1).AddHours(1));
        try {
            Assert.True(LcnsMngr.DetectClockManipulation(endDate, 100));
        } finally {
            File.Delete(path);
        }
        // Once the planted file is gone, no temp file is dated past the end date.
        Assert.False(LcnsMngr.DetectClockManipulation(endDate, 100));
    }
}
