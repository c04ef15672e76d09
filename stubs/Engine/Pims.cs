// Part of the assay engine stand-in (see EngineModule.cs): the case's PIMS tables, read from the
// case file by the case manager.
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using Unity;

namespace BelneLia.TorroRex.Engine
{
    public class CutInfo : IAfamCutInfo
    {
        public string PIMSCutCode { get; set; }
        public string PIMSCutDescription { get; set; }
        public bool IsPureComponent { get; set; }
        public bool IsLossStream { get; set; }
        public bool IsNonDistillationCut { get; set; }
        public double NewIBP { get; set; }
        public double NewFBP { get; set; }
        public string TemperatureUnit { get; set; }
    }

    public class PropertyCutTableInfo : IAfamPropertyCutTableInfo
    {
        public bool IsChecked { get; set; }
    }

    public class CutCrudesPropertyInfo : IAfamCutCrudesPropertyInfo
    {
        public string PIMSPropertyCode { get; set; }
        public IAfamPropertyInstance AssayManagerPropInstance { get; set; }
    }

    /// <summary>
    /// The cut set of one branch; all its cuts share the branch's temperature unit.
    /// </summary>
    public class CutCrudes : IAfamCutCrudes
    {
        private readonly string _branchName;
        private readonly string _temperatureUnit;

        public CutCrudes(string branchName, string temperatureUnit)
        {
            _branchName = branchName;
            _temperatureUnit = temperatureUnit;
            CutInfoList = new List<IAfamCutInfo>();
            PropertyCutTableInfoDic = new Dictionary<string, Dictionary<string, IAfamPropertyCutTableInfo>>();
        }

        public List<IAfamCutInfo> CutInfoList { get; private set; }
        public Dictionary<string, Dictionary<string, IAfamPropertyCutTableInfo>> PropertyCutTableInfoDic { get; private set; }

        public string GetAssayBranchName(IAfamCase afamCase)
        {
            return _branchName;
        }

        /// <summary>
        /// The highest normal boiling point of the component list, in the branch's unit.
        /// </summary>
        public double GetMaxBoilingPoint(IUnityContainer container)
        {
            IAfamComponentList components = container.Resolve<IAfamComponentList>();
            IAfamUnitValue unit = container.Resolve<IAfamUnitTable>().FindDimension("Temperature").FindValue(_temperatureUnit);
            return components.ComponentNames
                .Select(name => components.FindComponent(name).GetPropertyByName("NormalBoilingPoint"))
                .Where(value => value != null)
                .Max(value => value.GetValueInUnits(unit));
        }
    }

    public class PIMSTableAssay : IAfamPIMSTableAssay
    {
        public string PIMSTableAssayName { get; set; }
        public IAfamCutCrudes CutCrudes { get; set; }
    }

    public class PIMSTables : IAfamPIMSTables
    {
        public PIMSTables()
        {
            PropInfoList = new List<IAfamCutCrudesPropertyInfo>();
            PIMSTableAssays = new List<IAfamPIMSTableAssay>();
        }

        public List<IAfamCutCrudesPropertyInfo> PropInfoList { get; private set; }
        public List<IAfamPIMSTableAssay> PIMSTableAssays { get; private set; }
    }
}
