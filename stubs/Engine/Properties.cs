// Part of the assay engine stand-in (see EngineModule.cs): values, property definitions and
// instances, and the light-end components.
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.Engine
{
    public class PropertyValue : IAfamPropertyValue
    {
        private double _valueSI;
        private int _integerValue;
        private string _stringValue;
        private bool _booleanValue;
        private DateTime _dateTimeValue;

        /// <summary>
        /// The type that the value has until something is stored: Null or None.
        /// </summary>
        public PropertyValue(AfamValueType emptyType)
        {
            VType = emptyType;
        }

        public AfamValueType VType { get; private set; }
        public AfamValueState State { get; set; }

        public double ValueSI
        {
            get { return _valueSI; }
            set { _valueSI = value; Store(AfamValueType.Float); }
        }

        public int IntegerValue
        {
            get { return _integerValue; }
            set { _integerValue = value; Store(AfamValueType.Integer); }
        }

        public string StringValue
        {
            get { return _stringValue; }
            set { _stringValue = value; Store(AfamValueType.String); }
        }

        public bool BooleanValue
        {
            get { return _booleanValue; }
            set { _booleanValue = value; Store(AfamValueType.Boolean); }
        }

        public DateTime DateTimeValue
        {
            get { return _dateTimeValue; }
            set { _dateTimeValue = value; Store(AfamValueType.DateTime); }
        }

        public double GetValueInUnits(IAfamUnitValue unit)
        {
            return ((UnitValue)unit).FromSI(_valueSI);
        }

        public void SetValueInUnits(double value, IAfamUnitValue unit)
        {
            ValueSI = ((UnitValue)unit).ToSI(value);
        }

        private void Store(AfamValueType type)
        {
            VType = type;
            State = AfamValueState.Set;
        }
    }

    public class Property : IAfamProperty
    {
        public string Name { get; set; }
        public string FormulaString { get; set; }
        public string GroupName { get; set; }
        public string PIMSTag { get; set; }
        public string UnitDimensionName { get; set; }
        public AfamValueType ParameterType { get; set; }
        public string ParameterUnitDimensionName { get; set; }
    }

    public class PropertyList : IAfamPropertyList
    {
        private readonly List<IAfamProperty> _properties = new List<IAfamProperty>();

        public IEnumerable<IAfamProperty> Properties
        {
            get { return _properties; }
        }

        public IAfamProperty Find(string name)
        {
            return _properties.FirstOrDefault(p => p.Name == name);
        }

        /// <summary>
        /// A property of the same name is replaced.
        /// </summary>
        public void Merge(IEnumerable<IAfamProperty> properties)
        {
            foreach (IAfamProperty property in properties.ToList())
            {
                _properties.RemoveAll(p => p.Name == property.Name);
                _properties.Add(property);
            }
        }
    }

    /// <summary>
    /// A new instance reports in the SI unit of its dimensions until another unit is set.
    /// </summary>
    public class PropertyInstance : IAfamPropertyInstance
    {
        private readonly UnitDimension _unitDimension;

        public PropertyInstance(Property property, UnitTable units)
        {
            Property = property;
            _unitDimension = units.Find(property.UnitDimensionName);
            UnitValue = _unitDimension == null ? null : _unitDimension.SIUnit;
            UnitDimension parameterDimension = units.Find(property.ParameterUnitDimensionName);
            ParameterUnitValue = parameterDimension == null ? null : parameterDimension.SIUnit;
            Parameter = new PropertyValue(AfamValueType.Null);
        }

        public IAfamProperty Property { get; private set; }

        public string Description
        {
            get { return UnitValue == null ? Property.Name : Property.Name + " [" + UnitValue.Name + "]"; }
        }

        public IAfamUnitDimension UnitDimension
        {
            get { return _unitDimension; }
        }

        public string UnitDimensionName
        {
            get { return _unitDimension == null ? null : _unitDimension.Name; }
        }

        public IAfamUnitValue UnitValue { get; set; }
        public IAfamUnitValue ParameterUnitValue { get; set; }
        public IAfamPropertyValue Parameter { get; private set; }
        public string Method { get; set; }
    }

    /// <summary>
    /// A light-end component: its values (the normal boiling point among them) are stored in SI.
    /// </summary>
    public class Component : IAfamComponent
    {
        public Component(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
            Values = new Dictionary<string, IAfamPropertyValue>();
        }

        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public Dictionary<string, IAfamPropertyValue> Values { get; private set; }

        /// <summary>
        /// Null where the component has no value of the property.
        /// </summary>
        public IAfamPropertyValue GetPropertyByName(string propertyName)
        {
            IAfamPropertyValue value;
            return Values.TryGetValue(propertyName, out value) ? value : null;
        }
    }

    public class ComponentList : IAfamComponentList
    {
        public ComponentList()
        {
            Components = new List<Component>();
        }

        public List<Component> Components { get; private set; }

        public IEnumerable<string> ComponentNames
        {
            get { return Components.Select(c => c.Name); }
        }

        public IAfamComponent FindComponent(string name)
        {
            return Components.FirstOrDefault(c => c.Name == name);
        }

        /// <summary>
        /// An empty string when no component has that display name.
        /// </summary>
        public string GetComponentNameByDisplayName(string displayName)
        {
            Component component = Components.FirstOrDefault(c => c.DisplayName == displayName);
            return component == null ? string.Empty : component.Name;
        }
    }
}
