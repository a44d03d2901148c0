/*
 * Holds a highlight's Tag object alongside its string tag name.
 */
using App.WebService;

namespace App
{
    public class RedactionHighlight
    {
        public Tag RealTag { get; set; }

        public string Tag { get; set; }
    }
}
