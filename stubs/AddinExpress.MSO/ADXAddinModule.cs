// Stand-in for Add-in Express's ADXAddinModule (AddinExpress.MSO; the package is not served here).
// No Office host loads it: a test or host sets HostApplication and raises AddinInitialize itself.
// Registration with Office cannot happen here, so ADXRegister/ADXUnregister only keep a list.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public class ADXAddinModule : Component
    {
        public static ADXAddinModule CurrentInstance { get; private set; }
        public static List<Type> RegisteredTypes { get; } = new List<Type>();

        public ADXAddinModule()
        {
            CurrentInstance = this;
        }

        public object HostApplication { get; set; }
        public string AddinName { get; set; }
        public string Description { get; set; }
        public ImageList Images { get; set; }
        public bool RegisterForAllUsers { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public bool ControlsInstalled { get; private set; } = true;

        public event EventHandler AddinInitialize;

        public void RaiseAddinInitialize() => AddinInitialize?.Invoke(this, EventArgs.Empty);

        public virtual IContainer GetContainer() => null;

        public virtual void UninstallControls() => ControlsInstalled = false;

        public static void ADXRegister(Type t)
        {
            if (!RegisteredTypes.Contains(t)) RegisteredTypes.Add(t);
        }

        public static void ADXUnregister(Type t) => RegisteredTypes.Remove(t);
    }
}
