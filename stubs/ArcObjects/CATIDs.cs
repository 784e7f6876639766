// Stand-in for the ArcGIS host API (ArcObjects), ADF component categories: not the real assembly,
// which no registry serves. The category lives in memory instead of the Windows registry.
using System.Collections.Generic;

namespace ESRI.ArcGIS.ADF.CATIDs
{
    /// <summary>
    /// The component category in which the host looks for geoprocessing function factories.
    /// </summary>
    public static class GPFunctionFactories
    {
        /// <summary>
        /// The registry keys of the registered classes, such as HKEY_CLASSES_ROOT\CLSID\{guid}.
        /// </summary>
        public static readonly HashSet<string> Keys = new HashSet<string>();

        public static void Register(string regKey)
        {
            Keys.Add(regKey);
        }

        public static void Unregister(string regKey)
        {
            Keys.Remove(regKey);
        }
    }
}
