// Stand-in for the ArcGIS host API (ArcObjects), Geometry library: not the real assembly, which
// no registry serves. It holds only what LandFragTools and its start call, in plain .NET.
namespace ESRI.ArcGIS.Geometry
{
    public interface IPnt
    {
        double X { get; set; }
        double Y { get; set; }
        void SetCoords(double dX, double dY);
    }

    public class PntClass : IPnt
    {
        public double X { get; set; }
        public double Y { get; set; }

        public void SetCoords(double dX, double dY)
        {
            X = dX;
            Y = dY;
        }
    }

    public class DblPntClass : PntClass
    {
    }

    public interface IPoint
    {
        double X { get; }
        double Y { get; }
        void PutCoords(double x, double y);
    }

    public class PointClass : PntClass, IPoint
    {
        public void PutCoords(double x, double y)
        {
            SetCoords(x, y);
        }
    }

    public interface IEnvelope
    {
        double XMin { get; }
        double YMin { get; }
        double XMax { get; }
        double YMax { get; }
    }

    public class EnvelopeClass : IEnvelope
    {
        public double XMin { get; set; }
        public double YMin { get; set; }
        public double XMax { get; set; }
        public double YMax { get; set; }
    }

    /// <summary>
    /// ASCII grids carry no coordinate system, so nothing here implements it.
    /// </summary>
    public interface ISpatialReference
    {
    }
}
