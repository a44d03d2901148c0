// Stand-in for CefSharp (Chromium Embedded Framework for .NET), namespace CefSharp: the interfaces and
// classes iGPR calls. No browser engine runs here; objects keep what is given to them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using CefSharp.JavascriptBinding;

namespace CefSharp
{
    public class JavascriptResponse
    {
        public object Result { get; set; }
    }

    public interface IJavascriptCallback : IDisposable
    {
        bool CanExecute { get; }
        Task<JavascriptResponse> ExecuteAsync(params object[] parms);
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public ConsoleMessageEventArgs(string message, string source, int line)
        {
            Message = message;
            Source = source;
            Line = line;
        }

        public string Message { get; private set; }
        public string Source { get; private set; }
        public int Line { get; private set; }
    }

    public enum CefReturnValue
    {
        Cancel = 0,
        Continue,
        ContinueAsync
    }

    public interface IRequest
    {
        string Url { get; }
    }

    public interface ICallback : IDisposable
    {
        void Continue();
    }

    public interface IFrame
    {
    }

    public interface IBrowserHost
    {
        void NotifyMoveOrResizeStarted();
    }

    public interface IBrowser
    {
        void ShowDevTools();
        void CloseBrowser(bool forceClose);
    }

    public interface IResourceHandler : IDisposable
    {
        CefReturnValue ProcessRequestAsync(IRequest request, ICallback callback);
    }

    public interface ISchemeHandlerFactory
    {
        IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request);
    }

    /// <summary>A handler that answers a request with a stream and a mime type.</summary>
    public class ResourceHandler : IResourceHandler
    {
        public ResourceHandler(string mimeType = "text/html", Stream stream = null, bool autoDisposeStream = false, Encoding charset = null)
        {
            MimeType = mimeType;
            Stream = stream;
            AutoDisposeStream = autoDisposeStream;
        }

        public string MimeType { get; set; }
        public Stream Stream { get; set; }
        public bool AutoDisposeStream { get; set; }

        public virtual CefReturnValue ProcessRequestAsync(IRequest request, ICallback callback)
        {
            callback.Continue();
            return CefReturnValue.Continue;
        }

        public virtual void Dispose()
        {
            if (AutoDisposeStream && Stream != null)
            {
                Stream.Dispose();
                Stream = null;
            }
        }
    }

    public class CefCustomScheme
    {
        public string SchemeName { get; set; }
        public ISchemeHandlerFactory SchemeHandlerFactory { get; set; }
    }

    public class BindingOptions
    {
        public static BindingOptions DefaultBinder
        {
            get { return new BindingOptions(); }
        }
    }

    public interface IJavascriptObjectRepository
    {
        IJavascriptNameConverter NameConverter { get; set; }
        void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null);
        bool UnRegister(string name);
    }

    /// <summary>Keeps the objects registered for the page by name.</summary>
    public class JavascriptObjectRepository : IJavascriptObjectRepository
    {
        private readonly Dictionary<string, object> objects = new Dictionary<string, object>();

        public IJavascriptNameConverter NameConverter { get; set; }

        public void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null)
        {
            if (objects.ContainsKey(name))
                throw new ArgumentException("Object already bound with name " + name, "name");
            objects[name] = objectToBind;
        }

        public bool UnRegister(string name)
        {
            return objects.Remove(name);
        }
    }

    public abstract class CefSettingsBase
    {
        private readonly List<CefCustomScheme> schemes = new List<CefCustomScheme>();

        public string Locale { get; set; }

        public IList<CefCustomScheme> CefCustomSchemes
        {
            get { return schemes; }
        }

        public void RegisterScheme(CefCustomScheme scheme)
        {
            schemes.Add(scheme);
        }
    }

    public static class CefSharpSettings
    {
        public static bool ConcurrentTaskExecution { get; set; }
    }

    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool Initialize(CefSettingsBase settings)
        {
            if (IsInitialized)
                throw new InvalidOperationException("Cef can only be initialized once per process.");
            IsInitialized = true;
            return true;
        }

        public static bool AddCrossOriginWhitelistEntry(string sourceOrigin, string targetProtocol, string targetDomain, bool allowTargetSubdomains)
        {
            return true;
        }
    }
}

namespace CefSharp.JavascriptBinding
{
    using System.Reflection;

    public interface IJavascriptNameConverter
    {
        string ConvertToJavascript(MemberInfo memberInfo);
        string ConvertReturnedObjectPropertyAndFieldToNameJavascript(MemberInfo memberInfo);
    }
}
