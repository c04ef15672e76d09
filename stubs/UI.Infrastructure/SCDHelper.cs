// Stand-in for the maker's short-cut distillation (SCDHelper of BelneLia.TorroRex.UI.Infrastructure),
// which no registry serves. It does not model columns: each assay's distillation cuts of the branch,
// and the ranges where two of them overlap, are re-cut from the assay's points by the assay engine
// stand-in, and written one XML file per assay.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Utility;
using Unity;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public class SCDHelper
    {
        private readonly IAfamCase _case;
        private readonly IAfamCutCrudes _cutCrudes;
        private readonly List<CutRange> _overlapCuts = new List<CutRange>();

        /// <summary>
        /// The branch is the PIMS table assay of that name.
        /// </summary>
        public SCDHelper(IAfamCase curcase, string branch)
        {
            _case = curcase;
            IAfamPIMSTableAssay table = curcase.PIMSTables == null ? null : curcase.PIMSTables.PIMSTableAssays.FirstOrDefault(t => t.PIMSTableAssayName == branch);
            _cutCrudes = table == null ? null : table.CutCrudes;
        }

        [Dependency]
        public IUnityContainer UnityContainer { get; set; }

        /// <summary>
        /// Each range where two distillation cuts overlap becomes a cut named "first/second".
        /// </summary>
        public void CreateOverlapCuts()
        {
            List<CutRange> cuts = DistillationCuts().OrderBy(c => c.Lower).ToList();
            for (int i = 0; i < cuts.Count; i++)
            {
                for (int j = i + 1; j < cuts.Count; j++)
                {
                    if (cuts[j].Lower < cuts[i].Upper)
                    {
                        _overlapCuts.Add(new CutRange { Name = cuts[i].Name + "/" + cuts[j].Name, Lower = cuts[j].Lower, Upper = Math.Min(cuts[i].Upper, cuts[j].Upper), Unit = cuts[i].Unit });
                    }
                }
            }
        }

        /// <summary>
        /// Writes "&lt;uuid&gt;.xml" into the folder for each assay: each cut's range and the value,
        /// in the mapped unit, of each property that the branch checks on a distillation cut; -32767 for
        /// no value.
        /// </summary>
        public void ShortCutDistillationForAM_MultiTower(IEnumerable<IAfamAssay> assays, string pimsModelName, string pimsModelPath, string folder)
        {
            if (_cutCrudes == null)
            {
                return;
            }
            IAfamUnitDimension temperature = UnityContainer.Resolve<IAfamUnitTable>().FindDimension("Temperature");
            List<CutRange> cuts = DistillationCuts().ToList();
            List<IAfamCutCrudesPropertyInfo> properties = _case.PIMSTables.PropInfoList.Where(p => p.AssayManagerPropInstance != null
                && cuts.Any(c => _cutCrudes.PropertyCutTableInfoDic[c.Name].ContainsKey(p.PIMSPropertyCode) && _cutCrudes.PropertyCutTableInfoDic[c.Name][p.PIMSPropertyCode].IsChecked)).ToList();
            cuts.AddRange(_overlapCuts);
            foreach (IAfamAssay assay in assays)
            {
                IAfamPropertiesForCutsTable table = assay.CreatePropertiesForCutsTable(string.Empty);
                List<IAfamCutDescription> tableCuts = cuts.Select(c =>
                {
                    IAfamCutDescription cut = table.Cuts.CreateCut();
                    cut.Name = c.Name;
                    cut.LowerTemperature.SetValueInUnits(c.Lower, temperature.FindValue(c.Unit));
                    cut.UpperTemperature.SetValueInUnits(c.Upper, temperature.FindValue(c.Unit));
                    return cut;
                }).ToList();
                List<IAfamPropertyInstance> instances = properties.Select(p =>
                {
                    IAfamPropertyInstance instance = table.Properties.CreatePropertyInstance(p.AssayManagerPropInstance.Property.Name);
                    instance.UnitValue = p.AssayManagerPropInstance.UnitValue;
                    return instance;
                }).ToList();
                assay.ReCut(table);

                XElement root = new XElement("SCDData", new XAttribute("Assay", assay.Name), new XAttribute("PIMSModel", pimsModelName), new XAttribute("PIMSModelPath", pimsModelPath));
                for (int i = 0; i < cuts.Count; i++)
                {
                    XElement cut = new XElement("Cut", new XAttribute("Name", cuts[i].Name), new XAttribute("Lower", Text(cuts[i].Lower)), new XAttribute("Upper", Text(cuts[i].Upper)), new XAttribute("Unit", cuts[i].Unit));
                    for (int j = 0; j < instances.Count; j++)
                    {
                        double value = AFAMUtility.GetPropertyValue(table[tableCuts[i], instances[j]], instances[j]);
                        cut.Add(new XElement("Value", new XAttribute("PropertyTag", properties[j].PIMSPropertyCode), new XAttribute("Value", Text(double.IsNaN(value) ? -32767 : value))));
                    }
                    root.Add(cut);
                }
                root.Save(Path.Combine(folder, assay.uuid + ".xml"));
            }
        }

        private static string Text(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Cuts that are neither pure components, loss streams nor non-distillation cuts; a cut that
        /// starts at PC starts at the highest boiling point of the light ends.
        /// </summary>
        private IEnumerable<CutRange> DistillationCuts()
        {
            if (_cutCrudes == null)
            {
                return Enumerable.Empty<CutRange>();
            }
            return _cutCrudes.CutInfoList.Where(c => !c.IsPureComponent && !c.IsLossStream && !c.IsNonDistillationCut).Select(c => new CutRange
            {
                Name = c.PIMSCutCode,
                Lower = c.NewIBP == AFAMPreDefineValue.PC ? _cutCrudes.GetMaxBoilingPoint(UnityContainer) : c.NewIBP,
                Upper = c.NewFBP,
                Unit = c.TemperatureUnit
            });
        }

        private class CutRange
        {
            public string Name { get; set; }
            public double Lower { get; set; }
            public double Upper { get; set; }
            public string Unit { get; set; }
        }
    }
}
