// Stand-in for the ECGConversion library (ECG file readers and writers). It knows no ECG format:
// UnknownECGReader.Read gives null for every input, so Ocr.LoadECG takes the code's own
// "unconverted" path. Only the members the program calls are here.
using System.IO;

namespace ECGConversion
{
    public interface IECGFormat
    {
        bool Works();
    }

    public class ECGConfig
    {
    }

    public class ECGConverter
    {
        private static readonly ECGConverter sInstance = new ECGConverter();

        public static ECGConverter Instance { get { return sInstance; } }

        // No writer is registered, so there is no configuration for any format.
        public ECGConfig getConfig(string type)
        {
            return null;
        }

        // Converts nothing: no target format is known. Returns non-zero (failure), result stays null.
        public int Convert(IECGFormat src, string type, ref IECGFormat dst)
        {
            dst = null;
            return 1;
        }
    }

    public class UnknownECGReader
    {
        // Recognises no ECG format.
        public IECGFormat Read(byte[] buffer)
        {
            return null;
        }
    }

    public static class ECGWriter
    {
        private static int sLastError;

        public static int Write(IECGFormat format, Stream output)
        {
            sLastError = format == null ? 1 : 2;
            return sLastError;
        }

        public static int getLastError()
        {
            return sLastError;
        }
    }
}
