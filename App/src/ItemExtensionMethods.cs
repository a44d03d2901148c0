/*
 * Extension helpers for items and attachments. Most attachment methods move data between two
 * forms: a packed string on the attachment (OcrXml, RedactionXml or the page_results export tag)
 * and an inflated object in the attachment's tag store. Inflate methods read the string into a
 * tag; Deflate and Pack methods serialize the tag back into the string, so they must run after the
 * object changes for the string to reflect those changes. The rest derive a header, detect image
 * redactions and find an item's parent consultation.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using Atalasoft.Annotate.UI;
using ExtractCore.Patient;
using System.Text;
using Atalasoft.Imaging.Codec;
using ExtractCore.Utility;
using Atalasoft.Imaging;
using Atalasoft.Ocr;
using App.Niche;

namespace App
{
    public static class ItemExtensionMethods
    {
        /// <summary>
        /// Falls back to the type text when the header value is empty.
        /// </summary>
        public static string HeaderText(this Item aItem)
        {
            var headerText = aItem.Header.Value;
            if (headerText.Length == 0)
            {
                headerText = aItem.TypeString();
            }
            return headerText;
        }

        /// <summary>
        /// Counts as redacted when the redaction XML holds a rectangle whose fill is not the
        /// patient-name highlight colour and which is larger than 1 by 1; a 5 by 1 rectangle does
        /// not count. Any load or parse error gives false.
        /// </summary>
        public static bool HasImageRedactions(this Attachment aAttachment)
        {
            var redactionColour = Ocr.KPatientNameHighlightColor.ToArgb();

            try
            {
                var annotationController = new AnnotationController();
                annotationController.Load(new MemoryStream(Encoding.UTF8.GetBytes(aAttachment.RedactionXml)));

                for (int layerIndex = 0; layerIndex < annotationController.Layers.Count; layerIndex++)
                {
                    for (int annotationIndex = 0; annotationIndex < annotationController.Layers[layerIndex].Items.Count; annotationIndex++)
                    {
                        // The "as" cast yields null for non-rectangle annotations, which are
                        // skipped.
                        var rectangle = (annotationController.Layers[layerIndex].Items[annotationIndex] as RectangleAnnotation);

                        if (rectangle != null && rectangle.Fill.Color != Ocr.KPatientNameHighlightColor)
                        {
                            if (rectangle.Size.Width > 1f && rectangle.Size.Height > 1f)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Only OcrXml is cleared; the data now lives solely in the OcrData tag until
        /// DeflateOcrData writes it back.
        /// </summary>
        public static void InflateOcrData(this Attachment attachment)
        {
            if (string.IsNullOrEmpty(attachment.OcrXml))
            {
                return;
            }

            var data = new OcrData();
            data.LoadFromBase64(attachment.OcrXml);

            attachment.SetTag("OcrData", data);

            attachment.OcrXml = String.Empty;
        }

        public static void DeflateOcrData(this Attachment attachment, bool clear)
        {
            if (attachment.GetTag("OcrData") == null)
            {
                return;
            }

            var data = attachment.GetTag("OcrData") as OcrData;

            using (var stream = new MemoryStream())
            {
                // The XML is base64 encoded as it is written; leaving the inner using disposes the
                // CryptoStream, which flushes its final block before the stream is read.
                using (var crypto = new CryptoStream(stream, new ToBase64Transform(), CryptoStreamMode.Write))
                {
                    XmlWriter writer = XmlWriter.Create(crypto);
                    data.WriteXml(writer);
                    writer.Close();
                }

                try
                {
                    // GetBuffer can be longer than the data, so only the first Length bytes are
                    // decoded; if that read fails, ToArray supplies a copy instead.
                    attachment.OcrXml = Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length);
                }
                catch
                {
                    var buffer = stream.ToArray();
                    attachment.OcrXml = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                }
            }

            GC.Collect();
        }

        public static void InflateRedactionData(this Attachment attachment)
        {
            if (string.IsNullOrEmpty(attachment.RedactionXml))
            {
                return;
            }

            var data = AnnotationData.Inflate(attachment.RedactionXml);

            attachment.SetTag("redaction_data", data);
        }

        public static void InflatePageResults(this Attachment attachment)
        {
            // The export tag holds the serialized form written by PackOcrPageResults.
            if (string.IsNullOrEmpty(attachment.GetExportTag("page_results", String.Empty)))
            {
                return;
            }

            var pageResults = Ocr.InflatePageResults(attachment.GetExportTag("page_results", ""));

            attachment.SetTag("page_results", pageResults);
        }

        /// <summary>
        /// Failures are logged and leave RedactionXml as it was, since the assignment is the last
        /// step.
        /// </summary>
        public static void PackRedactionXml(this Attachment attachment)
        {
            if (!attachment.Tags.ContainsKey("redaction_data"))
            {
                return;
            }

            try
            {
                var thisdata = attachment.GetTag("redaction_data") as AnnotationData;

                var sb = new StringBuilder();
                var writer = XmlWriter.Create(sb);
                thisdata.WriteXml(writer);
                writer.Flush();

                attachment.RedactionXml = sb.ToString();
            }
            catch (Exception ex)
            {
                Logger.LogError("Exception packing redaction xml");
                Logger.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Failures are logged and leave the page_results export tag unchanged.
        /// </summary>
        public static void PackOcrPageResults(this Attachment attachment)
        {
            if (!attachment.Tags.ContainsKey("page_results"))
            {
                return;
            }

            try
            {
                var data = attachment.GetTag("page_results") as Dictionary<int, OcrPageResults>;

                var json = Ocr.SerializePageResults(data);

                attachment.SetExportTag("page_results", json);
            }
            catch (Exception ex)
            {
                Logger.LogError("Exception packing page results data");
                Logger.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// True when OCR data exists in either form, inflated in the tag or packed in OcrXml.
        /// </summary>
        public static bool HasOcrData(this Attachment aAttachment)
        {
            return aAttachment.GetTag("OcrData") != null || aAttachment.OcrXml.Length > 0;
        }

        /// <summary>
        /// Scans every consultation and returns the first whose items include the item's Id, or
        /// null when none does.
        /// </summary>
        public static Consultation FindParent(this Item item, Patient patient)
        {
            foreach (var consultation in patient.Consultations.Dictionary().Values)
            {
                if(consultation.Items.Dictionary().ContainsKey(item.Id))
                {
                    return consultation;
                }
            }
            return null;
        }
    }
}
