// Stand-in for the ArcGIS host API (ArcObjects), Display library: not the real assembly, which
// no registry serves. It holds only what LandFragTools and its start call, in plain .NET.
namespace ESRI.ArcGIS.Display
{
    public interface ISymbol
    {
    }

    public interface IRgbColor
    {
        int Red { get; set; }
        int Green { get; set; }
        int Blue { get; set; }
    }

    public class RgbColorClass : IRgbColor
    {
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }
    }

    public interface ISimpleFillSymbol
    {
        IRgbColor Color { get; set; }
    }

    public class SimpleFillSymbolClass : ISimpleFillSymbol, ISymbol
    {
        public IRgbColor Color { get; set; }
    }
}
