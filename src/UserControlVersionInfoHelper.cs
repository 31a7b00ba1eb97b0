/*
 * Builds the version-check request address and reads the reply as XML, whose root element
 * "message" holds the message text and a "current" attribute.
 */
using System;
using System.Xml.Linq;

namespace AdHocQ {

  public sealed class UserControlVersionInfoHelper {
    /// <summary>
    /// A private constructor prevents instances, so the class is used only through its static
    /// methods.
    /// </summary>
    private UserControlVersionInfoHelper() { }

    public static Uri VersionCheckUri(string version) {
      return new Uri("http://updates.example/cgi-bin/version_check.pl?version=" + version);
    }

    public static ParseVersionMessageResults ParseVersionMessage(string text) {
      string message;
      string current;
      // If any of the caught exceptions occurs, two empty strings are returned instead, so callers
      // show no message and never see Current as "Y".
      try {
        XDocument doc = XDocument.Parse(text);
        message = doc.Element("message").Value;
        current = doc.Element("message").Attribute("current").Value;

        return new ParseVersionMessageResults(message, current);
      }
      catch (ArgumentException) { }
      catch (FormatException) { }
      catch (System.IO.IOException) { }
      catch (System.Security.SecurityException) { }
      catch (System.Xml.XmlException) { }

      return new ParseVersionMessageResults(string.Empty, string.Empty);
    }
  }
}
