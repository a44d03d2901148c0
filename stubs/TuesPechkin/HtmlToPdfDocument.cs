// Stands in for TuesPechkin.HtmlToPdfDocument (TuesPechkin): global settings plus the objects to convert.
using System.Collections.Generic;

namespace TuesPechkin
{
    public class HtmlToPdfDocument
    {
        public GlobalSettings GlobalSettings { get; set; } = new GlobalSettings();
        public List<ObjectSettings> Objects { get; } = new List<ObjectSettings>();
    }
}
