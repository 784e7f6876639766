// Stand-in for the ArcGIS host API (ArcObjects), Carto library: not the real assembly, which no
// registry serves. The map is a list of layers that the start prints.
using System.Collections.Generic;
using ESRI.ArcGIS.Display;

namespace ESRI.ArcGIS.Carto
{
    public interface IRasterRenderer
    {
    }

    /// <summary>
    /// A legend of classes under one heading, each with a value, a label and a symbol.
    /// </summary>
    public interface RasterUniqueValueRenderer : IRasterRenderer
    {
        int HeadingCount { get; set; }
        void set_Heading(int iHeading, string heading);
        int get_ClassCount(int iHeading);
        void set_ClassCount(int iHeading, int count);
        void AddValue(int iHeading, int iClass, object value);
        object get_Value(int iHeading, int iClass);
        string get_Label(int iHeading, int iClass);
        void set_Label(int iHeading, int iClass, string label);
        ISymbol get_Symbol(int iHeading, int iClass);
        void set_Symbol(int iHeading, int iClass, ISymbol symbol);
    }

    /// <summary>
    /// Keeps the classes of heading 0, the only heading the tool sets.
    /// </summary>
    public class RasterUniqueValueRendererClass : RasterUniqueValueRenderer
    {
        private object[] _values = new object[0];
        private string[] _labels = new string[0];
        private ISymbol[] _symbols = new ISymbol[0];

        public int HeadingCount { get; set; }

        public void set_Heading(int iHeading, string heading)
        {
            // The legend is read by class, so the heading's text is not kept.
        }

        public int get_ClassCount(int iHeading)
        {
            return _values.Length;
        }

        public void set_ClassCount(int iHeading, int count)
        {
            _values = new object[count];
            _labels = new string[count];
            _symbols = new ISymbol[count];
        }

        public void AddValue(int iHeading, int iClass, object value)
        {
            _values[iClass] = value;
        }

        public object get_Value(int iHeading, int iClass)
        {
            return _values[iClass];
        }

        public string get_Label(int iHeading, int iClass)
        {
            return _labels[iClass];
        }

        public void set_Label(int iHeading, int iClass, string label)
        {
            _labels[iClass] = label;
        }

        public ISymbol get_Symbol(int iHeading, int iClass)
        {
            return _symbols[iClass];
        }

        public void set_Symbol(int iHeading, int iClass, ISymbol symbol)
        {
            _symbols[iClass] = symbol;
        }
    }

    public class MapLayer
    {
        public MapLayer(string name, string path, object renderer)
        {
            Name = name;
            Path = path;
            Renderer = renderer;
        }

        public string Name { get; private set; }
        public string Path { get; private set; }
        public object Renderer { get; private set; }
    }

    /// <summary>
    /// The map of the running application, in the order layers were added.
    /// </summary>
    public static class Map
    {
        public static readonly List<MapLayer> Layers = new List<MapLayer>();
    }
}
