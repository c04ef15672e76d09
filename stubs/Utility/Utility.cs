// Stand-in for the maker's library BelneLia.TorroRex.Utility: the helpers that the re-cut getter
// calls.
using BelneLia.TorroRex.Infrastructure;
using Unity;

namespace BelneLia.TorroRex.Utility
{
    /// <summary>
    /// A property instance as plain text, so that it can be rebuilt on another case or table.
    /// </summary>
    public class AFAMPropertyInstanceInformation
    {
        public string PropertyName { get; set; }
        public string PropertyUnit { get; set; }
        public string ParameterValue { get; set; }
        public string ParameterUnit { get; set; }
        public string Method { get; set; }
        public string PimsTag { get; set; }
    }

    public static class AFAMUtility
    {
        /// <summary>
        /// A float value in the instance's unit, or in SI when the instance has none; NaN for no
        /// value.
        /// </summary>
        public static double GetPropertyValue(IAfamPropertyValue value, IAfamPropertyInstance instance)
        {
            if (value == null || value.VType != AfamValueType.Float)
            {
                return double.NaN;
            }
            if (instance != null && instance.UnitValue != null)
            {
                return value.GetValueInUnits(instance.UnitValue);
            }
            return value.ValueSI;
        }
    }

    public class AFAMComponentMap
    {
        private readonly IUnityContainer _container;

        public AFAMComponentMap(IUnityContainer container)
        {
            _container = container;
        }

        public string GetAfamComponentNameByDisplayName(string displayName)
        {
            return _container.Resolve<IAfamComponentList>().GetComponentNameByDisplayName(displayName);
        }
    }
}
