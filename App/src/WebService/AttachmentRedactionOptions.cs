/*
 * Holds a redaction mode, All by default, and a set of dictionary categories that starts empty.
 */
using System.Collections.Generic;

namespace App.WebService
{
    public class AttachmentRedactionOptions
    {
        public RedactionMode RedactionMode = RedactionMode.All;
        public HashSet<RedactionDictionaryCategory> DictionaryCategories = new HashSet<RedactionDictionaryCategory>();
    }
}
