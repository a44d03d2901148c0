/*
 * Gives the embedded browser page file access, image resizing and attachment import, and answers
 * with JSON strings or through JavaScript callbacks. ChooseAttachments shows a file picker on the
 * UI thread and reads each chosen file as base64. Any file whose bytes parse as XML with DOCUMENT
 * nodes becomes one entry per node, built through CheckDocmanXml and CreateAttachmentFromXml. The
 * entries are appended to the shared _stagedAttachments list, which RemoveStagedAttachmentById and
 * CancelStagedAttachents can trim or empty. CommitStagedAttachmentsWithExclusions then turns each
 * remaining entry into an attachment on a background worker, adds it to _request.Patient, and
 * clears the staged list only when the worker finishes without error.
 */
using App.Niche;
using App.WebService;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using Atalasoft.Imaging.ImageProcessing;
using ExtractCore.Patient;
using ExtractCore.Patient.Extract;
using ExtractCore.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using CefSharp;
using System.Windows;
using ExtractCore;

namespace App.CustomControls
{
    public partial class EmbeddedPageChrome
    {
        /// <summary>
        /// Deletes the file at the substituted path and reports the outcome as a JSON bool. A null
        /// or empty path gives false with no error message. File.Delete does not throw for a file
        /// that is already absent, so that case also returns true. An IOException returns its
        /// message without logging it, while any other exception is both logged and returned.
        /// </summary>
        public string DeleteFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new JsonResult<bool>() {ResultData = false}.ToJson();
            }

            // The operation acts on the result of SubstituteString, not on the raw argument from
            // the page.
            var realPath = SubstituteString(path);

            try
            {
                File.Delete(realPath);
                return new JsonResult<bool>() {ResultData = true}.ToJson();
            }
            catch (IOException e)
            {
                return new JsonResult<bool>() {ErrorMessage = e.Message, ResultData = false}.ToJson();
            }
            catch (Exception e)
            {
                Logger.LogError(e.ToString());
                return new JsonResult<bool>() {ErrorMessage = e.Message, ResultData = false}.ToJson();
            }
        }

        /// <summary>
        /// Reads the whole file as text and returns it as JSON ResultData. An empty path gives an
        /// empty string with no error. A missing file gives an error message and leaves ResultData
        /// unset. Read failures return only a generic message, and the details go to the log.
        /// </summary>
        public string ReadFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new JsonResult<string>() {ResultData = string.Empty}.ToJson();
            }

            var realPath = SubstituteString(path);

            // Checking existence before the try gives the page a specific message for a missing
            // file. If the file disappears between the check and the read, the catch blocks below
            // still handle it.
            if (!File.Exists(realPath))
            {
                return new JsonResult<string>() {ErrorMessage = "File does not exist"}.ToJson();
            }

            try
            {
                var fileData = File.ReadAllText(realPath);
                return new JsonResult<string>() {ResultData = fileData}.ToJson();
            }
            catch (IOException e)
            {
                Logger.LogError("IO Exception");
                Logger.LogError(e.ToString());
                return new JsonResult<string>() {ErrorMessage = "IO exception"}.ToJson();
            }
            catch (Exception e)
            {
                Logger.LogError("Unknown exception");
                Logger.LogError(e.ToString());
                return new JsonResult<string>() {ErrorMessage = "Unknown exception"}.ToJson();
            }
        }

        /// <summary>
        /// Follows the same contract as ReadFile but returns the raw bytes as base64, so binary
        /// content survives the JSON string. For example, the bytes 01 02 03 become "AQID".
        /// </summary>
        public string ReadFileBytes(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new JsonResult<string>() {ResultData = string.Empty}.ToJson();
            }

            var realPath = SubstituteString(path);

            if (!File.Exists(realPath))
            {
                return new JsonResult<string>() {ErrorMessage = "File does not exist"}.ToJson();
            }

            try
            {
                var fileData = File.ReadAllBytes(realPath);
                var stringData = Convert.ToBase64String(fileData);
                return new JsonResult<string>() {ResultData = stringData}.ToJson();
            }
            catch (IOException e)
            {
                Logger.LogError("IO Exception");
                Logger.LogError(e.ToString());
                return new JsonResult<string>() {ErrorMessage = "IO exception"}.ToJson();
            }
            catch (Exception e)
            {
                Logger.LogError("Unknown exception");
                Logger.LogError(e.ToString());
                return new JsonResult<string>() {ErrorMessage = "Unknown exception"}.ToJson();
            }
        }

        /// <summary>
        /// Only the exact token "&lt;documents&gt;" is replaced, by the user's Documents folder.
        /// Every other value, including an empty string, comes back unchanged. An empty default
        /// directory therefore fails the Directory.Exists check in ChooseFilesAndGetData.
        /// </summary>
        private string ParsePath(string path)
        {
            if (path == "<documents>")
            {
                path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }

            return path;
        }

        /// <summary>
        /// Builds one attachment from a single DOCUMENT node of an imported XML file. The code,
        /// term and header are fixed. The dates, free text, document id, extension, file name and
        /// file data all come from child nodes and attributes.
        /// </summary>
        [ExtractCore.Utility.LogData("CreateAttachmentFromXml")]
        private Attachment CreateAttachmentFromXml(XmlNode aNode)
        {
            Attachment r = new AttachmentExtract();

            r.Id = Guid.NewGuid().ToString();
            r.Code.Value                 = "9b30.";
            r.Term.Value                 = "Scanned Document";
            r.Header.Value               = "Attachment";
            var fileDateStr              = aNode.GetSafeText("FILE_DATE");
            var eventDateStr             = aNode.GetSafeText("EVENT_DATE");
            DateTime date;
            // The format requires a two-digit day and month, and the null provider means the
            // current culture's date separator stands in for "/". The return value is ignored, so
            // text that fails to parse leaves the date at DateTime.MinValue.
            DateTime.TryParseExact(fileDateStr, "dd/MM/yyyy HH:mm", null, DateTimeStyles.None, out date);
            DateTime eDate;
            DateTime.TryParseExact(eventDateStr, "dd/MM/yyyy HH:mm", null, DateTimeStyles.None, out eDate);

            // Date comes from EVENT_DATE and DateEntered from FILE_DATE. Date is what reaches the
            // staged entry. If it is MinValue, the commit step replaces it with a time derived
            // from the current clock.
            r.Date.Value        = eDate;
            r.DateEntered.Value = date;

            var fullFreeText = new StringBuilder();

            // Appends TAG_0 to TAG_3, each followed by one space, and then NOTES. For example,
            // tags "A", "B", "C", "D" and notes "N" give "A B C D N".
            for (var i = 0; i < 4; i++)
            {
                fullFreeText.Append(aNode.GetSafeText("TAG_" + i));

                fullFreeText.Append(" ");
            }

            fullFreeText.Append(aNode.GetSafeText("NOTES"));

            r.FreeText.Value       = fullFreeText.ToString();
            // A random id is assigned first. If the node has any attribute, the text of whichever
            // attribute comes first replaces it, so <DOCUMENT ID="42"> gives "Docman.42".
            r.DocumentId           = "Docman." + Guid.NewGuid().ToString();

            if (aNode.Attributes.Count > 0)
            {
                r.DocumentId = "Docman." + aNode.Attributes[0].InnerText;
            }

            r.Extension.Value      = aNode.GetSafeText("EXT");
            r.Filename.Value       = aNode.GetSafeText("E_ORIG_DOC_ID");
            r.Filepath.Value       = string.Empty;
            // The FILE node's text is stored unchanged. It later travels as ChooseFileResult.Data,
            // the same field that holds base64 content for files picked directly.
            r.FileData             = aNode.GetSafeText("FILE");
            r.FailureReason        = string.Empty;
            r.DownloadStatus       = AttachmentDownloadStatus.ManualDownload;

            // Any exception in this block is logged and swallowed, so the attachment is still
            // returned.
            try
            {
                var confidentialityStatus = Status.SuccessStatus();

                if (!confidentialityStatus.IsSuccess())
                {
                    Logger.LogError(confidentialityStatus.ToString());
                }
            }
            catch (Exception e)
            {
                var status = new Status(e);
                Logger.LogError(e.ToString());
            }

            return r;
        }

        /// <summary>
        /// Returns true only when the configured clinical system is Web and the organisation
        /// details also report true. The &amp;&amp; short-circuits, so OrgDetails is consulted only
        /// for the Web system.
        /// </summary>
        public string UsingEmisIM1()
        {
            return new JsonResult<bool>() { ResultData = Config.ClinicalSystem() == Config.ClinicalSystemType.Web && TripThread.OrgDetails.UsingEmisIM1() }
                .ToJson();
        }

        /// <summary>
        /// Dims the main window under the "OpenFileDialog" key and shows a modal picker owned by
        /// the main dialog. It returns the chosen file as base64. Cancelling or a swallowed read
        /// error returns an empty string, and in every case the background is restored under the
        /// same key.
        /// </summary>
        private string OpenImageDialog(string title)
        {
            MainDlg.FadeBackground("OpenFileDialog", false);

            var openFileDialog = new System.Windows.Forms.OpenFileDialog()
            {
                Title = title,
                InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
            };

            var res = openFileDialog.ShowDialog(MainDlg.Instance());

            var imageName = "";
            if (res == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    imageName = Convert.ToBase64String(File.ReadAllBytes(openFileDialog.FileName));
                }
                catch
                {
                }
            }

            MainDlg.RestoreBackground("OpenFileDialog", false, false);

            return imageName;
        }

        /// <summary>
        /// Dispatcher.Invoke runs the picker synchronously on the window's UI thread. ConvertImage
        /// then moves decoding and resizing to a task, so this call returns once the dialog closes
        /// and the result arrives later through the callback.
        /// </summary>
        public void OpenAndConvertImage(string id, string title, int maxWidth, int maxHeight, IJavascriptCallback callback)
        {
            _window.Dispatcher.Invoke(() =>
            {
                var imageData = OpenImageDialog(title);
                ConvertImage(id, imageData, maxWidth, maxHeight, callback);
            });
        }

        /// <summary>
        /// Decodes the base64 image on a background task and shrinks it, keeping its aspect ratio,
        /// when it exceeds width or height. It then re-encodes the image as PNG and sends the
        /// base64 PNG through the callback. Images already inside the bounds are only re-encoded.
        /// Failures inside the try are logged and reported to the callback as an error.
        /// </summary>
        [ExtractCore.Utility.LogData("ConvertImage")]
        public void ConvertImage(string imageId, string base64, int width, int height, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                using (var stream = new MemoryStream(Convert.FromBase64String(base64)))
                {
                    using (var outStream = new MemoryStream())
                    {

                        try
                        {
                            var image = new AtalaImage(stream);
                            // Using the smaller of the two ratios makes both dimensions fit. For
                            // example, 4000×3000 into 800×800 gives ratios 0.2 and 0.2667, so the
                            // scale is 0.2 and the result is 800×600.
                            if (image.Width > width || image.Height > height)
                            {
                                var widthRatio = (double)width/image.Width;
                                var heightRatio = (double)height / image.Height;

                                double smallestRatio = 0;
                                if (widthRatio < heightRatio)
                                {
                                    smallestRatio = widthRatio;
                                }
                                else
                                {
                                    smallestRatio = heightRatio;
                                }

                                var overSampler = smallestRatio * 2;
                                var newSize = new System.Drawing.Size((int)(image.Width * smallestRatio), (int)(image.Height * smallestRatio));

                                var sizedImage = new ResampleCommand(new System.Drawing.Size((int)(image.Width *overSampler), (int)(image.Height *overSampler)), ResampleMethod.BiLinear).Apply(image).Image.Clone();
                                // The final image is resampled directly from the original to
                                // newSize, and the (int) casts above truncate fractional sizes
                                // toward zero.
                                image = new ResampleCommand(newSize, ResampleMethod.BiLinear).Apply(image).Image;
                            }

                            // Output is always PNG, whatever the input format was, so the page
                            // always receives one known format.
                            image.Save(outStream, new PngEncoder(), null);

                            var imageData = new JsonResult<string>()
                            {
                                ResultData = Convert.ToBase64String(outStream.ToArray())
                            };

                            callback.ExecuteAsync(imageData.ToJson());
                        }
                        catch (Exception e)
                        {
                            Logger.LogError("Exception");
                            Logger.LogError(e.ToString());
                            if (callback.CanExecute)
                            {
                                callback.ExecuteAsync(new JsonResult<bool>() {ErrorMessage = "Error converting image"}.ToJson());
                            }

                            return;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Treats the file bytes as UTF-8 XML. When the XML parses and has at least one DOCUMENT
        /// node, it appends one ChooseFileResult per node and returns true. It returns false when
        /// there are no DOCUMENT nodes or when anything throws, and the caller then stages the file
        /// as an ordinary file.
        /// </summary>
        private bool CheckDocmanXml(byte[] filedata, ref List<ChooseFileResult> files)
        {
            try
            {
                var str = Encoding.UTF8.GetString(filedata);

                var xmlDoc = Xml.ParseDocument(str);

                var refNode = Xml.GetValue(xmlDoc, "//SIREF");
                var firstName = Xml.GetValue(xmlDoc, "//ITEM/PATIENT_MATCH/FORENAME");
                var surName = Xml.GetValue(xmlDoc, "//ITEM/PATIENT_MATCH/SURNAME");

                var docNodes = xmlDoc.SelectNodes("//DOCUMENT");
                if (docNodes.Count == 0)
                {
                    return false;
                }

                foreach (XmlNode node in docNodes)
                {
                    var attach = CreateAttachmentFromXml(node);
                    if (attach != null)
                    {
                        // Free text is redacted before it is copied, so both the staged FreeText
                        // and the FriendlyFilename shown to the page are the redacted text.
                        _request.Redacter.RedactFreeText(attach);

                        // Each entry gets a fresh Id, separate from attach.Id, and no FullPath.
                        // The commit step therefore falls back to Filename for the attachment's
                        // file path.
                        files.Add(new ChooseFileResult()
                        {
                            Data = attach.FileData,
                            Filename = attach.Filename.Value,
                            FreeText = attach.FreeText,
                            FriendlyFilename = attach.FreeText.Value,
                            Date = attach.Date.Value,
                            Id = Guid.NewGuid()
                        });
                    }
                }



                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a tuple of an error message and a list of results. An empty message with a list
        /// means success, and cancelling gives an empty list. A message with a null list means the
        /// default directory or a selected file was missing. In the multi-select case, a missing
        /// file discards the entries gathered so far.
        /// </summary>
        [ExtractCore.Utility.LogData("ChooseFileAndGetData")]
        private Tuple<string, List<ChooseFileResult>> ChooseFilesAndGetData(bool multipleFiles = true, string defaultDir = "", string title = "")
        {
            defaultDir = ParsePath(defaultDir);
            // The directory is checked before the dialog opens, so callers must pass an existing
            // path or "<documents>".
            if (!Directory.Exists(defaultDir))
            {
                var s = "Directory " + defaultDir + " given as a default but does not exist";
                Logger.LogError(s);
                return new Tuple<string, List<ChooseFileResult>>(s, null);
            }

            var openFileDialog = new System.Windows.Forms.OpenFileDialog()
            {
                InitialDirectory = defaultDir,
                Title = title,
                Multiselect = multipleFiles,
            };

            var res = openFileDialog.ShowDialog();

            if (res == System.Windows.Forms.DialogResult.OK)
            {
                // The branch follows the dialog's Multiselect value, which was set from
                // multipleFiles.
                if (openFileDialog.Multiselect)
                {
                    var filenames = new List<ChooseFileResult>();
                    foreach (string fileName in openFileDialog.FileNames)
                    {
                        if (!File.Exists(fileName))
                        {
                            var s = "File " + fileName + " was selected but does not seem to exist.";
                            Logger.LogError(s);
                            return new Tuple<string, List<ChooseFileResult>>(s, null);
                        }

                        // If GetFileName throws, the name stays empty but the file is still staged
                        // with its full path.
                        var name = string.Empty;
                        try
                        {
                            name = Path.GetFileName(fileName);
                        }
                        catch (Exception exception)
                        {
                            Logger.LogError("Trying to clean filename failed: ");
                            Logger.LogError(exception.ToString());
                        }

                        // Every selected file is read fully into memory and tried as XML whatever
                        // its extension. A file that expands into DOCUMENT entries is not staged
                        // itself.
                        var fileData = File.ReadAllBytes(fileName);
                        if (!CheckDocmanXml(fileData, ref filenames))
                        {
                            filenames.Add(new ChooseFileResult()
                            {
                                Filename = name,
                                FullPath = fileName,
                                Data = Convert.ToBase64String(fileData),
                                FriendlyFilename = name,
                                Id = Guid.NewGuid(),
                            });
                        }

                    }
                    return new Tuple<string, List<ChooseFileResult>>(string.Empty, filenames);
                }
                else
                {
                    // Unlike the multi-select branch, this one does not try XML expansion and does
                    // not set FriendlyFilename. ChooseAttachments always passes true, so it never
                    // reaches this branch.
                    var filename = openFileDialog.FileName;
                    if (!File.Exists(filename))
                    {
                        var s = "File " + filename + " was chosen but does not seem to exist";
                        Logger.LogError(s);
                        return new Tuple<string, List<ChooseFileResult>>(s, null);
                    }

                    var name = "";
                    try
                    {
                        name = Path.GetFileName(filename);
                    }
                    catch (Exception exception)
                    {
                        Logger.LogError("Trying to clean filename failed:");
                        Logger.LogError(exception.ToString());
                    }

                    return new Tuple<string, List<ChooseFileResult>>(string.Empty, new List<ChooseFileResult>()
                    {
                        new ChooseFileResult()
                        {
                            Filename = name,
                            FullPath = filename,
                            Data = Convert.ToBase64String(File.ReadAllBytes(filename)),
                            Id = Guid.NewGuid(),
                        }
                    });
                }
            }

            // A cancelled dialog returns an empty message and an empty list. ChooseAttachments
            // treats that as success and calls back with an empty list.
            return new Tuple<string, List<ChooseFileResult>>(string.Empty, new List<ChooseFileResult>());
        }
        
        /// <summary>
        /// Runs the picker on the main window's dispatcher because the dialog needs the UI thread.
        /// Results are appended to the staged list before replying, so repeated calls accumulate
        /// entries rather than replacing them. An error message goes to the callback as
        /// ErrorMessage.
        /// </summary>
        public void ChooseAttachments(string defaultDir, string title, IJavascriptCallback callback)
        {
            MainWindow.Instance.Dispatcher.Invoke(() =>
            {
                var data = ChooseFilesAndGetData(true, defaultDir, title);

                if (!string.IsNullOrEmpty(data.Item1))
                {
                    // if there was an error, run the callback
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<string>()
                        {
                            ErrorMessage = data.Item1,
                        }.ToJson());
                    }
                }
                else
                {
                    // otherwise stage all the attachments, and return a list of data the js can deal with.
                    _stagedAttachments.AddRange(data.Item2);

                    // The four lists are projected from the same sequence in the same order, so
                    // index i refers to the same staged entry in each list.
                    var filenames = new List<string>();
                    var friendlyFilenames = new List<string>();
                    var dates = new List<DateTime>();
                    var ids = new List<Guid>();

                    filenames.AddRange(data.Item2.Select(i => i.FullPath));
                    dates.AddRange(data.Item2.Select(i => i.Date));
                    friendlyFilenames.AddRange(data.Item2.Select(i => i.FriendlyFilename));
                    ids.AddRange(data.Item2.Select(i=>i.Id));

                    var filenameFullPaths = new List<FileDetail>();
                    for (var i = 0; i < friendlyFilenames.Count; i ++)
                    {
                        var friendlyName = friendlyFilenames[i];
                        var trueName = filenames[i];
                        var filedate = dates[i];
                        var id = ids[i];

                        // Id is the key the page later passes to RemoveStagedAttachmentById or in
                        // the exclusion list. Filepath is FullPath, which is not set for entries
                        // expanded from XML.
                        var detail = new FileDetail()
                        {
                            Id = id,
                            Filename = friendlyName,
                            Filepath = trueName,
                            Filedate = filedate,
                        };

                        filenameFullPaths.Add(detail);
                    }

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<List<FileDetail>>()
                        {
                            ResultData = filenameFullPaths
                        }.ToJson());
                    }
                }
            });
        }
            
        /// <summary>
        /// Runs the request's redaction and returns a JSON bool. On failure the error message
        /// carries the full exception text, including the stack trace.
        /// </summary>
        public string RedactPatient()
        {
            try
            {
                _request.Redact();
                return new JsonResult<bool>() { ResultData = true }.ToJson();
            }
            catch (Exception e)
            {
                Logger.LogError("Error redacting patient");
                Logger.LogError(e.ToString());

                return new JsonResult<bool>() { ResultData = false, ErrorMessage = "Error: " + e.ToString() }.ToJson();
            }
        }

        /// <summary>
        /// Removes the first staged entry whose Id matches. A malformed id makes Guid.Parse throw,
        /// and the exception is swallowed. An unknown id changes nothing. Where is lazy, so the
        /// parse only runs while Any and First enumerate, and Remove runs after that enumeration
        /// has finished.
        /// </summary>
        public void RemoveStagedAttachmentById(string id)
        {
            
            try
            {
                var attachments = _stagedAttachments.Where(a => a.Id == Guid.Parse(id));

                if (attachments.Any())
                {
                    _stagedAttachments.Remove(attachments.First());
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Commits every staged entry by passing an empty JSON array as the exclusion list.
        /// </summary>
        public object CommitStagedAttachments(bool reimport, IJavascriptCallback callback)
        {
            return CommitStagedAttachmentsWithExclusions(reimport, "[]", callback);
        }

        /// <summary>
        /// Starts a BackgroundWorker and returns true at once; the real outcome arrives through the
        /// callback. The local attachmentThread is the worker, while the _attachmentThread field
        /// supplies the progress callbacks and the OCR engine. DownloadStartedCallback fires
        /// synchronously before the worker starts.
        /// </summary>
        public object CommitStagedAttachmentsWithExclusions(bool reimport, string excludedIds, IJavascriptCallback callback)
        {
            var successes = new List<Status>();
            var attachmentsToAdd = new ItemList<Attachment>();
            var attachmentThread = new BackgroundWorker();
            _attachmentThread.DownloadStartedCallback.Invoke();

            // The JSON literal "null" deserialises to null, which is replaced by an empty list so
            // that nothing is excluded.
            var excludedIdsActual = JsonConvert.DeserializeObject<List<string>>(excludedIds);
            if (excludedIdsActual == null)
            {
                excludedIdsActual = new List<string>();
            }

            // The practice config chooses low or high resolution and whether OCR runs on download.
            // For a manual DC report with options present, those options override both choices.
            var useHighRes = true;
            if (Config.Instance.GetBool(Config.CurrentPractice, ConfigKeys.OcrLowRes))
            {
                useHighRes = false;
            }

            var ocrOnDownload = Config.Instance.GetBool(Config.CurrentPractice, ConfigKeys.OcrOnDownload, true);
            if (_request.ManualDCReport && _request.ReportOptionsActual != null && _request.ReportOptionsActual.Options != null)
            {
                ocrOnDownload = _request.ReportOptionsActual.Options.OcrOnDownload;
                useHighRes = !_request.ReportOptionsActual.Options.OcrLowRes;
            }

            // Walks the shared staged list on the worker thread. Only exclusion strings that parse
            // as GUIDs can match, and invalid ones are ignored.
            attachmentThread.DoWork += delegate (object sender, DoWorkEventArgs args)
            {
                var count = 0;
                foreach (ChooseFileResult resultFile in _stagedAttachments)
                {
                    var excluded = false;
                    foreach (var excludedIdTmp in excludedIdsActual)
                    {
                        var excludedId = Guid.Empty;
                        var isValid = Guid.TryParse(excludedIdTmp, out excludedId);

                        if (isValid && resultFile.Id == excludedId)
                        {
                            excluded = true;
                        }
                    }

                    if (excluded)
                    {
                        // Skip this file because it's been excluded by the user.
                        continue;
                    }

                    // The attachment gets a new Id of its own, unrelated to the staged entry's Id.
                    var attachment = new AttachmentExtract();
                    attachment.Id = Guid.NewGuid().ToString();

                    _attachmentThread.AttachmentStartedCallback.Invoke(attachment);

                    // Set the user
                    attachment.User.Value = TripThread.OrgDetails.CurrentUser.Username;

                    // Set the date from the file picker
                    if (resultFile.Date != DateTime.MinValue)
                    {
                        // Entries with a real date keep it. Undated ones get the current time
                        // minus count seconds, and count only increases in this branch, so three
                        // undated files get now, now-1s and now-2s.
                        attachment.Date.Value = resultFile.Date;
                    }
                    else
                    {
                        attachment.Date.Value = DateTime.Now.AddSeconds(-1 * count++);
                    }

                    attachment.Code.Value = "9b30.";
                    attachment.Scheme = "READ2";
                    attachment.Term.Value = "Scanned Document";
                    // Free text carried from an XML entry is reused, while ordinary picked files
                    // get empty free text.
                    if (resultFile.FreeText != null && !string.IsNullOrEmpty(resultFile.FreeText.Value))
                    {
                        attachment.FreeText = resultFile.FreeText;
                    }
                    else
                    {
                        attachment.FreeText.Value = string.Empty;
                    }

                    attachment.Header.Value = "Attachment";
                    // GetExtension keeps the leading dot, so "scan.pdf" gives ".pdf". XML entries
                    // take their extension from their file name, because their EXT node is not
                    // carried into the staged entry.
                    attachment.Extension.Value = string.IsNullOrEmpty(resultFile.Filename) ? string.Empty : Path.GetExtension(resultFile.Filename);
                    attachment.Filename.Value = resultFile.Filename;
                    // When FullPath is empty, as it is for XML entries, Filename is used as the
                    // file path.
                    attachment.Filepath.Value = string.IsNullOrEmpty(resultFile.FullPath) ? resultFile.Filename : resultFile.FullPath;
                    attachment.DownloadStatus = AttachmentDownloadStatus.ManualDownload;
                    attachment.FileData = resultFile.Data;
                    // The term and free text are redacted before the redaction dictionaries are
                    // connected and the file is converted.
                    _request.Redacter.RedactTerm(attachment);
                    _request.Redacter.RedactFreeText(attachment);

                    attachment.ConnectDictionaries(_request.Redacter.RedactionDictionaries.Values.Cast<IRedactionDictionary>().ToList());

                    // This first conversion's status alone decides success or failure below. When
                    // high resolution is used, a second call with the two flags swapped runs after
                    // OCR.
                    var status = Ocr.ConvertFile_InProcess(attachment, _attachmentCache,
                        true, null, _request, null, !useHighRes, useHighRes);

                    // In low-resolution mode the attachment counts as cached right after the first
                    // pass.
                    if (!useHighRes)
                    {
                        attachment.IsCached = true;
                    }

                    // OCR and highlighting use the report's configured dictionary categories for a
                    // manual DC report, and a fixed set of five categories otherwise.
                    if (ocrOnDownload)
                    {
                        Ocr.OcrAttachment(_attachmentThread.OcrEngine, attachment, _attachmentCache, 0, 0, null, true);
                        var pageResults = new Dictionary<int, OcrPageResults>();

                        var dictionaryCategories = new HashSet<RedactionDictionaryCategory>();
                        if (_request.ManualDCReport)
                        {
                            dictionaryCategories = _request.CreateReportOptions.DictionaryCategories;
                        }
                        else
                        {
                            dictionaryCategories = new HashSet<RedactionDictionaryCategory>()
                            {
                                RedactionDictionaryCategory.Names,
                                RedactionDictionaryCategory.PracticeDictionary,
                                RedactionDictionaryCategory.PracticeManual,
                                RedactionDictionaryCategory.Sensitive,
                                RedactionDictionaryCategory.ThirdParty,
                            };
                        }

                        Ocr.HighlightAttachmentAndSave(_request, attachment,
                            ref pageResults, dictionaryCategories, _request.Redacter, false, true);
                    }

                    if (useHighRes)
                    {
                        Ocr.ConvertFile_InProcess(attachment, _attachmentCache,
                            true, null, _request, null, useHighRes, !useHighRes);
                        attachment.IsCached = true;
                    }

                    // Every page is ticked whatever the conversion status; with a PageCount of
                    // zero nothing happens.
                    for (int i = 0; i < attachment.PageCount; i++)
                    {
                        attachment.SetPageTicked(i);
                    }

                    // On success, empty annotation data is added only when none is tagged yet,
                    // with one page per index; three pages give indices 0, 1 and 2.
                    if (status.IsSuccess())
                    {
                        attachment.IsCached = true;
                        attachment.Ticked = true;

                        if (attachment.GetTag("redaction_data") == null)
                        {
                            var redactionData = new AnnotationData();
                            for (int i = 0; i < attachment.PageCount; i++)
                            {
                                attachment.SetPageTicked(i);
                                redactionData.Pages.Add(new AnnotationPage() {Index = i});
                            }
                            attachment.SetTag("redaction_data", redactionData);
                        }
                    }
                    else
                    {
                        // Failed statuses are collected in successes. The attachment is still
                        // added to the patient, with its failure reason prefixed when reimport is
                        // set.
                        successes.Add(status);
                        if (reimport)
                        {
                            attachment.FailureReason = "Reimport: " + attachment.FailureReason;
                        }
                    }

                    attachmentsToAdd.Add(attachment);
                    _attachmentThread.AttachmentCompletedCallback.Invoke(attachment, true);
                }

                // Attachments join the patient's Attachments and Journal only after the loop. If
                // the loop throws, none are added and the error reaches RunWorkerCompleted.
                foreach (Attachment attachment in attachmentsToAdd.Values)
                {
                    _request.Patient.Attachments.Add(attachment);
                    _request.Patient.Journal.Add(attachment);
                }
            };

            // On error the staged list is kept and the message is sent to the callback. On success
            // the list is cleared and every processed attachment is returned, including failed
            // ones. DownloadCompletedCallback fires in both cases with the success flag.
            attachmentThread.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs args)
            {
                if (args.Error != null)
                {
                    if (callback != null && callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>()
                        {
                            ErrorMessage = args.Error.Message,
                            ResultData = false
                        }.ToJson());
                    }
                }
                else
                {
                    _stagedAttachments?.Clear();
                    var jsonResult = new JsonResult<JsonAttachmentList>()
                    {
                        ResultData = new JsonAttachmentList(attachmentsToAdd),
                    }.ToJson();

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(jsonResult);
                    }
                }
                _attachmentThread.DownloadCompletedCallback.Invoke(args.Error == null);
            };
            attachmentThread.RunWorkerAsync();

            return new JsonResult<bool>() { ResultData = true }.ToJson();
        }

        /// <summary>
        /// Empties the staged list without invoking the callback.
        /// </summary>
        public void CancelStagedAttachents(IJavascriptCallback callback)
        {
            _stagedAttachments?.Clear();
            GC.Collect(); // Just to remove some memory hopefully...
        }

        /// <summary>
        /// Returns an empty string when no request is loaded, and the request's XML otherwise.
        /// </summary>
        public object GetReportXml()
        {
            if (_request == null)
            {
                return string.Empty;
            }
            return _request.ToXml(false, null, false);
        }

        /// <summary>
        /// Returns "True" when there is no request and "False" when one is present.
        /// </summary>
        public string RequestLoaded()
        {
            return (_request == null).ToString();
        }

        /// <summary>
        /// Looks up the service and makes the synchronous web call on a background task. The bool
        /// result or a generic error goes to the callback, and the exception details are discarded.
        /// </summary>
        public void HomeWorkingEnabled(IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var service = App.WebService.Service.GetService("V3");
                    var v3 = App.WebService.Service.GetPracticeClientV3(false, false);
                    var ret = v3.HomeWorkingEnabled(service.PracticeId);  // synchronous call
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>()
                        {
                            ResultData = ret
                        }.ToJson());
                    }
                }
                catch
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>()
                        {
                            ErrorMessage = "Failed to call homeworking enabled",
                        }.ToJson());
                    }
                }
            });
        }

        /// <summary>
        /// Reports whether any journal item has the code "_ADDITIONALINFO". With no patient it
        /// reports false.
        /// </summary>
        public string HasAdditionalInfo()
        {
            if (_request.Patient == null)
            {
                return new JsonResult<bool>() {ResultData = false}.ToJson();
            }

            var result =
                _request.Patient.Journal.Values.Any(
                    i => i.Code.Value == "_ADDITIONALINFO");

            return new JsonResult<bool>() { ResultData = result }.ToJson();
        }
    }
}
