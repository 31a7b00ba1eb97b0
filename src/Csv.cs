using System;
using System.IO;

namespace AdHocQ
{
  /// <summary>
  /// Logic to handle writing Csv.
  /// </summary>
  public sealed class Csv
  {
    //Defining a private constructor prevents instantiation of this class.
    private Csv()
    {
    }

    /// <summary>
    /// Write an item within a row. Comma will separate from following item. 
    /// 
    ///   string name = "name";
    ///   int count = 3;
    ///   writer.WriteItemAndComma(name);
    ///   writer.WriteItemAndNewLine(count);
    /// 
    ///   ==&gt;
    ///   
    ///   // row 1 (header)
    ///   name,count
    ///   
    ///   // row 2 (data)
    ///   myname,3
    ///   
    /// </summary>
    /// <param name="writer">StringWriter or StreamWriter.</param>
    /// <param name="item">Any object, i.e. null, string, String, boolean, Boolean, or int, etc.</param>
    public static void WriteItemAndComma(TextWriter writer, object item)
    {
      // The comma goes after the item, so the last item in a row must use WriteItemAndNewLine or
      // the row ends with a trailing comma.
      WriteItem(writer, item);
      writer.Write(",");
    }

    /// <summary>
    /// See example in WriteItemAndComma.
    /// </summary>
    /// <param name="writer">StringWriter or StreamWriter.</param>
    /// <param name="item">Any object, i.e. null, string, String, boolean, Boolean, or int, etc.</param>
    public static void WriteItemAndNewLine(TextWriter writer, object item)
    {
      WriteItem(writer, item);
      writer.WriteLine();
    }

    private static void WriteItem(TextWriter writer, object item)
    {
      // Null writes nothing, so the cell reads back as empty, the same as an empty string.
      if (item == null)
      {
        // Write empty string.
        return;
      }

      // Get whether to quote item, and, then quote it if necessary.
      string text = item.ToString();
      // ToString is called on every non-null item, so a true Boolean writes True and an int 3
      // writes 3.
      if (ShouldQuote(text))
      {
        text = Quote(text);
      }

      // Write (possibly modified) string.
      writer.Write(text);
    }

    private static bool ShouldQuote(string s)
    {
      // Quote on comma, newline or double quote so the row still splits correctly, and on a
      // leading or trailing space so it is kept when read.
      return
        s.Contains(",")
        || s.Contains("\n")
        || s.Contains("\"")
        || s.StartsWith(" ", StringComparison.Ordinal)
        || s.EndsWith(" ", StringComparison.Ordinal);
    }

    /// <summary>
    /// Return the quoted version of a string.
    /// </summary>
    /// <param name="s">String to quote, e.g. abc.</param>
    /// <returns>Quoted version, e.g. "abc".</returns>
    private static string Quote(string s)
    {
      // An embedded quote is doubled before wrapping, e.g. a"b becomes "a""b".
      string doubleQuoted = s.Replace("\"", "\"\"");
      string surrounded = "\"" + doubleQuoted + "\"";
      return surrounded;
    }
  }
}
