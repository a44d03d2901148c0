/*
 * Exposes request, report, dictionary, logging and file-system operations to script in the
 * embedded Chromium page, returning results as JSON built from JsonResult<T> with ResultData and
 * ErrorMessage fields. Most request methods share the _request field, which OpenIGPR can replace,
 * and check it for null before touching it. Long work such as uploads, sending, loading and
 * dictionary resets runs on a BackgroundWorker or thread-pool Task. For those methods the
 * immediate return only says the work started, and the real outcome reaches the page later through
 * an IJavascriptCallback. File helpers pass every path through SubstituteString first, so
 * placeholders like %appdata% or %requestid% are expanded before disk access.
 */
using App.WebService;
using CefSharp;
using ExtractCore.Utility;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using Logger = ExtractCore.Utility.Logger;

namespace App.CustomControls
{
	public partial class EmbeddedPageChrome
	{
		/// <summary>
		/// Deserializes payment details, builds a prepayment payload for the practice, then uploads
		/// it and refreshes the internal message on a BackgroundWorker. The return value only
		/// reports rejected input or that the worker started. The callback later gets ResultData
		/// true only when both the upload and UpdateInternalMessage succeed.
		/// </summary>
		[LogData("PrepayRequest")]
		public string PrepayRequest(string payload, IJavascriptCallback callback)
		{
			if (_request == null)
			{
				Logger.LogError("Cannot change fee, empty request");
				return new JsonResult<string> {ErrorMessage = "No request set"}.ToJson();
			}

			if (string.IsNullOrEmpty(payload))
			{
				Logger.LogError("Empty payload");
				return new JsonResult<string> { ErrorMessage = "Empty payment payload" }.ToJson();
			}

			try
			{
				JsonPaymentDetails paymentDetails =
					Newtonsoft.Json.JsonConvert.DeserializeObject<JsonPaymentDetails>(payload);

				// Runs on the calling thread, so an exception here, like a bad payload, is caught
				// below and reported as a parse failure before any worker starts.
				byte[] prepaymentPayload = MakePrepaymentPayload(paymentDetails, TripThread.OrgDetails.Practice);

				BackgroundWorker makePrepaymentWorker = new BackgroundWorker();

				makePrepaymentWorker.DoWork += ((sender, args) =>
				{
					Status upload = _request.UploadPrepaymentData(
						paymentDetails.Fee, prepaymentPayload, null);

					// Each step that fails sets Result false and stops, so the internal message is
					// never updated after a failed upload.
					if (upload.IsSuccess() == false)
					{
						args.Result = false;
						return;
					}

					var updateresult = _request.UpdateInternalMessage();

					if (updateresult.IsSuccess() == false)
					{
						args.Result = false;
						return;
					}

					args.Result = true;
				});

				makePrepaymentWorker.RunWorkerCompleted += ((sender, result) =>
				{
					// An exception thrown inside DoWork arrives here as result.Error; reading
					// result.Result in that case would throw, so this branch reports the error
					// message instead.
					if (result.Error != null)
					{
						Logger.LogError("Error during prepayment");
						Logger.LogError(result.Error.ToString());

						if (callback != null && callback.CanExecute)
						{
							callback.ExecuteAsync(new JsonResult<bool> { ResultData = false, ErrorMessage = result.Error.Message }.ToJson());
						}
					}
					else
					{
						if (callback != null && callback.CanExecute)
						{
							callback.ExecuteAsync(new JsonResult<bool> { ResultData = (bool)result.Result }.ToJson());
						}
					}
				});

				// Returns at once; the upload continues in the background and the handlers above
				// report to the callback.
				makePrepaymentWorker.RunWorkerAsync();

				return new JsonResult<bool> { ResultData = true }.ToJson();
			}
			catch (Exception e)
			{
				Logger.LogError("Exception parsing payload");
				Logger.LogError(e.ToString());

				return new JsonResult<bool> { ErrorMessage = "Failed to parse payload", ResultData = false }.ToJson();
			}
		}

		/// <summary>
		/// Loads the practice configuration on the thread pool for a practice id built from the
		/// clinical-system string and the practice id, then reports true or false through the
		/// callback.
		/// </summary>
		public void TryLoadPracticeConfig(string clinicalSystem, string practiceId, IJavascriptCallback callback)
		{
			Task.Factory.StartNew(() =>
			{
				
				Status status = PracticeConfig.Load(true,
					Service.MakePracticeId(Config.ClinicalSystemFromString(clinicalSystem), practiceId));

				if (status.IsSuccess())
				{
					if (callback.CanExecute)
					{
						callback.ExecuteAsync(new JsonResult<bool> { ResultData = true }.ToJson());
					}
				}
				else if (callback.CanExecute)
				{
					callback.ExecuteAsync(new JsonResult<bool> { ResultData = false }.ToJson());
				}
			});
		}
		
		/// <summary>
		/// Copies payment details onto the given request, then runs AcceptAndSend on a
		/// BackgroundWorker, forwarding progress to progressCallback and the final Status to
		/// callback. If paymentData does not deserialize, the details fall back to the practice
		/// configuration and the request's RealPaymentFee.
		/// </summary>
		string SendReportActual(Request request, string paymentData, IJavascriptCallback callback, IJavascriptCallback progressCallback)
		{
			JsonPaymentDetails payment;

			try
			{
				payment = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonPaymentDetails>(paymentData);
			}
			catch
			{
				payment = new JsonPaymentDetails
				{
					BankAccountName = PracticeConfig.BankAccountName,
					BankAccountNumber = PracticeConfig.AccountNumber,
					BankAccountSortCode = PracticeConfig.SortCode,
					ChequePayeeName = PracticeConfig.ChequePayeeName,
					Fee = request.RealPaymentFee,
					IsBacs = PracticeConfig.IsBacs,
					SurgeryReference = PracticeConfig.PaymentReference
				};
			}

			// WorkerReportsProgress must be true, or any ReportProgress call made through the
			// worker passed to AcceptAndSend would throw instead of raising ProgressChanged.
			BackgroundWorker worker = new BackgroundWorker
			{
				WorkerReportsProgress = true
			};

			// Each progress report is forwarded as a JsonResult<int>, e.g. 40 becomes ResultData
			// 40.
			worker.ProgressChanged += ((sender, state) =>
			{
				if (progressCallback != null && progressCallback.CanExecute)
				{
					progressCallback.ExecuteAsync(new JsonResult<int> { ResultData = state.ProgressPercentage }.ToJson());
				}
			});

			worker.DoWork += ((sender, args) =>
			{
				args.Result = request.AcceptAndSend(worker);
			});

			worker.RunWorkerCompleted += ((sender, args) =>
			{
				if (args.Error == null)
				{
					// A Status from AcceptAndSend decides success; on failure its Message goes to
					// the page as ErrorMessage.
					Status send = args.Result as Status;

					if (send.IsSuccess())
					{
						if (callback.CanExecute)
						{
							callback.ExecuteAsync(new JsonResult<bool> { ResultData = true }.ToJson());
						}
					}
					else
					{
						if (callback.CanExecute)
						{
							callback.ExecuteAsync(new JsonResult<bool>
								{ResultData = false, ErrorMessage = send.Message}.ToJson());
						}
					}
				}
				else
				{
					if (callback.CanExecute)
					{
						callback.ExecuteAsync(new JsonResult<bool> { ResultData = false, ErrorMessage = args.Error.Message }.ToJson());
					}
				}
			});

			// NewPaymentDetailsPerReport picks the source of the payment fields: the page's
			// details or the stored practice configuration. IsBacs true maps to "BACS", false to
			// "Cheque". Only method, account and payee fields are copied here; the fee is not.
			if (PracticeConfig.NewPaymentDetailsPerReport)
			{
				request.PaymentMethod = payment.IsBacs ? "BACS" : "Cheque";
				request.BankAccountName = payment.BankAccountName;
				request.BankAccountNumber = payment.BankAccountNumber;
				request.BankAccountSortcode = payment.BankAccountSortCode;
				request.ChequePayeeName = payment.ChequePayeeName;
			}
			else
			{
				request.PaymentMethod = PracticeConfig.IsBacs ? "BACS" : "Cheque";
				request.BankAccountName = PracticeConfig.BankAccountName;
				request.BankAccountNumber = PracticeConfig.AccountNumber;
				request.BankAccountSortcode = PracticeConfig.SortCode;
				request.ChequePayeeName = PracticeConfig.ChequePayeeName;
			}

			// A non-empty reference from the page wins; an empty one falls back to the configured
			// practice reference.
			if (string.IsNullOrEmpty(payment.SurgeryReference))
			{
				request.PaymentRef = PracticeConfig.PaymentReference;
			}
			else
			{
				request.PaymentRef = payment.SurgeryReference;
			}

			// Started only after the request fields above are set, so AcceptAndSend sees the
			// chosen payment details.
			worker.RunWorkerAsync();

			return new JsonResult<bool> { ResultData = true }.ToJson();
		}

		/// <summary>
		/// Sends the current _request using the shared logic above.
		/// </summary>
		[LogData("SendReport")]
		public string SendReport(string paymentData, IJavascriptCallback callback, IJavascriptCallback progressCallback)
		{
			return SendReportActual(_request, paymentData, callback, progressCallback);
		}

		/// <summary>
		/// Starts a background save of the current request. The callback gets the success value
		/// from SaveBackground as is, not wrapped in a JsonResult. ResultData true here only means
		/// the save was started.
		/// </summary>
		[LogData("SaveRequest")]
		public string SaveRequest(IJavascriptCallback callback)
		{
			if (_request == null)
			{
				Logger.LogError("Cannot save request, not set");
				return new JsonResult<string> {ErrorMessage = "No request set"}.ToJson();
			}

			try
			{
				_request.SaveBackground(success =>
				{
					if (callback != null && callback.CanExecute)
					{
						callback.ExecuteAsync(success);
					}
				});

				return new JsonResult<bool> { ResultData = true }.ToJson();
			}
			catch(Exception e)
			{
				Logger.LogError("Unknown exception saving request");
				Logger.LogError(e.ToString());

				return new JsonResult<bool> { ResultData = false }.ToJson();
			}
		}

		/// <summary>
		/// Stores third-party XML on the request only if it parses. The parse result is discarded,
		/// so the original string is what gets kept.
		/// </summary>
		public string SetThirdPartyPayload(string xmlPayload)
		{
			if (_request == null)
			{
				Logger.LogError("Cannot get data, empty request");
				return new JsonResult<string> { ErrorMessage = "No request set" }.ToJson();
			}

			try
			{
				ExtractCore.Utility.Xml.ParseDocument(xmlPayload, "");

				_request.ThirdPartyPayload = xmlPayload;
			}
			catch
			{
				return new JsonResult<bool> { ErrorMessage = "Error parsing Xml payload" }.ToJson();
			}


			return new JsonResult<bool> { ResultData = true }.ToJson();
		}

		/// <summary>
		/// Stores free-form extra data on the request and, unless the report is a manual DC report,
		/// refreshes the internal message so the change is carried into it.
		/// </summary>
		public object SetExtraData(string data)
		{
			if (_request == null)
			{
				Logger.LogError("Cannot get data, empty request");
				return new JsonResult<string> { ErrorMessage = "No request set" }.ToJson();
			}

			_request.ExtraData = data;

			if (_request.ManualDCReport == false)
			{
				_request.UpdateInternalMessage();
			}

			return new JsonResult<bool> { ResultData = true };
		}

		/// <summary>
		/// Runs the wait-condition update on the UI dispatcher; Invoke blocks the caller until the
		/// UI thread has applied it.
		/// </summary>
		public void SetWaitCondition(int id, int val)
		{
			MainWindow.Instance.Dispatcher.Invoke((Action)(() =>
			{
				MainDlg.Instance().SetWaitCondition(id, val);
			}));
		}

		/// <summary>
		/// Tries to open the file named by _igprFilename with the given password on the thread
		/// pool. On success it replaces _request and _attachmentCache, then calls
		/// _reinitializeAction with the new request.
		/// </summary>
		public void OpenIGPR(string password, IJavascriptCallback callback)
		{
			Task.Factory.StartNew(() =>
			{
				if (MainDlg.TryLoadIGPR(_igprFilename, out LoadedRequestData data, password))
				{
					_request = data.Request;
					_attachmentCache = data.Request.Cache;
					_reinitializeAction?.Invoke(_request);

					// When there is no space, ResultData is still true and "No space" comes back
					// as ErrorMessage, so the page must check both fields to tell a full success
					// from a load with this warning.
					if (data.DCHasSpace)
					{
						if (callback.CanExecute)
						{
							callback.ExecuteAsync(new JsonResult<bool> { ResultData = true }.ToJson());
						}
					}
					else
					{
						if (callback.CanExecute)
						{
							callback.ExecuteAsync(new JsonResult<bool>
								{ErrorMessage = "No space", ResultData = true}.ToJson());
						}
					}
				}
				else
				{
					if (callback.CanExecute)
					{
						callback.ExecuteAsync(new JsonResult<bool>
							{ResultData = false, ErrorMessage = "Error decrypting"}.ToJson());
					}
				}
			});
		}

		/// <summary>
		/// Returns the extra data stored by SetExtraData, wrapped as a JsonResult&lt;string&gt;.
		/// </summary>
		public object GetExtraData()
		{
			if (_request == null)
			{
				Logger.LogError("Cannot get data, empty request");
				return new JsonResult<string> { ErrorMessage = "No request set" }.ToJson();
			}

			return new JsonResult<string> { ResultData = _request.ExtraData }.ToJson();
		}

		/// <summary>
		/// Stores the interactive XML and, as in SetExtraData, refreshes the internal message
		/// unless the report is a manual DC report.
		/// </summary>
		public object SetInteractiveData(string data)
		{
			if (_request == null)
			{
				Logger.LogError("Cannot get data, empty request");
				return new JsonResult<string> { ErrorMessage = "No request set" }.ToJson();
			}

			_request.InteractiveXml = data;

			if (_request.ManualDCReport == false)
			{
				_request.UpdateInternalMessage();
			}

			return new JsonResult<bool> { ResultData = true };
		}

		/// <summary>
		/// Converts the stored interactive XML to JSON for the page. Only reports whose definition
		/// is interactive are allowed.
		/// </summary>
		public object GetInteractiveData()
		{
			if (_request == null)
			{
				Logger.LogError("Cannot get data, empty request");
				return new JsonResult<string> { ErrorMessage = "No request set" }.ToJson();
			}

			if (_request.Definition.IsInteractive == false)
			{
				Logger.LogError("Trying to load interactive data from a non-interactive report");
				return new JsonResult<string> { ErrorMessage = "Invalid request to load interactive data from" }.ToJson();
			}

			try
			{
				var xmlRequest = _request.InteractiveXml;

				if(string.IsNullOrEmpty(xmlRequest) == false)
				{
					// SerializeXmlNode on the document element gives JSON keyed by the root
					// element name, e.g. <form><a>1</a></form> becomes {"form":{"a":"1"}}.
					var json = Newtonsoft.Json.JsonConvert.SerializeXmlNode(ExtractCore.Utility.Xml.ParseDocument(xmlRequest, "").DocumentElement);

					return new JsonResult<string> { ResultData = json }.ToJson();
				}
				else
				{
					// No stored XML yet gives an empty JSON object rather than an error, so the
					// page can start from a blank form.
					return new JsonResult<string> { ResultData = "{}" }.ToJson();
				}
			}
			catch
			{
				return new JsonResult<string> { ErrorMessage = "Error parsing interactive xml" }.ToJson();
			}
		}

		/// <summary>
		/// Returns a RequestView of the current request as JSON. With no request it returns a bare
		/// "{}" that is not wrapped in a JsonResult.
		/// </summary>
		[LogData("GetReport")]
		public object GetReport()
		{
			if (_request == null)
			{
				return "{}";
			}

			return new RequestView(_request).ToJson();
		}

		/// <summary>
		/// Asks the main window for the names of the visible buttons and passes the list to the
		/// callback as JsonResult&lt;List&lt;string&gt;&gt;.
		/// </summary>
		public void GetButtonsVisible(IJavascriptCallback callback)
		{
			MainWindow.GetButtonsVisible(buttons =>
			{
				if (callback != null && callback.CanExecute)
				{
					callback.ExecuteAsync(new JsonResult<List<string>> { ResultData = buttons }.ToJson());
				}
				else
				{
					if (callback.CanExecute)
					{
						callback.ExecuteAsync(new JsonResult<bool> { ErrorMessage = "Error getting buttons" }.ToJson());
					}
				}
			});
		}

		#region Logging
		/// <summary>
		/// Logging runs on a thread-pool task so the page never waits on the logger. Separate tasks
		/// may run in any order, so messages sent close together can be written out of order.
		/// </summary>
		public void Log(string msg)
		{
			Task.Factory.StartNew(() => { Logger.Log(msg); });
		}

		public void LogLevel(string msg, int level)
		{
			// The integer is cast straight to Logger.LogLevel; a value with no matching enum
			// member is not rejected by the cast.
			Task.Factory.StartNew(() => { Logger.Log(msg, (Logger.LogLevel) level); });
		}

		public void LogTagLevel(string msg, string tag, int level)
		{
			// Logger.Log takes the tag before the message, the reverse of this method's parameter
			// order.
			Task.Factory.StartNew(() => { Logger.Log(tag, msg, (Logger.LogLevel)level); });
		}

		public void DebugLog(object arg1, object arg2, object arg3, object arg4)
		{
		}
		#endregion

		#region Utility
		/// <summary>
		/// Returns a new random GUID as a string, for script that needs unique ids.
		/// </summary>
		public string NewGuid()
		{
			return Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Expands placeholders in a path or string. Replace is case-sensitive, so "%AppData%" is
		/// left as is. Example: "%appdata%\\out.txt" becomes the roaming application-data folder
		/// followed by "\\out.txt".
		/// </summary>
		public string SubstituteString(string value)
		{
			var sub = value.Replace("%appdata%", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData))
				.Replace("%localappdata%", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData))
				.Replace("%commonappdata%", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData))
				.Replace("%userprofile%", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile))
				.Replace("%user%", Environment.UserName);

			// Request placeholders are expanded only while a request is loaded; otherwise
			// %requestid% and the rest stay in the text literally.
			if (_request != null)
			{
				sub = sub.Replace("%requestid%", _request.Id)
					.Replace("%thirdpartyid%", _request.ThirdPartyId);

				// Patient names are expanded only when the request has a patient.
				if (_request.Patient != null)
				{
					sub = sub.Replace("%p_fname%", _request.Patient.Firstname.Value)
						.Replace("%p_sname%", _request.Patient.Surname.Value);
				}
			}

			return sub;
		}

		/// <summary>
		/// Writes text to the expanded path, replacing any existing file. An IOException comes back
		/// to the page without logging; any other exception is also logged.
		/// </summary>
		public string WriteFile(string path, string data)
		{
			if (string.IsNullOrEmpty(path))
			{
				return new JsonResult<bool> { ResultData = false }.ToJson();
			}

			var sub = SubstituteString(path);

			try
			{
				File.WriteAllText(sub, data);

				return new JsonResult<bool> { ResultData = true }.ToJson();
			}
			catch(IOException error)
			{
				return new JsonResult<bool> { ErrorMessage = error.Message, ResultData = false }.ToJson();
			}
			catch(Exception error)
			{
				Logger.LogError(error.ToString());

				return new JsonResult<bool> { ErrorMessage = error.Message, ResultData = false }.ToJson();
			}
		}

		/// <summary>
		/// Decodes base64 and writes the bytes to the expanded path. Bad base64 throws a
		/// FormatException, which the general catch logs and reports.
		/// </summary>
		public string WriteFileBase64(string path, string base64)
		{
			if (string.IsNullOrEmpty(path))
			{
				return new JsonResult<bool> { ResultData = false }.ToJson();
			}

			var sub = SubstituteString(path);

			try
			{
				File.WriteAllBytes(sub, Convert.FromBase64String(base64));

				return new JsonResult<bool> { ResultData = true }.ToJson();
			}
			catch (IOException error)
			{
				return new JsonResult<bool> { ErrorMessage = error.Message, ResultData = false }.ToJson();
			}
			catch (Exception error)
			{
				Logger.LogError(error.ToString());

				return new JsonResult<bool> { ErrorMessage = error.Message, ResultData = false }.ToJson();
			}
		}

		/// <summary>
		/// Copies a file after expanding both paths, refusing to overwrite. A missing source or an
		/// existing destination is reported before any copy is tried.
		/// </summary>
		public string CopyFile(string path, string dest)
		{
			if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(dest))
			{
				return new JsonResult<bool> { ResultData = false }.ToJson();
			}

			var sub = SubstituteString(path);
			var subDest = SubstituteString(dest);

			if (File.Exists(sub) == false)
			{
				return new JsonResult<bool>
				{
					ErrorMessage = "Source file doesn't exist",
					ResultData = false
				}.ToJson();
			}

			if (File.Exists(subDest))
			{
				return new JsonResult<bool>
				{
					ErrorMessage = "Destination file already exists",
					ResultData = false
				}.ToJson();
			}

			try
			{
				// File.Copy without the overwrite flag also throws if the destination appears
				// after the check above; that lands in the IOException branch.
				File.Copy(sub, subDest);
				return new JsonResult<bool> {ResultData = true}.ToJson();
			}
			catch(IOException error)
			{
				return new JsonResult<bool> {ErrorMessage = error.Message, ResultData = false}.ToJson();
			}
			catch (Exception error)
			{
				Logger.LogError(error.ToString());
				return new JsonResult<bool> {ErrorMessage = error.Message, ResultData = false}.ToJson();
			}
		}

		/// <summary>
		/// Moves a file after expanding both paths. File.Move fails with an IOException if the
		/// destination exists, which is returned as the error message.
		/// </summary>
		public string MoveFile(string src, string dest)
		{
			if (string.IsNullOrEmpty(src) || string.IsNullOrEmpty(dest))
			{
				return new JsonResult<bool> { ResultData = false }.ToJson();
			}

			var sub = SubstituteString(src);
			var subDest = SubstituteString(dest);

			try
			{
				File.Move(sub, subDest);

				return new JsonResult<bool> { ResultData = true }.ToJson();
			}
			catch (IOException error)
			{
				return new JsonResult<bool> {ErrorMessage = error.Message, ResultData = false}.ToJson();
			}
			catch (Exception error)
			{
				Logger.LogError(error.ToString());

				return new JsonResult<bool> { ErrorMessage = error.Message, ResultData = false }.ToJson();
			}
		}

		/// <summary>
		/// Ensures a directory exists at the expanded path. An existing directory counts as
		/// success, and Directory.CreateDirectory also creates any missing parent folders.
		/// </summary>
		public string CreateDirectory(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return new JsonResult<bool> { ErrorMessage = "Empty path provided", ResultData = false }.ToJson();
			}

			var sub = SubstituteString(path);

			if (Directory.Exists(sub))
			{
				return new JsonResult<bool> {ResultData = true}.ToJson();
			}

			try
			{
				Directory.CreateDirectory(sub);
				return new JsonResult<bool> { ResultData = true }.ToJson();
			}
			catch (Exception error)
			{
				Logger.LogError(error.ToString());
				return new JsonResult<bool> {ErrorMessage = error.Message, ResultData = false}.ToJson();
			}
		}

		/// <summary>
		/// Shows a folder picker on the UI thread. The chosen path goes to the callback. On cancel
		/// the callback gets a JsonResult with no data, which the page can read as no selection.
		/// </summary>
		public void ChooseDirectory(IJavascriptCallback callback)
		{
			MainWindow.Instance.Dispatcher.Invoke((Action)(() =>
			{
				FolderBrowserDialog diag = new FolderBrowserDialog();
				if (diag.ShowDialog(MainDlg.Instance()) == DialogResult.OK)
				{
					if (callback.CanExecute)
					{
						callback.ExecuteAsync(new JsonResult<string> { ResultData = diag.SelectedPath }.ToJson());
					}
				}
				else
				{
					if (callback.CanExecute)
					{
						callback.ExecuteAsync(new JsonResult<string>().ToJson());
					}
				}
			}));
		}

		/// <summary>
		/// Lists files directly inside the expanded folder, not subfolders, as full paths. Any
		/// error comes back as a message in a JsonResult&lt;bool&gt;.
		/// </summary>
		public string ListDirectoryFiles(string src)
		{
			try
			{
				return new JsonResult<List<string>> { ResultData = Directory.GetFiles(SubstituteString(src)).ToList() }.ToJson();
			}
			catch (Exception error)
			{
				Logger.LogError($"Exception: {error   }");
				return new JsonResult<bool> { ErrorMessage = error.Message }.ToJson();
			}
		}

		/// <summary>
		/// Lists the immediate subfolders of the expanded folder as full paths, with errors handled
		/// as in ListDirectoryFiles.
		/// </summary>
		public string ListDirectoryFolders(string src)
		{
			try
			{
				return new JsonResult<List<string>> { ResultData = Directory.GetDirectories(SubstituteString(src)).ToList() }.ToJson();
			}
			catch (Exception error)
			{
				Logger.LogError($"Exception: {error   }");
				return new JsonResult<bool> { ErrorMessage = error.Message }.ToJson();
			}
		}

		/// <summary>
		/// Moves or renames a directory after expanding both paths; errors are handled as in
		/// MoveFile.
		/// </summary>
		public string MoveDirectory(string src, string dest)
		{
			if (string.IsNullOrEmpty(src) || string.IsNullOrEmpty(dest))
			{
				return new JsonResult<bool> { ResultData = false }.ToJson();
			}

			var sub = SubstituteString(src);
			var subDest = SubstituteString(dest);

			try
			{
				Directory.Move(sub, subDest);

				return new JsonResult<bool> { ResultData = true }.ToJson();
			}
			catch (IOException error)
			{
				return new JsonResult<bool> { ErrorMessage = error.Message, ResultData = false }.ToJson();
			}
			catch (Exception error)
			{
				Logger.LogError(error.ToString());

				return new JsonResult<bool> { ErrorMessage = error.Message, ResultData = false }.ToJson();
			}
		}

		/// <summary>
		/// Reports whether a file exists at the expanded path. File.Exists returns false, not an
		/// error, for most invalid or inaccessible paths.
		/// </summary>
		public string FileExists(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return new JsonResult<bool> { ResultData = false }.ToJson();
			}

			try
			{
				return new JsonResult<bool> { ResultData = File.Exists(SubstituteString(path)) }.ToJson();
			}
			catch(IOException error)
			{
				return new JsonResult<bool> {ErrorMessage = error.Message, ResultData = false}.ToJson();
			}
			catch (Exception error)
			{
				Logger.LogError(error.ToString());
				return new JsonResult<bool> { ErrorMessage = error.Message, ResultData = false }.ToJson();
			}
		}

		/// <summary>
		/// Looks up a dictionary by name, trimmed and lowercased. "practice" is served from the
		/// main dialog's practice dictionary even with no request loaded. Other names are compared
		/// against the request's keys, so " Drugs " matches only a key stored as "drugs".
		/// </summary>
		public string GetDictionary(string name)
		{
			if (name.ToLower().Trim() == "practice")
			{
				return new JsonResult<RequestDictionary>{ResultData = MainDlg.CurrentPracticeDictionary()}.ToJson();
			}

			if (_request == null)
			{
				Logger.LogError("No request set - cannot get dictionary");
				return new JsonResult<bool> { ErrorMessage = "No request set", ResultData = false }.ToJson();
			}

			foreach (var pair in _request.Dictionaries)
			{
				if (name.Trim().ToLower() == pair.Key)
				{
					return new JsonResult<RequestDictionary> { ResultData = pair.Value }.ToJson();
				}
			}

			return new JsonResult<bool> { ErrorMessage = "Dictionary does not exist", ResultData = false }.ToJson();
		}

		/// <summary>
		/// Resolves a dictionary for the edit methods below, returning null when none is found.
		/// Unlike GetDictionary, the request's dictionaries are searched even for "practice". A
		/// request key equal to the cleaned name replaces the practice dictionary, and the last
		/// matching key wins.
		/// </summary>
		RequestDictionary GetDictionaryInternal(string name)
		{
			RequestDictionary dict = null;
			var cleanName = name.ToLower().Trim();

			if (cleanName == "practice")
			{
				dict = MainDlg.CurrentPracticeDictionary();
			}

			if (_request == null && dict == null)
			{
				Logger.LogError("No request set - cannot get dictionary");
				return null;
			}

			if (_request != null)
			{
				foreach (var pair in _request.Dictionaries)
				{
					if (cleanName == pair.Key)
					{
						dict = pair.Value;
					}
				}
			}

			return dict;
		}

		/// <summary>
		/// Removes an entry from the resolved dictionary. When name is exactly "practice", matched
		/// case-sensitively and without trimming, the word is also removed from the practice
		/// dictionary and a failure Status is returned to the page.
		/// </summary>
		public string RemoveItemFromDictionary(string name, string value)
		{
			var dict = GetDictionaryInternal(name);

			if (dict == null)
			{
				return new JsonResult<bool> { ErrorMessage = "Dictionary does not exist", ResultData = false }.ToJson();
			}

			try
			{
				dict.RemoveEntry(value);

				if (name == "practice")
				{
					Status stat = MainDlg.CurrentPracticeDictionary().RemoveWord(value);
					if (!stat.IsSuccess())
					{
						return new JsonResult<bool> { ErrorMessage = stat.Message, ResultData = false }.ToJson();
					}
				}
			}
			catch (Exception e)
			{
				Logger.LogError("Error removing item from dictionary");
				Logger.LogError(e.ToString());
			}

			return new JsonResult<bool> { ResultData = true }.ToJson();
		}

		/// <summary>
		/// Adds or updates an entry in the resolved dictionary, then refreshes the practice
		/// dictionary view.
		/// </summary>
		public string AddItemToDictionary(string name, string value, string isChecked)
		{
			var dict = GetDictionaryInternal(name);

			// An empty flag defaults to checked; only the text "true", ignoring case and spaces,
			// counts as checked, so "TRUE " is true and "yes" is false.
			if(string.IsNullOrEmpty(isChecked))
			{
				isChecked = "true";
			}

			var check = isChecked.Trim().ToLower() == "true";
			// Values are stored trimmed and uppercased, e.g. " aspirin " becomes "ASPIRIN", so
			// lookups by the original casing will not match.
			var clean = value.Trim().ToUpper();

			if (dict == null)
			{
				return new JsonResult<bool> {ErrorMessage = "Dictionary does not exist", ResultData = false}.ToJson();
			}

			try
			{
				dict.AddOrUpdateEntry(clean, check);

				// As in RemoveItemFromDictionary, only the exact name "practice" also adds the
				// word to the practice dictionary.
				if (name == "practice")
				{
					Status stat = MainDlg.CurrentPracticeDictionary().AddWord(clean);
					if (!stat.IsSuccess())
					{
						return new JsonResult<bool> { ResultData = false, ErrorMessage = stat.Message }.ToJson();
					}
				}

				RefreshPracticeDictionary();

				return new JsonResult<bool> { ResultData = true }.ToJson();
			}
			catch (Exception e)
			{
				Logger.LogError("Error removing item from dictionary");
				Logger.LogError(e.ToString());
				return new JsonResult<bool> { ResultData = false, ErrorMessage = e.Message }.ToJson();
			}
		}

		/// <summary>
		/// Resets the practice dictionary on the thread pool and sends true or the failure message
		/// to the callback.
		/// </summary>
		public void ResetDictionary(IJavascriptCallback callback)
		{
			var task = Task.Factory.StartNew(() =>
			{
				Status stat = MainDlg.CurrentPracticeDictionary().ResetDictionary();

				if(stat.IsSuccess())
				{
					if (callback.CanExecute)
					{
						callback.ExecuteAsync(new JsonResult<bool>{ResultData = true}.ToJson());
					}
				}
				else
				{
					if (callback.CanExecute)
					{
						callback.ExecuteAsync(new JsonResult<bool> {ErrorMessage = stat.Message}.ToJson());
					}
				}
			});
		}

		/// <summary>
		/// Asks the host to close the report through _closeReportAction, if one is set.
		/// </summary>
		public void CloseReport()
		{
			_closeReportAction?.Invoke();
		}

		/// <summary>
		/// Downloads the whole resource into memory and returns it as base64. A relative or
		/// malformed URL makes the Uri constructor throw, which is reported as "Invalid URL".
		/// </summary>
		public string DownloadFile(string url)
		{
			Uri uri;

			try
			{
				uri = new Uri(url);
			}
			catch
			{
				return new JsonResult<bool> { ErrorMessage = "Invalid URL", ResultData = false }.ToJson();
			}

			try
			{
				GZipWebClient client = new GZipWebClient();

				return new JsonResult<string> { ResultData = Convert.ToBase64String(client.DownloadData(uri)) }.ToJson();
			}
			catch (Exception error)
			{
				Logger.LogError($"Exception during download");
				Logger.LogError(error.ToString());
				return new JsonResult<bool> {ErrorMessage = error.Message}.ToJson();
			}
		}

		/// <summary>
		/// Downloads the resource in full, in memory and on the calling thread, then writes it to
		/// the expanded destination, replacing any existing file.
		/// </summary>
		public string DownloadToFile(string url, string destination, IJavascriptCallback callback)
		{
			Uri uri;

			try
			{
				uri = new Uri(url);
			}
			catch
			{
				return new JsonResult<bool> { ErrorMessage = "Invalid URL", ResultData = false }.ToJson();
			}

			if (string.IsNullOrEmpty(destination))
			{
				return new JsonResult<bool> { ErrorMessage = "Empty destination provided", ResultData = false }.ToJson();
			}

			var sub = SubstituteString(destination);

			try
			{
				GZipWebClient client = new GZipWebClient();

				byte[] bytes = client.DownloadData(uri);
				File.WriteAllBytes(sub, bytes);

				return new JsonResult<bool> { ResultData = true }.ToJson();
			}
			catch (Exception error)
			{
				Logger.LogError($"Exception during download");
				Logger.LogError(error.ToString());
				return new JsonResult<bool> { ResultData = false, ErrorMessage = error.Message }.ToJson();
			}
		}

		/// <summary>
		/// Hashes a file with SHA-256 or MD5, chosen by name ignoring case and spaces, and returns
		/// the digest as base64, not hex. A SHA-256 digest is 32 bytes and 44 base64 characters; an
		/// MD5 digest is 16 bytes and 24 characters.
		/// </summary>
		public string HashFile(string path, string type)
		{
			if (string.IsNullOrEmpty(path))
			{
				return new JsonResult<bool> { ErrorMessage = "Empty filename provided", ResultData = false }.ToJson();
			}

			var cleanedType = type.ToLower().Trim();

			if (string.IsNullOrEmpty(type) || (cleanedType != "sha256" && cleanedType != "md5"))
			{
				return new JsonResult<bool> { ResultData = false, ErrorMessage = "Invalid hash type" }.ToJson();
			}

			var sub = SubstituteString(path);

			if (File.Exists(sub) == false)
			{
				return new JsonResult<bool> { ErrorMessage = "File does not exist", ResultData = false }.ToJson();
			}

			try
			{
				// The file is opened read-only with FileShare.Read, so other readers can keep it
				// open while it is hashed.
				using (var stream = new FileStream (sub, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					using (HashAlgorithm sha = cleanedType == "md5" ? (HashAlgorithm)MD5.Create() : SHA256.Create())
					{
						byte[] hash = sha.ComputeHash(stream);

						return new JsonResult<string> { ResultData = Convert.ToBase64String(hash) }.ToJson();
					}
				}
			}
			catch (Exception error)
			{
				Logger.LogError($"Exception during hash");
				Logger.LogError(error.ToString());
				return new JsonResult<bool> { ResultData = false, ErrorMessage = error.Message }.ToJson();
			}
		}

		#endregion //Utility
	}
}
