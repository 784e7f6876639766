// Stand-in for the ArcGIS host API (ArcObjects), Geodatabase library: not the real assembly, which
// no registry serves. It holds only what LandFragTools and its start call, in plain .NET: values,
// parameters and messages of geoprocessing tools, and the raster interfaces that the ASCII grid
// rasters of ESRI.ArcGIS.DataSourcesRaster implement.
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public interface IGPValue
    {
        string GetAsText();
        void SetAsText(string text);
        bool IsEmpty();
    }

    /// <summary>
    /// A model variable wrapping a value. The host hands it in, so nothing here implements it.
    /// </summary>
    public interface IGPVariable
    {
        IGPValue Value { get; }
    }

    public interface IGPLong : IGPValue
    {
        int Value { get; set; }
    }

    public interface IGPDouble : IGPValue
    {
        double Value { get; set; }
    }

    /// <summary>
    /// A number value, empty until it is given one. Its text is read and written in the
    /// invariant culture.
    /// </summary>
    public abstract class GPNumberValue<T> : IGPValue where T : struct, INumber<T>
    {
        private T? _value;

        public T Value
        {
            get { return _value.GetValueOrDefault(); }
            set { _value = value; }
        }

        public string GetAsText()
        {
            return _value.HasValue ? _value.Value.ToString(null, CultureInfo.InvariantCulture) : "";
        }

        public void SetAsText(string text)
        {
            _value = string.IsNullOrEmpty(text) ? (T?)null : T.Parse(text, CultureInfo.InvariantCulture);
        }

        public bool IsEmpty()
        {
            return !_value.HasValue;
        }
    }

    public class GPLongClass : GPNumberValue<int>, IGPLong
    {
    }

    public class GPDoubleClass : GPNumberValue<double>, IGPDouble
    {
    }

    public interface IGPDataType
    {
    }

    public class GPLongTypeClass : IGPDataType
    {
    }

    public class GPDoubleTypeClass : IGPDataType
    {
    }

    public interface IGPDomain
    {
    }

    public interface IGPNumericDomain : IGPDomain
    {
        bool AllowEmpty { get; set; }
        double LowLimit { get; set; }
        bool LowLimitInclusive { get; set; }
        void SetHighLimit(bool inclusive, double limit);
    }

    public class GPNumericDomainClass : IGPNumericDomain
    {
        public bool AllowEmpty { get; set; }
        public double LowLimit { get; set; }
        public bool LowLimitInclusive { get; set; }
        public double HighLimit { get; private set; }
        public bool HighLimitInclusive { get; private set; }

        public void SetHighLimit(bool inclusive, double limit)
        {
            HighLimitInclusive = inclusive;
            HighLimit = limit;
        }
    }

    public enum esriGPParameterType
    {
        esriGPParameterTypeRequired,
        esriGPParameterTypeOptional
    }

    public enum esriGPParameterDirection
    {
        esriGPParameterDirectionInput,
        esriGPParameterDirectionOutput
    }

    public interface IGPParameter
    {
        IGPValue Value { get; }
    }

    public interface IGPParameterEdit3 : IGPParameter
    {
        new IGPValue Value { get; set; }
        IGPDataType DataType { get; set; }
        esriGPParameterType ParameterType { get; set; }
        esriGPParameterDirection Direction { get; set; }
        string Name { get; set; }
        string DisplayName { get; set; }
        bool Enabled { get; set; }
        IGPDomain Domain { get; set; }
    }

    public class GPParameterClass : IGPParameterEdit3
    {
        public IGPValue Value { get; set; }
        public IGPDataType DataType { get; set; }
        public esriGPParameterType ParameterType { get; set; }
        public esriGPParameterDirection Direction { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool Enabled { get; set; }
        public IGPDomain Domain { get; set; }
    }

    /// <summary>
    /// Empty marks the message of a parameter that validation found no fault in.
    /// </summary>
    public enum esriGPMessageType
    {
        esriGPMessageTypeEmpty,
        esriGPMessageTypeError,
        esriGPMessageTypeAbort
    }

    public enum esriGPMessageSeverity
    {
        esriGPMessageSeverityInformative,
        esriGPMessageSeverityError,
        esriGPMessageSeverityAbort
    }

    public interface IGPMessage
    {
        string Description { get; set; }
        esriGPMessageType Type { get; set; }
    }

    public class GPMessageClass : IGPMessage
    {
        public string Description { get; set; }
        public esriGPMessageType Type { get; set; }
    }

    /// <summary>
    /// Told of each message as it is added. A host may hand one in; none is here.
    /// </summary>
    public interface IGPMessagesCallback
    {
        void MessageAdded(IGPMessage message);
    }

    public interface IGPMessages
    {
        int Count { get; }
        IGPMessage GetMessage(int index);
        esriGPMessageSeverity MaxSeverity { get; }
        IGPMessagesCallback Callback { get; }
        void Add(IGPMessage message);
        void AddAbort(string text);
        void ReplaceError(int index, int errorCode, string text);
    }

    public class GPMessagesClass : IGPMessages
    {
        private readonly List<IGPMessage> _messages = new List<IGPMessage>();

        public int Count
        {
            get { return _messages.Count; }
        }

        public IGPMessage GetMessage(int index)
        {
            return _messages[index];
        }

        public esriGPMessageSeverity MaxSeverity
        {
            get
            {
                esriGPMessageSeverity max = esriGPMessageSeverity.esriGPMessageSeverityInformative;
                foreach (IGPMessage message in _messages)
                {
                    if (message.Type == esriGPMessageType.esriGPMessageTypeAbort)
                        return esriGPMessageSeverity.esriGPMessageSeverityAbort;
                    if (message.Type == esriGPMessageType.esriGPMessageTypeError)
                        max = esriGPMessageSeverity.esriGPMessageSeverityError;
                }
                return max;
            }
        }

        public IGPMessagesCallback Callback
        {
            get { return null; }
        }

        public void Add(IGPMessage message)
        {
            _messages.Add(message);
        }

        public void AddAbort(string text)
        {
            Add(new GPMessageClass { Type = esriGPMessageType.esriGPMessageTypeAbort, Description = text });
        }

        /// <summary>
        /// The errorCode argument is dropped in this stub, and the new message keeps only its type
        /// and text, whereas ArcObjects keeps the code on the message's ErrorCode.
        /// </summary>
        public void ReplaceError(int index, int errorCode, string text)
        {
            _messages[index] = new GPMessageClass { Type = esriGPMessageType.esriGPMessageTypeError, Description = text };
        }
    }

    public enum rstPixelType
    {
        PT_CHAR,
        PT_LONG,
        PT_FLOAT
    }

    public interface IPixelBlock
    {
    }

    public interface IPixelBlock3 : IPixelBlock
    {
        object get_PixelDataByRef(int pPlane);
        void set_PixelData(int pPlane, object value);
    }

    public interface IRaster
    {
        IPixelBlock CreatePixelBlock(IPnt size);
        void Read(IPnt tlc, IPixelBlock block);
    }

    public interface IRasterProps
    {
        int Width { get; set; }
        int Height { get; set; }
        IEnvelope Extent { get; set; }
        ISpatialReference SpatialReference { get; }
        object NoDataValue { get; set; }
        IPnt MeanCellSize();
    }

    public interface IRasterEdit
    {
        void Write(IPnt tlc, IPixelBlock block);
    }

    public interface IRasterBand
    {
        void ComputeStatsAndHist();
    }

    public interface IRasterBandCollection
    {
        IRasterBand Item(int index);
    }

    public interface IRasterDataset
    {
        IRaster CreateDefaultRaster();
    }

    public interface IRasterDataset2 : IRasterDataset
    {
        IRaster CreateFullRaster();
    }

    public enum esriRasterCompressionType
    {
        esriRasterCompressionNone
    }

    public interface IRasterStorageDef
    {
        esriRasterCompressionType CompressionType { get; set; }
        IPoint Origin { get; set; }
    }

    public class RasterStorageDef : IRasterStorageDef
    {
        public esriRasterCompressionType CompressionType { get; set; }
        public IPoint Origin { get; set; }
    }

    public interface IRasterDef
    {
        ISpatialReference SpatialReference { get; set; }
    }

    public class RasterDef : IRasterDef
    {
        public ISpatialReference SpatialReference { get; set; }
    }

    public interface IWorkspace
    {
    }

    public interface IRasterWorkspaceEx
    {
        IRasterDataset CreateRasterDataset(string name, int numBands, rstPixelType pixelType,
            IRasterStorageDef storageDef, string keyword, IRasterDef rasterDef, object geometryDef);
    }

    public interface IWorkspaceFactory
    {
        IWorkspace OpenFromFile(string fileName, int hWnd);
    }

    public interface IWorkspaceName
    {
        string PathName { get; set; }
        string WorkspaceFactoryProgID { get; set; }
    }

    /// <summary>
    /// Opens every kind of workspace as a folder of ASCII grids at PathName.
    /// </summary>
    public class WorkspaceName : IWorkspaceName, IName
    {
        public string PathName { get; set; }
        public string WorkspaceFactoryProgID { get; set; }

        public object Open()
        {
            return new ESRI.ArcGIS.DataSourcesRaster.RasterWorkspace(PathName);
        }
    }

    public enum esriWorkspaceType
    {
        esriFileSystemWorkspace,
        esriLocalDatabaseWorkspace
    }
}
