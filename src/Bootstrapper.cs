/*
 * Unity bootstrapper with no window: CreateShell returns null, and modules come from a new
 * AFAMShellModuleCatalog with no extra assembly paths added.
 */
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.UnityExtensions;
using System.Windows;

namespace BelneLia.TorroRex.TaskWorker
{
    class Bootstrapper : UnityBootstrapper
    {
        public DependencyObject Shell { get; set; }

        protected override DependencyObject CreateShell()
        {
            return null;
        }

        protected override IModuleCatalog GetModuleCatalog()
        {
            return new AFAMShellModuleCatalog();
        }
    }
}
