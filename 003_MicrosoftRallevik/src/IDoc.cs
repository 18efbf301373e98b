/*
 * Reads the -c input file and -o output folder from the command line, then applies a stylesheet to
 * the input and writes the result as idoc.xml. The stylesheet is found under the docteam_basedir
 * environment variable, or under a fixed path when that variable is unset. Main fills a two-slot
 * array from the switches and hands both values to DoIDoc.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.Net;

namespace Microsoft.Rallevik
{
	public class IDoc
	{
		private static void ShowUsage()
		{
			Console.WriteLine("usage: idoc -c cdocxml -o outputdirectory"
				);
		}

		private static void Main(string[] args)
		{
			string[] arrArgSwitches = { "c", "o" };
			// Slot i holds the value of switch i, so a switch that is never given leaves its slot
			// null.
			string[] arrArgs = new string[2];
			if (args.Length < 4)
			{
				ShowUsage();
				return;
			}

			for (int iArg = 0; iArg < args.Length; iArg++)
			{
				if (args[iArg][0] != '-')
				{
					ShowUsage();
					return;
				}
				for (int iSwitch = 0; iSwitch < arrArgSwitches.Length; iSwitch++)
				{
					if (arrArgSwitches[iSwitch] == args[iArg].Substring(1))
					{
						if (iArg + 1 == args.Length)
						{
							ShowUsage();
							return;
						}
						// switch match, we take the next arg to be the value
						arrArgs[iSwitch] = args[iArg+1];
						// Skips the value just taken so it is not read as a switch.
						iArg++;
					}
				}
			}

			DoIDoc(arrArgs[0], arrArgs[1]);
		}

		public static string DoIDoc(string sCDocXml, string sOutDir)
		{
			if (sCDocXml == null)
			  return null;

			string stDocTeamRoot = Environment.GetEnvironmentVariable("docteam_basedir");
			if (null == stDocTeamRoot)
				stDocTeamRoot = "c:\\spo\\client_v3_0_dev\\ue";

			// create the formatter
			XsltSettings settings = new XsltSettings(true, true);
			XslCompiledTransform xslt = new XslCompiledTransform();
			XmlUrlResolver urlResolver = new XmlUrlResolver();
			urlResolver.Credentials = CredentialCache.DefaultCredentials;
			// The settings enable document() and embedded script, and imports are resolved with
			// the user's default credentials.
			xslt.Load(Path.Combine(stDocTeamRoot, "build", "tools", "idoc", "xslt", "idoc.xsl"), settings, urlResolver);

			// The file is written inside the folder, with or without a trailing separator.
			string stFileOut = Path.Combine(sOutDir, "idoc.xml");
			StreamWriter swOut = new StreamWriter(stFileOut, false, Encoding.GetEncoding("utf-8"));

			try
			{
				// execute the transformation
				xslt.Transform(sCDocXml, null, swOut);

				swOut.Flush();
			}
			finally
			{
				swOut.Close();
			}

			return stFileOut;
		}

		private static XmlDocument GetXmlDocument(string stXML)
		{
			XmlDocument oKwDoc = new XmlDocument();
			XmlTextReader treader = new XmlTextReader(stXML);
			// ignore whitespace in any form
			treader.WhitespaceHandling = WhitespaceHandling.None;
			treader.XmlResolver = null;
			oKwDoc.Load( treader );
			treader.Close();
			return oKwDoc;
		}
	}
}
