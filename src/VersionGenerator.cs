/*
 * Keeps a major.minor.build version number in an XML config file, raises the build number on each
 * normal run and writes the version out as a C# class or a C++ header. The constructor does
 * everything in one pass: it loads the config, or creates and saves a default one when loading
 * fails; it scans the root's children for the settings; it writes the output source file; and it
 * saves the config back. The getVersion flag turns off the banner, the increment and the output
 * file, and prints only the version. The noWrite flag skips only the output file, so the build
 * number still advances.
 */
using System;
using System.Xml;
using System.IO;

namespace VersionGenerator
{
    class VersionGenerator
    {
        // Config Doc
        private XmlDocument _configDoc;

        // Version
        private static string VERSION = "0.0.3";

        public VersionGenerator(String xmlFilename, bool noWrite, bool getVersion)
        {
            // Both the config path and the output file are resolved against the executable's
            // directory, not the working directory; Path.Combine keeps a rooted second argument as
            // it is, so absolute paths still work.
            string strDir = AppDomain.CurrentDomain.BaseDirectory;

            // The banner is left out under getVersion, so that the console output is only the
            // version line.
            if (!getVersion)
            {
                Console.WriteLine("VersionGenerator " + VERSION);
                Console.WriteLine("(c) 2006 Contoso Labs");
                Console.WriteLine();
            }

            _configDoc = new XmlDocument();

            XmlElement eRoot;
            XmlElement eMajorVersion = null;
            XmlElement eMinorVersion = null;
            XmlElement eBuildVersion = null;
            XmlElement eOutputFilename = null;
            XmlElement eHeaderExclusionName = null;
            XmlElement eNameSpace = null;
            XmlElement eLang = null;
            XmlAttribute attribute;

            try
            {
                // Any load failure, whether a missing file or malformed XML, goes to the catch,
                // which saves a default skeleton in place of that file.
                _configDoc.Load(Path.Combine(strDir, xmlFilename));
            }
            catch
            {
                // Clears whatever a partly failed Load may have left in the document before the
                // default tree is built.
                _configDoc.RemoveAll();

                if (!getVersion)
                {
                    Console.WriteLine("Config file not found ... creating new one");
                }

                eRoot = _configDoc.CreateElement("versiongenerator");
                _configDoc.AppendChild(eRoot);

                eLang = _configDoc.CreateElement("language");
                eMajorVersion = _configDoc.CreateElement("majorVersion");
                eMinorVersion = _configDoc.CreateElement("minorVersion");
                eBuildVersion = _configDoc.CreateElement("buildVersion");

                // The default targets C++ and names the macros _majorversion and so on, which
                // become _MAJORVERSION after upper-casing. The output filename, header name and
                // namespace stay empty, so a run on a fresh config stops at the filename check.
                attribute = _configDoc.CreateAttribute("name");
                attribute.Value = "c++";
                eLang.Attributes.Append(attribute);

                attribute = _configDoc.CreateAttribute("name");
                attribute.Value = "_majorversion";
                eMajorVersion.Attributes.Append(attribute);

                attribute = _configDoc.CreateAttribute("name");
                attribute.Value = "_minorversion";
                eMinorVersion.Attributes.Append(attribute);

                attribute = _configDoc.CreateAttribute("name");
                attribute.Value = "_buildversion";
                eBuildVersion.Attributes.Append(attribute);


                eOutputFilename = _configDoc.CreateElement("outputFilename");
                eHeaderExclusionName = _configDoc.CreateElement("headerExclusionName");
                eNameSpace = _configDoc.CreateElement("namespace");

                eRoot.AppendChild(eLang);
                eRoot.AppendChild(eMajorVersion);
                eRoot.AppendChild(eMinorVersion);
                eRoot.AppendChild(eBuildVersion);
                eRoot.AppendChild(eOutputFilename);
                eRoot.AppendChild(eHeaderExclusionName);
                eRoot.AppendChild(eNameSpace);

                // This save runs before the scan below, so the new file holds empty version
                // values; the "0" defaults only reach disk through the final save.
                _configDoc.Save(Path.Combine(strDir, xmlFilename));
            }

            // Whether the document was loaded or built, the settings are read back from it here,
            // and the references set in the catch are reassigned to the same elements.
            eRoot = _configDoc.DocumentElement;

            // Matching is by exact element name and other children are ignored. If an element
            // repeats, the last one found supplies the value, and each buildVersion occurrence is
            // incremented.
            for (int i = 0; i < eRoot.ChildNodes.Count; i++)
            {
                if (eRoot.ChildNodes[i].Name == "majorVersion")
                {
                    eMajorVersion = (XmlElement)eRoot.ChildNodes[i];
                    // An empty value becomes "0" in the document itself, so the final save writes
                    // it back.
                    if (eMajorVersion.InnerText.Length == 0)
                    {
                        eMajorVersion.InnerText = "0";
                    }
                }
                else if (eRoot.ChildNodes[i].Name == "minorVersion")
                {
                    eMinorVersion = (XmlElement)eRoot.ChildNodes[i];
                    if (eMinorVersion.InnerText.Length == 0)
                    {
                        eMinorVersion.InnerText = "0";
                    }
                }
                else if (eRoot.ChildNodes[i].Name == "buildVersion")
                {
                    eBuildVersion = (XmlElement)eRoot.ChildNodes[i];
                    if (eBuildVersion.InnerText.Length == 0)
                    {
                        eBuildVersion.InnerText = "0";
                    }

                    // Raises the build number in place, so "41" becomes "42" and an empty value
                    // goes "0" then "1"; under noWrite this still happens.
                    if (!getVersion)
                    {
                        eBuildVersion.InnerText =
                            (Convert.ToInt32(eBuildVersion.InnerText) + 1).ToString();
                    }
                }
                else if (eRoot.ChildNodes[i].Name == "outputFilename")
                {
                    eOutputFilename = (XmlElement)eRoot.ChildNodes[i];
                }
                else if (eRoot.ChildNodes[i].Name == "headerExclusionName")
                {
                    eHeaderExclusionName = (XmlElement)eRoot.ChildNodes[i];
                }
                else if (eRoot.ChildNodes[i].Name == "namespace")
                {
                    eNameSpace = (XmlElement)eRoot.ChildNodes[i];
                }
                else if (eRoot.ChildNodes[i].Name == "language")
                {
                    eLang = (XmlElement)eRoot.ChildNodes[i];
                }
            }

            // Without an output filename the method returns before the final save, so the
            // incremented build number is not written back; getversion still prints the version.
            if ((eOutputFilename == null || eOutputFilename.InnerText.Length == 0) && !getVersion)
            {
                return;
            }

            StreamWriter sw;

            // With noWrite alone, both branches are skipped, but the save below still stores the
            // raised build number.
            if (!noWrite && !getVersion)
            {
                // Opened with append set to false, so the file is truncated and fully rewritten on
                // each run.
                sw = new StreamWriter(Path.Combine(strDir, eOutputFilename.InnerText), false);

                // The language name is compared upper-cased, so c# and C# both match; any other
                // or missing value leaves the output file created but empty.
                switch (eLang == null ? "" : eLang.GetAttribute("name").ToUpper())
                {
                    // Emits a Version class in the configured namespace, with constants named by
                    // the upper-cased name attributes; values 1, 2 and 42 give "public const int
                    // _MAJORVERSION = 1;" and _VERSION = "1.2.42".
                    case "C#":
                        sw.WriteLine("using System;");
                        sw.WriteLine("using System.Text;");
                        sw.WriteLine();
                        sw.WriteLine("namespace " + eNameSpace.InnerText);
                        sw.WriteLine("{");
                        sw.WriteLine("\tclass Version");
                        sw.WriteLine("\t{");

                        sw.WriteLine("\t\tpublic const int " + eMajorVersion.Attributes["name"].Value.ToUpper()
                            + " = " + eMajorVersion.InnerText + ";");
                        sw.WriteLine("\t\tpublic const int " + eMinorVersion.Attributes["name"].Value.ToUpper()
                            + " = " + eMinorVersion.InnerText + ";");
                        sw.WriteLine("\t\tpublic const int " + eBuildVersion.Attributes["name"].Value.ToUpper()
                            + " = " + eBuildVersion.InnerText + ";");

                        sw.WriteLine();

                        sw.WriteLine("\t\tpublic const String _VERSION = \"" + eMajorVersion.InnerText + "." + eMinorVersion.InnerText + "." + eBuildVersion.InnerText + "\";");

                        sw.WriteLine("\t}");

                        sw.WriteLine("}");
                        break;
                    case "C++":
                        sw.WriteLine("#ifndef __" + eHeaderExclusionName.InnerText.ToUpper() + "__");
                        sw.WriteLine("#define __" + eHeaderExclusionName.InnerText.ToUpper() + "__");
                        sw.WriteLine();
                        sw.WriteLine("#pragma once");
                        sw.WriteLine();

                        sw.WriteLine("#define " + eMajorVersion.Attributes["name"].Value.ToUpper()
                            + " " + eMajorVersion.InnerText);
                        sw.WriteLine("#define " + eMinorVersion.Attributes["name"].Value.ToUpper()
                            + " " + eMinorVersion.InnerText);
                        sw.WriteLine("#define " + eBuildVersion.Attributes["name"].Value.ToUpper()
                            + " " + eBuildVersion.InnerText);

                        sw.WriteLine();

                        sw.WriteLine("#define _VERSION \"" + eMajorVersion.InnerText + "."
                            + eMinorVersion.InnerText + "." + eBuildVersion.InnerText + "\"");

                        sw.WriteLine();

                        sw.WriteLine("#endif");
                        break;
                }
                

                sw.Close();
            }
            else if (getVersion)
            {
                // Prints the stored version, such as "1.2.42", without incrementing it.
                Console.WriteLine(eMajorVersion.InnerText + "." + eMinorVersion.InnerText + "." + eBuildVersion.InnerText);

            }

            // Every path that gets here saves the config, including getversion, which only adds
            // any "0" defaults.
            _configDoc.Save(Path.Combine(strDir, xmlFilename));
        }
    }
}
