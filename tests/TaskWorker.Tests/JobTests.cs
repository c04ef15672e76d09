/*
 * Runs TaskWorker.exe under Mono as a child process against a private copy of the sample case,
 * then reads back what it left behind: the case file's assay statuses, a JSON export, or the
 * per-assay XML files. xUnit builds a new JobTests instance for each test, so every test gets its
 * own temporary folder and an untouched case.xml. Each test checks the exit code first and then
 * inspects the files, so a failing worker shows up as a wrong code before any file assertion runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace BelneLia.TorroRex.TaskWorker.Tests
{
    /// <summary>
    /// Each job as the application runs it: the built TaskWorker.exe with its config, under Mono,
    /// on a copy of the sample case.
    /// </summary>
    public class JobTests
    {
        private static readonly string Here = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// A GUID in "N" format (32 hex digits) keeps parallel or repeated runs from sharing a
        /// folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "taskworker-" + Guid.NewGuid().ToString("N"));
        private readonly string _case;

        public JobTests()
        {
            Directory.CreateDirectory(_folder);
            _case = Path.Combine(_folder, "case.xml");
            // File.Copy throws if the target exists; the fresh folder above rules that out.
            File.Copy(Path.Combine(Here, "sample-case.xml"), _case);
        }

        private static int RunWorker(string worker, params string[] args)
        {
            // Every argument is wrapped in double quotes, so an empty string still reaches the
            // worker as an argument of its own, which the recut test depends on.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + worker + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            // MONO_IOMAP=all makes Mono resolve paths without regard to case and to backslashes.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // Standard error is drained before WaitForExit, because a worker that fills the
                // pipe buffer would otherwise block and the wait would never end; the text itself
                // is discarded.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private static int Run(params string[] args)
        {
            return RunWorker(Path.Combine(Here, "TaskWorker.exe"), args);
        }

        /// <summary>
        /// "Status OverWriteType" of each assay in the case file.
        /// </summary>
        private Dictionary<string, string> Assays()
        {
            // The key is the assay name and the value is "Status OverWriteType", for example
            // "Characterized 1". ToDictionary throws if two assays share a name.
            return XDocument.Load(_case).Root.Element("Assays").Elements("Assay")
                .ToDictionary(a => (string)a.Attribute("Name"), a => a.Attribute("Status").Value + " " + a.Attribute("OverWriteType").Value);
        }

        /// <summary>
        /// The values of one output file, by "cut property".
        /// </summary>
        private Dictionary<string, string> Values(string output, string uuid, string element, Func<XElement, string> key)
        {
            // Loads "<uuid>.xml" from the output folder and maps each matching element to its
            // Value attribute. A repeated key throws, so each cut and property pair must appear
            // once.
            return XDocument.Load(Path.Combine(output, uuid + ".xml")).Descendants(element).ToDictionary(key, v => (string)v.Attribute("Value"));
        }

        [Fact]
        public void CharacterizeCharacterizesEachAssayAndSkipsOneThatFails()
        {
            Assert.Equal(0, Run("/c", _case, "Arab Light"));

            Dictionary<string, string> assays = Assays();
            // The assay named on the command line and Brent end up characterized with different
            // OverWriteType values, while Empty stays at Cut.
            Assert.Equal("Characterized 0", assays["Arab Light"]);
            Assert.Equal("Characterized 1", assays["Brent"]);
            Assert.Equal("Cut 0", assays["Empty"]);
        }

        [Fact]
        public void LicenseKeyRunInRefsysAlsoCalculatesThePropertyTable()
        {
            Assert.Equal(0, Run("/c", _case, "Arab Light", "/l", "RunInRefsys"));

            Dictionary<string, string> assays = Assays();
            Assert.Equal("PropertyTableCalculated 0", assays["Arab Light"]);
            // Without a fluid package there is no property table.
            Assert.Equal("Characterized 1", assays["Brent"]);
        }

        [Fact]
        public void RegressionRunsOnEachAssayWithOverWriteTypeReset()
        {
            Assert.Equal(0, Run("/r", _case, "Arab Light"));

            Dictionary<string, string> assays = Assays();
            // Every assay ends with OverWriteType -1, including Empty, which stays at Cut.
            Assert.Equal("Regressed -1", assays["Arab Light"]);
            Assert.Equal("Regressed -1", assays["Brent"]);
            Assert.Equal("Cut -1", assays["Empty"]);
        }

        [Fact]
        public void PropertyTableOnlyActsInTheProcessModelAlone()
        {
            Assert.Equal(0, Run("/c", _case, "Arab Light", "/p"));
            // Without the RunInRefsys license key, /p leaves the assay at Input.
            Assert.Equal("Input 0", Assays()["Arab Light"]);

            Assert.Equal(0, Run("/c", _case, "Arab Light", "/l", "RunInRefsys", "/p"));
            Dictionary<string, string> assays = Assays();
            Assert.Equal("PropertyTableCalculated 0", assays["Arab Light"]);
            // Solved with OverWriteType 1, and Cut, are characterized instead.
            Assert.Equal("Characterized 1", assays["Brent"]);
            Assert.Equal("Cut 0", assays["Empty"]);
        }

        [Fact]
        public void ExportPropertyJsonWritesPropertiesAndAssayStatuses()
        {
            string json = Path.Combine(_folder, "out.json");
            Assert.Equal(0, Run("/exp", json, _case));

            string text = File.ReadAllText(json);
            // The serializer escapes "/" as "\/", so the raw file text contains a backslash before
            // the slash.
            Assert.Contains("{\"Formula\":\"141.5\\/SpecificGravity-131.5\",\"Name\":\"API\"}", text);
            // A Status of 2 is Solved, the third member of AfamAssayStatus (Input 0, Cut 1, Solved
            // 2).
            Assert.Contains("{\"Name\":\"Brent\",\"Status\":2,\"StatusString\":\"Solved\"}", text);
            Assert.True(File.Exists(_case));
        }

        [Fact]
        public void AssemblyFolderServesTheEngineThatIsNotBesideTheWorker()
        {
            string app = Directory.CreateDirectory(Path.Combine(_folder, "app")).FullName;
            string engine = Directory.CreateDirectory(Path.Combine(_folder, "engine")).FullName;
            foreach (string file in Directory.GetFiles(Here))
            {
                string name = Path.GetFileName(file);
                // Files whose names start with "BelneLia.TorroRex.Engine." go to a separate
                // folder, so the worker cannot load the engine from its own directory.
                File.Copy(file, Path.Combine(name.StartsWith("BelneLia.TorroRex.Engine.") ? engine : app, name));
            }
            string json = Path.Combine(_folder, "out.json");
            string worker = Path.Combine(app, "TaskWorker.exe");

            // Without /a the worker exits with a nonzero code and writes no JSON; with /a pointing
            // at the engine folder it succeeds.
            Assert.NotEqual(0, RunWorker(worker, "/exp", json, _case));
            Assert.False(File.Exists(json));
            Assert.Equal(0, RunWorker(worker, "/exp", json, _case, "/a", engine));
            Assert.True(File.Exists(json));
        }

        [Fact]
        public void FewerThanThreeArgumentsDoNothing()
        {
            Assert.Equal(0, Run("/c", _case));

            // The file is compared as text, so any rewrite of the case at all fails this check.
            Assert.Equal(File.ReadAllText(Path.Combine(Here, "sample-case.xml")), File.ReadAllText(_case));
        }

        [Fact]
        public void RecutWritesTheCheckedValuesOfEachAssayAndDeletesTheCase()
        {
            string output = Directory.CreateDirectory(Path.Combine(_folder, "recut")).FullName;
            // With no recut path nothing is written and the case stays.
            Assert.Equal(0, Run("/recut", _case, "Arab Light", "", "CDU1"));
            Assert.True(File.Exists(_case));
            Assert.Equal(0, Run("/recut", _case, "Arab Light", Path.Combine(output, "recut.xml"), "CDU1"));

            Assert.False(File.Exists(_case));
            // The output folder is counted as a whole, so any extra file the worker writes fails
            // this check.
            Assert.Equal(3, Directory.GetFiles(output).Length);
            Dictionary<string, string> values = Values(output, "11111111-1111-1111-1111-111111111111", "RecutValue",
                v => v.Attribute("CutTag").Value + " " + v.Attribute("PropertyTag").Value);
            Assert.Equal("0.73", values["NAP SPG"]);
            Assert.Equal("1.5", values["DSL SUL"]);
            Assert.Equal("1.2", values["C3 VBAL"]);
            // -32767 marks a cell that has no float value.
            Assert.Equal("-32767", values["NAP VIS"]);
            // Unchecked cells, loss streams and non-distillation cuts have no entry.
            Assert.False(values.ContainsKey("KER VIS"));
            Assert.DoesNotContain(values.Keys, k => k.StartsWith("LOSS") || k.StartsWith("COKE"));
            // 15 counts every key, so an extra or a missing cell fails the test even when the spot
            // checks above pass.
            Assert.Equal(15, values.Count);
        }

        [Fact]
        public void ShortCutDistillationWritesTheCutsAndTheirOverlapForEachAssay()
        {
            string output = Directory.CreateDirectory(Path.Combine(_folder, "scd")).FullName;
            // The arguments after the branch are the PIMS model path and the model name; the
            // checks below read them back as attributes on the root element.
            Assert.Equal(0, Run("/scd", _case, "Arab Light", Path.Combine(output, "scd.xml"), "CDU1", "/models/crude.pim", "Crude"));

            Assert.False(File.Exists(_case));
            Assert.Equal(3, Directory.GetFiles(output).Length);
            XElement data = XDocument.Load(Path.Combine(output, "11111111-1111-1111-1111-111111111111.xml")).Root;
            Assert.Equal("Crude", (string)data.Attribute("PIMSModel"));
            Assert.Equal("/models/crude.pim", (string)data.Attribute("PIMSModelPath"));
            Dictionary<string, string> values = Values(output, "11111111-1111-1111-1111-111111111111", "Value",
                v => v.Parent.Attribute("Name").Value + " " + v.Attribute("PropertyTag").Value);
            // "NAP/KER" is the overlap cut, named first cut, slash, second cut, and it carries its
            // own re-cut value.
            Assert.Equal("0.76", values["NAP/KER SPG"]);
            Assert.Equal("0.73", values["NAP SPG"]);
            Assert.Equal("-32767", values["NAP VIS"]);
        }
    }
}
