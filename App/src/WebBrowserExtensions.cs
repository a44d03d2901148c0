/*
 * Adds lookups to a WinForms WebBrowser that scan every element of the loaded document. They find
 * elements by a whole class token in the space-separated class attribute, by exact id (first match
 * or null), or by tag name ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace App
{
    public static class WebBrowserExtensions
    {
        public static IEnumerable<HtmlElement> GetElementsByClassName(this WebBrowser aBrowser, string aClassName)
        {
            // Matches whole tokens only, so "btn" finds class "btn primary" but not "btn-primary".
            return aBrowser.Document.All.Cast<HtmlElement>().Where(el => el.GetAttribute("classname").Split(' ').Contains(aClassName));
        }

        public static HtmlElement GetElementById(this WebBrowser aBrowser, string aID)
        {
            return aBrowser.Document.All.Cast<HtmlElement>().Where(el => el.Id == aID).FirstOrDefault();
        }

        public static IEnumerable<HtmlElement> GetElementsByTagName(this WebBrowser aBrowser, string aTag)
        {
            return aBrowser.Document.All.Cast<HtmlElement>().Where(el => el.TagName.Equals(aTag, StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
