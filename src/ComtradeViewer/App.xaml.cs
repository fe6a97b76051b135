/*
 * Registers code-page encodings, creates the static _LcnsMngr from an embedded resource, reads the
 * header of the cv.bin package, and then hooks AssemblyResolve so that assemblies the runtime
 * cannot find are loaded from that package's bytes and cached by file name. The static ReadLicense
 * and GetLcnsParams depend on the App constructor having run, because _LcnsMngr is assigned only
 * there.
 */
using cv.Properties;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows;

namespace ComtradeViewer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        static private LcnsMngr _LcnsMngr;
        static string _LcnsPath = "./cvlic.xml";
        const string _sAssPkgName = "cv.bin";
        private Dictionary<string, Assembly> _dctLoadedAss = new Dictionary<string, Assembly>();

        public App()
        {
            // Without this provider, Encoding.GetEncoding cannot return Windows code pages on .NET
            // Core and later.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            _LcnsMngr = new LcnsMngr(cv.Properties.Resources.cvpub);

            // The package header is read before the handler is attached, so the package is read
            // before any resolve request reaches it.
            DllProcessing.AssemblyPacker.ReadHeader(_sAssPkgName);
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        static public (LcnsMngr.Params props, Exception ex) ReadLicense()
        {
            return _LcnsMngr.ReadLicence(_LcnsPath);
        }

        static public LcnsMngr.Params GetLcnsParams()
        {
            return _LcnsMngr._Params;
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var strName = new AssemblyName(args.Name).Name + ".dll";
            if (DllProcessing.AssemblyPacker.IsAssemblyExists(strName))
            {
                Assembly ass;
                // Each Assembly.Load of a byte array creates a new assembly instance, so the cache
                // keeps repeated requests on the same instance.
                if (_dctLoadedAss.TryGetValue(strName, out ass))
                    return ass;
                ass = Assembly.Load(DllProcessing.AssemblyPacker.GetAssembly(strName));
                _dctLoadedAss[strName] = ass;
                return ass;
            }

            // Returning null lets resolution continue or fail as usual for names that are not in
            // the package.
            return null;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
        }
    }
}
