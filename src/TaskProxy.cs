/*
 * Runs batch jobs on refinery-assay case files through services resolved from a Unity container,
 * and the class derives from MarshalByRefObject so a caller in another application domain can
 * drive it. Initialize must run before any other method, because every job resolves its services
 * from Container. Most jobs follow one path: set the run mode, build or open a case from the given
 * file, merge case properties, delete the input file, then process each assay. The import-based
 * jobs then export the processed case back to the same path. Recut and short-cut jobs write their
 * results next to a given XML path, and ExportPropertyJson writes a JSON summary through the
 * data-contract classes below.
 */
namespace BelneLia.TorroRex.TaskWorker {
    using BelneLia.TorroRex.UI.Infrastructure;
    using BelneLia.TorroRex.Utility;
    using BelneLia.TorroRex.Infrastructure;
    using BelneLia.TorroRex.Infrastructure.Enums;
    using Unity;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Xml;

    /// <summary>
    /// Remote-callable worker. Every job method reads Container, so it stays null and the jobs fail
    /// until Initialize runs or a caller assigns it.
    /// </summary>
    public class TaskProxy : MarshalByRefObject
    {
        public IUnityContainer Container { get; set; }

        static string LoadedPath { get; set; }

        /// <summary>
        /// Strips at most one leading and one trailing double quote. For example, "abc" with quotes
        /// becomes abc, and a lone quote becomes empty because the first Remove leaves nothing for
        /// EndsWith to match. Inner quotes are kept, and a null argument throws on StartsWith.
        /// </summary>
        public string RemoveQuotation(string arg)
        {
            if (arg.StartsWith("\""))
            {
                arg = arg.Remove(0, 1);
            }
            if (arg.EndsWith("\""))
            {
                arg = arg.Remove(arg.Count() - 1, 1);
            }
            return arg;
        }

        public void Initialize()
        {
            // The bootstrapper builds and configures the container, and its Container is only read
            // after Run has finished.
            Bootstrapper bootstrapper = new Bootstrapper();
            bootstrapper.Run();
            Container = bootstrapper.Container;
        }


        /// <summary>
        /// Imports every assay listed in the file into one new case, characterizes each one, and
        /// writes the case back to the same file name.
        /// </summary>
        public void InsertAssayAndCharacterizeAssay(string filename, string assayname, int runMode)
        {
            var caseMgr = Container.Resolve<IAfamCaseManager>();
            // The run mode is set before the case is created so the later GetAFAMRunMode check in
            // the loop sees it.
            caseMgr.SetAFAMRunMode(runMode);

            var case1 = caseMgr.NewCase();
            var assaynames = caseMgr.GetAllAssayNamesFromFile(filename);

            foreach (var aname in assaynames)
            {
                // Each import is followed by a property merge, so properties brought in by one
                // assay are merged before the next import.
                caseMgr.ImportCaseGuid(case1, aname, filename, -1, true);
                caseMgr.MergeCaseProps(case1, true);
            }
            // The input is deleted once its contents are held in memory, and ExportCase later
            // recreates a file at this path.
            File.Delete(filename);
            List<string> names = new List<string>();
            foreach (var a in case1.Assays)
            {
                // A failure on one assay is swallowed, so its name is still added and it is
                // exported as it stands rather than aborting the whole batch.
                try
                {
                    a.Characterize();
                    // Property tables are only recomputed in Process mode, after characterization
                    // has produced the assay's data.
                    if (case1.GetAFAMRunMode() == (int)ModelType.Process)
                    {
                        CalculatePropertyTable(a);
                    }
                }
                catch (Exception)
                {
                }
                names.Add(a.Name);
            }
            caseMgr.ExportCase(case1, filename, names, true, "");
        }

        /// <summary>
        /// Same import, delete and export cycle as InsertAssayAndCharacterizeAssay, but each assay
        /// is either characterized or only has its property table recalculated.
        /// </summary>
        public void CalculatePropertyTableOnly(string filename, string assayname, int runMode)
        {
            var caseMgr = Container.Resolve<IAfamCaseManager>();
            caseMgr.SetAFAMRunMode(runMode);

            var case1 = caseMgr.NewCase();
            var assaynames = caseMgr.GetAllAssayNamesFromFile(filename);

            foreach (var aname in assaynames)
            {
                caseMgr.ImportCaseGuid(case1, aname, filename, -1, true);
                caseMgr.MergeCaseProps(case1, true);
            }
            File.Delete(filename);

            List<string> names = new List<string>();

            foreach (var a in case1.Assays)
            {
                try
                {
                    // In any other run mode nothing is done to the assay, but its name is still
                    // exported.
                    if (case1.GetAFAMRunMode() == (int)ModelType.Process)
                    {
                        // && binds tighter than ||, so this reads (OverWriteType 1 and Solved) or
                        // Cut. With OverWriteType 0 and status Cut the assay is characterized.
                        // With OverWriteType 0 and status Solved it goes to
                        // CalculatePropertyTable, which returns at once because the status is
                        // Solved.
                        if (a.OverWriteType == 1 && a.Description.Status == AfamAssayStatus.Solved || a.Description.Status == AfamAssayStatus.Cut)
                        {
                            a.Characterize();
                        }
                        else
                        {
                            CalculatePropertyTable(a);
                        }
                    }
                }
                catch (Exception)
                {
                }
                names.Add(a.Name);
            }
            caseMgr.ExportCase(case1, filename, names, true, "");
        }

        /// <summary>
        /// Same import, delete and export cycle, but each assay is run through the regression
        /// service instead of being characterized.
        /// </summary>
        public void InsertAssayAndRunRegression(string filename, string assayname, int runMode)
        {
            var caseMgr = Container.Resolve<IAfamCaseManager>();
            caseMgr.SetAFAMRunMode(runMode);

            var case1 = caseMgr.NewCase();
            var assaynames = caseMgr.GetAllAssayNamesFromFile(filename);

            foreach (var aname in assaynames)
            {
                caseMgr.ImportCaseGuid(case1, aname, filename, -1, true);
                caseMgr.MergeCaseProps(case1, true);
            }
            File.Delete(filename);

            var regression = Container.Resolve<IAfamCalculateAssay>();
            List<string> names = new List<string>();
            foreach (var a in case1.Assays)
            {
                // Clearing OverWriteType from 1 keeps CalculatePropertyTable's OverWriteType == 1
                // guard from skipping the assay after regression.
                a.OverWriteType = -1;
                try
                {
                    regression.RunRegression(a);
                    if (case1.GetAFAMRunMode() == (int)ModelType.Process)
                    {
                        CalculatePropertyTable(a);
                    }
                }
                catch (Exception)
                {
                }
                names.Add(a.Name);
            }
            caseMgr.ExportCase(case1, filename, names, true, "");
        }

        /// <summary>
        /// Stores the key on the case manager resolved from the container, so later jobs only see
        /// it if the container returns that same instance.
        /// </summary>
        public void SetLicenseKey(string key)
        {
            var caseMgr = Container.Resolve<IAfamCaseManager>();
            caseMgr.LicenseCookie = key;
        }

        /// <summary>
        /// Recuts the assay's reference-system property table only when every guard passes. It
        /// returns silently when the fluid package name is empty, there is no valid
        /// reference-system package, the status is Cut or Solved, or OverWriteType is 1.
        /// </summary>
        public void CalculatePropertyTable(IAfamAssay assay)
        {
            if (string.IsNullOrEmpty(assay.FluidPackageName)) return;
            if (assay.RefsysFluidPkg == null) return;
            if (!assay.RefsysFluidPkg.IsValid) return;
            if (assay.Description.Status == AfamAssayStatus.Cut || assay.Description.Status == AfamAssayStatus.Solved) return;
            if (assay.OverWriteType == 1) return;
            try
            {
                // A failed recut is swallowed, so callers cannot tell a skipped table from a
                // failed one.
                assay.ReCutRefSYSPropertyTable();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the case file and, for each assay, writes an XML file of the checked cut and
        /// property values. Only the directory of recutxmlfile is used, and each output is named
        /// after the assay's uuid.
        /// </summary>
        public void RecutAssay(string filename, string assayname, string recutxmlfile, string branch, int runMode)
        {
            // Built up front because recutxmlfileinfo is only dereferenced after the empty-path
            // check inside the loop has passed.
            FileInfo recutxmlfileinfo = string.IsNullOrEmpty(recutxmlfile) ? null : new FileInfo(recutxmlfile);

            var caseMgr = Container.Resolve<IAfamCaseManager>();
            caseMgr.SetAFAMRunMode(runMode);
            var openedCase = caseMgr.OpenCase(filename, false);
            caseMgr.MergeCaseProps(openedCase, true);


            foreach (var a in openedCase.Assays)
            {
                AFAMReCutPropertyValueGetter reCutPropertyValueGetter = new AFAMReCutPropertyValueGetter(openedCase, branch, a);

                // BuildUp fills the getter's injected properties, and its tag lists and value
                // lookups are used only after this call.
                Container.BuildUp<AFAMReCutPropertyValueGetter>(reCutPropertyValueGetter); // inject dependencies into properties of the object

                // With no XML path the method returns on the first assay, before any XML is
                // written and before the case file is deleted.
                if (string.IsNullOrEmpty(recutxmlfile)) return;
                XmlDocument doc = new XmlDocument();
                XmlElement el0 = doc.CreateElement("RecutData");

                doc.AppendChild(el0);

                // Only cut and property pairs marked as checked become RecutValue elements, so the
                // RecutData root can end up empty.
                foreach (var xProp in reCutPropertyValueGetter.MappedPropertyTags)
                {
                    foreach (var xCut in reCutPropertyValueGetter.CutTags)
                    {
                        if (reCutPropertyValueGetter.GetCutPropertyIsChecked(xCut, xProp))
                        {
                            XmlElement el1 = doc.CreateElement("RecutValue");
                            el1.SetAttribute("CutTag", xCut);
                            el1.SetAttribute("PropertyTag", xProp);
                            double? v1 = reCutPropertyValueGetter.GetCutPropertyValue(a, xCut, xProp);
                            double v = 0.0;
                            // A missing or NaN value is written as the getter's FEMPTY value so
                            // every emitted element carries a number.
                            if (v1 == null || (v1 != null && double.IsNaN(v1.Value)))
                            {
                                v = reCutPropertyValueGetter.FEMPTY;
                            }
                            else
                            {
                                if (v1 != null)
                                    v = v1.Value;
                            }
                            // The invariant culture keeps a period as the decimal separator
                            // whatever the machine's locale is.
                            el1.SetAttribute("Value", v.ToString(CultureInfo.InvariantCulture));

                            el0.AppendChild(el1);
                        }


                    }
                }

                // The name is built by joining the directory, a backslash and the uuid, so assays
                // sharing a uuid would overwrite each other's file.
                XmlWriter writer = XmlWriter.Create(recutxmlfileinfo.DirectoryName + "\\" + a.uuid.ToString() + ".xml");
                doc.WriteTo(writer);
                writer.Close();

            }
            File.Delete(filename);
        }

        /// <summary>
        /// Writes a JSON summary of the property list resolved from the container and the name and
        /// status of each assay in the case file. It does nothing if the case file does not exist.
        /// </summary>
        public void ExportPropertyJson(string filename, string casefilename)
        {
            if (!File.Exists(casefilename)) return;
            var properties = Container.Resolve<IAfamPropertyList>();

            var caseMgr = Container.Resolve<IAfamCaseManager>();
            // Unlike the other jobs, this one neither sets a run mode nor deletes the case file,
            // and it closes the case once the JSON is written.
            var case1 = caseMgr.OpenCase(casefilename, true);
            caseMgr.MergeCaseProps(case1, true);

            if (case1 == null) return;

            List<AFAMPropertyInfo> propertyInfos = new List<AFAMPropertyInfo>();
            // Only each property's name and formula string are copied into the summary.
            properties.Properties.ToList().ForEach(p =>
            {
                string name = p.Name;
                string formula = p.FormulaString;
                propertyInfos.Add(new AFAMPropertyInfo
                {
                    Name = name,
                    Formula = formula
                });
            });

            List<AFAMAssayInfo> assayInfos = new List<AFAMAssayInfo>();
            if (case1 != null && case1.Assays != null)
            {
                case1.Assays.ToList().ForEach(assay =>
                {
                    assayInfos.Add(new AFAMAssayInfo
                    {
                        Name = assay.Name,
                        Status = assay.Description.Status,
                        StatusString = assay.Description.Status.ToString()
                    });
                });
            }

            AFAMInfo afaminfo = new AFAMInfo
            {
                PropertyInfos = propertyInfos,
                AssayInfos = assayInfos
            };

            // FileMode.Create replaces any existing file at this path.
            using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(AFAMInfo));
                ser.WriteObject(fs, afaminfo);
            }

            caseMgr.CloseCase(case1);
        }

        /// <summary>
        /// Opens the case and runs multi-tower short-cut distillation over all of its assays,
        /// writing output into the directory of recutxmlfile.
        /// </summary>
        public void SCDAssay(string filename, string assayname, string recutxmlfile, string branch, int runMode, string pimsmodelname, 
            string pimsmodelpath)
        {
            var caseMgr = Container.Resolve<IAfamCaseManager>();
            caseMgr.SetAFAMRunMode(runMode);
            var case1 = caseMgr.OpenCase(filename, false);
            caseMgr.MergeCaseProps(case1, true);
            case1.Assays.FirstOrDefault(a => string.Equals(a.Name, assayname));

            var helper = new SCDHelper(case1, branch);
            // The helper's injected properties must be filled before CreateOverlapCuts and the
            // distillation step use them.
            Container.BuildUp<SCDHelper>(helper); // inject dependencies into properties of the object

            // Without an XML path the method returns here, so no cuts are built and the case file
            // is left in place.
            if (string.IsNullOrEmpty(recutxmlfile)) return;
            FileInfo recutxmlfileinfo = new FileInfo(recutxmlfile);

            // Overlap cuts are created first, and the short-cut distillation then runs over every
            // assay in the case, not only the named one.
            helper.CreateOverlapCuts();
            helper.ShortCutDistillationForAM_MultiTower(case1.Assays, pimsmodelname, pimsmodelpath, recutxmlfileinfo.DirectoryName);

            File.Delete(filename);
        }
    }

    /// <summary>
    /// Plain holder for one cut's name, hypothetical flag, temperature range, unit and component
    /// name. It carries no data-contract attributes, so it is not part of the JSON summary.
    /// </summary>
    public class AFAMCutDescriptionInformation
    {
        public string CutName { get; set; }
        public bool IsHypo { get; set; }
        public double LowerTemperature { get; set; }
        public double UpperTemperature { get; set; }
        public string Unit { get; set; }
        public string ComponentName { get; set; }
    }

    /// <summary>
    /// Root object of the ExportPropertyJson output, and only members marked DataMember are
    /// serialized.
    /// </summary>
    [DataContract]
    public class AFAMInfo
    {
        [DataMember]
        public List<AFAMPropertyInfo> PropertyInfos { get; set; }

        [DataMember]
        public List<AFAMAssayInfo> AssayInfos { get; set; }
    }

    /// <summary>
    /// One entry of the property list, holding the property's name and formula string.
    /// </summary>
    [DataContract]
    public class AFAMPropertyInfo
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Formula { get; set; }
    }

    /// <summary>
    /// One assay's name and status, with the status given both as an enum value and as its name.
    /// </summary>
    [DataContract]
    public class AFAMAssayInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public AfamAssayStatus Status { get; set; }

        [DataMember]
        public string StatusString { get; set; }
    }

    /// <summary>
    /// String tags keyed by PIMS property, where each constant's value is its name without the ppt_
    /// prefix.
    /// </summary>
    public class AFAMPropertyPIMSTag
    {
        public const string ppt_DBAL = "DBAL";
        public const string ppt_BNZ = "BNZ";
        public const string ppt_WBAL = "WBAL";
        public const string ppt_VBAL = "VBAL";
        public const string ppt_SPG = "SPG";
        public const string ppt_API = "API";
        public const string ppt_SPV = "SPV";
        public const string ppt_MWT = "MWT";
        public const string ppt_VIS = "VIS";
        public const string ppt_MON = "MON";
        public const string ppt_RON = "RON";
        public const string ppt_DON = "DON";
        public const string ppt_R11 = "R11";
        public const string ppt_M11 = "M11";
        public const string ppt_D11 = "D11";
        public const string ppt_CEN = "CEN";
        public const string ppt_SMK = "SMK";
        public const string ppt_LUM = "LUM";
        public const string ppt_ACD = "ACD";
        public const string ppt_BMN = "BMN";
        public const string ppt_ANP = "ANP";
        public const string ppt_WAX = "WAX";
        public const string ppt_C5M = "C5M";
        public const string ppt_C5V = "C5V";
        public const string ppt_WAT = "WAT";
        public const string ppt_ANG = "ANG";
        public const string ppt_COL = "COL";
        public const string ppt_ARM = "ARM";
        public const string ppt_N2A = "N2A";
        public const string ppt_N1A = "N1A";
        public const string ppt_ASW = "ASW";
        public const string ppt_BNT = "BNT";
        public const string ppt_CCC = "CCC";
        public const string ppt_CUW = "CUW";
        public const string ppt_NIK = "NIK";
        public const string ppt_NIT = "NIT";
        public const string ppt_SUL = "SUL";
        public const string ppt_MCS = "MCS";
        public const string ppt_NAC = "NAC";
        public const string ppt_SUF = "SUF";
        public const string ppt_VAN = "VAN";
        public const string ppt_IRN = "IRN";
        public const string ppt_ZNC = "ZNC";
        public const string ppt_TIN = "TIN";
        public const string ppt_CRM = "CRM";
        public const string ppt_LED = "LED";
        public const string ppt_ALU = "ALU";
        public const string ppt_MGN = "MGN";
        public const string ppt_MTL = "MTL";
        public const string ppt_ASH = "ASH";
        public const string ppt_FRZ = "FRZ";
        public const string ppt_POR = "POR";
        public const string ppt_CLD = "CLD";
        public const string ppt_FLS = "FLS";
        public const string ppt_RVP = "RVP";
        public const string ppt_TVP = "TVP";
        public const string ppt_ARO = "ARO";
        public const string ppt_NAP = "NAP";
        public const string ppt_PAR = "PAR";
        public const string ppt_RVI = "RVI";
        public const string ppt_CLI = "CLI";
        public const string ppt_PPI = "PPI";
        public const string ppt_FLI = "FLI";
        public const string ppt_DSI = "DSI";
        public const string ppt_REF = "REF";
        public const string ppt_CTI = "CTI";
        public const string ppt_SMI = "SMI";
    }
}
