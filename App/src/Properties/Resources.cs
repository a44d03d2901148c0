using System.IO;
using System.Reflection;
using System.Text;

namespace App.Properties
{
    /// <summary>
    /// The program's resources, read from the files of src/Resources that App.csproj embeds under
    /// the name "App.Properties.Resources.&lt;file&gt;".
    /// </summary>
    internal class Resources
    {
        private const string KPrefix = "App.Properties.Resources.";

        private static Stream GetStream(string aFile)
        {
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(KPrefix + aFile);
            if (stream == null)
            {
                throw new FileNotFoundException("Embedded resource not found", KPrefix + aFile);
            }
            return stream;
        }

        private static string GetString(string aFile)
        {
            using (var reader = new StreamReader(GetStream(aFile), Encoding.UTF8, true))
            {
                return reader.ReadToEnd();
            }
        }

        private static byte[] GetBytes(string aFile)
        {
            using (var stream = GetStream(aFile))
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>Status texts in English, for Language.LoadFromResource.</summary>
        internal static string status_english1
        {
            get { return GetString("status_english1.xml"); }
        }

        /// <summary>The CDA to HTML stylesheet.</summary>
        internal static string CDAX_XSL
        {
            get { return GetString("CDAX_XSL.xsl"); }
        }

        /// <summary>The DER certificate (public part) used for third-party encryption when the request names none.</summary>
        internal static byte[] Niche_Certificate
        {
            get { return GetBytes("Niche_Certificate.cer"); }
        }

        internal static string patient_anne_brown
        {
            get { return GetString("patient_anne_brown.xml"); }
        }

        internal static string patient_michelle_gordon
        {
            get { return GetString("patient_michelle_gordon.xml"); }
        }

        internal static string patient_linda_foster
        {
            get { return GetString("patient_linda_foster.xml"); }
        }

        internal static string patient_john_test
        {
            get { return GetString("patient_john_test.xml"); }
        }

        internal static string patient_jane_test
        {
            get { return GetString("patient_jane_test.xml"); }
        }
    }
}
