// Stands in for TuesPechkin's IDeployment, StaticDeployment and Win64_125_EmbeddedDeployment (TuesPechkin):
// they name the folder that holds the wkhtmltopdf engine. Here the engine is the wkhtmltopdf program:
// the one in that folder if there is one, else the one on the PATH (Debian's wkhtmltopdf package).
namespace TuesPechkin
{
    public interface IDeployment
    {
        string Path { get; }
    }

    public class StaticDeployment : IDeployment
    {
        public StaticDeployment(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public class Win64_125_EmbeddedDeployment : IDeployment
    {
        private readonly IDeployment iPhysical;

        public Win64_125_EmbeddedDeployment(IDeployment physical)
        {
            iPhysical = physical;
        }

        public string Path => iPhysical.Path;
    }
}
