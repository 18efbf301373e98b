/*
 * The build lab's record of builds: one BuildInfo per build, a BuildInfoCollection for a run of
 * builds, and BuildResultsFactory, which saves a collection as an XML results file.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Microsoft.SPOT.Automation.Build.Common
{
    public enum BuildResult
    {
        Pass,
        Fail,
        Timeout,
        Errors
    }

    public enum BuildInfoCollectionStatus
    {
        NotComplete,
        Complete
    }

    [Serializable]
    public class BuildInfo
    {
        public String Branch { get; set; }
        public String Flavor { get; set; }
        public String Description { get; set; }
        public String Cmd { get; set; }
        public BuildResult Result { get; set; }
        public String Log { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public String Duration { get; set; } = TimeSpan.Zero.ToString();

        public BuildResult ParseResult(String result)
        {
            return (BuildResult)Enum.Parse(typeof(BuildResult), result, true);
        }
    }

    [Serializable]
    public class BuildInfoCollection
    {
        public String Branch { get; set; }
        public Int32 BuildNumber { get; set; }
        public String Drop { get; set; }
        public String Path { get; set; }
        public BuildResult Result { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public String Duration { get; set; }
        public BuildInfoCollectionStatus Status { get; set; }
        public BuildInfo[] Builds { get; set; }
    }

    /// <summary>
    /// Saves a collection as XML that names BuildResults.xsl, shipped beside this assembly, as its
    /// stylesheet, so that it reads as an HTML report.
    /// </summary>
    public static class BuildResultsFactory
    {
        public static void SaveLog(BuildInfoCollection collection, String path)
        {
            Directory.CreateDirectory(global::System.IO.Path.GetDirectoryName(path));
            String stylesheet = global::System.IO.Path.Combine(global::System.IO.Path.GetDirectoryName(new Uri(typeof(BuildResultsFactory).Assembly.CodeBase).LocalPath), "BuildResults.xsl");
            using (XmlWriter writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteProcessingInstruction("xml-stylesheet", "type='text/xsl' href='" + stylesheet + "'");
                new XmlSerializer(typeof(BuildInfoCollection)).Serialize(writer, collection);
            }
        }
    }
}
