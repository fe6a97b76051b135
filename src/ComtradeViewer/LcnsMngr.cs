using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ComtradeViewer
{
    /// <summary>
    /// Reads the licence file: an XML document whose root holds LicenseType and EndData
    /// (yyyy-MM-dd) and an enveloped XML signature made with the private half of the key.
    /// </summary>
    public class LcnsMngr
    {
        private string _pubKey;
        public Params _Params;

        public LcnsMngr(string a_pubKey)
        {
            _pubKey = a_pubKey;
        }

        public class Params
        {
            /// <summary>
            /// The last day that the licence holds.
            /// </summary>
            public DateTime EndData { get; set; }
            public string LicenseType { get; set; }
        }

        /// <summary>
        /// Returns the failure instead of throwing; on success the parameters are also kept in
        /// _Params.
        /// </summary>
        public (Params, Exception) ReadLicence(string a_path)
        {
            try {
                XmlDocument doc = new XmlDocument() { PreserveWhitespace = true };
                doc.Load(a_path);
                XmlNodeList sgntrs = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                if (sgntrs.Count != 1) {
                    throw new CryptographicException("Файл лицензии не подписан");
                }
                SignedXml sgndXml = new SignedXml(doc);
                sgndXml.LoadXml((XmlElement)sgntrs[0]);
                using (RSA rsa = RSA.Create()) {
                    rsa.FromXmlString(_pubKey);
                    // Only a signature over the whole document vouches for the fields read below.
                    bool wholeDoc = sgndXml.SignedInfo.References.Count == 1
                        && ((Reference)sgndXml.SignedInfo.References[0]).Uri == "";
                    if (!wholeDoc || !sgndXml.CheckSignature(rsa)) {
                        throw new CryptographicException("Подпись файла лицензии неверна");
                    }
                }
                string getField(string a_name) {
                    return doc.DocumentElement[a_name]?.InnerText
                        ?? throw new FormatException($"В файле лицензии нет поля {a_name}");
                }
                Params prms = new Params() {
                    LicenseType = getField("LicenseType"),
                    EndData = DateTime.ParseExact(getField("EndData"), "yyyy-MM-dd", CultureInfo.InvariantCulture)
                };
                _Params = prms;
                return (prms, null);
            } catch (Exception ex) {
                return (null, ex);
            }
        }

        /// <summary>
        /// True when one of the a_count most recently written files at the top of the temp folder
        /// was written after the end of a_endDate's day: the machine has lived past the licence
        /// and its clock was set back.
        /// </summary>
        public static bool DetectClockManipulation(DateTime a_endDate, int a_count)
        {
            DateTime dayEnd = a_endDate.Date.AddDays(1);
            return new DirectoryInfo(Path.GetTempPath()).GetFiles()
                .Select(f => f.LastWriteTime)
                .OrderByDescending(t => t)
                .Take(a_count)
                .Any(t => t >= dayEnd);
        }
    }
}
