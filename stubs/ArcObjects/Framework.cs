// Stand-in for the ArcGIS host API (ArcObjects), Framework library: not the real assembly, which
// no registry serves. The desktop application hands IApplication in, so nothing here implements it.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Framework
{
    public interface IApplication
    {
        IStatusBar StatusBar { get; }
    }
}
