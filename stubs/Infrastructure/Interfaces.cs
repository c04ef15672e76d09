// Stand-in for the contracts of the maker's assay library BelneLia.TorroRex.Infrastructure: the
// interfaces, enums and values that the task worker uses, with the members it calls. The assay
// engine stand-in (stubs/Engine) implements them.
using System;
using System.Collections.Generic;
using Unity;

namespace BelneLia.TorroRex.Infrastructure.Enums
{
    /// <summary>
    /// The value is the run mode that the case manager takes.
    /// </summary>
    public enum ModelType
    {
        Laboratory = 0,
        Process = 3
    }
}

namespace BelneLia.TorroRex.Infrastructure
{
    /// <summary>
    /// Null: nothing stored yet; None: a result that has no value.
    /// </summary>
    public enum AfamValueType
    {
        Null,
        None,
        Integer,
        Float,
        String,
        Boolean,
        DateTime
    }

    public enum AfamValueState
    {
        NotSet,
        Set
    }

    public enum AfamAssayStatus
    {
        Input,
        Cut,
        Solved,
        Characterized,
        Regressed,
        PropertyTableCalculated
    }

    /// <summary>
    /// Cut boundaries with a meaning of their own: the initial and final boiling points of the
    /// crude (in C), and PC, a cut that starts where the pure components (light ends) end.
    /// </summary>
    public static class AFAMPreDefineValue
    {
        public const double IBP = -273.15;
        public const double FBP = 9999.0;
        public const double PC = -9999.0;
    }

    public interface IAfamUnitValue
    {
        string Name { get; }
    }

    public interface IAfamUnitDimension
    {
        IAfamUnitValue FindValue(string unitName);
    }

    public interface IAfamUnitTable
    {
        IAfamUnitDimension FindDimension(string dimensionName);
    }

    public interface IAfamPropertyValue
    {
        AfamValueType VType { get; }
        AfamValueState State { get; set; }
        double ValueSI { get; set; }
        int IntegerValue { get; set; }
        string StringValue { get; set; }
        bool BooleanValue { get; set; }
        DateTime DateTimeValue { get; set; }
        double GetValueInUnits(IAfamUnitValue unit);
        void SetValueInUnits(double value, IAfamUnitValue unit);
    }

    public interface IAfamProperty
    {
        string Name { get; }
        string FormulaString { get; }
        string GroupName { get; }
        string PIMSTag { get; set; }
        AfamValueType ParameterType { get; }
        string ParameterUnitDimensionName { get; }
    }

    public interface IAfamPropertyList
    {
        IEnumerable<IAfamProperty> Properties { get; }
        IAfamProperty Find(string name);
    }

    public interface IAfamPropertyInstance
    {
        IAfamProperty Property { get; }
        string Description { get; }
        IAfamUnitDimension UnitDimension { get; }
        string UnitDimensionName { get; }
        IAfamUnitValue UnitValue { get; set; }
        IAfamUnitValue ParameterUnitValue { get; set; }
        IAfamPropertyValue Parameter { get; }
        string Method { get; set; }
    }

    public interface IAfamPropertyInstances
    {
        IEnumerable<IAfamPropertyInstance> PropertyInstances { get; }
        int Length { get; }
        int IndexOf(IAfamPropertyInstance instance);
        IAfamPropertyInstance CreatePropertyInstance(string propertyName);
    }

    /// <summary>
    /// A cut is a boiling range (LowerTemperature, UpperTemperature) or a pure component
    /// (ComponentName).
    /// </summary>
    public interface IAfamCutDescription
    {
        string Name { get; set; }
        IAfamPropertyValue LowerTemperature { get; }
        IAfamPropertyValue UpperTemperature { get; }
        string ComponentName { get; set; }
    }

    public interface IAfamCuts
    {
        IEnumerable<IAfamCutDescription> Cuts { get; }
        int Length { get; }
        IAfamCutDescription CreateCut();
    }

    public interface IAfamPropertiesForCutsTable
    {
        IAfamCuts Cuts { get; }
        IAfamPropertyInstances Properties { get; }

        /// <summary>
        /// Null until the table has been re-cut.
        /// </summary>
        IAfamPropertyValue this[IAfamCutDescription cut, IAfamPropertyInstance instance] { get; }
    }

    public interface IAfamFluidPackage
    {
        bool IsValid { get; }
    }

    public interface IAfamAssayDescription
    {
        AfamAssayStatus Status { get; }
    }

    public interface IAfamAssay
    {
        string Name { get; }
        Guid uuid { get; }
        IAfamAssayDescription Description { get; }
        int OverWriteType { get; set; }
        string FluidPackageName { get; }
        IAfamFluidPackage RefsysFluidPkg { get; }
        void Characterize();
        void ReCutRefSYSPropertyTable();
        IAfamPropertiesForCutsTable CreatePropertiesForCutsTable(string name);
        void ReCut(IAfamPropertiesForCutsTable table);
        void ReCutPropertyAdjustment(IAfamPropertiesForCutsTable table, string branchName, object options);
    }

    public interface IAfamCalculateAssay
    {
        void RunRegression(IAfamAssay assay);
    }

    public interface IAfamCutInfo
    {
        string PIMSCutCode { get; }
        string PIMSCutDescription { get; }
        bool IsPureComponent { get; }
        bool IsLossStream { get; }
        bool IsNonDistillationCut { get; }
        double NewIBP { get; }
        double NewFBP { get; }
        string TemperatureUnit { get; }
    }

    public interface IAfamPropertyCutTableInfo
    {
        bool IsChecked { get; }
    }

    public interface IAfamCutCrudesPropertyInfo
    {
        string PIMSPropertyCode { get; }
        IAfamPropertyInstance AssayManagerPropInstance { get; }
    }

    public interface IAfamCutCrudes
    {
        List<IAfamCutInfo> CutInfoList { get; }

        /// <summary>
        /// Cut code to property code to the cell of the property-cut table.
        /// </summary>
        Dictionary<string, Dictionary<string, IAfamPropertyCutTableInfo>> PropertyCutTableInfoDic { get; }
        string GetAssayBranchName(IAfamCase afamCase);

        /// <summary>
        /// The highest boiling point of the light ends, in the cuts' temperature unit.
        /// </summary>
        double GetMaxBoilingPoint(IUnityContainer container);
    }

    public interface IAfamPIMSTableAssay
    {
        string PIMSTableAssayName { get; }
        IAfamCutCrudes CutCrudes { get; }
    }

    public interface IAfamPIMSTables
    {
        List<IAfamCutCrudesPropertyInfo> PropInfoList { get; }
        List<IAfamPIMSTableAssay> PIMSTableAssays { get; }
    }

    public interface IAfamCase
    {
        IEnumerable<IAfamAssay> Assays { get; }
        IAfamPIMSTables PIMSTables { get; }
        int GetAFAMRunMode();
        IAfamPropertyInstance CreatePropertyInstance(string propertyName);
    }

    public interface IAfamCaseManager
    {
        string LicenseCookie { get; set; }
        void SetAFAMRunMode(int runMode);
        IAfamCase NewCase();
        IAfamCase OpenCase(string filename, bool readOnly);
        void CloseCase(IAfamCase afamCase);
        IEnumerable<string> GetAllAssayNamesFromFile(string filename);
        void ImportCaseGuid(IAfamCase afamCase, string assayName, string filename, int position, bool withProperties);
        void MergeCaseProps(IAfamCase afamCase, bool overwrite);
        void ExportCase(IAfamCase afamCase, string filename, IEnumerable<string> assayNames, bool withProperties, string password);
    }

    public interface IAfamComponent
    {
        IAfamPropertyValue GetPropertyByName(string propertyName);
    }

    public interface IAfamComponentList
    {
        IEnumerable<string> ComponentNames { get; }
        IAfamComponent FindComponent(string name);
        string GetComponentNameByDisplayName(string displayName);
    }
}
