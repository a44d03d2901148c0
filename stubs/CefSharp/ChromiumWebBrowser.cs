// Stand-in for CefSharp.WinForms (the WinForms host of the Chromium browser). The control keeps its
// registered objects and its events; it renders nothing.
using System;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class CefSettings : CefSettingsBase
    {
    }

    public class ChromiumWebBrowser : Control, IBrowserHost, IBrowser
    {
        private bool isBrowserInitialized;

        public ChromiumWebBrowser(string address)
        {
            JavascriptObjectRepository = new JavascriptObjectRepository();
        }

        public IJavascriptObjectRepository JavascriptObjectRepository { get; private set; }

        public event EventHandler IsBrowserInitializedChanged;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;

        public bool IsBrowserInitialized
        {
            get { return isBrowserInitialized; }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (!isBrowserInitialized)
            {
                isBrowserInitialized = true;
                var handler = IsBrowserInitializedChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        public IBrowser GetBrowser()
        {
            return this;
        }

        public IBrowserHost GetBrowserHost()
        {
            return this;
        }

        public void NotifyMoveOrResizeStarted()
        {
        }

        public void ShowDevTools()
        {
        }

        public void CloseBrowser(bool forceClose)
        {
        }
    }
}
