// Stands in for TuesPechkin's IConverter and ThreadSafeConverter (TuesPechkin): converts one document at a
// time with its toolset.
namespace TuesPechkin
{
    public interface IConverter
    {
        byte[] Convert(HtmlToPdfDocument document);
    }

    public class ThreadSafeConverter : IConverter
    {
        private static readonly object iLock = new object();
        private readonly IToolset iToolset;

        public ThreadSafeConverter(IToolset toolset)
        {
            iToolset = toolset;
        }

        public byte[] Convert(HtmlToPdfDocument document)
        {
            lock (iLock)
            {
                return iToolset.Convert(document);
            }
        }
    }
}
