/*
 * Exposes the landcover fragmentation tool to ArcGIS geoprocessing through a COM-registered
 * function factory. Registration puts the class in the geoprocessing function factory category so
 * the host can find it. The host then asks for tool names and tool instances. Each name object
 * built by BuildGPName points back at this factory, and GetFunction creates a LandFragFunction
 * only for the name ClassifyFrag.
 */
using System;
using System.Runtime.InteropServices;

using ESRI.ArcGIS;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;

namespace LandFragTools
{
    /// <summary>
    /// GPFunctionFactory implementation of a collection of custom tools.
    /// </summary>
    [ComVisible(true)]
    [Guid("6F9C8848-6E73-4F31-8706-9F1D3F72C663")]
    [ProgId("LandFragTools.LandFragToolsFactory")]
    public class LandFragToolsFactory : IGPFunctionFactory
    {
        /// <summary>
        /// Must match the Guid attribute above, since both identify the same COM class.
        /// </summary>
        public const string ClassId = "6F9C8848-6E73-4F31-8706-9F1D3F72C663";
        public const string ProgId = "LandFragTools.LandFragToolsFactory";

        #region Registration
        /// <summary>
        /// Runs during COM registration to add this class to the geoprocessing function factory
        /// component category.
        /// </summary>
        [ComRegisterFunction()]
        static void ComRegister(string regkey)
        {
            ESRI.ArcGIS.ADF.CATIDs.GPFunctionFactories.Register(regkey);
        }

        [ComUnregisterFunction()]
        static void ComUnregister(string regkey)
        {
            ESRI.ArcGIS.ADF.CATIDs.GPFunctionFactories.Unregister(regkey);
        }
        #endregion

        #region IGPFunctionFactory Members

        public string Alias
        {
            get { return "Land Fragmentation Tools"; }
        }

        public UID CLSID
        {
            get
            {
                // The UID is filled with the ProgId string rather than the GUID, and UID accepts
                // either form.
                UID _clsid = new UIDClass();
                _clsid.Value = ProgId;
                return _clsid;
            }
        }

        public IGPFunction GetFunction(string Name)
        {
            // Any other name yields null, which tells the host that no such tool exists here.
            if (Name == "ClassifyFrag")
                return new LandFragFunction(this);

            else
                return null;
        }

        public IEnumGPEnvironment GetFunctionEnvironments()
        {
            return null;
        }

        public IGPName GetFunctionName(string Name)
        {
            return BuildGPName("ClassifyFrag");
        }

        public IEnumGPName GetFunctionNames()
        {
            IEnumGPName esriEnumGPName = new EnumGPNameClass();
            // Entries are added through the enumerator's IArray interface, here a single
            // ClassifyFrag name.
            IArray enumArray = esriEnumGPName as IArray;
            enumArray.Add(BuildGPName("ClassifyFrag"));
            return esriEnumGPName;
        }

        public string Name
        {
            get { return "Land Fragmentation Tools"; }
        }
        #endregion

        private IGPName BuildGPName(string toolName)
        {
            string displayname, name, category, description;

            if (toolName == "ClassifyFrag")
            {
                category = "Land Fragmentation";
                name = "ClassifyFrag";
                displayname = "Classify Landcover Fragmentation";
                description = "Creates a raster that classifes the amount of fragmentation of an input landcover raster.";
            }
            else
            {
                // Any other tool name gets generic placeholder text in the same category.
                category = "Land Fragmentation";
                name = "New Tool";
                displayname = "Undefined New Tool";
                description = "Description for new tool.";
            }

            IGPName gpname = new GPFunctionNameClass();
            gpname.Category = category;
            gpname.Name = name;
            gpname.DisplayName = displayname;
            gpname.Description = description;
            // Linking back to this factory lets the host create the tool from the name object.
            gpname.Factory = this;

            return gpname;
        }
        

    }
}
