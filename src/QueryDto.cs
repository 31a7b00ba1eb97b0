/*
 * Converts saved queries between XML text and query objects. Writing uses the version 4 type.
 * Reading first parses the text only far enough to check the root element and read its 'format'
 * attribute. It then deserializes with that version's serializer and upgrades the result through
 * each later version's Convert, so every successful read returns a QueryDtoV4. Parse and
 * deserialization failures are all rethrown as XmlException with a readable message.
 */
namespace AdHocQ
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    public sealed class QueryDto
    {
        /// <summary>
        /// Private constructor, because the class offers only static methods.
        /// </summary>
        private QueryDto()
        {
        }

        public static string Serialize(IQueryDto dto)
        {
            // The serializer is built for QueryDtoV4, so dto must be a QueryDtoV4 at run time to
            // be written.
            XmlSerializer serializer = new XmlSerializer(typeof(QueryDtoV4));
            // Invariant culture keeps the writer's formatting independent of the machine's
            // regional settings.
            StringWriter stringWriter = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            serializer.Serialize(stringWriter, dto);
            return stringWriter.ToString();
        }

        public static IQueryDto Deserialize(string dtoText)
        {
            XDocument queryDocument = new XDocument();
            // This first parse only inspects the root. All five catch blocks raise the same
            // XmlException, so callers handle a single exception type.
            try
            {
                queryDocument = XDocument.Parse(dtoText);
            }
            catch (ArgumentException ex)
            {
                throw new XmlException("Could not parse query.\nIt is not valid XML - are you sure it is an AdHocQ query?  The detailed error is:\n" + ex.Message);
            }
            catch (FormatException ex)
            {
                throw new XmlException("Could not parse query.\nIt is not valid XML - are you sure it is an AdHocQ query?  The detailed error is:\n" + ex.Message);
            }
            catch (System.IO.IOException ex)
            {
                throw new XmlException("Could not parse query.\nIt is not valid XML - are you sure it is an AdHocQ query?  The detailed error is:\n" + ex.Message);
            }
            catch (System.Security.SecurityException ex)
            {
                throw new XmlException("Could not parse query.\nIt is not valid XML - are you sure it is an AdHocQ query?  The detailed error is:\n" + ex.Message);
            }
            catch (XmlException ex)
            {
                throw new XmlException("Could not parse query.\nIt is not valid XML - are you sure it is an AdHocQ query?  The detailed error is:\n" + ex.Message);
            }

            // Name.ToString() includes any namespace in braces, so a root in an XML namespace,
            // such as {ns}Query, fails this check.
            if (queryDocument.Root.Name.ToString() != "Query")
            {
                throw new XmlException("Could not parse query.\nThe root element is not 'Query' - are you sure it is an AdHocQ query?");
            }

            // A missing attribute is rejected here, and a present but unknown value falls through
            // to the final branch.
            XAttribute formatAttribute = queryDocument.Root.Attribute("format");
            if (formatAttribute == null)
            {
                throw new XmlException("Could not parse query.\nThe root element did not contain a 'format' attribute - are you sure it is an AdHocQ query?");
            }

            // The comparison is an exact string match: "4" matches, but "4.0" or " 4" falls
            // through to the later-version error.
            string formatVersion = formatAttribute.Value;
            if (formatVersion == "1")
            {
                QueryDtoV1 v1;
                try
                {
                    // The full text is read a second time by the version-specific serializer.
                    // XmlSerializer raises InvalidOperationException when the XML does not fit the
                    // type, and that is turned into XmlException here.
                    StringReader stringReader = new StringReader(dtoText);
                    XmlSerializer serializer = new XmlSerializer(typeof(QueryDtoV1));
                    v1 = (QueryDtoV1)serializer.Deserialize(stringReader);
                }
                catch (InvalidOperationException ex)
                {
                    throw new XmlException("Could not parse query.\nHas it been modified in some way?  The detailed error is:\n" + ex.Message);
                }

                // A format-1 query passes through V2 and V3 on its way to V4, so each intermediate
                // Convert must accept the previous version's output.
                QueryDtoV2 v2 = QueryDtoV2.Convert(v1);
                QueryDtoV3 v3 = QueryDtoV3.Convert(v2);
                QueryDtoV4 v4 = QueryDtoV4.Convert(v3);
                return v4;
            }
            else if (formatVersion == "2")
            {
                QueryDtoV2 v2;
                try
                {
                    StringReader stringReader = new StringReader(dtoText);
                    XmlSerializer serializer = new XmlSerializer(typeof(QueryDtoV2));
                    v2 = (QueryDtoV2)serializer.Deserialize(stringReader);
                }
                catch (InvalidOperationException ex)
                {
                    throw new XmlException("Could not parse query.\nHas it been modified in some way?  The detailed error is:\n" + ex.Message);
                }

                // Format 2 skips the first step but still passes through V3 before reaching V4.
                QueryDtoV3 v3 = QueryDtoV3.Convert(v2);
                QueryDtoV4 v4 = QueryDtoV4.Convert(v3);
                return v4;
            }
            else if (formatVersion == "3")
            {
                QueryDtoV3 v3;
                try
                {
                    StringReader stringReader = new StringReader(dtoText);
                    XmlSerializer serializer = new XmlSerializer(typeof(QueryDtoV3));
                    v3 = (QueryDtoV3)serializer.Deserialize(stringReader);
                }
                catch (InvalidOperationException ex)
                {
                    throw new XmlException("Could not parse query.\nHas it been modified in some way?  The detailed error is:\n" + ex.Message);
                }

                QueryDtoV4 v4 = QueryDtoV4.Convert(v3);
                return v4;
            }
            else if (formatVersion == "4")
            {
                // The current format is deserialized directly, with no conversion.
                QueryDtoV4 v4;
                try
                {
                    StringReader stringReader = new StringReader(dtoText);
                    XmlSerializer serializer = new XmlSerializer(typeof(QueryDtoV4));
                    v4 = (QueryDtoV4)serializer.Deserialize(stringReader);
                }
                catch (InvalidOperationException ex)
                {
                    throw new XmlException("Could not parse query.\nHas it been modified in some way?  The detailed error is:\n" + ex.Message);
                }

                return v4;
            }
            else
            {
                // Any other value, including an empty attribute, ends here.
                throw new XmlException("Could not parse query.\nThis version of AdHocQ can not interpret query version " + formatVersion + " - was it created with a later version?");
            }
        }
    }
}
