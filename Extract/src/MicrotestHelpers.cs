/*
 * Reads a text resource embedded in this assembly under the Extract.Resources prefix and returns
 * it as UTF-8 bytes.
 */
using System.Text;

namespace Extract
{
	namespace Clinical
	{
		class MicrotestHelpers
		{
			public static byte[] GetEmbeddedByteResource(string name)
			{
				var strm = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Extract.Resources." + name);
				var strmReader = new System.IO.StreamReader(strm);
				var contents = strmReader.ReadToEnd();
				return Encoding.UTF8.GetBytes(contents);
			}
		}
	}
}
