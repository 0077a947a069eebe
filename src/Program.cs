/*
 * Turns the command line into a config file path and two optional flags, then hands them to
 * VersionGenerator, whose constructor does all the work. The exit code is 1 only when no config
 * path was given.
 */
using System;

namespace VersionGenerator
{
    class Program
    {
        static int Main(string[] args)
        {
            string xml = "";
            bool noWrite = false;
            bool getversion = false;

            foreach (string strArg in args)
            {
                if (strArg.Equals("nowrite", StringComparison.InvariantCultureIgnoreCase))
                {
                    noWrite = true;
                }
                else if (strArg.Equals("getversion", StringComparison.InvariantCultureIgnoreCase))
                {
                    getversion = true;
                }
                else
                {
                    // Any argument that is not one of the two flag words is taken as the config
                    // path; when several are given the last one wins, so "a.xml b.xml" uses b.xml.
                    xml = strArg;
                }
            }
            
            if (xml.Length == 0)
            {
                Console.Error.WriteLine("Usage: VersionGenerator <config.xml> [nowrite] [getversion]");
                return 1;
            }

            new VersionGenerator(xml, noWrite, getversion);

            return 0;
        }
    }
}
