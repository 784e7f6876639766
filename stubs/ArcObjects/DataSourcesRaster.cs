// Stand-in for the ArcGIS host API (ArcObjects), DataSourcesRaster library: not the real assembly,
// which no registry serves. Every raster here is an ESRI ASCII grid text file: a header of ncols,
// nrows, xllcorner or xllcenter, yllcorner or yllcenter, cellsize and NODATA_value (-9999 when the
// header has none), then the rows of cells, the top row first.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.DataSourcesRaster
{
    public class GPRasterLayerTypeClass : IGPDataType
    {
    }

    /// <summary>
    /// A raster layer value: the path of its ASCII grid file.
    /// </summary>
    public class GPRasterLayerClass : IGPValue
    {
        private string _text = "";

        public string GetAsText()
        {
            return _text;
        }

        public void SetAsText(string text)
        {
            _text = text ?? "";
        }

        public bool IsEmpty()
        {
            return _text.Length == 0;
        }
    }

    public interface IRasterWorkspace2
    {
        IRasterDataset CreateRasterDataset(string name, string format, IPoint origin, int columnCount,
            int rowCount, double cellSizeX, double cellSizeY, int numBands, rstPixelType pixelType,
            ISpatialReference spatialReference, bool permanent);
    }

    public class RasterWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            return new RasterWorkspace(fileName);
        }
    }

    /// <summary>
    /// A folder of ASCII grids; a dataset's file is named as the dataset, in the folder.
    /// </summary>
    public class RasterWorkspace : IWorkspace, IRasterWorkspace2, IRasterWorkspaceEx
    {
        private readonly string _folder;

        public RasterWorkspace(string folder)
        {
            _folder = folder;
        }

        public IRasterDataset CreateRasterDataset(string name, string format, IPoint origin, int columnCount,
            int rowCount, double cellSizeX, double cellSizeY, int numBands, rstPixelType pixelType,
            ISpatialReference spatialReference, bool permanent)
        {
            IEnvelope extent = new EnvelopeClass
            {
                XMin = origin.X,
                YMin = origin.Y,
                XMax = origin.X + columnCount * cellSizeX,
                YMax = origin.Y + rowCount * cellSizeY
            };
            return new Raster(Path.Combine(_folder, name), pixelType, extent, columnCount, rowCount);
        }

        /// <summary>
        /// The dataset has no cells until the Extent, Width and Height of its raster are set.
        /// </summary>
        public IRasterDataset CreateRasterDataset(string name, int numBands, rstPixelType pixelType,
            IRasterStorageDef storageDef, string keyword, IRasterDef rasterDef, object geometryDef)
        {
            return new Raster(Path.Combine(_folder, name), pixelType, null, 0, 0);
        }
    }

    /// <summary>
    /// Pixel data of one band, indexed [column, row] with row 0 at the top.
    /// </summary>
    public class PixelBlock : IPixelBlock3
    {
        private readonly Array _data;

        public PixelBlock(Array data)
        {
            _data = data;
        }

        public object get_PixelDataByRef(int pPlane)
        {
            return _data;
        }

        public void set_PixelData(int pPlane, object value)
        {
            Array.Copy((Array)value, _data, _data.Length);
        }
    }

    /// <summary>
    /// A one-band raster dataset kept in memory and saved to its ASCII grid file at each write.
    /// Cells are int (PT_LONG), float (PT_FLOAT) or sbyte (PT_CHAR).
    /// </summary>
    public class Raster : IRaster, IRasterProps, IRasterEdit, IRasterBandCollection, IRasterBand, IRasterDataset2
    {
        private readonly string _path;
        private readonly Type _cellType;
        private Array _cells;
        private int _width;
        private int _height;

        public Raster(string path, rstPixelType pixelType, IEnvelope extent, int width, int height)
        {
            _path = path;
            _cellType = pixelType == rstPixelType.PT_CHAR ? typeof(sbyte)
                : pixelType == rstPixelType.PT_LONG ? typeof(int) : typeof(float);
            Extent = extent;
            _width = width;
            _height = height;
            _cells = Array.CreateInstance(_cellType, _width, _height);
        }

        /// <summary>
        /// Reads an ASCII grid file. Its cells are int when every value is whole, else float.
        /// </summary>
        public static Raster Open(string path)
        {
            string[] tokens = File.ReadAllText(path).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var header = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            int index = 0;
            while (!double.TryParse(tokens[index], NumberStyles.Float, CultureInfo.InvariantCulture, out _))
            {
                header[tokens[index]] = double.Parse(tokens[index + 1], CultureInfo.InvariantCulture);
                index += 2;
            }
            int columns = (int)header["ncols"];
            int rows = (int)header["nrows"];
            double cellSize = header["cellsize"];
            double xMin = header.TryGetValue("xllcorner", out double x) ? x : header["xllcenter"] - cellSize / 2;
            double yMin = header.TryGetValue("yllcorner", out double y) ? y : header["yllcenter"] - cellSize / 2;
            double[] values = tokens.Skip(index).Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();

            bool whole = values.All(v => v == Math.Floor(v));
            IEnvelope extent = new EnvelopeClass
            {
                XMin = xMin,
                YMin = yMin,
                XMax = xMin + columns * cellSize,
                YMax = yMin + rows * cellSize
            };
            var raster = new Raster(path, whole ? rstPixelType.PT_LONG : rstPixelType.PT_FLOAT, extent, columns, rows);
            raster.NoDataValue = header.TryGetValue("NODATA_value", out double noData) ? noData : -9999;
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    raster._cells.SetValue(Convert.ChangeType(values[row * columns + column], raster._cellType), column, row);
                }
            }
            return raster;
        }

        public int Width
        {
            get { return _width; }
            set
            {
                _width = value;
                _cells = Array.CreateInstance(_cellType, _width, _height);
            }
        }

        public int Height
        {
            get { return _height; }
            set
            {
                _height = value;
                _cells = Array.CreateInstance(_cellType, _width, _height);
            }
        }

        public IEnvelope Extent { get; set; }

        public object NoDataValue { get; set; }

        public ISpatialReference SpatialReference
        {
            get { return null; }
        }

        public IPnt MeanCellSize()
        {
            IPnt size = new PntClass();
            size.SetCoords((Extent.XMax - Extent.XMin) / _width, (Extent.YMax - Extent.YMin) / _height);
            return size;
        }

        public IPixelBlock CreatePixelBlock(IPnt size)
        {
            return new PixelBlock(Array.CreateInstance(_cellType, (int)size.X, (int)size.Y));
        }

        /// <summary>
        /// Fills the block from the cells at tlc onwards; cells outside the raster read as NoData.
        /// </summary>
        public void Read(IPnt tlc, IPixelBlock block)
        {
            Array data = (Array)((IPixelBlock3)block).get_PixelDataByRef(0);
            object noData = Convert.ChangeType(NoDataValue, _cellType);
            for (int row = 0; row < data.GetLength(1); row++)
            {
                for (int column = 0; column < data.GetLength(0); column++)
                {
                    int x = (int)tlc.X + column;
                    int y = (int)tlc.Y + row;
                    data.SetValue(Contains(x, y) ? _cells.GetValue(x, y) : noData, column, row);
                }
            }
        }

        /// <summary>
        /// Copies the block in at tlc, dropping what falls outside the raster, and saves the file.
        /// </summary>
        public void Write(IPnt tlc, IPixelBlock block)
        {
            Array data = (Array)((IPixelBlock3)block).get_PixelDataByRef(0);
            for (int row = 0; row < data.GetLength(1); row++)
            {
                for (int column = 0; column < data.GetLength(0); column++)
                {
                    int x = (int)tlc.X + column;
                    int y = (int)tlc.Y + row;
                    if (Contains(x, y))
                        _cells.SetValue(data.GetValue(column, row), x, y);
                }
            }

            var text = new StringBuilder();
            text.AppendLine("ncols " + _width);
            text.AppendLine("nrows " + _height);
            text.AppendLine("xllcorner " + Format(Extent.XMin));
            text.AppendLine("yllcorner " + Format(Extent.YMin));
            text.AppendLine("cellsize " + Format(MeanCellSize().X));
            text.AppendLine("NODATA_value " + Format(NoDataValue));
            for (int y = 0; y < _height; y++)
            {
                text.AppendLine(string.Join(" ", Enumerable.Range(0, _width).Select(x => Format(_cells.GetValue(x, y)))));
            }
            File.WriteAllText(_path, text.ToString());
        }

        public IRasterBand Item(int index)
        {
            return this;
        }

        /// <summary>
        /// Saves the minimum, maximum, mean and the count of each value of the cells that are not
        /// NoData beside the raster, in its file name with .stats added.
        /// </summary>
        public void ComputeStatsAndHist()
        {
            double noData = Convert.ToDouble(NoDataValue);
            var counts = new SortedDictionary<double, int>();
            foreach (object cell in _cells)
            {
                double value = Convert.ToDouble(cell);
                if (value != noData)
                    counts[value] = counts.GetValueOrDefault(value) + 1;
            }

            var text = new StringBuilder();
            if (counts.Count > 0)
            {
                text.AppendLine("minimum " + Format(counts.Keys.First()));
                text.AppendLine("maximum " + Format(counts.Keys.Last()));
                text.AppendLine("mean " + Format(counts.Sum(c => c.Key * c.Value) / counts.Values.Sum()));
            }
            foreach (KeyValuePair<double, int> count in counts)
            {
                text.AppendLine("count " + Format(count.Key) + " " + count.Value);
            }
            File.WriteAllText(_path + ".stats", text.ToString());
        }

        public IRaster CreateDefaultRaster()
        {
            return this;
        }

        public IRaster CreateFullRaster()
        {
            return this;
        }

        private bool Contains(int x, int y)
        {
            return x >= 0 && x < _width && y >= 0 && y < _height;
        }

        private static string Format(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
