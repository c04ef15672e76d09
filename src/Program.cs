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
        static List<string> _searchpaths = new List<string>();

        /// <summary>
        /// Expects a switch, an assay name and a data path as the first three arguments; with fewer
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
            string assayName = proxy.RemoveQuotation(args[1]);
            string xmlDataPath = proxy.RemoveQuotation(args[2]);
            // The extra folder must be registered before the resolve handler is attached and
            // before Initialize loads anything from it.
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

            if (File.Exists(@"C:\ShowTaskWorker.txt"))
            {
                MessageBox.Show("PID = " + System.Diagnostics.Process.GetCurrentProcess().Id.ToString() + " " + assayName);
            }

            // /c <assayname> <xmldatapath>
            // /r <assayname> <xmldatapath>
            string cmdSwitch = args[0];
            // The licence key value "RunInRefsys" selects the process model; any other key, or
            // none, selects the laboratory model.
            int modeltype = (int)(licensekey == "RunInRefsys" ? ModelType.Process : ModelType.Laboratory);
            // The /p option anywhere in the arguments takes precedence over the switch in the
            // first argument.
            if (LookForPropertyTableOnly(args))
            {
                proxy.CalculatePropertyTableOnly(assayName, xmlDataPath, modeltype);
                return;
            }
            else if (string.Equals("/c", cmdSwitch, StringComparison.OrdinalIgnoreCase))
            {
                proxy.InsertAssayAndCharacterizeAssay(assayName, xmlDataPath, modeltype);
                return;
            }
            else if (string.Equals("/r", cmdSwitch, StringComparison.OrdinalIgnoreCase))
            {
                proxy.InsertAssayAndRunRegression(assayName, xmlDataPath, modeltype);
                return;
            }
            else if (string.Equals("/recut", cmdSwitch, StringComparison.OrdinalIgnoreCase))
            {
                // Recut expects its new assay name as the fifth argument, so at least five
                // arguments are needed.
                string recutAssayName = proxy.RemoveQuotation(args[4]);

                string recutAssayXmlData = LookForRecutAssayXmlData(args);

                proxy.RecutAssay(assayName, xmlDataPath, recutAssayXmlData, recutAssayName, modeltype);
            }
            else if (string.Equals("/scd", cmdSwitch, StringComparison.OrdinalIgnoreCase))
            {
                // SCD expects the edit mode, unit name and new assay name as the fifth, sixth and
                // seventh arguments.
                string pourOrTbpEditMode = proxy.RemoveQuotation(args[4]);
                string unitName = proxy.RemoveQuotation(args[5]);
                string scdAssayName = proxy.RemoveQuotation(args[6]);

                string scdAssayXmlData = LookForRecutAssayXmlData(args);

                proxy.SCDAssay(assayName, xmlDataPath, scdAssayXmlData, pourOrTbpEditMode, modeltype, scdAssayName, unitName);
            }
            else if (string.Equals("/exp", cmdSwitch, StringComparison.OrdinalIgnoreCase))
            {
                string assayFilePath = xmlDataPath;
                proxy.ExportPropertyJson(assayName, assayFilePath);
            }
        }

        /// <summary>
        /// Returns the argument that follows /l, or an empty string when /l is absent or is the
        /// last argument.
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

            // If i equals the count, /l was not found; if it equals count minus one, /l is last
            // and has no value.
            if (i == args.Count() || i == args.Count() - 1)
            {
                return string.Empty; // not found option.
            }

            i++;
            return args[i];
        }

        /// <summary>
        /// Returns the argument that follows /a, using the same rules as the licence key lookup.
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

        /// <summary>
        /// Only the presence of /p matters, so it may be the last argument.
        /// </summary>
        public static bool LookForPropertyTableOnly(string[] args)
        {
            int i = 0;
            foreach (string arg in args)
            {
                if (string.Equals("/p", arg, StringComparison.OrdinalIgnoreCase))
                    break;
                i++;
            }

            if (i == args.Count())
            {
                return false; // not found option.
            }

            i++;
            return true;
        }

        /// <summary>
        /// The fourth argument is used as the second assay's data for both recut and SCD.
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
        /// Looks for a missing assembly as "&lt;simple name&gt;.dll" in each registered folder, in
        /// order. Returning null lets normal resolution fail.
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
