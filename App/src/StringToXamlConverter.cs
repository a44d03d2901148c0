/*
 * Turns a string of space-separated words and style tags into WPF content for display. Convert
 * walks the words in order: GetTagType recognises a tag, updates the instance's current style
 * fields as a side effect and reports it, and Convert then closes the Run built so far and opens a
 * new Run in the updated style, while other words become that Run's text. Strings containing any
 * icon tag are handled apart by HandleImageTags, which builds a Grid of resource images through
 * XAML markup. Tags that are not built in are looked up in the static CustomTags list shared by
 * all instances, while the style state belongs to each instance and is reset at the start of every
 * Convert.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using App.WebService;
using System.Windows.Forms;
using System.Text;
using Color = System.Drawing.Color;

namespace App
{
  public class StringToXamlConverter
  {

    public static Dictionary<string, RedactionDictionary> RedactionDictionaries = new Dictionary<string, RedactionDictionary>();
    /// <summary>
    /// Consulted by GetTagType only after no built-in tag matched; a tag's Name or Name_ON applies
    /// it and Name_OFF undoes it. Static, so every converter instance sees changes at once.
    /// </summary>
    public static List<Tag> CustomTags = new List<Tag>();
    /// <summary>
    /// Current style: each tag changes some of these fields, and every later Run copies all of them
    /// until another tag changes them again.
    /// </summary>
    private String FontFamily = "Arial";
    private System.Windows.FontStyle FontStyle = FontStyles.Normal;
    private String FontWeight = "Normal";
    /// <summary>
    /// The Last* fields keep one earlier value so iREDACT_OFF and custom _OFF tags can restore it;
    /// e.g. iRED then iBLUE then iREDACT_OFF restores red, not the colour before iRED.
    /// </summary>
    private String LastFontWeight = "Normal";
    private float FontSize = 12.0f;
    private Color FontForeground = Color.White;
    private Color LastFontForeground = Color.White;
    private Color FontBackground = Color.Transparent;
    private Color LastFontBackground = Color.Transparent;
    private float Opacity = 1.0f;
    /// <summary>
    /// Set by the newline tags; Convert adds a LineBreak after the Run that the tag closes and then
    /// clears it. If the tag closes only untagged leading text, the flag stays set until a later
    /// tag closes a tagged Run.
    /// </summary>
    private bool ForceNewline;
    /// <summary>
    /// Convert switches to icon mode when any of these occurs anywhere in the input as a substring.
    /// </summary>
    private string[] ImageTags = new string[]{
      "iICON_REDACT_ON",
      "iICON_NOTREDACT_ON",
      "iICON_READ_ON",
      "iICON_NOTREAD_ON",
      "iICON_FAILURE_ON",
      "iICON_FULLMATCH_ON",
      "iICON_NOMATCH_ON",
      "iICON_PARTIALMATCH_ON",
      "iICON_NOTCHECKED_ON"
    };

    /// <summary>
    /// Builds a XAML colour string. With opacity below 1 the alpha comes from opacity, e.g. 0.4
    /// gives (int)102 = 66 hex and "#66" followed by RRGGBB; otherwise known colours return their
    /// name such as "Red", and others give "#RRGGBB" with their alpha dropped.
    /// </summary>
    static private String ToString(Color c, float opacity)
    {
      if (opacity < 1) { // if transparency - cannot used Named colors
        return "#" + ((int)(opacity*255)).ToString("X2") + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
      }
      if (!c.IsKnownColor)
      {
        return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
      }
      else
      {
        return c.Name;
      }
    }

    /// <summary>
    /// Case-sensitive; any text other than "Bold" or "ExtraBold" gives Normal.
    /// </summary>
    static private FontWeight ToFontWeight(String fontWeight)
    {
      if (fontWeight == "Bold")
      {
        return FontWeights.Bold;
      }
      else if (fontWeight == "ExtraBold")
      {
        return FontWeights.ExtraBold;
      }
      return FontWeights.Normal;
    }

    /// <summary>
    /// Keeps alpha, so Color.Transparent stays fully transparent as a brush.
    /// </summary>
    static private System.Windows.Media.Color ToSWMColor(Color c)
    {
      return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
    }

    /// <summary>
    /// Exact matches only, so a combined style such as Bold | Italic, or Underline, gives "Normal".
    /// </summary>
    static private String ToString(System.Drawing.FontStyle s)
    {
      switch (s)
      {
        case System.Drawing.FontStyle.Regular:
          return "Normal";
        case System.Drawing.FontStyle.Bold:
          return "Bold";
        case System.Drawing.FontStyle.Italic:
          return "Italic";
      }
      return "Normal";
    }

    /// <summary>
    /// Convert only tests the result against None, so the flags mark that a word is a tag; which
    /// bits are set is not used further here.
    /// </summary>
    [Flags]
    private enum TagType
    {
      None   = 0x00,
      Foreground = 0x01,
      Background = 0X02,
      Size   = 0x04,
      Font   = 0x08,
      Weight = 0x10,
      Style  = 0x20,
      Newline= 0x40,
      TextAlign = 0x80,
      Opacity = 0x100,
    }

    /// <summary>
    /// Matches the word exactly and case-sensitively. For a known tag it updates the style fields
    /// as a side effect, so it must run once per word and in input order. Some tags, such as
    /// iREDACT_ATTACH_GREEN, change no field but still count as tags, so they end the current Run
    /// and start one with the same style.
    /// </summary>
    TagType GetTagType(String tag, bool useAttachmentTags)
    {
      TagType res = TagType.None;
      switch (tag)
      {
        case "iREDACT_ATTACH_GREEN":
          res = TagType.Background;
          break;
        case "iBOLD":
          FontWeight = "ExtraBold";
          res = TagType.Weight;
          break;
        case "iREDACT_ATTACH_RED":
          res = TagType.Foreground;
          break;
        case "iOPAQUE":
          Opacity = 1.0f;
          res = TagType.Opacity;
          break;
        case "iMEDIUM":
          FontSize = 13f;
          FontFamily = "Arial";
          res = TagType.Size | TagType.Font;
          break;
        case "iYELLOW":
          LastFontForeground = FontForeground;
          // The three-argument FromArgb takes RGB and makes the colour fully opaque, while the
          // four-argument form used for iLIGHTBLUE takes alpha first.
          FontForeground = Color.FromArgb(255, 217, 102);
          res = TagType.Foreground;
          break;
        case "iTERM":
          FontStyle = FontStyles.Normal;
          res = TagType.Style;
          break;
        case "iVERYSMALL":
          FontSize = 10f;
          FontFamily = "Arial";
          res = TagType.Size | TagType.Font;
          break;
        case "iSUPERSMALL":
          FontSize = 8f;
          FontFamily = "Arial";
          res = TagType.Size | TagType.Font;
          break;
        case "iORANGE":
          LastFontForeground = FontForeground;
          FontForeground = Color.FromArgb(255, 153, 0);
          res = TagType.Foreground;
          break;
        case "iLIGHTGRAY":
          LastFontForeground = FontForeground;
          FontForeground = Color.FromArgb(192, 192, 192);
          res = TagType.Foreground;
          break;
        case "iREDACT_RED_ON":
          FontBackground = Color.Red;
          res = TagType.Background;
          break;
        case "iBLACK":
          LastFontForeground = FontForeground;
          FontForeground = Color.Black;
          res = TagType.Foreground;
          break;
        case "iNEWLINE":
        case "iNEWLINE_BIG":
          ForceNewline = true;// Because newline is defined to be a font defn.....
          res = TagType.Newline;
          break;
        case "iYELLOW_DIM":
          LastFontForeground = FontForeground;
          FontForeground = Color.LightYellow;
          res = TagType.Foreground;
          break;
        case "iGREEN":
          LastFontForeground = FontForeground;
          FontForeground = Color.GreenYellow;
          res = TagType.Foreground;
          break;
        case "iLIGHTBLUE":
          LastFontForeground = FontForeground;
          FontForeground = Color.FromArgb(255, 42, 110, 199);
          res = TagType.Foreground;
          break;
        case "iREDACT_ATTACH_ORANGE":
          res = TagType.Foreground;
          break;
        case "iBLUE":
          LastFontForeground = FontForeground;
          FontForeground = Color.Blue;
          res = TagType.Foreground;
          break;
        case "iREDACT_ALL":
          LastFontForeground = FontForeground;
          FontForeground = Color.Black;
          FontBackground = Color.Green;
          res = TagType.Foreground | TagType.Background;
          break;
        case "iREDACT_YELLOW_ON":
          FontBackground = Color.Yellow;
          res = TagType.Background;
          break;
        case "iSMALL":
          FontSize = 12f;
          FontFamily = "Arial";
          res = TagType.Size | TagType.Font;
          break;
        case "iREDACT_GREEN_ON":
          LastFontForeground = FontForeground;
          FontForeground = Color.White;
          FontBackground = Color.Green;
          res = TagType.Foreground | TagType.Background;
          break;
        case "iREG":
          FontStyle = FontStyles.Normal;
          FontWeight = "Normal";
          res = TagType.Style;
          break;
        case "iRED":
          LastFontForeground = FontForeground;
          FontForeground = Color.Red;
          res = TagType.Foreground;
          break;
        case "iREDACT_BLACK_ON":
          FontBackground = Color.Black;
          res = TagType.Background;
          break;
        case "iGRAY":
          LastFontForeground = FontForeground;
          FontForeground = Color.Gray;
          res = TagType.Foreground;
          break;
        case "iIGPRPINK":
          LastFontForeground = FontForeground;
          FontForeground = Color.FromArgb(255, 51, 101);
          res = TagType.Foreground;
          break;
        case "iBLUE_BACK":
          LastFontForeground = FontForeground;
          FontForeground = Color.Blue;
          res = TagType.Background;
          break;
        case "iNEWLINE_MED":
          ForceNewline = true;
          FontWeight = "Normal";
          res = TagType.Weight | TagType.Newline;
          break;
        case "iBIG":
          FontSize = 18f;
          FontFamily = "Arial";
          res = TagType.Size | TagType.Font;
          break;
        case "iFREETEXT":
          FontStyle = FontStyles.Italic;
          res = TagType.Style;
          break;
        case "iWHITE":
          LastFontForeground = FontForeground;
          FontForeground = Color.White;
          res = TagType.Foreground;
          break;
        case "iITALIC":
          FontStyle = FontStyles.Italic;
          FontWeight = "Normal";
          res = TagType.Weight | TagType.Style;
          break;
        case "iREDACT_OFF":
          // Restores only the foreground saved by the last colour tag and clears the background;
          // weight, size and opacity stay as they are.
          FontForeground = LastFontForeground;
          FontBackground = Color.Transparent;
          res = TagType.Foreground | TagType.Background;
          break;
        case "iTRANSPARENT":
          // 0.4 becomes the Opacity of the foreground brush of every later Run until iOPAQUE sets
          // it back to 1.
          Opacity = 0.4f;
          res = TagType.Opacity;
          break;
        case "iREDACT_3REL_ON":
          LastFontForeground = FontForeground;
          FontForeground = Color.Black;
          FontBackground = Color.Yellow;
          res = TagType.Foreground | TagType.Background;
          break;
        case "iREDACT_EXCL_ON":
          LastFontForeground = FontForeground;
          FontForeground = Color.White;
          FontBackground = Color.Red;
          res = TagType.Foreground | TagType.Background;
          break;

      }

      if (res == TagType.None)
      {//couldn't find it in the standard tags - check the custom ones for this request - if none set - falls back to default
        foreach (var ct in CustomTags)
        {
          // Custom tags are searched in list order and the first whose name fits wins; the plain
          // name and Name_ON both apply the style.
          if (ct.Name == tag || ct.Name + "_ON" == tag)
          {
            // Saves the current colours and weight one level deep before applying, so the matching
            // _OFF tag can restore them.
            LastFontForeground = FontForeground;
            LastFontBackground = FontBackground;
            LastFontWeight = FontWeight;
            FontForeground = ct.ForeColour;
            FontBackground = ct.BackColour;
            FontFamily = ct.Font;
            FontSize = ct.Size;
            Opacity = ct.ForeOpacity;
            FontWeight = ct.Weight;
            res = TagType.Foreground | TagType.Background | TagType.Weight | TagType.Opacity;
            break;
          }
          else if (ct.Name + "_OFF" == tag)
          {
            FontForeground = LastFontForeground;
            FontBackground = LastFontBackground;
            // Family, size and style go back to the ResetStyle defaults rather than to the values
            // in force before the _ON tag.
            FontFamily = "Arial";
            FontSize = 12;
            FontStyle = FontStyles.Normal;
            FontWeight = LastFontWeight;
            res = TagType.Foreground | TagType.Background | TagType.Weight;
            break;
          }
        }
      }

      return res;
    }

    /// <summary>
    /// Called at the start of each Convert so the current style starts from the defaults for every
    /// string.
    /// </summary>
    private void ResetStyle()
    {
      FontFamily = "Arial";
      FontStyle = FontStyles.Normal;
      FontWeight = "Normal";
      FontSize = 12.0f;
      FontForeground = Color.White;
      FontBackground = Color.Transparent;
      ForceNewline = false;
      Opacity = 1.0f; 
    }

    /// <summary>
    /// Builds an Image element whose source is a BitmapImage loaded from path; Grid.Row is written
    /// only for row 0 or above, and path is inserted as given.
    /// </summary>
    private static String MakeImageXamlPath(String path, int row = -1, int width = 32, int height = 32)
    {
      String ret = "<Image Stretch=\"None\" ";
      if (row >= 0)
      {
        ret += "Grid.Row=\"" + row.ToString() + "\"";
      }
      ret += " ><Image.Source><BitmapImage UriSource=\"" + path + "\"/></Image.Source></Image>";
      return ret;
    }

    /// <summary>
    /// Builds an Image whose Source is looked up by key through DynamicResource, e.g. row 2 and
    /// "iICON_READ_ON" give an Image in Grid.Row 2 with Source {DynamicResource iICON_READ_ON}, so
    /// each key has to exist as a resource where the Grid is shown.
    /// </summary>
    private static String MakeImageXamlResource(String res, int row = -1, int width = 32, int height = 32)
    {
      String ret = "<Image Stretch=\"None\" ";
      if (row >= 0)
      {
        ret += "Grid.Row=\"" + row.ToString() + "\"";
      }
      ret += " Source=\"{DynamicResource " + res + "}\" />";
      return ret;
    }

    // For handling the iICON tags, a new approach. Sidesteps all the Run character processing. 
    private object HandleImageTags(string input) // a space separated list of icons. 
    {
      char[] delimiters = new char[] { ' ' };
      // Every non-empty word becomes an icon row, so once any icon tag is found the whole input is
      // treated as resource keys; repeated spaces add no rows.
      String[] iTags = input.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
      var res = new StringBuilder();
      // Whatever the type of run, we can specify we want a Grid that is a certain width
      // we need a child Grid, specifying 0-16 rows (sufficient to contain all our icons ;) )
      // then a child image for each icon. 
      res.Append("<Grid xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" Width=\"40\">");
      // specify the grid's row definitions  (row, row icon, row, etc)
      res.Append("<Grid.RowDefinitions>");
      // One auto-sized row per icon, plus a final star row that takes the remaining height.
      for (int i = 0; i < iTags.Length; i++)
      {
        res.Append("<RowDefinition />");// auto size the icon heights.
      }
      res.Append("<RowDefinition Height=\"1*\" />"); // ok, with Auto's we need this to fill....
      res.Append("</Grid.RowDefinitions>");

      for (int ii = 0; ii < iTags.Length; ii++)
      {
        // Escape keeps characters such as < or & from breaking the markup; the word is otherwise
        // used unchanged as the resource key, and ii places it in its own row.
        res.Append(MakeImageXamlResource(System.Security.SecurityElement.Escape(iTags[ii]), ii, 32, 32));
      }
      res.Append("</Grid>");

      // XamlReader parses the markup into live elements; the xmlns on the root Grid lets the
      // element names resolve, and malformed markup throws to the caller.
      using (var stringReader = new System.IO.StringReader(res.ToString()))
      {
        using (var xmlTextReader = XmlReader.Create(stringReader))
        {
          object loadedGrid = XamlReader.Load(xmlTextReader); // Should return a Grid.... Hopefully? :P
          return loadedGrid;
        }
      }
    }

    /// <summary>
    /// Substring test, so an icon tag glued to other text still counts.
    /// </summary>
    private bool ContainsIconTag(string t)
    {
      foreach (string s in ImageTags)
      {
        if (t.Contains(s)) { return true; }
      }
      return false;
    }

    /// <summary>
    /// Only value and skipAttachmentTags are used, and a value that is not a string returns null.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture, bool skipAttachmentTags)
    {
      String data = value as String;
      StringBuilder sb = new StringBuilder();
      ResetStyle();
      TextBlock tb = new TextBlock();
      tb.TextWrapping = TextWrapping.Wrap;
      List<Object> objects = new List<object>();
      Run run = null;

      if (data == null)
      {
        return null;
      }
      // first check if it has image tags in there...
      if (ContainsIconTag(data))
      {
        return HandleImageTags(data); // no bounding "Run" - or is it still possible to use Run in conjunction?
      }

      // Example: "Hi iRED there iNEWLINE more" gives a plain Run "Hi ", a red Run "there ", a
      // LineBreak, then a red Run "more ", because iNEWLINE ends the red Run but changes no
      // colour. Splitting on single spaces yields empty strings for repeated spaces, which the
      // text branch skips.
      string[] words = data.Split(' ');

      bool createRun = false;
      for (int i = 0; i < words.Length; i++)
      {
        // A tag ends the current Run and starts a new one with the style the tag has just set.
        // Text before the first tag gets a Run of its own, in the TextBlock's style.
        if (GetTagType(words[i], skipAttachmentTags) != TagType.None)
        {
          if (createRun)
          {
            run.Text = sb.ToString();
            objects.Add(run);
            if (ForceNewline)
            {
              objects.Add(new LineBreak());
              ForceNewline = false;
            }
          }
          else if (sb.Length > 0)
          {
            // Text before any tag keeps the TextBlock's own style rather than the reset defaults.
            objects.Add(new Run(sb.ToString()));
          }
          sb.Clear();
          run = new Run();
          // Opacity goes on the foreground brush only; the background brush does not get it.
          run.Foreground = new SolidColorBrush(ToSWMColor(FontForeground)) { Opacity = this.Opacity };
          run.Background = new SolidColorBrush(ToSWMColor(FontBackground));
          run.FontFamily = new System.Windows.Media.FontFamily(FontFamily);
          run.FontStyle = FontStyle;
          run.FontWeight = ToFontWeight(FontWeight);
          // E.g. 12 points give 16 and 18 points give 24 device-independent pixels.
          run.FontSize = 96.0 / 72.0 * FontSize;//points = 1/72 inch= 1/72*96px - when in wpf : ) 
          createRun = true;
        }
        else if (words[i] != String.Empty)
        {
          // Each word gets a trailing space, so every Run ends with a space.
          sb.Append(words[i]).Append(" ");
        }
      }
      // Closes the last Run; ForceNewline is not checked here, so a newline tag at the very end
      // adds no LineBreak.
      if (createRun)
      {
        run.Text = sb.ToString();
        objects.Add(run);
      }
      else if (sb.Length > 0)
      {
        objects.Add(new Run(sb.ToString()));
      }
      tb.Inlines.AddRange(objects);
      return tb;
    }
    
  }

  /// <summary>
  /// Binding entry point that passes false for skipAttachmentTags; ConvertBack throws, so only
  /// one-way bindings can use it.
  /// </summary>
  [ValueConversion(typeof(string), typeof(object))]
  public sealed class StringToXamlConverterWrapper : StringToXamlConverter, IValueConverter
  {

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return base.Convert(value, targetType, parameter, culture, false);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException("This converter cannot be used in two-way binding.");
    }
  }

  /// <summary>
  /// Same as the wrapper above, but passes true for skipAttachmentTags.
  /// </summary>
  [ValueConversion(typeof(string), typeof(object))]
  public sealed class StringToXamlConverterAttachmentWrapper : StringToXamlConverter, IValueConverter
  {

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return base.Convert(value, targetType, parameter, culture, true);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException("This converter cannot be used in two-way binding.");
    }
  }


}
