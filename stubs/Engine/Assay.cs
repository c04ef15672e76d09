// Part of the assay engine stand-in (see EngineModule.cs): cases and assays. The calculations are
// plain, not the engine's: Characterize, RunRegression and ReCutRefSYSPropertyTable each move the
// assay to a status of its own (Characterized, Regressed, PropertyTableCalculated) and throw for an
// assay without measured points. ReCut averages measured points (see ReCut).
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.Engine
{
    /// <summary>
    /// A measured value (SI) of a property: at a boiling temperature (C), or, for a composition
    /// property, of a light-end component.
    /// </summary>
    public class MeasuredPoint
    {
        public string Property { get; set; }
        public string Component { get; set; }
        public double Temperature { get; set; }
        public double Value { get; set; }
    }

    public class AssayDescription : IAfamAssayDescription
    {
        public AfamAssayStatus Status { get; set; }
    }

    public class FluidPackage : IAfamFluidPackage
    {
        public string Name { get; set; }

        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(Name); }
        }
    }

    public class Assay : IAfamAssay
    {
        private readonly Case _case;

        public Assay(Case afamCase)
        {
            _case = afamCase;
            Description = new AssayDescription();
            Points = new List<MeasuredPoint>();
        }

        public string Name { get; set; }
        public Guid uuid { get; set; }
        public AssayDescription Description { get; private set; }
        public int OverWriteType { get; set; }
        public string FluidPackageName { get; set; }
        public List<MeasuredPoint> Points { get; private set; }

        IAfamAssayDescription IAfamAssay.Description
        {
            get { return Description; }
        }

        public IAfamFluidPackage RefsysFluidPkg
        {
            get { return FluidPackageName == null ? null : new FluidPackage { Name = FluidPackageName }; }
        }

        public void Characterize()
        {
            Calculate(AfamAssayStatus.Characterized);
        }

        public void ReCutRefSYSPropertyTable()
        {
            Calculate(AfamAssayStatus.PropertyTableCalculated);
        }

        public void Calculate(AfamAssayStatus status)
        {
            if (Points.Count == 0)
            {
                throw new InvalidOperationException("Assay " + Name + " has no measured points.");
            }
            Description.Status = status;
        }

        public IAfamPropertiesForCutsTable CreatePropertiesForCutsTable(string name)
        {
            return new PropertiesForCutsTable(_case);
        }

        /// <summary>
        /// Fills each cell with the mean of the assay's points of that property: those whose
        /// temperature lies in the cut's range, or, for VolumeComposition and MassComposition, those
        /// of the component that the instance's parameter names. No points leave the cell without a
        /// value.
        /// </summary>
        public void ReCut(IAfamPropertiesForCutsTable table)
        {
            IAfamUnitValue celsius = _case.Units.Find("Temperature").FindValue("C");
            foreach (IAfamCutDescription cut in table.Cuts.Cuts)
            {
                double lower = cut.LowerTemperature.GetValueInUnits(celsius);
                double upper = cut.UpperTemperature.GetValueInUnits(celsius);
                foreach (IAfamPropertyInstance instance in table.Properties.PropertyInstances)
                {
                    string name = instance.Property.Name;
                    bool composition = name == "VolumeComposition" || name == "MassComposition";
                    List<MeasuredPoint> points = Points.Where(p => p.Property == name && (composition
                        ? p.Component == instance.Parameter.StringValue
                        : p.Component == null && p.Temperature >= lower && p.Temperature <= upper)).ToList();
                    PropertyValue value = new PropertyValue(AfamValueType.None);
                    if (points.Count > 0)
                    {
                        value.ValueSI = points.Average(p => p.Value);
                    }
                    ((PropertiesForCutsTable)table)[cut, instance] = value;
                }
            }
        }

        /// <summary>
        /// The stand-in makes no branch adjustment: the re-cut values stay as they are.
        /// </summary>
        public void ReCutPropertyAdjustment(IAfamPropertiesForCutsTable table, string branchName, object options)
        {
        }
    }

    public class CalculateAssay : IAfamCalculateAssay
    {
        public void RunRegression(IAfamAssay assay)
        {
            ((Assay)assay).Calculate(AfamAssayStatus.Regressed);
        }
    }

    public class Case : IAfamCase
    {
        private readonly int _runMode;

        public Case(int runMode, UnitTable units)
        {
            _runMode = runMode;
            Units = units;
            AssayList = new List<Assay>();
            Properties = new PropertyList();
        }

        public UnitTable Units { get; private set; }
        public List<Assay> AssayList { get; private set; }
        public PropertyList Properties { get; private set; }
        public IAfamPIMSTables PIMSTables { get; set; }

        public IEnumerable<IAfamAssay> Assays
        {
            get { return AssayList; }
        }

        public int GetAFAMRunMode()
        {
            return _runMode;
        }

        /// <summary>
        /// Null for a property that the case does not define.
        /// </summary>
        public IAfamPropertyInstance CreatePropertyInstance(string propertyName)
        {
            Property property = Properties.Find(propertyName) as Property;
            return property == null ? null : new PropertyInstance(property, Units);
        }
    }
}
