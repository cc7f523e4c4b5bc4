/*
 * Drives KeywordExtractor.Main end to end against a catalog file. Each test writes a configuration
 * naming the descriptor, two annotation types and an optional selection. It captures what Main
 * prints to the console, then checks that text and the catalog file left behind. Done turns the
 * output into the list of items a run reports as processed, in the order they were reported.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using minoto;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs KeywordExtractor's Main on the sample catalog, copied to the file that the tests'
    /// App.config names.
    /// </summary>
    public class KeywordExtractorTests
    {
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string Catalog = Path.Combine(Folder, "test-catalog.xml");

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts from the unchanged
        /// sample; overwrite is true so the copy replaces the previous test's file.
        /// </summary>
        public KeywordExtractorTests()
        {
            File.Copy(Path.Combine(Folder, "catalog.xml"), Catalog, true);
        }

        [Fact]
        public void StoresKeywordsAndMarksThenProcessesOnlyWhatIsLeftOrAllAgain()
        {
            // An empty selection processes every item, stores the found names and years as
            // keywords, and marks each item enriched by this module.
            string first = Run("");

            Assert.Contains("Keyword Howard Hawks", first);
            Assert.Contains("Keyword 1962", first);
            Assert.Equal(new[] { "The Long Valley", "Harbour Lights", "Night Shift" }, Done(first));
            XDocument catalog = XDocument.Load(Catalog);
            Assert.Contains("Mary Tregarthen", catalog.Descendants("keyword").Select(k => k.Value));
            Assert.Equal(3, catalog.Descendants("enriched").Count());

            // A second run with the same selection is expected to find nothing left, since every
            // item now carries this module's mark. With <all/>, all three items are processed
            // again.
            Assert.Empty(Done(Run("")));
            Assert.Equal(3, Done(Run("<all/>")).Length);
        }

        [Theory]
        [InlineData("<dependency><name>Tagger</name><organization>other</organization></dependency><since>2026-03-01 00:00</since>", "Night Shift")]
        [InlineData("<since>2026-03-01 00:00</since>", "Harbour Lights,Night Shift")]
        public void SinceLimitsToWhatTheDependencyMarkedOrWhatWasAddedSinceThen(string selection, string expected)
        {
            // Adds a second module with id 7 and marks the first item before the since time and
            // the third after it. The second item gets no mark.
            XDocument catalog = XDocument.Load(Catalog);
            catalog.Root.Add(new XElement("module", new XAttribute("id", 7), new XAttribute("name", "Tagger"), new XAttribute("organization", "other")));
            var items = catalog.Root.Elements("item").ToList();
            items[0].Add(new XElement("enriched", new XAttribute("module", 7), new XAttribute("at", "2026-01-01T00:00:00")));
            items[2].Add(new XElement("enriched", new XAttribute("module", 7), new XAttribute("at", "2026-05-01T00:00:00")));
            catalog.Save(Catalog);

            // With the dependency, only the third item's mark is at or after since, giving "Night
            // Shift". Without it, the items whose added time in the sample is at or after since
            // are expected.
            Assert.Equal(expected.Split(','), Done(Run(selection)));
        }

        [Fact]
        public void SinceInAnotherFormatOrAMissingConfigurationIsReportedAndProcessesNothing()
        {
            // A day/month date is not the format the program wants, so it reports the format and
            // must not process or mark anything.
            string output = Run("<since>01/03/2026</since>");

            Assert.Contains("use yyyy-MM-dd HH:mm", output);
            Assert.Empty(Done(output));
            Assert.Empty(XDocument.Load(Catalog).Descendants("enriched"));

            // A configuration path that does not exist must be reported on the console rather than
            // thrown out of Main.
            Assert.Contains("The following error occured: Could not find file", Main(Path.Combine(Folder, "missing-config.xml")));
        }

        private static string[] Done(string output)
        {
            // 17 is the length of "Done processing: ". Trim drops a trailing carriage return when
            // lines end in \r\n.
            return output.Split('\n').Where(l => l.StartsWith("Done processing: ")).Select(l => l.Substring(17).Trim()).ToArray();
        }

        private static string Run(string selection)
        {
            // Each run writes the same file again, which fails while a run before has it open.
            string config = Path.Combine(Folder, "test-config.xml");
            // Name has no field, so its keyword is the covered text; Year reads the descriptor's
            // "year" group.
            File.WriteAllText(config, "<configuration><name>KeywordExtractor</name><organization>minoto</organization>"
                + "<descriptor>" + Path.Combine(Folder, "descriptor.xml") + "</descriptor>"
                + "<annotation><type>Name</type></annotation><annotation><type>Year</type><field>year</field></annotation>"
                + selection + "</configuration>");
            return Main(config);
        }

        private static string Main(string config)
        {
            // The previous writer is restored in finally, so a Main that throws does not leave
            // later tests writing into this buffer.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                KeywordExtractor.Main(new[] { config });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }
    }
}
