namespace MVAMS
{
    using System.Collections.Generic;

    /// <summary>
    /// The modules that MainWindow found in the modules folder, in the order they are shown.
    /// </summary>
    internal static class ModuleController
    {
        internal static List<Module> Modules = new List<Module>();

        internal class Module
        {
            internal object Component;
            internal object ModuleImage;
            internal string ModuleName;
            internal string Version;
            internal string ObjectName;
        }
    }
}
