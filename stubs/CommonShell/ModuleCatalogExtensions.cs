// Stand-in for the maker's shell library BelneLia.Visualisation.CommonShell: only what the task
// worker's module catalog calls.
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Practices.Composite.Modularity;

namespace BelneLia.Visualisation.CommonShell
{
    public static class ModuleCatalogExtensions
    {
        /// <summary>
        /// Adds every concrete IModule type of the assembly to the catalog.
        /// </summary>
        public static void AddModulesFromAssembly(this IModuleCatalog catalog, Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(IModule).IsAssignableFrom(t)))
            {
                catalog.AddModule(new ModuleInfo { ModuleType = type.AssemblyQualifiedName });
            }
        }
    }
}
