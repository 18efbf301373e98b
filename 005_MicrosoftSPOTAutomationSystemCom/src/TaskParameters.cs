/*
 * Parses the porting kit task's XML into a name, the root and share folders, a list of
 * PlatformBuild entries and mail settings. Platforms elements each expand into several builds
 * sharing one flavor and memory. Platform elements give one build per BuildParameters child.
 * Builds are listed in that order, Platforms entries first. Parse errors are logged to the porting
 * kit log and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;

namespace Microsoft.SPOT.Automation.System.Common
{
    class TaskParameters
    {
        private String m_Name;
        
        private String m_Root;

        private String m_Share;

        private EmailInfo m_EmailInfo;
        
        private List<PlatformBuild> m_Builds = new List<PlatformBuild>();

        public TaskParameters(String parameters)
        {            
            // Removes xmlns="http:..." default namespace declarations so the plain XPath names
            // below match without a namespace manager.
            Regex rx = new Regex(" xmlns=\"http://{0,1}[a-zA-Z0-9/.]*\"+");
            string newXmlStr = rx.Replace(parameters, string.Empty);
            XmlDocument doc = new XmlDocument();

            try
            {
                doc.LoadXml(newXmlStr);
            }
            catch (Exception e)
            {
                LogUtil.WriteError(PortingKitBuild.Log, "Exception loading task parameters XML", e);
                throw e;
            }

            try
            {
                // A missing PKBuild root or Name attribute throws, which is logged and rethrown.
                m_Name = doc.SelectSingleNode("PKBuild").Attributes["Name"].Value;
            }
            catch (Exception e)
            {
                LogUtil.WriteError(PortingKitBuild.Log, "Exception reading porting kit Name attribute from parameters XML", e);
                throw e;
            }
            
            // Root and Share come from the loaded MSBuild project, not from the XML; Root is
            // required.
            m_Root = ProjectLoader.MainProject.GetEvaluatedProperty("PortingKitBuildRoot");
            m_Share = ProjectLoader.MainProject.GetEvaluatedProperty("PortingKitShareName");

            if (String.IsNullOrEmpty(m_Root))
            {
                throw new ArgumentException("Null or Empty Build Root task parameter");
            }

            // Both folders get a trailing separator so later code can append names directly.
            if (!m_Root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                m_Root += Path.DirectorySeparatorChar;
            }

            // An unset share becomes empty here and then a lone separator after the next step.
            if (m_Share == null)
            {
                m_Share = "";
            }

            if (!m_Share.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                m_Share += Path.DirectorySeparatorChar;
            }


            //Platforms node with Flavor and Memory attributes, platforms separated by ';', ex:
            //  <Platforms Flavor="Debug" Memory="RAM">ADS;GCCARM</Platforms>

            foreach (XmlNode platformsNode in doc.SelectNodes("PKBuild/Platforms"))
            {
                try
                {
                    String flavor = platformsNode.Attributes["Flavor"].Value;
                    String memory = platformsNode.Attributes["Memory"].Value;
                    // Each name separated by ';' becomes one build keeping the default STD
                    // environment; a trailing ';' yields an extra build with an empty platform
                    // name.
                    String[] platforms = platformsNode.InnerText.Split(';');
                    foreach (String platform in platforms)
                    {
                        PlatformBuild build = new PlatformBuild();
                        build.Platform = platform;
                        build.Flavor = flavor;
                        build.Memory = memory;
                        m_Builds.Add(build);
                    }
                }
                catch (Exception e)
                {
                    LogUtil.WriteError(PortingKitBuild.Log, "Exception parsing Platforms Node in TaskParameters XML", e);
                    throw e;
                }
            }


            // Platform nodes with names attributes, each with child BuildParameters, ex:
            // <Platform Name="ADS">
            //      <BuildParameters Flavor="Debug" Memory="RAM" Environment="Normal">
            // </Platform>

            foreach (XmlNode platformNode in doc.SelectNodes("PKBuild/Platform"))
            {
                try
                {
                    // Each BuildParameters child needs Flavor, Memory and Environment attributes;
                    // a missing one throws and stops parsing.
                    String platform = platformNode.Attributes["Name"].Value;

                    foreach(XmlNode buildParamNode in platformNode.SelectNodes("BuildParameters"))
                    {
                        PlatformBuild build = new PlatformBuild();
                        build.Platform = platform;
                        build.Flavor = buildParamNode.Attributes["Flavor"].Value;
                        build.Memory = buildParamNode.Attributes["Memory"].Value;
                        build.Environment = buildParamNode.Attributes["Environment"].Value;
                        m_Builds.Add(build);
                    }
                }
                catch (Exception e)
                {
                    LogUtil.WriteError(PortingKitBuild.Log, "Exception parsing Platform Node in TaskParameters XML", e);
                    throw e;
                }
            }

            // SelectSingleNode returns null when there is no Email element, and that null is
            // passed to EmailInfo as is.
            m_EmailInfo = new EmailInfo(doc.SelectSingleNode("PKBuild/Email"));
        }

        public String Name { get { return m_Name; } }
        
        public String Root { get { return m_Root; } }

        public String Share { get { return m_Share; } }
        
        /// <summary>
        /// Returns the live list, which is later handed to PlatformBuildCollection.
        /// </summary>
        public List<PlatformBuild> Builds { get { return m_Builds; } }
        
        public EmailInfo EmailInfo { get { return m_EmailInfo; } }
    }
}
