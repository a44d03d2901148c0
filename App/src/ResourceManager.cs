/*
 * Keeps a process-wide table of named resources (text, numbers and images) and serves them to the
 * rest of the app. Initialize fills the table twice: first from an embedded default index, then
 * from an index fetched from the configured server or the demo service, so server entries with the
 * same name replace the embedded ones. Entries whose index carries no inline data hold only a
 * relative Url and are downloaded on first read, after which the bytes stay cached in the entry.
 * The getters fall back to embedded resources and then to caller defaults when a name is not in
 * the table. PatchValue lets callers overwrite or add entries at run time.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.IO;
using System.Collections.Generic;
using App.WebService;
using App.Utility;
using ExtractCore.Utility;

namespace App
{
  /// <summary>
  /// One table entry; Data holds the raw bytes, decoded at index load for inline values, and null
  /// means the bytes still have to be fetched from Url.
  /// </summary>
  public class ResourceData
  {
    public byte[] Data;
    /// <summary>
    /// True once Data is set, whether it came inline from the index or from a download; the getters
    /// treat false as the signal to fetch.
    /// </summary>
    public bool Downloaded
    {
      get
      {
        return Data != null;
      }
    }
    public string Name = string.Empty;
    public string Url = string.Empty;
    public ResourceDataType DataType = ResourceDataType.String;
  }

  public class ResourceManager
  {
    public const string KInsurerDefault = "insurer_Default";
    public const string KInsurerNiche = "insurer_Niche";

    /// <summary>
    /// Shared by every caller and keyed by resource name; a later index or PatchValue for the same
    /// name replaces or modifies the earlier entry.
    /// </summary>
    static Dictionary<string, ResourceData> _resourceMap = new Dictionary<string, ResourceData>();
    /// <summary>
    /// Prefix that turns the base64 text into a data URI for HTML; it always says PNG, whatever
    /// format the bytes really are.
    /// </summary>
    const string KPngHtmlHeader = "data:image/png;base64,";

    /// <summary>
    /// Set at the end of Initialize even when both loads failed, so it means the attempt ran, not
    /// that resources are present.
    /// </summary>
    public static bool Initialized { get; private set; } = false;

    public static void Initialize()
    {
      // load default
      try
      {
        RLog.Debug("Loading default resource");
        // Any exception here, including malformed XML, is only logged, and the server load below
        // still runs.
        string xml = Helpers.GetEmbeddedStringResource("resource_default.xml");
        if (!string.IsNullOrEmpty(xml))
        {
          LoadResourceIndex(xml);
        }
      }
      catch (Exception)
      {
        RLog.Log("Exception loading embedded resources");
      }
      // download from server
      try
      {
        string clientVersion = Uri.EscapeDataString(Version.Parse(Application.ProductVersion).ToString());
        // The trailing slash is trimmed so joining with "/" gives exactly one separator, e.g.
        // "{server}/" and "index.xml" give "{server}/index.xml?pid=...&ver=...".
        string tripSer = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "").TrimEnd('/');
        string pid = Uri.EscapeDataString(Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeId, ""));
        string url = IGPRConfig.GetInstance().ResourceIndexUrl;
        // The variable named url is later reused to hold the downloaded XML text.
        string indexUrl = tripSer + "/" + url + "?pid=" + pid + "&ver=" + clientVersion;
        // The demo service is asked for the same relative path under "Remote/" and returns raw
        // bytes, read here as UTF-8; the pid and version query is only sent to the server.
        if (DemoPracticeService.UsingDemoService)
        {
          url = Encoding.UTF8.GetString(DemoPracticeService.GetService().DownloadFile("Remote/" + url));
        }
        else
        {
          url = new GZipWebClient().DownloadString(indexUrl);
        }
        // Loaded after the embedded index, so same-named entries from the server win.
        LoadResourceIndex(url);
      }
      catch (Exception ex)
      {
        RLog.Log("Exception downloading resource index");
        RLog.Log(ex.ToString());
      }

      Initialized = true;
    }

    /// <summary>
    /// Adds one entry per Resource element found anywhere in the XML, skipping elements whose
    /// SupportedClientVersions do not accept this client version. Inline Data is decoded now
    /// according to Type; entries without it keep Data null and are fetched from their Url later. A
    /// parse error in LoadXml propagates to Initialize, which logs it.
    /// </summary>
    static void LoadResourceIndex(string xml)
    {
      // Parse the xml content - FULLY MANUALLY to ensure we work in all versions.

      String clientVersion = Version.Parse(Application.ProductVersion).ToString();

      XmlDocument doc = new XmlDocument();
      doc.LoadXml(xml);
      XmlNodeList resources = doc.SelectNodes("//Resource");
      foreach (XmlNode res in resources)
      {
        var data = new ResourceData();
        string name = res.GetSafeText("Name");
        data.Url = res.GetSafeText("Url");
        data.Name = name;
        // Type defaults to "string" when absent and is matched case-insensitively; "int" and
        // "integer" mean the same, and any other name becomes Unknown, which is decoded like an
        // image.
        string type = res.GetSafeText("Type", "string");
        if (DefinitionManager.IsSupported(res.GetSafeText("SupportedClientVersions", ""), clientVersion))
        {
          switch (type.ToLower())
          {
            case "image":
              data.DataType = ResourceDataType.Image;
              break;
            case "string":
              data.DataType = ResourceDataType.String;
              break;
            case "integer":
            case "int":
              data.DataType = ResourceDataType.Integer;
              break;
            default:
              data.DataType = ResourceDataType.Unknown;
              break;
          }
          string resdata = res.GetSafeText("Data");
          // An empty or missing Data element leaves data.Data null, so the first getter call
          // downloads the bytes from Url.
          if (string.IsNullOrEmpty(resdata))
          {
            resdata = null;
          }
          else if (data.DataType == ResourceDataType.String || data.DataType == ResourceDataType.Integer)
          {
            // The two characters backslash and n in the index text become a real newline, e.g.
            // "a\nb" written literally is stored as two lines.
            data.Data = Encoding.UTF8.GetBytes(resdata.Replace("\\n", "\n"));
          }
          else
          {
            try
            {
              // Images and unknown types are expected as base64; text that is not valid base64 is
              // kept as its UTF-8 bytes instead of failing the whole index.
              data.Data = Convert.FromBase64String(resdata);
            }
            catch
            {
              data.Data = Encoding.UTF8.GetBytes(resdata);
            }
          }
          // Indexer assignment, so a duplicate name replaces the earlier entry rather than
          // throwing.
          _resourceMap[name] = data;
        }
      }
      
    }

    /// <summary>
    /// Creates the entry if needed and stores the value as UTF-8 with the given type. A value
    /// beginning with "http" becomes the entry's Url and its Data is cleared, and the literal
    /// "&lt;null&gt;" also clears Data; either way the next getter downloads from whatever Url the
    /// entry holds.
    /// </summary>
    public static void PatchValue(String resourceName, String resourceValue, ResourceDataType dataType)
    {
      if (!_resourceMap.ContainsKey(resourceName))
      {
        _resourceMap[resourceName] = new ResourceData();
      }
      _resourceMap[resourceName].DataType = dataType;
      _resourceMap[resourceName].Data = Encoding.UTF8.GetBytes(resourceValue);
      if (resourceValue.StartsWith("http"))
      {
        _resourceMap[resourceName].Url = resourceValue;
        _resourceMap[resourceName].Data = null;
      }
      if (resourceValue == "<null>")
      {
        _resourceMap[resourceName].Data = null;
      }
    }

    /// <summary>
    /// Checks only the table, not embedded resources, so the getters can still succeed for a name
    /// this reports as missing.
    /// </summary>
    public static bool ResourceExists(string aResourceName)
    {
      return _resourceMap.ContainsKey(aResourceName);
    }

    /// <summary>
    /// Every failure falls back to defaultValue: a missing name gives "" which does not parse, text
    /// such as "12a" does not parse, and a failed download throws inside GetResourceString and is
    /// caught here. "42" returns 42.
    /// </summary>
    public static int GetResourceInt(string aResourceName, int defaultValue)
    {
      string numStr = GetResourceString(aResourceName);
      try
      {
        return Int32.Parse(numStr);
      }
      catch
      {
        return defaultValue;
      }
    }

    /// <summary>
    /// Looks in the table first, downloading and caching missing bytes, then in embedded resources,
    /// then returns defaultValue. Download errors are not caught here and reach the caller.
    /// </summary>
    public static string GetResourceString(String aResourceName, string defaultValue = "")
    {
      if (_resourceMap.ContainsKey(aResourceName))
      {
        if (!_resourceMap[aResourceName].Downloaded)
        {//hasn't been downloaded yet
          if (DemoPracticeService.UsingDemoService)
          {
            _resourceMap[aResourceName].Data = DemoPracticeService.GetService().DownloadFile("Remote/" + _resourceMap[aResourceName].Url);
          }
          else
          {
            // The entry Url is relative and is joined to the configured server the same way as the
            // index URL.
            _resourceMap[aResourceName].Data = new GZipWebClient().DownloadData(Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "").TrimEnd('/') + "/" + _resourceMap[aResourceName].Url);
          }
        }//else was already downloaded
        string resValue = Encoding.UTF8.GetString(_resourceMap[aResourceName].Data);
        // A single dot yields an empty string, so a table entry can hold empty text and still take
        // priority over embedded resources and defaults.
        if (resValue == "."){
          return String.Empty;
        }
        return resValue;
      }//resource we have doesn't exist:
      if (Helpers.EmbeddedResourceExists(aResourceName))
      {// but it does exist as an embedded resource
        return Helpers.GetEmbeddedStringResource(aResourceName);
      }
      //all fails:
      return defaultValue;
    }

    /// <summary>
    /// Asks for the base64 without the data-URI header, decodes it and returns a copy of the
    /// bitmap. The copy lets the stream and source bitmap be disposed here, since a Bitmap built
    /// from a stream needs that stream for its whole lifetime. Any failure, including a missing
    /// resource giving null base64, returns null.
    /// </summary>
    public static Image GetResourceImage(string aResourceName)
    {
      try
      {
        using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(GetResourceImageBase64(aResourceName, null, false))))
        using (Bitmap source = new Bitmap(ms))
        {
          return new Bitmap(source);
        }
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Bytes from the table are base64-encoded as they are, while embedded images are decoded and
    /// re-saved as PNG first. aDefaultResourceName is tried only when the name is neither in the
    /// table nor embedded, and the recursive call passes null, so the fallback goes at most one
    /// level. Returns null when nothing is found.
    /// </summary>
    public static string GetResourceImageBase64(String aResourceName, string aDefaultResourceName=null, bool aHeader=true)
    {
      if (_resourceMap.ContainsKey(aResourceName))
      {
        if (!_resourceMap[aResourceName].Downloaded)
        {//hasn't been downloaded yet
          if (DemoPracticeService.UsingDemoService)
          {
            _resourceMap[aResourceName].Data = DemoPracticeService.GetService().DownloadFile("Remote/" + _resourceMap[aResourceName].Url);
          }
          else
          {
            _resourceMap[aResourceName].Data = new GZipWebClient().DownloadData(Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "").TrimEnd('/') + "/" + _resourceMap[aResourceName].Url);
          }
        }//else was already downloaded
        string ret = Convert.ToBase64String(_resourceMap[aResourceName].Data);
        if (aHeader)
        {
          ret = KPngHtmlHeader + ret;
        }
        return ret;
      }//resource we have doesn't exist:
      Bitmap bm = null;
      if (Helpers.EmbeddedResourceExists(aResourceName))
      {// but it does exist as an embedded resource
        bm = (Bitmap)Bitmap.FromStream(Helpers.GetEmbeddedResourceStream(aResourceName));
      }
      if (bm == null)
      {
        if (aDefaultResourceName != null)
        {
          return GetResourceImageBase64(aDefaultResourceName, null, aHeader);
        }
        return null;
      }
      MemoryStream stream = new MemoryStream();
      bm.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
      string ret2 = Convert.ToBase64String(stream.ToArray());
      bm.Dispose();
      stream.Dispose();
      if (aHeader)
      {
        ret2 = KPngHtmlHeader + ret2;
      }
      return ret2;
    }

    /// <summary>
    /// Returns the Insurer Logo as a base 64 string
    /// </summary>
    /// <param name="aRequest">The request being processed</param>
    /// <param name="aDefault">The resourceName representing the default logo - will return this if no other logo available</param>
    /// <returns>A string representing the Png - suitable for embedding in html</returns>
    public static string GetInsurerLogoBase64(Request aRequest, string aDefault, bool aHeader=true)
    {
      // Without a definition no logo is looked up and the empty string is returned, with no
      // header.
      if (aRequest.Definition == null)
      {
        return "";
      }
      string logo = aRequest.Definition.Logo;
      if (String.IsNullOrEmpty(logo))
      {
        // Brand-specific logo first, e.g. ThirdPartyId "7" and Brand "Gold" look for
        // "insurer_7.Gold.png"; the check is on the table only, so when it fails "insurer_7.png"
        // is used, or aDefault if that is missing too.
        if (aRequest.ThirdPartyReferences.ContainsKey("Brand") && !string.IsNullOrEmpty(aRequest.ThirdPartyReferences["Brand"]) && ResourceExists("insurer_" + aRequest.ThirdPartyId + "." + aRequest.ThirdPartyReferences["Brand"] + ".png"))
        {
          return GetResourceImageBase64("insurer_" + aRequest.ThirdPartyId + "." + aRequest.ThirdPartyReferences["Brand"] + ".png", aDefault, aHeader);
        }
        return GetResourceImageBase64("insurer_" + aRequest.ThirdPartyId + ".png", aDefault, aHeader);
      }

      // A Logo starting with "insurer_" is a resource name without extension; anything else is
      // taken to be base64 image data already and only gets the header added.
      if (logo.StartsWith("insurer_"))
      {
        return GetResourceImageBase64(logo + ".png", aDefault, aHeader);
      }

      if (aHeader)
      {
        logo = KPngHtmlHeader + logo;
      }
      return logo;
    }
  }
}
