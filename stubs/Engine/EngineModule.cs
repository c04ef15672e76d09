// Stand-in for the maker's assay engine, which no registry serves: a plain working engine behind
// the contracts of stubs/Infrastructure, reading and writing the plain XML case file described in
// CaseManager.cs. The program's config (src/App.config) lists this module, so that the
// bootstrapper loads it.
using BelneLia.TorroRex.Infrastructure;
using Microsoft.Practices.Composite.Modularity;
using Unity;

namespace BelneLia.TorroRex.Engine
{
    public class EngineModule : IModule
    {
        private readonly IUnityContainer _container;

        public EngineModule(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Registers one instance of each service: the case manager keeps the licence key and run
        /// mode, and fills the property and component lists that the others resolve.
        /// </summary>
        public void Initialize()
        {
            UnitTable units = new UnitTable();
            PropertyList properties = new PropertyList();
            ComponentList components = new ComponentList();
            _container.RegisterInstance<IAfamUnitTable>(units);
            _container.RegisterInstance<IAfamPropertyList>(properties);
            _container.RegisterInstance<IAfamComponentList>(components);
            _container.RegisterInstance<IAfamCaseManager>(new CaseManager(units, properties, components));
            _container.RegisterInstance<IAfamCalculateAssay>(new CalculateAssay());
        }
    }
}
