// Stand-in for Prism's Composite Application Library (v2), which no registry serves: only the
// bootstrapper, the configuration module catalog and the module type that the task worker uses.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows;
using System.Xml;
using Microsoft.Practices.Composite.Modularity;
using Unity;

namespace Microsoft.Practices.Composite.Modularity
{
    /// <summary>
    /// A module is created through the container, so its constructor may take registered services.
    /// </summary>
    public interface IModule
    {
        void Initialize();
    }

    public class ModuleInfo
    {
        /// <summary>
        /// Assembly-qualified type name, e.g. "Ns.MyModule, MyAssembly".
        /// </summary>
        public string ModuleType { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }
        void AddModule(ModuleInfo module);
        void Load();
    }

    /// <summary>
    /// Reads the modules that the program's config file lists in its "modules" section:
    /// &lt;module moduleType="Ns.Type, Assembly" /&gt;.
    /// </summary>
    public class ConfigurationModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> _modules = new List<ModuleInfo>();

        public IEnumerable<ModuleInfo> Modules
        {
            get { return _modules; }
        }

        public void AddModule(ModuleInfo module)
        {
            _modules.Add(module);
        }

        public void Load()
        {
            InnerLoad();
        }

        protected virtual void InnerLoad()
        {
            XmlNode section = ConfigurationManager.GetSection("modules") as XmlNode;
            if (section == null)
            {
                return;
            }
            foreach (XmlElement module in section.SelectNodes("module"))
            {
                AddModule(new ModuleInfo { ModuleType = module.GetAttribute("moduleType") });
            }
        }
    }

    /// <summary>
    /// Handler of the config file's "modules" section: hands the section on as it stands.
    /// </summary>
    public class ModulesConfigurationSection : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            return section;
        }
    }
}

namespace Microsoft.Practices.Composite.UnityExtensions
{
    public abstract class UnityBootstrapper
    {
        public IUnityContainer Container { get; private set; }

        protected abstract DependencyObject CreateShell();

        protected virtual IModuleCatalog GetModuleCatalog()
        {
            return new ConfigurationModuleCatalog();
        }

        /// <summary>
        /// Creates the container, loads the catalog, creates and initializes each module through
        /// the container, then creates the shell.
        /// </summary>
        public void Run()
        {
            Container = new UnityContainer();
            IModuleCatalog catalog = GetModuleCatalog();
            catalog.Load();
            foreach (ModuleInfo module in catalog.Modules)
            {
                // A module type whose assembly is not beside the program goes through
                // AppDomain.AssemblyResolve.
                Type moduleType = Type.GetType(module.ModuleType, true);
                ((IModule)Container.Resolve(moduleType)).Initialize();
            }
            CreateShell();
        }
    }
}
