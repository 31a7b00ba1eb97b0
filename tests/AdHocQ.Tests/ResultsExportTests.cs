/*
 * Checks the CSV writing used for export and copy.
 */
using System.IO;
using Xunit;

namespace AdHocQ.Tests
{
    /// <summary>
    /// Results "Export" and "Copy": rows written as CSV.
    /// </summary>
    public class ResultsExportTests
    {
        [Fact]
        public void CsvQuotesWhatWouldBreakTheRowAndLeavesNullEmpty()
        {
            StringWriter writer = new StringWriter();
            foreach (string item in new[] { "Paris, \"Left Bank\"", "two\nlines", " lead", "trail ", null, "plain" })
            {
                Csv.WriteItemAndComma(writer, item);
            }
            Csv.WriteItemAndNewLine(writer, 42);

            // Items with a comma, a quote, a newline, or a leading or trailing space are quoted,
            // with inner quotes doubled. Null writes nothing between commas, and the last item
            // ends with the writer's NewLine.
            Assert.Equal("\"Paris, \"\"Left Bank\"\"\",\"two\nlines\",\" lead\",\"trail \",,plain,42" + writer.NewLine, writer.ToString());
        }
    }
}
