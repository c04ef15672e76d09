/*
 * Module catalog that, on load, registers modules from its own assembly, then from each path in
 * AdditionalAssemblies, and only then runs the base configuration loading. Paths must be added
 * before loading starts.
 */
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Modularity;
using System.Collections.Generic;
using System.Reflection;

namespace BelneLia.TorroRex.TaskWorker
{
    class AFAMShellModuleCatalog : ConfigurationModuleCatalog
    {
        private List<string> _additionalAssemblies = new List<string>();

        public List<string> AdditionalAssemblies
        {
            get { return _additionalAssemblies; }
        }

        public AFAMShellModuleCatalog()
        {
        }

        protected override void InnerLoad()
        {
            this.AddModulesFromAssembly(this.GetType().Assembly);

            foreach (string assembly in AdditionalAssemblies)
            {
                // LoadFile needs an absolute path, and a missing file throws and ends the load.
                Assembly loadedAssembly = Assembly.LoadFile(assembly);
                this.AddModulesFromAssembly(loadedAssembly);
            }

            base.InnerLoad();
        }
    }
}
