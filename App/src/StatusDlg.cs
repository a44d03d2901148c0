using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;
using App.CustomControls;
using System.Xml;
using App.WebService;
using ExtractCore.Utility;

namespace App
{
	/// <summary>
	/// This class has pretty much complete control over the Error Handling within the application
	/// </summary>
	public partial class StatusDlg : Form
	{
		/// <summary>
		/// Row and dialog heights in pixels; 1 rather than 0 collapses a row while keeping it in
		/// the layout, and ToggleExtraInfo tells the two states apart by an exact compare with
		/// extraInfoSizeOff.
		/// </summary>
		private const int niceMessageSizeOn = 300;
		private const int niceMessageSizeOff = 1;
		private const int extraInfoSizeOn = 150;
		private const int extraInfoSizeOff = 1;
		private bool isNiceMessage = false;

		/// <summary>
		/// Constructor
		/// </summary>
		public StatusDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Splits "title || fix text" into [title, fix]; "|N|" in the fix text becomes a line
		/// break. Throws if the separator is absent, so callers check for " || " first.
		/// </summary>
		private static String[] ParseError(string message)
		{
			string[] delim = {" || "};
			string[] ret = message.Split(delim, StringSplitOptions.None);
			ret[1] = ret[1].Replace("|N|", Environment.NewLine);

			return ret;
		}

		private static void ToggleExtraInfo(StatusDlg dlg)
		{
			// Rows 1 and 2 hold the tree and the details box. Opening both adds 150 + 150 = 300
			// pixels of content, which is why the form grows by niceMessageSizeOn.
			if(dlg.iTableCtrl.RowStyles[1].Height == extraInfoSizeOff)
			{
				dlg.iTableCtrl.RowStyles[1].Height = extraInfoSizeOn;
				dlg.iTableCtrl.RowStyles[1].SizeType = SizeType.Absolute;
				dlg.iTableCtrl.RowStyles[2].Height = extraInfoSizeOn;
				dlg.iTableCtrl.RowStyles[2].SizeType = SizeType.Absolute;
				dlg.Height += niceMessageSizeOn;
				dlg.iMoreInfoButtonCtrl.Text = "Hide";
			}
			else
			{
				dlg.iTableCtrl.RowStyles[1].Height = extraInfoSizeOff;
				dlg.iTableCtrl.RowStyles[1].SizeType = SizeType.Absolute;
				dlg.iTableCtrl.RowStyles[2].Height = extraInfoSizeOff;
				dlg.iTableCtrl.RowStyles[2].SizeType = SizeType.Absolute;
				dlg.Height -= niceMessageSizeOn;
				dlg.iMoreInfoButtonCtrl.Text = "More Info";
			}
		}

		/// <summary>
		/// This is the primary display function, it handles displaying of the status code
		/// to the user should it be an error
		/// </summary>
		/// <param name="code">The status code being set by the application</param>
		public static void Display(StatusApp.Codes code)
		{
			// A user-changed permission failure is shown wrapped under an account error, so the
			// account error is the top-level message.
			if (code == StatusApp.Codes.Permission_Failure_User_changed)
			{
				var st1 = new Status(Status.Results.Error, Status.Codes.User_AccountError);
				st1.Wrap(new Status(Status.Results.Error, (Status.Codes)code));
				Display(st1);
			}
			else
				Display(new Status(Status.Results.Error, (Status.Codes)code));
		}

		/// <summary>
		/// Shows exceptions to user
		/// </summary>
		/// <param name="ex"></param>
		public static void Display(Exception ex)
		{
			// Reset server connection if there is a comm fault.
			if (ex is System.ServiceModel.CommunicationObjectFaultedException)
			{
				// Faults and timeouts only restart the connection; they are neither logged nor
				// shown here.
				TripThread.RestartAsyncClinicalSystem(false);
				return;
			}

			// Reset server connection if there is a timeout.
			if (ex is TimeoutException)
			{
				TripThread.RestartAsyncClinicalSystem(false);
				return;
			}

			// Logging or marshalling onto the main window's dispatcher may itself fail while
			// handling an error; any such failure is swallowed so reporting never throws.
			try
			{
				Logger.LogError(ex.ToString());

				MainWindow.Instance.Dispatcher.Invoke(() => MainWindow.Instance.Error(ex));
			}
			catch
			{
			}
		}

		/// <summary>
		/// This function allows us to overload the above function if we are using a Status object
		/// rather than straight status codes
		/// </summary>
		/// <param name="aStatus">The status being set by the application</param>
		public static void Display(Status aStatus)
		{
			if (aStatus == null || aStatus.IsSuccess())
				return;

			// The config instance is checked for null before its flag is read, so a missing config
			// skips server logging instead of throwing.
			if (aStatus.Exception != null &&
				IGPRConfig.GetInstance("") != null &&			//anything can throw an exception, protect the class here
				IGPRConfig.GetInstance("").EnableErrorLogging)
				PracticeConfig.LogEventAsync("Error", "Exception", aStatus.Exception.ToString());

			MainDlg.RestoreBackground("StatusDlg");
			Logger.LogError(aStatus.ToString());

			// Only statuses carrying an exception reach the user; other errors are just logged.
			if (aStatus.Exception != null)
				Display(aStatus.Exception);
		}

		private void UpdateDisplayMode(Status topLevel)
		{
			// Messages without " || " get no title or fix text: row 0 collapses and the dialog
			// shrinks, and the More Info button is hidden because the details cannot be toggled.
			if (topLevel.Message.Contains(" || "))
			{
				String[] parsedError = ParseError(topLevel.Message);
				iErrorTitleCtrl.Text = parsedError[0];
				iHowToFixCtrl.Text = parsedError[1];
				isNiceMessage = true;
			}
			else
			{
				isNiceMessage = false;
				// Rows 1 and 2 start at 1, so ToggleExtraInfo opens them here and its +300 cancels
				// the following -300; net effect: row 0 swaps its 300 pixels for the detail rows'.
				iTableCtrl.RowStyles[0].Height = 1;
				ToggleExtraInfo(this);
				Height -= niceMessageSizeOn;
				iMoreInfoButtonCtrl.Visible = false;
			}
		}

		/// <summary>
		/// This function allows us to overload the above function with a list of status codes
		/// This generally will be used when something has failed in a recovery state
		/// where a list of status codes is going to be generated
		/// </summary>
		/// <param name="aList">The list of status codes to output</param>
		public static void Display(List<Status> aList)
		{
			// Lists are only logged, never shown.
			if (aList.Count == 0)
				return;

			foreach (Status status in aList)
				Logger.LogError(status.ToString());
		}

		/// <summary>
		/// Populate the tree
		/// </summary>
		/// <param name="aNode"></param>
		/// <param name="aStatusList"></param>
		protected static void PopulateTree(TreeNode aNode, List<Status> aStatusList)
		{
			foreach (Status status in aStatusList)
			{
				// add node
				TreeNode node = aNode.Nodes.Add(status.Message);

				// attach status object
				node.Tag = status;

				// process children
				if (status.History.Count > 0)
					PopulateTree(node, status.History);
			}
		}

		private void iTreeCtrl_AfterSelect(object sender, TreeViewEventArgs e)
		{
			Status st = e.Node.Tag as Status;
			if (st == null)
				return;

			StringBuilder sb = new StringBuilder();

			foreach (string detail in st.Details)
				sb.AppendLine("Detail: " + detail);
			sb.AppendLine("Code: " + st.Code.ToString());
			sb.AppendLine("Result: " + st.Result.ToString());
			sb.AppendLine("Source: " + st.Source);
			// An exact type check, so subclasses of StatusApp show no stack trace.
			if (st.GetType() == typeof(App.StatusApp))
			{
				StatusApp stApp = st as StatusApp;
				if (stApp.StackTrace.Length > 0)
					sb.AppendLine("Stack trace: " + stApp.StackTrace);
			}
			sb.AppendLine("Time stamp: " + st.Timestamp.ToString());

			iTextCtrl.Text = sb.ToString();
		}

		private void button1_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void iOkButtonCtrl_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void iMoreInfoButtonCtrl_Click(object sender, EventArgs e)
		{
			if (!isNiceMessage)
				return;
			ToggleExtraInfo(this);
		}

		private void iSupportButtonCtrl_Click(object sender, EventArgs e)
		{
			MainDlg.LaunchSupportWebsite();
		}

		private void StatusDlg_Load(object sender, EventArgs e)
		{
		}

		private void iCopyClipboardCtrl_Click(object sender, EventArgs e)
		{
			// Copies the first root node's status as indented XML; this needs the tree to hold at
			// least one node.
			Status st = iTreeCtrl.Nodes[0].Tag as Status;
			StringWriter sw = new StringWriter();
			XmlTextWriter xtw = new XmlTextWriter(sw);
			xtw.Formatting = System.Xml.Formatting.Indented;

			XmlDocument doc = new XmlDocument();
			// A null resolver stops LoadXml from fetching external DTDs or entities referenced by
			// the status XML.
			doc.XmlResolver = null;
			string data = st.ToXml();

			doc.LoadXml(data);

			doc.WriteTo(xtw);

			Clipboard.SetText(sw.ToString());

			iCopyClipboardCtrl.Text = "Copied!";
		}
	}
}
