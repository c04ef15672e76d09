// Part of the assay engine stand-in (see EngineModule.cs): the unit table. Values are kept in SI
// (K, fractions, m2/s) and converted linearly: SI = value * factor + offset.
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.Engine
{
    public class UnitValue : IAfamUnitValue
    {
        private readonly double _factor;
        private readonly double _offset;

        public UnitValue(string name, double factor, double offset)
        {
            Name = name;
            _factor = factor;
            _offset = offset;
        }

        public string Name { get; private set; }

        public double ToSI(double value)
        {
            return value * _factor + _offset;
        }

        public double FromSI(double valueSI)
        {
            return (valueSI - _offset) / _factor;
        }
    }

    /// <summary>
    /// The first unit of a dimension is its SI unit.
    /// </summary>
    public class UnitDimension : IAfamUnitDimension
    {
        private readonly UnitValue[] _values;

        public UnitDimension(string name, params UnitValue[] values)
        {
            Name = name;
            _values = values;
        }

        public string Name { get; private set; }

        public UnitValue SIUnit
        {
            get { return _values[0]; }
        }

        public IAfamUnitValue FindValue(string unitName)
        {
            return _values.FirstOrDefault(v => v.Name == unitName);
        }
    }

    public class UnitTable : IAfamUnitTable
    {
        private readonly List<UnitDimension> _dimensions = new List<UnitDimension>
        {
            new UnitDimension("Temperature", new UnitValue("K", 1, 0), new UnitValue("C", 1, 273.15), new UnitValue("F", 5.0 / 9, 273.15 - 32 * 5.0 / 9)),
            new UnitDimension("Unitless", new UnitValue("unitless", 1, 0)),
            new UnitDimension("Fraction", new UnitValue("fraction", 1, 0), new UnitValue("%", 0.01, 0)),
            new UnitDimension("KinematicViscosity", new UnitValue("m2/s", 1, 0), new UnitValue("cSt", 1e-6, 0))
        };

        /// <summary>
        /// Null for a property without a dimension.
        /// </summary>
        public UnitDimension Find(string dimensionName)
        {
            return _dimensions.FirstOrDefault(d => d.Name == dimensionName);
        }

        public IAfamUnitDimension FindDimension(string dimensionName)
        {
            return Find(dimensionName);
        }
    }
}
