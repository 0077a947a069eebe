/*
 * These tests run the VersionGenerator assembly through its entry point by reflection and capture
 * what it prints. Each test first writes an XML config into the test output folder, or removes old
 * files. It then runs the program with the arguments a user would type. Finally it checks the
 * generated source file, the saved config and the printed text. Run redirects Console.Out around
 * each call, and WriteConfig, ReadConfig and Delete work on Dir-relative file names.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Xunit;

namespace VersionGenerator.Tests
{
    /// <summary>
    /// Runs the program through its real Main with the arguments a user types. The program works
    /// in its own folder, which here is the test output folder, so each test uses its own names.
    /// All tests stay in this one class so that their Console.Out captures never overlap.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Every path is built by plain concatenation with a file name, so this value must end in a
        /// directory separator.
        /// </summary>
        private static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        private static string Run(params string[] args)
        {
            // EntryPoint is the assembly's static Main, so Invoke below passes null as the target.
            MethodInfo main = Assembly.Load("VersionGenerator").EntryPoint;
            TextWriter original = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The args array is wrapped in an object array so that Main receives it as its one
                // string[] parameter rather than having it spread out as separate arguments.
                main.Invoke(null, new object[] { args });
            }
            finally
            {
                // The finally block restores the console even when Main throws, which Invoke
                // reports as a TargetInvocationException, so later tests are not left writing into
                // a dead StringWriter.
                Console.SetOut(original);
            }
            return output.ToString();
        }

        /// <summary>
        /// The values are pasted into the XML without escaping, so they must not contain markup
        /// characters. The name attributes are fixed lowercase, and the tests expect them
        /// upper-cased in the generated code.
        /// </summary>
        private static void WriteConfig(string name, string language, string major, string minor,
            string build, string outputFilename, string headerExclusionName = "", string nameSpace = "")
        {
            File.WriteAllText(Dir + name,
                "<versiongenerator>" +
                "<language name=\"" + language + "\" />" +
                "<majorVersion name=\"_majorversion\">" + major + "</majorVersion>" +
                "<minorVersion name=\"_minorversion\">" + minor + "</minorVersion>" +
                "<buildVersion name=\"_buildversion\">" + build + "</buildVersion>" +
                "<outputFilename>" + outputFilename + "</outputFilename>" +
                "<headerExclusionName>" + headerExclusionName + "</headerExclusionName>" +
                "<namespace>" + nameSpace + "</namespace>" +
                "</versiongenerator>");
        }

        /// <summary>
        /// Callers index the root by child name, which returns the first matching element or null.
        /// </summary>
        private static XmlElement ReadConfig(string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Dir + name);
            return doc.DocumentElement;
        }

        /// <summary>
        /// File.Delete does not throw for an absent file, so this can clear leftovers from earlier
        /// runs before a test asserts that a file is missing.
        /// </summary>
        private static void Delete(params string[] names)
        {
            foreach (string name in names)
            {
                File.Delete(Dir + name);
            }
        }

        // The jobs

        [Fact]
        public void CSharpOutputHasConstantsAndRaisedBuild()
        {
            Delete("cs.h.cs");
            WriteConfig("cs.xml", "c#", "2", "5", "41", "cs.h.cs", "", "MyApp");

            Run("cs.xml");

            string source = File.ReadAllText(Dir + "cs.h.cs");
            Assert.Contains("namespace MyApp", source);
            Assert.Contains("class Version", source);
            Assert.Contains("public const int _MAJORVERSION = 2;", source);
            Assert.Contains("public const int _MINORVERSION = 5;", source);
            // The build 41 from the config is raised by one before it is written, giving 42.
            Assert.Contains("public const int _BUILDVERSION = 42;", source);
            Assert.Contains("_VERSION = \"2.5.42\";", source);
            // The raised build is also written back into the config file itself.
            Assert.Equal("42", ReadConfig("cs.xml")["buildVersion"].InnerText);
        }

        [Fact]
        public void CppOutputHasGuardAndDefines()
        {
            WriteConfig("cpp.xml", "c++", "1", "3", "9", "cpp.h", "ver");

            Run("cpp.xml");

            string header = File.ReadAllText(Dir + "cpp.h");
            // The headerExclusionName "ver" becomes the guard macro __VER__.
            Assert.Contains("#ifndef __VER__", header);
            Assert.Contains("#define __VER__", header);
            Assert.Contains("#define _MAJORVERSION 1", header);
            Assert.Contains("#define _MINORVERSION 3", header);
            Assert.Contains("#define _BUILDVERSION 10", header);
            Assert.Contains("#define _VERSION \"1.3.10\"", header);
            Assert.Contains("#endif", header);
        }

        [Fact]
        public void NoWriteRaisesBuildWithoutSourceFile()
        {
            Delete("nowrite.h");
            WriteConfig("nowrite.xml", "c++", "1", "0", "5", "nowrite.h", "ver");

            // The switch is recognised even though it follows the config name.
            Run("nowrite.xml", "nowrite");

            // With nowrite, the build still goes from 5 to 6, but no header is produced.
            Assert.Equal("6", ReadConfig("nowrite.xml")["buildVersion"].InnerText);
            Assert.False(File.Exists(Dir + "nowrite.h"));
        }

        [Fact]
        public void GetVersionPrintsOnlyVersionAndChangesNothing()
        {
            Delete("get.h");
            WriteConfig("get.xml", "c++", "3", "1", "7", "get.h", "ver");

            string printed = Run("get.xml", "getversion");

            // Only the version and one newline are printed, so scripts can read the output
            // directly.
            Assert.Equal("3.1.7" + Environment.NewLine, printed);
            Assert.Equal("7", ReadConfig("get.xml")["buildVersion"].InnerText);
            Assert.False(File.Exists(Dir + "get.h"));
        }

        [Fact]
        public void MissingConfigIsCreatedWithDefaults()
        {
            Delete("missing.xml");

            string printed = Run("missing.xml");

            Assert.Contains("Config file not found ... creating new one", printed);
            XmlElement root = ReadConfig("missing.xml");
            Assert.Equal("versiongenerator", root.Name);
            Assert.Equal("c++", root["language"].GetAttribute("name"));
            Assert.Equal("_majorversion", root["majorVersion"].GetAttribute("name"));
            Assert.Equal("_minorversion", root["minorVersion"].GetAttribute("name"));
            Assert.Equal("_buildversion", root["buildVersion"].GetAttribute("name"));
            Assert.Equal("", root["outputFilename"].InnerText);
            Assert.NotNull(root["headerExclusionName"]);
            Assert.NotNull(root["namespace"]);
        }

        // The branches the jobs rest on

        [Fact]
        public void EmptyVersionValuesAreTakenAsZero()
        {
            WriteConfig("empty.xml", "c++", "", "", "", "empty.h", "ver");

            // Empty major, minor and build elements read as 0, giving "0.0.0".
            Assert.Equal("0.0.0" + Environment.NewLine, Run("empty.xml", "getversion"));
        }

        [Fact]
        public void OtherLanguageLeavesOutputFileEmpty()
        {
            WriteConfig("java.xml", "java", "1", "0", "0", "java.out");

            Run("java.xml");

            // An unrecognised language still creates the output file, but leaves it empty.
            Assert.Equal("", File.ReadAllText(Dir + "java.out"));
        }

        [Fact]
        public void ContentAfterRootElementIsReplacedByDefault()
        {
            // The text after the root element makes the XML malformed, and the program treats that
            // like a missing file and rewrites it with defaults.
            File.WriteAllText(Dir + "junk.xml", "<versiongenerator>\n</versiongenerator>\nx\n");

            string printed = Run("junk.xml");

            Assert.Contains("Config file not found ... creating new one", printed);
            Assert.Equal("c++", ReadConfig("junk.xml")["language"].GetAttribute("name"));
        }

        [Fact]
        public void SwitchesMatchInAnyCaseAndLastArgumentIsConfig()
        {
            Delete("ignored.xml", "last.h");
            WriteConfig("last.xml", "c++", "1", "0", "1", "last.h", "ver");

            // Matching is case-insensitive, so "NoWrite" counts as the switch, and the last
            // non-switch argument wins as the config name.
            Run("ignored.xml", "NoWrite", "last.xml");

            Assert.Equal("2", ReadConfig("last.xml")["buildVersion"].InnerText);
            Assert.False(File.Exists(Dir + "last.h"));
            // The earlier name is never opened, because otherwise a default config would have been
            // created for it.
            Assert.False(File.Exists(Dir + "ignored.xml"));
        }

        [Fact]
        public void ConfigNameIsRequiredAndMayBeAbsolute()
        {
            // With no arguments the program prints nothing at all.
            Assert.Equal("", Run());

            WriteConfig("absolute.xml", "c++", "1", "0", "3", "absolute.h", "ver");

            Run(Dir + "absolute.xml");

            Assert.Equal("4", ReadConfig("absolute.xml")["buildVersion"].InnerText);
        }

        [Fact]
        public void EmptyOutputFilenameDoesNotSaveRaisedBuild()
        {
            WriteConfig("nooutput.xml", "c++", "1", "0", "7", "");

            Run("nooutput.xml");

            // With no output file name, the build stays at 7 in the saved config.
            Assert.Equal("7", ReadConfig("nooutput.xml")["buildVersion"].InnerText);
        }
    }
}
