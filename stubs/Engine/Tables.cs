// Part of the assay engine stand-in (see EngineModule.cs): the properties-for-cuts table that an
// assay re-cuts.
using System;
using System.Collections.Generic;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.Engine
{
    public class CutDescription : IAfamCutDescription
    {
        public CutDescription()
        {
            LowerTemperature = new PropertyValue(AfamValueType.Null);
            UpperTemperature = new PropertyValue(AfamValueType.Null);
        }

        public string Name { get; set; }
        public IAfamPropertyValue LowerTemperature { get; private set; }
        public IAfamPropertyValue UpperTemperature { get; private set; }
        public string ComponentName { get; set; }
    }

    public class CutList : IAfamCuts
    {
        private readonly List<IAfamCutDescription> _cuts = new List<IAfamCutDescription>();

        public IEnumerable<IAfamCutDescription> Cuts
        {
            get { return _cuts; }
        }

        public int Length
        {
            get { return _cuts.Count; }
        }

        public IAfamCutDescription CreateCut()
        {
            CutDescription cut = new CutDescription();
            _cuts.Add(cut);
            return cut;
        }
    }

    /// <summary>
    /// Instances are made from the case's property definitions; an unknown name adds nothing.
    /// </summary>
    public class PropertyInstanceList : IAfamPropertyInstances
    {
        private readonly List<IAfamPropertyInstance> _instances = new List<IAfamPropertyInstance>();
        private readonly IAfamCase _case;

        public PropertyInstanceList(IAfamCase afamCase)
        {
            _case = afamCase;
        }

        public IEnumerable<IAfamPropertyInstance> PropertyInstances
        {
            get { return _instances; }
        }

        public int Length
        {
            get { return _instances.Count; }
        }

        public int IndexOf(IAfamPropertyInstance instance)
        {
            return _instances.IndexOf(instance);
        }

        public IAfamPropertyInstance CreatePropertyInstance(string propertyName)
        {
            IAfamPropertyInstance instance = _case.CreatePropertyInstance(propertyName);
            if (instance != null)
            {
                _instances.Add(instance);
            }
            return instance;
        }
    }

    public class PropertiesForCutsTable : IAfamPropertiesForCutsTable
    {
        private readonly Dictionary<Tuple<IAfamCutDescription, IAfamPropertyInstance>, IAfamPropertyValue> _values =
            new Dictionary<Tuple<IAfamCutDescription, IAfamPropertyInstance>, IAfamPropertyValue>();

        public PropertiesForCutsTable(IAfamCase afamCase)
        {
            Cuts = new CutList();
            Properties = new PropertyInstanceList(afamCase);
        }

        public IAfamCuts Cuts { get; private set; }
        public IAfamPropertyInstances Properties { get; private set; }

        public IAfamPropertyValue this[IAfamCutDescription cut, IAfamPropertyInstance instance]
        {
            get
            {
                IAfamPropertyValue value;
                return _values.TryGetValue(Tuple.Create(cut, instance), out value) ? value : null;
            }
            set { _values[Tuple.Create(cut, instance)] = value; }
        }
    }
}
