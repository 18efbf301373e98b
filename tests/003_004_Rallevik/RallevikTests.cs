/*
 * Runs two documentation generators on sample comment files and checks what they write. IDoc
 * produces a single idoc.xml. The xgen type, loaded by name, writes a manifest and one XML file
 * per type and member under an output folder. Before each run the docteam_basedir environment
 * variable points at a docteam folder, and Main is called through Repo.RunMain with command-line
 * flags. The tests then read the output with XmlDocument. For xgen they also check the exit code
 * that RunMain hands back, and some runs use a small docteam folder built on the spot.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Rallevik;
using Xunit;

namespace Tests.Rallevik
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, so no other test can change the
    /// process-wide docteam_basedir variable while Main is running.
    /// </summary>
    [Collection("console")]
    public class IDocTests
    {
        static readonly string Sample = Repo.Path2("003_MicrosoftRallevik", "docteam", "sample", "cdoc.xml");

        [Fact]
        public void WritesOneTopicPerTypeAndMember()
        {
            Environment.SetEnvironmentVariable("docteam_basedir", Repo.Path2("003_MicrosoftRallevik", "docteam"));
            string outDir = Repo.NewDir() + Path.DirectorySeparatorChar;
            object r;
            Repo.RunMain(typeof(IDoc), out r, "-c", Sample, "-o", outDir);
            var doc = new XmlDocument();
            doc.Load(Path.Combine(outDir, "idoc.xml"));
            // Ten topic elements, one per type and member of the sample. The XPath queries then
            // pick a method topic by its full signature and read a type topic's kind attribute.
            Assert.Equal(10, doc.SelectNodes("/idoc/topic").Count);
            Assert.Equal("Grows the circle by a factor.", doc.SelectSingleNode("/idoc/topic[@name='Sample.Shapes.Circle.Scale(System.Double)']").InnerText);
            Assert.Equal("class", doc.SelectSingleNode("/idoc/topic[@name='Sample.Shapes.Solid.Ball']/@kind").Value);
            // A folder given without a trailing separator gets the file inside it.
            string plain = Repo.NewDir();
            Repo.RunMain(typeof(IDoc), out r, "-c", Sample, "-o", plain);
            Assert.True(File.Exists(Path.Combine(plain, "idoc.xml")));
        }

        [Theory]
        [InlineData("-c x.xml")]
        public void BadArgumentsShowUsage(string line)
        {
            var args = line.Split(' ');
            object r;
            // Only the usage text is checked here, for a command line with no -o; unlike the xgen
            // tests, no exit code is asserted.
            Assert.Contains("usage: idoc", Repo.RunMain(typeof(IDoc), out r, args));
        }
    }

    [Collection("console")]
    public class XGenTests
    {
        /// <summary>
        /// Type.GetType with throwOnError true runs when the class is first used. If the xgen
        /// assembly cannot be found, every test here fails with a type-initialization error rather
        /// than getting a null type.
        /// </summary>
        static readonly Type XGen = Type.GetType("Microsoft.Rallevik.XGen.xgen, xgen", true);
        static readonly string Sample = Repo.Path2("004_MicrosoftRallevikXGen", "docteam", "sample", "cdoc.xml");

        static int Run(out string output, params string[] args)
        {
            return RunIn(Repo.Path2("004_MicrosoftRallevikXGen", "docteam"), out output, args);
        }

        static int RunIn(string docteam, out string output, params string[] args)
        {
            Environment.SetEnvironmentVariable("docteam_basedir", docteam);
            object r;
            // The out value is unboxed as an int and used as the exit code; the returned text is
            // what the usage checks search.
            output = Repo.RunMain(XGen, out r, args);
            return (int)r;
        }

        // A docteam folder whose stylesheet copies its input, with a build that names no stylesheet,
        // and a manifest to copy whose summary has text around an element.
        static string CopyingDocTeam()
        {
            string root = Repo.NewDir();
            Directory.CreateDirectory(Path.Combine(root, "build", "tools", "xgen", "xslt"));
            File.WriteAllText(Path.Combine(root, "build", "targets.xml"), "<builds><build name=\"plain\"><namespace>N</namespace></build></builds>");
            // copy-of on the root node writes the input out unchanged, so a page rendered through
            // this stylesheet shows exactly the XML xgen passed to it.
            File.WriteAllText(Path.Combine(root, "build", "tools", "xgen", "xslt", "xgen.xsl"), "<xsl:stylesheet version=\"1.0\" " +
                "xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template match=\"/\"><xsl:copy-of select=\".\"/></xsl:template></xsl:stylesheet>");
            File.WriteAllText(Path.Combine(root, "manifest.xml"), "<xanxs><xanx id=\"N.A\" namespace=\"N\" file=\"A\"><summary>Adds <b>two</b> numbers.</summary></xanx></xanxs>");
            return root;
        }

        static string[] Files(string dir)
        {
            // Makes each path relative to dir, with forward slashes, and sorts the list, so
            // assertions compare the same text on every platform. dir must not end in a separator,
            // or Substring would cut the first letter of every name: "/t/out/Shapes/a.xml" under
            // "/t/out" becomes "Shapes/a.xml".
            return Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories)
                .Select(f => f.Substring(dir.Length + 1).Replace('\\', '/')).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void WritesManifestAndOneTopicPerMember()
        {
            string outDir = Repo.NewDir(), o;
            Assert.Equal(0, Run(out o, "-c", Sample, "-o", outDir));
            var files = Files(outDir);
            Assert.Equal(11, files.Length);
            Assert.Contains("Shapes/classes/Circle/Draw_IShape_Shapes_Sample.xml", files);
            Assert.Contains("Solid/classes/Ball/Volume_.xml", files);
            // Each of the two Scale overloads gets its own file. Only the name's length is fixed,
            // so whatever follows "Scale_" must be 13 characters, the length of "12345678_.xml".
            Assert.Equal(2, files.Count(f => f.StartsWith("Shapes/classes/Circle/Scale_") && f.Length == "Shapes/classes/Circle/Scale_12345678_.xml".Length));
            var topic = new XmlDocument();
            topic.Load(Path.Combine(outDir, "Shapes", "classes", "Circle", "Radius_.xml"));
            // Without -b the topic root carries no namespace attribute, and the type page below
            // names the default stylesheet path.
            Assert.Null(topic.DocumentElement.Attributes["namespace"]);
            Assert.Equal("Distance from the centre to the edge.", topic.DocumentElement.InnerText.Trim());
            Assert.Contains("/xnasrc/main/private/ue/build/xslt/xna/xna.xsl", File.ReadAllText(Path.Combine(outDir, "Shapes", "Circle_.xml")));
        }

        [Fact]
        public void BuildGivesNamespaceAndStylesheetAndAllAbbreviates()
        {
            string outDir = Repo.NewDir(), o;
            Assert.Equal(0, Run(out o, "-c", Sample, "-o", outDir, "-b", "sample", "-a", "all"));
            // With -a all, the parameter's namespace parts are cut to their first letters:
            // Draw_IShape_Shapes_Sample from the default run becomes Draw_IShape_SS.
            Assert.Contains("Shapes/classes/Circle/Draw_IShape_SS.xml", Files(outDir));
            Assert.Contains("defaultNamespace=\"Sample.Shapes\"", File.ReadAllText(Path.Combine(outDir, "xgen.xml")));
            Assert.Contains("docteam/build/xslt/topic.xsl", File.ReadAllText(Path.Combine(outDir, "Solid", "Ball_.xml")));
            // A build without a stylesheet of its own keeps the default one.
            string team = CopyingDocTeam(), plain = Repo.NewDir();
            Assert.Equal(0, RunIn(team, out o, "-c", Path.Combine(team, "manifest.xml"), "-o", plain, "-b", "plain"));
            Assert.Contains("/xnasrc/main/private/ue/build/xslt/xna/xna.xsl", File.ReadAllText(Path.Combine(plain, "N", "A_.xml")));
        }

        [Fact]
        public void ManifestOnlyKeepsElementsWithoutText()
        {
            string outDir = Repo.NewDir(), o;
            Assert.Equal(0, Run(out o, "-c", Sample, "-o", outDir, "-d", "manifest"));
            Assert.Equal(new[] { "xgen.xml" }, Files(outDir));
            var doc = new XmlDocument();
            doc.Load(Path.Combine(outDir, "xgen.xml"));
            Assert.Equal(10, doc.SelectNodes("/xanxs/xanx/summary").Count);
            Assert.Equal("", doc.DocumentElement.InnerText.Trim());
            // Text on both sides of an element goes too.
            string team = CopyingDocTeam(), mixed = Repo.NewDir();
            Assert.Equal(0, RunIn(team, out o, "-c", Path.Combine(team, "manifest.xml"), "-o", mixed, "-d", "manifest"));
            doc.Load(Path.Combine(mixed, "xgen.xml"));
            Assert.NotNull(doc.SelectSingleNode("/xanxs/xanx/summary/b"));
            // No Trim here: the text before and after the b element and the text inside it are all
            // removed, while the b element itself stays.
            Assert.Equal("", doc.DocumentElement.InnerText);
        }

        /// <summary>
        /// Each of these three cases must give exit code 1 and the usage text: no -o, a stray word
        /// between flags, and a build name the docteam folder does not define.
        /// </summary>
        [Theory]
        [InlineData("-c x.xml")]
        [InlineData("-c x.xml stray -o out")]
        [InlineData("-c x.xml -o out -b nosuchbuild")]
        public void BadArgumentsShowUsageAndFail(string line)
        {
            var args = line.Split(' ');
            string o;
            Assert.Equal(1, Run(out o, args));
            Assert.Contains("usage: xgen", o);
        }
    }
}
