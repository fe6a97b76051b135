/*
 * Writes a configuration in code page 1251 with Cyrillic names, plus a matching .dat file. It then
 * calls the private LoadFile through reflection and checks that the exception it returns reports
 * an unsupported encoding.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using ComtradeViewer;
using Xunit;

namespace cv.Tests;

public class MainViewModelTests
{
    [Fact]
    public void LoadFileRefusesAConfigurationThatIsNotUtf8OrAscii()
    {
        // Without this provider, .NET offers no code page 1251 and GetEncoding(1251) throws.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        string cfg = Path.Combine(dir, "rec.cfg");
        // In 1251 the Cyrillic letters become bytes above 127 that do not form valid UTF-8
        // sequences.
        string text = "Подстанция Северная,Регистратор аварийных событий,1999\r\n1,1A,0D\r\n1,Ток фазы А,A,,кА,1,0,0,-10,10,1,1,P\r\n50\r\n1\r\n1000,1\r\n";
        File.WriteAllBytes(cfg, Encoding.GetEncoding(1251).GetBytes(text));
        File.WriteAllText(Path.ChangeExtension(cfg, ".dat"), "1,0,5\r\n");
        // LoadFile is not public, so reflection is the way to reach it; its return value is the
        // exception it reports.
        MethodInfo loadFile = typeof(MainViewModel).GetMethod("LoadFile", BindingFlags.NonPublic | BindingFlags.Instance);
        try {
            // The check comes before the main window is touched, so the view model needs none here.
            var exc = (Exception)loadFile.Invoke(new MainViewModel(), new object[] { Path.ChangeExtension(cfg, ".dat"), cfg });
            Assert.StartsWith("Неподдерживаемая кодировка файла.", exc.Message);
        } finally {
            Directory.Delete(dir, true);
        }
    }
}
