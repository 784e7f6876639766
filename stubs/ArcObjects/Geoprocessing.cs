// Stand-in for the ArcGIS host API (ArcObjects), Geoprocessing library: not the real assembly,
// which no registry serves. It holds only what LandFragTools and its start call, in plain .NET:
// the tool and factory types, the environment, and GPUtilities on ASCII grid rasters.
using System.Globalization;
using System.IO;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    public interface IGPFunctionFactory
    {
        string Name { get; }
        IGPFunction GetFunction(string Name);
        IGPName GetFunctionName(string Name);
        IEnumGPName GetFunctionNames();
    }

    public interface IGPFunction
    {
        string DisplayName { get; }
        IArray ParameterInfo { get; }
        bool IsLicensed();
        IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr);
        void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages messages);
    }

    public interface IEnumGPEnvironment
    {
    }

    public interface IGPName
    {
        string Category { get; set; }
        string Name { get; set; }
        string DisplayName { get; set; }
        string Description { get; set; }
        IGPFunctionFactory Factory { get; set; }
    }

    public class GPFunctionNameClass : IGPName, IName
    {
        public string Category { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public IGPFunctionFactory Factory { get; set; }

        public object Open()
        {
            return Factory.GetFunction(Name);
        }
    }

    public interface IEnumGPName
    {
        IGPName Next();
        void Reset();
    }

    public class EnumGPNameClass : ArrayClass, IEnumGPName
    {
        private int _next;

        public IGPName Next()
        {
            return _next < Count ? (IGPName)get_Element(_next++) : null;
        }

        public void Reset()
        {
            _next = 0;
        }
    }

    public interface IGPEnvironmentManager
    {
    }

    public interface IGeoProcessorSettings
    {
        bool AddOutputsToMap { get; set; }
        bool OverwriteOutput { get; set; }
    }

    /// <summary>
    /// The geoprocessing environment, with the defaults ArcGIS sets.
    /// </summary>
    public class GPEnvironmentManagerClass : IGPEnvironmentManager, IGeoProcessorSettings
    {
        public bool AddOutputsToMap { get; set; } = true;
        public bool OverwriteOutput { get; set; }
    }

    public interface IGPUtilities
    {
        IRaster DecodeRaster(IGPValue value);
        bool Exists(IGPValue value);
        void Delete(IGPValue value);
        IGPValue UnpackGPValue(object value);
        bool CanAddToMap();
        void AddToMap(IGPValue value, string name, bool isTemporary, object renderer);
    }

    public class GPUtilities : IGPUtilities
    {
        public IRaster DecodeRaster(IGPValue value)
        {
            // This stub opens the value's text as a file path. The ArcGIS version decodes the
            // value as a raster dataset in any supported format.
            return Raster.Open(value.GetAsText());
        }

        public bool Exists(IGPValue value)
        {
            // This stub only checks for a file at the value's text. ArcGIS checks whether the
            // dataset exists, wherever it is stored.
            return File.Exists(value.GetAsText());
        }

        /// <summary>
        /// Deletes the raster's file and its statistics.
        /// </summary>
        public void Delete(IGPValue value)
        {
            File.Delete(value.GetAsText());
            File.Delete(value.GetAsText() + ".stats");
        }

        public IGPValue UnpackGPValue(object value)
        {
            return ((IGPVariable)value).Value;
        }

        public bool CanAddToMap()
        {
            // This stub always returns true. ArcGIS returns false when no map application is
            // running.
            return true;
        }

        public void AddToMap(IGPValue value, string name, bool isTemporary, object renderer)
        {
            Map.Layers.Add(new MapLayer(name, value.GetAsText(), renderer));
        }

        /// <summary>
        /// Checks the values against the parameter definitions and gives one message a parameter,
        /// in the same order: an error where the value breaks a rule, else an empty message.
        /// </summary>
        public IGPMessages InternalValidate(IArray paramInfo, IArray values, bool updateValues,
            bool alterValues, IGPEnvironmentManager envMgr)
        {
            bool overwrite = ((IGeoProcessorSettings)envMgr).OverwriteOutput;
            IGPMessages messages = new GPMessagesClass();
            for (int index = 0; index < paramInfo.Count; index++)
            {
                IGPParameterEdit3 definition = (IGPParameterEdit3)paramInfo.get_Element(index);
                string error = Check(definition, ((IGPParameter)values.get_Element(index)).Value, overwrite);
                messages.Add(new GPMessageClass
                {
                    Type = error == null ? esriGPMessageType.esriGPMessageTypeEmpty : esriGPMessageType.esriGPMessageTypeError,
                    Description = error == null ? "" : definition.DisplayName + ": " + error
                });
            }
            return messages;
        }

        private static string Check(IGPParameterEdit3 definition, IGPValue value, bool overwrite)
        {
            if (value.IsEmpty())
                return definition.ParameterType == esriGPParameterType.esriGPParameterTypeRequired ? "a value is required." : null;

            string text = value.GetAsText();
            GPNumericDomainClass domain = definition.Domain as GPNumericDomainClass;
            if (domain != null)
            {
                double number = double.Parse(text, CultureInfo.InvariantCulture);
                bool aboveLow = domain.LowLimitInclusive ? number >= domain.LowLimit : number > domain.LowLimit;
                bool belowHigh = domain.HighLimitInclusive ? number <= domain.HighLimit : number < domain.HighLimit;
                if (!aboveLow || !belowHigh)
                    return text + " is outside the range " + domain.LowLimit.ToString(CultureInfo.InvariantCulture)
                        + " to " + domain.HighLimit.ToString(CultureInfo.InvariantCulture) + ".";
            }

            if (definition.DataType is GPRasterLayerTypeClass)
            {
                if (definition.Direction == esriGPParameterDirection.esriGPParameterDirectionInput)
                    return File.Exists(text) ? null : text + " does not exist.";
                if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(text))))
                    return "the folder of " + text + " does not exist.";
                if (!overwrite && File.Exists(text))
                    return text + " already exists.";
            }
            return null;
        }
    }
}
