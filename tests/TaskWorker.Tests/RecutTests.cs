/*
 * Every test here gets a fresh class instance, so the constructor initializes the proxy, reopens
 * and merges the sample case, and picks the "Arab Light" assay before the test runs. Getter tests
 * build an AFAMReCutPropertyValueGetter for unit "CDU1" and let the container inject into it, then
 * check cut tag lists, pure-component balance values and distillation cut values. The last test
 * builds a cuts table by hand, re-cuts the assay into it and reads the resulting DataTable view.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using Unity;
using Xunit;

namespace BelneLia.TorroRex.TaskWorker.Tests
{
    /// <summary>
    /// The re-cut getter's rules and the assay table view, on the sample case opened through
    /// TaskProxy after Initialize with the program's config.
    /// </summary>
    public class RecutTests
    {
        /// <summary>
        /// Initialize must run before Container is used, which is why the constructor calls it
        /// first.
        /// </summary>
        private readonly TaskProxy _proxy = new TaskProxy();
        private readonly IAfamCase _case;
        private readonly IAfamAssay _assay;

        public RecutTests()
        {
            _proxy.Initialize();
            IAfamCaseManager caseManager = _proxy.Container.Resolve<IAfamCaseManager>();
            // The case file is read from the test output directory, so sample-case.xml has to be
            // copied there.
            _case = caseManager.OpenCase(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-case.xml"), false);
            caseManager.MergeCaseProps(_case, true);
            // First throws if the case has no assay with this name, which fails every test in the
            // class.
            _assay = _case.Assays.First(a => a.Name == "Arab Light");
        }

        private AFAMReCutPropertyValueGetter Getter()
        {
            AFAMReCutPropertyValueGetter getter = new AFAMReCutPropertyValueGetter(_case, "CDU1", _assay);
            // BuildUp fills the getter's container-provided members; the unit "CDU2" getter in the
            // cut-list test skips it and still answers CutTags.
            _proxy.Container.BuildUp(getter);
            return getter;
        }

        [Fact]
        public void CutListsLeaveOutLossStreamsAndNonDistillationCuts()
        {
            AFAMReCutPropertyValueGetter getter = Getter();

            // CutTags lists the pure components first, then the normal cuts, in the order shown.
            Assert.Equal(new[] { "C3", "NC4", "NAP", "KER", "DSL" }, getter.CutTags);
            Assert.Equal(new[] { "NAP", "KER", "DSL" }, getter.NormalCutTags);
            Assert.Equal(new[] { "C3", "NC4" }, getter.PureComponentTags);
            Assert.True(getter.GetCutPropertyIsChecked("KER", "SUL"));
            Assert.False(getter.GetCutPropertyIsChecked("KER", "VIS"));
            Assert.False(getter.GetCutPropertyIsChecked("KER", "WBAL"));
            // A unit without configured cuts yields an empty list rather than null.
            Assert.Empty(new AFAMReCutPropertyValueGetter(_case, "CDU2", _assay).CutTags);
        }

        [Fact]
        public void BalanceTagsOnAPureComponentReadItsCompositionAndDbalFollowsVbal()
        {
            AFAMReCutPropertyValueGetter getter = Getter();

            Assert.Equal(1.2, getter.GetCutPropertyValue(_assay, "C3", "VBAL").Value, 9);
            Assert.Equal(0.7, getter.GetCutPropertyValue(_assay, "C3", "WBAL").Value, 9);
            // DBAL is reported in its own unit (fraction) as a volume composition while VBAL is mapped.
            Assert.Equal(0.012, getter.GetCutPropertyValue(_assay, "C3", "DBAL").Value, 9);
            // Removing the VBAL mapping makes DBAL follow the weight composition instead: WBAL 0.7
            // percent gives 0.007.
            _case.PIMSTables.PropInfoList.RemoveAll(p => p.PIMSPropertyCode == "VBAL");
            Assert.Equal(0.007, getter.GetCutPropertyValue(_assay, "C3", "DBAL").Value, 9);
        }

        [Fact]
        public void OtherPropertiesOfAPureComponentComeFromTheComponent()
        {
            AFAMReCutPropertyValueGetter getter = Getter();

            Assert.Equal(0.5844, getter.GetCutPropertyValue(_assay, "NC4", "SPG").Value, 9);
            // A component property that the component lacks comes back as null, not zero.
            Assert.Null(getter.GetCutPropertyValue(_assay, "C3", "VIS"));
        }

        [Fact]
        public void DistillationCutsAreReportedInTheMappedUnitAndPcStartsAfterTheLightEnds()
        {
            AFAMReCutPropertyValueGetter getter = Getter();

            // NAP starts at n-butane's boiling point (-0.5 C), so the point at -20 C is left out.
            Assert.Equal(0.73, getter.GetCutPropertyValue(_assay, "NAP", "SPG").Value, 9);
            Assert.Equal(0.115, getter.GetCutPropertyValue(_assay, "KER", "SUL").Value, 9);
            Assert.Equal(3.0, getter.GetCutPropertyValue(_assay, "DSL", "VIS").Value, 9);
            // Properties with no data for a cut also come back as null.
            Assert.Null(getter.GetCutPropertyValue(_assay, "NAP", "VIS"));
            Assert.Null(getter.GetCutPropertyValue(_assay, "NAP", "RON"));
        }

        [Fact]
        public void ViewDataInAssayTableShowsDescriptionsThenOneRowPerCut()
        {
            // The table starts empty and is filled by hand, so its cuts and properties are fully
            // known.
            IAfamPropertiesForCutsTable table = _assay.CreatePropertiesForCutsTable(string.Empty);
            IAfamCutDescription light = table.Cuts.CreateCut();
            light.Name = "Light";
            IAfamUnitValue celsius = _proxy.Container.Resolve<IAfamUnitTable>().FindDimension("Temperature").FindValue("C");
            light.LowerTemperature.SetValueInUnits(0, celsius);
            light.UpperTemperature.SetValueInUnits(170, celsius);
            IAfamCutDescription heavy = table.Cuts.CreateCut();
            heavy.Name = "Heavy";
            heavy.LowerTemperature.SetValueInUnits(500, celsius);
            heavy.UpperTemperature.SetValueInUnits(600, celsius);
            table.Properties.CreatePropertyInstance("SpecificGravity");
            IAfamPropertyInstance sulfur = table.Properties.CreatePropertyInstance("Sulfur");
            sulfur.UnitValue = sulfur.UnitDimension.FindValue("%");

            // Before ReCut, the value cell already holds a string placeholder, not a number.
            Assert.Equal("Null v", table.ViewDataInAssayTable().Rows[1][1]);
            _assay.ReCut(table);
            DataTable view = table.ViewDataInAssayTable();

            Assert.Equal(new[] { "Cut", "1-SpecificGravity", "2-Sulfur" }, view.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Row 0 carries each property's name with its unit in brackets and leaves the cut
            // column DBNull.
            Assert.Equal(new object[] { DBNull.Value, "SpecificGravity [unitless]", "Sulfur [%]" }, view.Rows[0].ItemArray);
            Assert.Equal("Light", view.Rows[1][0]);
            // Light spans 0 to 170 C and its sulfur is reported in percent, the unit set on the
            // instance.
            Assert.Equal(0.73, (double)view.Rows[1][1], 9);
            Assert.Equal(0.02, (double)view.Rows[1][2], 9);
            // Heavy, 500 to 600 C, gets the text "no value" in each cell, so value columns mix
            // strings and doubles.
            Assert.Equal(new object[] { "Heavy", "no value", "no value" }, view.Rows[2].ItemArray);
        }
    }
}
