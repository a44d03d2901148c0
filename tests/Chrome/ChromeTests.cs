using System;
using System.Drawing;
using System.Reflection;
using App;
using App.CustomControls;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Chrome
{
    /// <summary>
    /// EmbeddedPageChrome itself does not load under Mono: its static list of report windows and
    /// its window field are WPF types, which Mono lacks. These tests go through the pieces it
    /// answers the pages with: the resources it and its hosts read, its JSON reply form, and the
    /// dialogs' rounded button.
    /// </summary>
    public class ChromeTests
    {
        /// <summary>
        /// The report window and the inbox open the page at these resources, and before the server's
        /// index arrives only the embedded defaults can give them.
        /// </summary>
        [Fact]
        public void EmbeddedDefaultsGiveThePageRootsAndPlaceholderPages()
        {
            ResourceManager.Initialize();

            Assert.StartsWith("https://", ResourceManager.GetResourceString("reportview_root_url", ""));
            Assert.StartsWith("https://", ResourceManager.GetResourceString("inboxview_root_url", ""));
            // No default mail server override: NHSMail takes any override that exists, so the
            // sender's domain picks the server. Integers read back as numbers.
            Assert.False(ResourceManager.ResourceExists("nhs_mail_server_override"));
            Assert.True(ResourceManager.GetResourceInt("nhs_mail_dlg_min_total_limit", 0) > 0);
            Assert.Equal(42, ResourceManager.GetResourceInt("no_such_resource", 42));
            // A name missing from the index falls back to the embedded file of that name: the page
            // Ocr.ConvertFile_InProcess converts for an attachment it can't read.
            Assert.StartsWith("{\\rtf", ResourceManager.GetResourceString("placeholder-unconverted.rtf", ""));
        }

        /// <summary>
        /// The page patches a resource (PatchResourceDictionary) and reads it straight back.
        /// </summary>
        [Fact]
        public void PatchedResourceReplacesTheDefault()
        {
            ResourceManager.Initialize();

            ResourceManager.PatchValue("email_error_part_title", "Mail failed", ResourceDataType.String);

            Assert.Equal("Mail failed", ResourceManager.GetResourceString("email_error_part_title", ""));
        }

        /// <summary>
        /// SaveToPdf answers with JsonExportResult, a JsonResult with the file it wrote: the page
        /// needs those fields as well as the result.
        /// </summary>
        [Fact]
        public void ReplyWritesTheFieldsOfADerivedResult()
        {
            var type = typeof(EmbeddedPageChrome).GetNestedType("JsonExportResult", BindingFlags.NonPublic);
            var result = Activator.CreateInstance(type, true);
            type.GetProperty("ResultData").SetValue(result, true);
            type.GetProperty("Filename").SetValue(result, "report.pdf");

            var json = JObject.Parse((string)type.GetMethod("ToJson").Invoke(result, null));

            Assert.True((bool)json["ResultData"]);
            Assert.Equal("report.pdf", (string)json["Filename"]);
            Assert.Equal(JTokenType.Null, json["ErrorMessage"].Type);
        }

        /// <summary>
        /// MessageBoxDlg sets AutoSize and then centres the button by its width, so a long caption
        /// must widen the button.
        /// </summary>
        [Fact]
        public void AutoSizeWidensTheButtonToItsText()
        {
            using (var dialog = new System.Windows.Forms.Panel { Size = new Size(720, 200) })
            {
                var button = new SuperRoundedButton { Size = new Size(40, 45), Font = new Font(FontFamily.GenericSansSerif, 12f) };
                dialog.Controls.Add(button);

                button.Text = "Continue without sending";
                button.AutoSize = true;

                Assert.True(button.Width > 40);
                Assert.Equal(45, button.Height);
            }
        }
    }
}
