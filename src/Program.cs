/*
 * Command-line entry point that takes a mode switch, a file name and an assay name, strips their
 * quotes, and hands one operation to TaskProxy. An optional /a folder is searched by the
 * AssemblyResolve handler, which is hooked before proxy.Initialize. An optional /l value sets the
 * license key, and the key RunInRefsys selects the process model type instead of the laboratory
 * one. A /p anywhere overrides the switch and only calculates the property table.
 */
using BelneLia.TorroRex.Infrastructure.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace BelneLia.TorroRex.TaskWorker
{
    class Program
    {
        /// <summary>
        /// Folders probed by CurrentDomain_AssemblyResolve; Main adds at most the single /a value.
        /// </summary>
        static List<string> _searchpaths = new List<string>();

        /// <summary>
        /// Expects a switch, a file name and an assay name as the first three arguments; with fewer
        /// it exits doing nothing.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Count() < 3)
            {
                return;
            }

            // Use proxy to do the work.
            TaskProxy proxy = new TaskProxy();
            string fileName = proxy.RemoveQuotation(args[1]);
            string assayName = proxy.RemoveQuotation(args[2]);
            string searchPath = LookForAssemblyPath(args);
            if (!string.IsNullOrEmpty(searchPath))
            {
                _searchpaths.Add(proxy.RemoveQuotation(searchPath));
            }
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            // Initialize task worker services and models.
            proxy.Initialize();

            // Explicitly set task worker license key.
            string licensekey = LookForLicenseKey(args);
            if (!string.IsNullOrEmpty(licensekey))
            {
                proxy.SetLicenseKey(licensekey);
            }

            // If this marker file exists, a blocking message box shows the process ID and file
            // name before any work starts.
            if (File.Exists(@"C:\ShowTaskWorker.txt"))
            {
                MessageBox.Show("PID = " + System.Diagnostics.Process.GetCurrentProcess().Id.ToString() + " " + fileName);
            }

            // /c <filename> <assayname>
            // /r <filename> <assayname>
            string cmdSwitch = args[0];
            // Only the exact key RunInRefsys gives Process; any other key, or none, gives
            // Laboratory.
            int modeltype = (int)(licensekey == "RunInRefsys" ? ModelType.Process : ModelType.Laboratory);
            // Because /p is tested first, "/c file assay /p" calculates only the property table
            // and inserts nothing.
            if (LookForPropertyTableOnly(args))
            {
                proxy.CalculatePropertyTableOnly(fileName, assayName, modeltype);
                return;
            }
            else if (string.Equals("/c", cmdSwitch, StringComparison.OrdinalIgnoreCase))
            {
                proxy.InsertAssayAndCharacterizeAssay(fileName, assayName, modeltype);
                return;
            }
            else if (string.Equals("/r", cmdSwitch, StringComparison.OrdinalIgnoreCase))
            {
                proxy.InsertAssayAndRunRegression(fileName, assayName, modeltype);
                return;
            }
            else if (string.Equals("/recut", cmdSwitch, StringComparison.OrdinalIgnoreCase))
            {
                // Recut expects its branch as the fifth argument, so at least five
                // arguments are needed.
                string branch = proxy.RemoveQuotation(args[4]);

                // This returns args[3], which always exists here because args[4] was just read.
                string recutXmlFile = LookForRecutAssayXmlData(args);

                proxy.RecutAssay(fileName, assayName, recutXmlFile, branch, modeltype);
            }
            else if (string.Equals("/scd", cmdSwitch, StringComparison.OrdinalIgnoreCase))
            {
                // SCD expects the branch, PIMS model path and PIMS model name as the fifth, sixth
                // and seventh arguments.
                string branch = proxy.RemoveQuotation(args[4]);
                string pimsModelPath = proxy.RemoveQuotation(args[5]);
                string pimsModelName = proxy.RemoveQuotation(args[6]);

                string recutXmlFile = LookForRecutAssayXmlData(args);

                proxy.SCDAssay(fileName, assayName, recutXmlFile, branch, modeltype, pimsModelName, pimsModelPath);
            }
            else if (string.Equals("/exp", cmdSwitch, StringComparison.OrdinalIgnoreCase))
            {
                // For /exp the third argument is a case file name rather than an assay name.
                string caseFileName = assayName;
                proxy.ExportPropertyJson(fileName, caseFileName);
            }
        }

        /// <summary>
        /// Finds the first "/l", ignoring case, and returns the argument after it; for
        /// {"/c","f","a","/l","K"} the loop stops at i = 3 and "K" is returned.
        /// </summary>
        public static string LookForLicenseKey(string[] args)
        {
            int i = 0;
            foreach (string arg in args)
            {
                if (string.Equals("/l", arg, StringComparison.OrdinalIgnoreCase))
                    break;
                i++;
            }

            // i equal to the count means no "/l" was found, and count minus one means "/l" is last
            // with nothing after it; both give an empty string.
            if (i == args.Count() || i == args.Count() - 1)
            {
                return string.Empty; // not found option.
            }

            i++;
            return args[i];
        }

        /// <summary>
        /// Same scan as LookForLicenseKey but for "/a"; the value after it is the folder to probe
        /// for assemblies.
        /// </summary>
        public static string LookForAssemblyPath(string[] args)
        {
            int i = 0;
            foreach (string arg in args)
            {
                if (string.Equals("/a", arg, StringComparison.OrdinalIgnoreCase))
                    break;
                i++;
            }

            if (i == args.Count() || i == args.Count() - 1)
            {
                return string.Empty; // not found option.
            }

            i++;
            return args[i];
        }

        public static bool LookForPropertyTableOnly(string[] args)
        {
            int i = 0;
            foreach (string arg in args)
            {
                if (string.Equals("/p", arg, StringComparison.OrdinalIgnoreCase))
                    break;
                i++;
            }

            // Unlike the other lookups, /p carries no value, so a /p in last position still
            // returns true.
            if (i == args.Count())
            {
                return false; // not found option.
            }

            i++;
            return true;
        }

        /// <summary>
        /// The fourth argument is the recut XML file, in whose folder both recut and SCD write.
        /// </summary>
        public static string LookForRecutAssayXmlData(string[] args)
        {
            if (args.Count() >= 4)
            {
                return args[3];
            }

            return string.Empty;
        }

        /// <summary>
        /// Runs only for assemblies the runtime could not find itself. It uses just the simple
        /// name, ignoring version and culture, and loads the first searchPath\Name.dll that exists.
        /// Returning null lets resolution fail as usual.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly assembly = null;
            if (!string.IsNullOrEmpty(args.Name))
            {
                AssemblyName name = new AssemblyName(args.Name);
                foreach (string searchPath in _searchpaths)
                {
                    string fullname = searchPath + @"\" + name.Name + @".dll";
                    if (System.IO.File.Exists(fullname))
                    {
                        assembly = Assembly.LoadFile(fullname);
                        break;
                    }
                }
            }
            return assembly;
        }
    }
}
