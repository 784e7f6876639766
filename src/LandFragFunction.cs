using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using ESRI.ArcGIS;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Framework;

namespace LandFragTools
{
  /// <summary>
  /// Implementation of ESRI's GeoProcessing function which classifies a landcover raster based on the
  /// patterns of spatial fragmentation in the landscape. The algorithm identifies patch, edge, transitional,
  /// perforated, and core regions among discrete landcover classes (assigned as the value 1 in the input raster).
  /// This function allows the user to control individual class assignments by specifying edge bias and
  /// the share area analysis window parameters.  Optionally, the function provides two quantitative indices--percent coverage
  /// and percent connectivty-- of the landscape fragmentation characteristics.
  /// </summary>
  [ComVisible(true)]
  [Guid("DAF50751-28EE-4737-B677-A52C37CB122D")]
  [ProgId("LandFragTools.LandFragFunction")]
  public class LandFragFunction : IGPFunction
  {
    // Parameter indices - used internally.
    private const int InputRasterParam    = 0;
    private const int WindowSizeParam     = 1;
    private const int EdgeBiasParam       = 2;
    private const int OutputFragParam     = 3;
    private const int OutputPfParam       = 4;
    private const int OutputPffParam      = 5;

    // The name of this function - used to create the IGPName object in the constructor.
    public const string TOOL_NAME = "ClassifyFrag";

    // Data members
    private IGPUtilities _Utils = null;    // The gp utilities object
    private IGPName _ToolName = null;      // The toolname object - for use by the FullName property.

    public const string ClassId = "DAF50751-28EE-4737-B677-A52C37CB122D";
    public const string ProgId = "LandFragTools.LandFragFunction";

    #region Constructor
    public LandFragFunction(IGPFunctionFactory factory)
    {
      // Create an IGPName object for the name of this tool - DisplayName, FullName etc.
      _ToolName = factory.GetFunctionName(TOOL_NAME);
    }
    #endregion Constructor

    #region IGPFunction Members
    public void Execute(IArray paramvalues, ESRI.ArcGIS.esriSystem.ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages messages)
    {
      // Created here rather than in the constructor, so every execution gets its own utilities
      // object before any helper uses _Utils.
      _Utils = new GPUtilities();

      // Validate the parameters.
      IGeoProcessorSettings settings = (IGeoProcessorSettings)envMgr;
      // Validation reruns against the parameter definitions. Its messages are added to the ones
      // passed in, so the caller sees them and the aborts and errors added later.
      IGPMessages validation = Validate(paramvalues, false, envMgr);
      for (int index = 0; index < validation.Count; index++)
        messages.Add(validation.GetMessage(index));

      // Stop before any output is created if validation reported an error or an abort.
      if (messages.MaxSeverity == esriGPMessageSeverity.esriGPMessageSeverityError)
        return;

      if (messages.MaxSeverity == esriGPMessageSeverity.esriGPMessageSeverityAbort)
        return;

      FragAnalyzer analyzer;
      FragAnalysisResults results;

      IRaster input;
      IRaster frag, pf, pff;
      int sourceHeight;
      int analysisWidth;
      int analysisHeight;
      int windowRadius;
      int numColumns;
      int numColumnTiles;
      int numRows;
      int numRowTiles;
      IPixelBlock3 pixelBlockRightEdge;
      IPixelBlock3 pixelBlockBottomEdge;
      IPixelBlock3 pixelBlockSEEdge;
      IPixelBlock3 pixelBlock;

      try
      {
        // Create a new FragAnalyzer object
        analyzer = MakeFragAnalyzer(paramvalues, messages);
        int windowSize = analyzer.WindowSize;

        // Get the input raster
        IGPValue inputVal = GetGPValue(paramvalues, InputRasterParam);
        input = _Utils.DecodeRaster(inputVal);
        
        // Create output rasters
        CreateOutputRasters(paramvalues, settings, input, messages, out frag, out pf, out pff);

        // Output creation reports failures as errors. Only an abort stops here, so a missing frag
        // raster shows up later as an exception.
        if (messages.MaxSeverity == esriGPMessageSeverity.esriGPMessageSeverityAbort)
          return;

        IPnt size;
      
        IRasterProps inputProps = (IRasterProps)input;

        size = new DblPntClass();
        int sourceWidth = inputProps.Width;
        sourceHeight = inputProps.Height;
        // Tiles are capped at 1000 by 1000 cells to bound the size of each pixel block in memory.
        analysisWidth = Math.Min(1000, sourceWidth); 
        analysisHeight = Math.Min(1000, sourceHeight);

        // Half the window, rounded up, is how far a window reaches past its centre cell. For
        // example, window 5 gives (5-1)/2 = 2, and window 4 gives ceil(1.5) = 2. Neighbouring tiles
        // overlap by two radii, so each seam cell is whole in one of them.
        windowRadius = (int)Math.Ceiling((windowSize - 1) / 2.0);
        int chunkWidth;
        if (analysisWidth < sourceWidth)
        {
          // Tiles advance by analysisWidth - 2 * windowRadius so that each one re-reads the
          // overlap. For example, width 2500 and radius 2 give a step of 996, and
          // floor(2500/996) = 2 full steps.
          numColumns = (int) Math.Floor((double) sourceWidth / (analysisWidth-2*windowRadius));
          if ((sourceWidth % (analysisWidth - 2 * windowRadius)) != 0)
          {
            // The leftover columns plus the overlap give the width of the last, narrower tile. For
            // example, 2500 % 996 = 508, so the chunk is 512 wide and three tiles are needed.
            chunkWidth = 2 * windowRadius + sourceWidth % (analysisWidth - 2 * windowRadius);
            numColumnTiles = numColumns + 1;
          }
          else
          {
            // With no remainder, every tile is full width and no narrow tile is allocated.
            chunkWidth = analysisWidth;
            numColumnTiles = numColumns;
          }
        }
        else
        {
          // A source no wider than 1000 fits in one tile. numColumns = 0 keeps the edge-block
          // selection below from ever matching.
          numColumnTiles = 1;
          numColumns = 0;
          chunkWidth = analysisWidth;
        }

        int chunkHeight;    
        if (analysisHeight < sourceHeight)
        {
          // Same tiling rule as for columns, applied to the height.
          numRows = (int) Math.Floor((double) sourceHeight / (analysisHeight-2*windowRadius));
          if ((sourceHeight % (analysisHeight - 2 * windowRadius)) != 0)
          {
            // The last tile height is the leftover rows plus the overlap. For example, height 1500
            // and radius 2 give step 996, remainder 504 and a chunk of 508.
            chunkHeight = 2 * windowRadius + sourceHeight % (analysisHeight - 2 * windowRadius);
            numRowTiles = numRows + 1;
          }
          else
          {
            chunkHeight = analysisHeight;
            numRowTiles = numRows;
          }
        }
        else
        {
          // A source no taller than 1000 is read as a single tile row. numRows = 0 disables
          // bottom-edge selection.
          numRowTiles = 1;
          numRows = 0;
          chunkHeight = analysisHeight;
        }

        pixelBlockRightEdge = null;
        pixelBlockBottomEdge = null;
        pixelBlockSEEdge = null;

        pixelBlock = null;

        // Edge pixel blocks are created once, and only when a narrower last tile exists. Otherwise
        // they stay null and are never selected.
        if (chunkWidth < analysisWidth)
        {
          size.SetCoords(chunkWidth, analysisHeight);
          pixelBlockRightEdge = (IPixelBlock3)input.CreatePixelBlock(size);
        }

        if (chunkHeight < analysisHeight)
        {
          size.SetCoords(analysisWidth, chunkHeight);
          pixelBlockBottomEdge = (IPixelBlock3)input.CreatePixelBlock(size);
        }

        // The corner block is needed whenever either dimension has a short last tile, because the
        // corner tile takes the smaller size in both directions.
        if (chunkWidth < analysisWidth || chunkHeight < analysisHeight)
        {
          size.SetCoords(chunkWidth, chunkHeight);
          pixelBlockSEEdge = (IPixelBlock3)input.CreatePixelBlock(size);
        }

        // The full-size block is reused for every interior tile. Its size must match the tile
        // size, because Read fills the whole block.
        size.SetCoords(analysisWidth, analysisHeight);
        pixelBlock = (IPixelBlock3)input.CreatePixelBlock(size); 
      }
      catch (Exception ex)
      {
        // Any failure while reading parameters, creating outputs or allocating blocks aborts the
        // tool before processing starts.
        messages.AddAbort(ex.Message);
        return;
      }

      //initialize status bar
      IStatusBar appStatusBar = GetAppStatusBar();

      try
      {
        int rowIncrement = analysisHeight - 2 * windowRadius;
        int colIncrement = analysisWidth - 2 * windowRadius;

        // The progress bar total is in rows of analysis work, counted across all column tiles with
        // the repeated overlap rows included, and it is passed to the analyzer through the status
        // bar.
        int totalBlocks = (sourceHeight + ((numRowTiles - 1) * 2 * windowRadius)) * numColumnTiles;
        if (appStatusBar != null)
          appStatusBar.ShowProgressBar("Analyzing landscape fragmentation...", 0, totalBlocks, 1, true);

        int x = 0;
        // The outer loop steps across the column tiles, advancing x by colIncrement. The inner loop
        // steps down the row tiles, advancing y by rowIncrement.
        for (int column = 0; column < numColumnTiles; column++)
        {
          int y = 0;
          for (int row = 0; row < numRowTiles; row++)
          {
            IPixelBlock3 currentBlock;
            // The last outer pass takes the narrow block. Where it meets the last inner pass, it
            // takes the corner block. The numColumns > 0 and numRows > 0 guards keep single-tile
            // sources on the full block.
            if (column == numColumns && numColumns > 0)
            {
              if (row == numRows)
              {
                currentBlock = pixelBlockSEEdge;
              }
              else
              {
                currentBlock = pixelBlockRightEdge;
              }
            }
            else if (row == numRows && numRows > 0)
            {
              currentBlock = pixelBlockBottomEdge;
            }
            else
            {
              currentBlock = pixelBlock;
            }

            // Read each block of data
            Array data = ReadRasterData(input, x, y, currentBlock);

            // Analyze the fragmentation of the landscape
            results = analyzer.Analyze(data, trackcancel, appStatusBar);

            // Write the classfrag layer
            WriteRasterData(frag, x, y, results.Frag, windowRadius);

            // Write the Pf and Pff Layers if desired
            if (pf != null)
            {
              // The Pf and Pff rasters are null when their optional outputs were left empty, and
              // then they are skipped.
              WriteRasterData(pf, x, y, results.Pf, windowRadius);
            }
            if (pff != null)
            {
              WriteRasterData(pff, x, y, results.Pff, windowRadius);
            }

            // The inner step uses rowIncrement, which is derived from analysisHeight.
            y += rowIncrement;
          }
          // The outer step uses colIncrement, which is derived from analysisWidth.
          x += colIncrement;
        }
      }
      catch (Exception ex)
      {
        // A failure in any tile aborts the run. Outputs already partly written are left as they
        // are, and their stats are not refreshed. They are released and the progress bar hidden.
        messages.AddAbort(ex.Message);
        if (appStatusBar != null)
          appStatusBar.HideProgressBar();
        foreach (IRaster output in new IRaster[] { frag, pf, pff })
          if (output != null && Marshal.IsComObject(output)) Marshal.ReleaseComObject(output);
        return;
      }

      // Refresh raster stats 
      if (frag != null)
      {
        // Statistics are computed only after all tiles are written, so the histogram covers the
        // whole raster. The COM reference is then released to free the dataset handle.
        RefreshRasterStats(frag);
        if (Marshal.IsComObject(frag)) Marshal.ReleaseComObject(frag);
      }

      if (pf != null)
      {
        RefreshRasterStats(pf);
        if (Marshal.IsComObject(pf)) Marshal.ReleaseComObject(pf);
      }

      if (pff != null)
      {
        RefreshRasterStats(pff);
        if (Marshal.IsComObject(pff)) Marshal.ReleaseComObject(pff);
      }

      // Outputs are added to the map only when the environment asks for it, and this happens
      // before the cancel check below.
      if (settings.AddOutputsToMap)
      {
        AddOutputsToMap(paramvalues);
      }

      // Cancellation is checked once, after all the work is done. It replaces the first message
      // with a cancel error.
      if (!trackcancel.Continue())
      {
        messages.ReplaceError(0, 2, "User cancel");
        if (appStatusBar != null)
          appStatusBar.HideProgressBar();
        return;
      }

      if (appStatusBar != null)
      {
        appStatusBar.HideProgressBar();
        appStatusBar.set_Message(0, "Writing Output Rasters...");
      }  
    }

    /// <summary>
    /// Find the ArcMap status bar
    /// </summary>
    private IStatusBar GetAppStatusBar()
    {
      // Stays null outside the desktop application, for example when run from a script. Every
      // status-bar use is null-checked for that reason.
      IStatusBar appStatusBar = null;
      // Create a type object representing the application
      Type appObj = System.Type.GetTypeFromProgID("esriFramework.AppRef");
      // if we can create an instance then we are executing within the application framework
      if (appObj != null)
      {
        // AppRef returns the running application singleton, not a new application.
        IApplication app = System.Activator.CreateInstance(appObj) as IApplication;
        if (app != null)
          appStatusBar = app.StatusBar;
      }
      return appStatusBar;
    }

    /// <summary>
    /// Add the Frag, Pf, and Pff output rasters to the display.
    /// </summary>
    private void AddOutputsToMap(IArray paramValues)
    {
      // Adding to the map is skipped when there is no map to add to. Each empty optional output is
      // skipped on its own.
      if (_Utils.CanAddToMap())
      {
        IGPValue outVal = GetGPValue(paramValues, OutputFragParam);
        if (!outVal.IsEmpty()) _Utils.AddToMap(outVal, "Fragmentation Classification", false, MakeFragRenderer());

        outVal = GetGPValue(paramValues, OutputPfParam);
        if (!outVal.IsEmpty()) _Utils.AddToMap(outVal, "Percent Coverage", false, null);

        outVal = GetGPValue(paramValues, OutputPffParam);
        if (!outVal.IsEmpty()) _Utils.AddToMap(outVal, "Percent Connectivity", false, null);
      }
    }
    
    /// <summary>
    /// The first argument becomes the X coordinate of the top-left pixel and the second the Y
    /// coordinate. The block size decides how many cells are read.
    /// </summary>
    private Array ReadRasterData(IRaster raster, int x, int y, IPixelBlock3 pixelBlock)
    {
      IPnt pntTL = new DblPntClass();
      pntTL.SetCoords(x, y);

      raster.Read(pntTL, (IPixelBlock)pixelBlock); 

      // Band 0 only. The input is treated as a single-band raster.
      return (Array) pixelBlock.get_PixelDataByRef(0);
    }

    private void CreateOutputRasters(IArray paramValues, IGeoProcessorSettings settings, IRaster templateRaster, 
      IGPMessages messages, out IRaster fragRaster, out IRaster pfRaster, out IRaster pffRaster)
    {
      fragRaster = null;
      pfRaster = null;
      pffRaster = null;

      try
      {
        // All three are attempted in order. If one throws, those after it stay null, and the
        // exception text is reported as an error.
        fragRaster = CreateRaster(paramValues, OutputFragParam, templateRaster, settings);
        pfRaster = CreateRaster(paramValues, OutputPfParam, templateRaster, settings);
        pffRaster = CreateRaster(paramValues, OutputPffParam, templateRaster, settings);
      } 
      catch (Exception ex)
      {
        AddMessage(messages, ex.Message, esriGPMessageType.esriGPMessageTypeError);
      }

      // Only the classified raster is required. Missing optional outputs are not reported.
      if (fragRaster == null)
        AddMessage(messages, "Unable to create output fragmentation raster.", esriGPMessageType.esriGPMessageTypeError);
    }

    /// <summary>
    /// Creates an output raster.
    /// </summary>
    /// <param name="paramValues">The parameters</param>
    /// <param name="paramIndex">The 0-based index of the output raster parameter in the Parameters collection.</param>
    /// <param name="templateRaster"> The cell size will be the same as this raster.</param>
    /// <param name="settings"> Used to check whether the output should overwrite an existing one.</param>
    /// <returns>The new raster or null.</returns>
    private IRaster CreateRaster(IArray paramValues, int paramIndex, IRaster templateRaster,
      IGeoProcessorSettings settings)
    {
      IRaster outputRaster = null;

      IGPValue outVal = GetGPValue(paramValues, paramIndex);
      // An empty output parameter means the output was not requested, and null is returned.
      if (!outVal.IsEmpty())
      {
        // An existing dataset is deleted only when overwrite is enabled. Otherwise the existence
        // check below throws.
        if (_Utils.Exists(outVal) && settings.OverwriteOutput)
        {
          _Utils.Delete(outVal);
        }
        if (_Utils.Exists(outVal))
          throw (new Exception("Unable to overwrite output."));

        string path = outVal.GetAsText();
        // The folder becomes the workspace and the file name without extension becomes the dataset
        // name. For example, C:\data\out.gdb\frag gives the workspace C:\data\out.gdb and the name
        // frag.
        string rasterWorkspacePath = System.IO.Path.GetDirectoryName(path);
        string rasterDatasetName = System.IO.Path.GetFileNameWithoutExtension(path);

        IRasterProps rProps = (IRasterProps)templateRaster;
        double cellsizeX = rProps.MeanCellSize().X;
        double cellsizeY = rProps.MeanCellSize().Y;
        int columnCount = rProps.Width;
        int rowCount = rProps.Height;
        ISpatialReference spatialReference = rProps.SpatialReference;
        IPoint origin = new PointClass();
        origin.PutCoords(rProps.Extent.XMin, rProps.Extent.YMin);
        int numBands = 1;
        // Signed 8-bit cells are enough for the class codes 0 to 5 and leave -128 free for NoData.
        rstPixelType pixelType = rstPixelType.PT_CHAR;

        // The output copies the template's extent, cell size, dimensions and spatial reference, so
        // tile offsets map one to one onto the input.
        IRasterDataset rasterDataset = CreateRasterDataset(rasterWorkspacePath, rasterDatasetName, rProps.Extent, origin, columnCount, rowCount, cellsizeX, cellsizeY, numBands, pixelType, spatialReference, true);
        outputRaster = rasterDataset.CreateDefaultRaster();

        ((IRasterProps) outputRaster).NoDataValue = -128; //  Smallest value for a signed 8-bit raster
     }

      return outputRaster;
    }

    private void WriteRasterData(IRaster raster, int x, int y, Array data, int windowRadius)
    {
      IPnt size;
      int width;
      int height;

      // A tile after the first skips its first windowRadius columns or rows: their windows reached
      // past the tile, and the tile before it wrote them whole.
      int skipX = x > 0 ? windowRadius : 0;
      int skipY = y > 0 ? windowRadius : 0;

      // The width comes from dimension 0 and the height from dimension 1 of the analyzer's array,
      // matching the layout of pixel block data.
      width = data.GetUpperBound(0) + 1 - skipX;  
      height = data.GetUpperBound(1) + 1 - skipY;
      // Each column's rows lie next to each other, so a column of kept cells is copied at once.
      Array cells = Array.CreateInstance(data.GetType().GetElementType(), width, height);
      for (int col = 0; col < width; col++)
        Array.Copy(data, (col + skipX) * (height + skipY) + skipY, cells, col * height, height);

      size = new DblPntClass();
      size.SetCoords(width, height);

      // A new block sized to the result is used, so narrow edge tiles write only their own cells.
      IPixelBlock3 pixelBlock = (IPixelBlock3) raster.CreatePixelBlock(size);
      pixelBlock.set_PixelData(0, cells);

      // Instead of IRaster3.Write use IRasterEdit.Write if your output is a colormapped raster.
      IRasterEdit rasterEdit = (IRasterEdit)raster;

      // size is reused here as the top-left write position, not as a size.
      size.SetCoords(x + skipX, y + skipY);
      rasterEdit.Write(size, (IPixelBlock)pixelBlock);

    }

    /// <summary>
    /// Creates a raster dataset.
    /// </summary>
    /// <param name="path">Path to the workspace.</param>
    /// <param name="datasetName">Name of the new raster dataset.</param>
    /// <param name="extent">Overall extent of the new raster dataset.</param>
    /// <param name="origin">Lower left corner, must be same coordinate system as extent.</param>
    /// <param name="columnCount">The number of columns.</param>
    /// <param name="rowCount">The number of rows.</param>
    /// <param name="cellSizeX">Cell size in the X direction.</param>
    /// <param name="cellSizeY">Cell size in the Y direction.</param>
    /// <param name="numBands">Number of bands.</param>
    /// <param name="pixelType">The pixel type.</param>
    /// <param name="spatialReference">The coordinate system.</param>
    /// <param name="permanent">init the raster values if true.</param>
    ///  See help topic: "Choosing an appropriate pixel depth for a raster dataset".
    private IRasterDataset CreateRasterDataset(string path, string datasetName, IEnvelope extent,
      IPoint origin,  int columnCount,  int rowCount, double cellSizeX,  double cellSizeY, int numBands, rstPixelType pixelType,
      ISpatialReference spatialReference, bool permanent)
    {
      IRasterDataset outRasterDataset = null;
      // The workspace kind is chosen only from the path's extension. Anything other than .mdb or
      // .gdb is treated as a folder, and the output is written as an Esri GRID.
      esriWorkspaceType workspaceType = GetWorkspaceType(path);

      if(workspaceType == esriWorkspaceType.esriFileSystemWorkspace)
      {
        outRasterDataset = GetRasterWorkspace2(path).CreateRasterDataset(datasetName, "GRID",
          origin, columnCount, rowCount, cellSizeX, cellSizeY,
          numBands, pixelType, spatialReference, permanent);
      }
      else if(workspaceType ==  esriWorkspaceType.esriLocalDatabaseWorkspace)
      {
        IRasterWorkspaceEx pRasWorkspaceEx = (IRasterWorkspaceEx)OpenRasterWorkspace(path);
        
        // cellSize is set but not passed to the geodatabase creation call. The cell size there
        // comes from the extent, width and height set below.
        IPnt cellSize = new PntClass();
        cellSize.X = cellSizeX;
        cellSize.Y = cellSizeY;

        IPnt pnt;

        IRasterStorageDef pRasStorageDef = new RasterStorageDef() as IRasterStorageDef;
        pRasStorageDef.CompressionType = esriRasterCompressionType.esriRasterCompressionNone;
        pRasStorageDef.Origin = origin; 

        IRasterDef rasterDef = new RasterDef() as IRasterDef;
        rasterDef.SpatialReference = spatialReference;

        outRasterDataset = pRasWorkspaceEx.CreateRasterDataset(datasetName, numBands, pixelType, pRasStorageDef, "", rasterDef, null);
       
        IRaster raster;
        IRasterProps pRasterProps;
        IPixelBlock3 pPixelBlock;
        IPnt blockSize;
        IRasterDataset2 pRasterDataset2 = outRasterDataset as IRasterDataset2;

        // The geodatabase dataset starts empty. Setting the extent and dimensions, then writing
        // one block over the whole raster, gives it its size and -128 NoData.
        raster = pRasterDataset2.CreateFullRaster();
        pRasterProps = (IRasterProps)raster;
        pRasterProps.Extent = extent;
        pRasterProps.Width = columnCount;
        pRasterProps.Height = rowCount;
        pRasterProps.NoDataValue = -128;

        blockSize = new PntClass();
        blockSize.SetCoords(columnCount, rowCount);

        // The block spans every column and row, so its memory grows with the full output size.
        pPixelBlock = (IPixelBlock3) raster.CreatePixelBlock(blockSize);
        pnt = new PntClass();
        pnt.SetCoords(0,0);
        IRasterEdit rasterEdit = (IRasterEdit) raster;
        rasterEdit.Write(pnt, (IPixelBlock)pPixelBlock);
      }

      return outRasterDataset;
    }

    private esriWorkspaceType GetWorkspaceType(string path)
    {
      string extension;  
      esriWorkspaceType type = esriWorkspaceType.esriFileSystemWorkspace;
      extension = System.IO.Path.GetExtension(path).ToLower();

      // Comparison is against the lowercased extension, so .GDB and .MDB also match.
      if (extension == ".mdb" || extension == ".gdb")
      {
        type = esriWorkspaceType.esriLocalDatabaseWorkspace;
      }
      return type;
    }

    private IWorkspace OpenRasterWorkspace(string path)
    {
      IWorkspaceName workspaceName;
      string extension;
 
      extension = System.IO.Path.GetExtension(path).ToLower();

      // Open a raster workspace
      workspaceName = new WorkspaceName() as IWorkspaceName; // CoCreate and QI

      workspaceName.PathName = path;
      switch (extension)
      {
        case ".gdb":
          workspaceName.WorkspaceFactoryProgID = "esriDataSourcesGDB.FileGDBWorkspaceFactory";
          break;
        case ".mdb":
          workspaceName.WorkspaceFactoryProgID = "esriDataSourcesGDB.AccessWorkspaceFactory";
          break;
        default:
          workspaceName.WorkspaceFactoryProgID = "esriDataSourcesRaster.RasterWorkspaceFactory";
          break;
      }

      IName name = (ESRI.ArcGIS.esriSystem.IName)workspaceName;

      IWorkspace workspace = (ESRI.ArcGIS.Geodatabase.IWorkspace)name.Open();

      return workspace;
    }


    private IRasterWorkspace2 GetRasterWorkspace2(string path)
    {
      IWorkspaceFactory workspaceFactory = new RasterWorkspaceFactoryClass();
      return workspaceFactory.OpenFromFile(path, 0) as IRasterWorkspace2;
    }

    private FragAnalyzer MakeFragAnalyzer(IArray paramValues, IGPMessages messages)
    {
      // The casts assume that parameter 1 holds a long and parameter 2 a double, as ParameterInfo
      // defines them.
      int windowSize = ((IGPLong)GetGPValue(paramValues, WindowSizeParam)).Value;
      float edgeBias = (float)((IGPDouble)GetGPValue(paramValues, EdgeBiasParam)).Value;
      // The analyzer computes Pf and Pff only for outputs that were requested.
      bool hasPf = !GetGPValue(paramValues, OutputPfParam).IsEmpty();
      bool hasPff = !GetGPValue(paramValues, OutputPffParam).IsEmpty();

      return new FragAnalyzer(windowSize, edgeBias, hasPf, hasPff);
    }

    private IGPValue GetGPValue(IArray paramValues, int index)
    {
      // Values may come wrapped in a model variable. Unpacking gives the concrete value that the
      // casts in callers expect.
      IGPValue gpval = ((IGPParameter)paramValues.get_Element(index)).Value;
      // If this is a variable, then get the actual value from the variable.
      if (gpval is IGPVariable)
        gpval = _Utils.UnpackGPValue(gpval);
      return gpval;
    }

    private IRasterRenderer MakeFragRenderer()
    {
      // Create the renderer.
      RasterUniqueValueRenderer rstUniqueValueRenderer = new RasterUniqueValueRendererClass();

      // For a discrete set of predefined values
      // You need one heading for each column in the Unique Value renderer UI.
      rstUniqueValueRenderer.HeadingCount = 1;
      rstUniqueValueRenderer.set_Heading(0, "Class");

      // Define the first class: set colormap value for this class
      rstUniqueValueRenderer.set_ClassCount(0, 6);
      rstUniqueValueRenderer.AddValue(0, 0, 0);
      rstUniqueValueRenderer.set_Label(0, 0, "Barren");
      rstUniqueValueRenderer.set_Symbol(0, 0, MakeColorSymbol(112, 112, 112));
      // Define the second class: Set the color map Value for this class
      rstUniqueValueRenderer.AddValue(0, 1, 1);
      rstUniqueValueRenderer.set_Label(0, 1, "Core");
      rstUniqueValueRenderer.set_Symbol(0, 1, MakeColorSymbol(0, 102, 0));
      // Define the third class: Set the color map Value for this class
      rstUniqueValueRenderer.AddValue(0, 2, 3);
      rstUniqueValueRenderer.set_Label(0, 2, "Perforated");
      rstUniqueValueRenderer.set_Symbol(0, 2, MakeColorSymbol(255, 255, 0));
      // Define the fourth class: Set the color map Value for this class
      rstUniqueValueRenderer.AddValue(0, 3, 2);
      rstUniqueValueRenderer.set_Label(0, 3, "Edge");
      rstUniqueValueRenderer.set_Symbol(0, 3, MakeColorSymbol(255, 179, 191));
      // Define the fifth class: Set the color map Value for this class
      rstUniqueValueRenderer.AddValue(0, 4, 4);
      rstUniqueValueRenderer.set_Label(0, 4, "Transition");
      rstUniqueValueRenderer.set_Symbol(0, 4, MakeColorSymbol(0, 153, 255));
      // Define the sixth class: Set the color map Value for this class
      rstUniqueValueRenderer.AddValue(0, 5, 5);
      rstUniqueValueRenderer.set_Label(0, 5, "Patch");
      rstUniqueValueRenderer.set_Symbol(0, 5, MakeColorSymbol(160, 30, 240));

      return (IRasterRenderer) rstUniqueValueRenderer;
    }

    private ISymbol MakeColorSymbol(byte r, byte g, byte b)
    {
      ISimpleFillSymbol fillSymbol = new SimpleFillSymbolClass();
      IRgbColor rgb = new RgbColorClass();
      rgb.Red = r;
      rgb.Green = g;
      rgb.Blue = b;
      fillSymbol.Color = rgb;
      return (ISymbol)fillSymbol;
    }

    private void AddMessage(IGPMessages messages, string message, esriGPMessageType type)
    {
      IGPMessage msg = new GPMessageClass();
      msg.Description = message;
      msg.Type = type;
      messages.Add(msg);
      // The callback is optional. When it is present, it is notified so the message appears while
      // the tool is running.
      if (messages.Callback != null)
        messages.Callback.MessageAdded(msg);
    }

    private void RefreshRasterStats(IRaster raster)
    {
      IRasterBandCollection pRasBandCollection = (IRasterBandCollection)raster;
      IRasterBand pRasBand = pRasBandCollection.Item(0);

      // Statistics are computed on band 0 only, which is the single band these outputs are created
      // with.
      pRasBand.ComputeStatsAndHist();
    }

    /// <summary>
    /// The tool's help file.
    /// </summary>
    public string HelpFile
    {
      get { return ""; }
    }

    /// <summary>
    /// Gets a GUID for the dialog associated with this function. (not being used)
    /// </summary>
    public UID DialogCLSID
    {
      get { return null; }
    }

    /// <summary>
    /// Gets the display name of the tool, as it appears in the toolbox.
    /// </summary>
    public string DisplayName
    {
      get { return _ToolName != null ? _ToolName.DisplayName : TOOL_NAME; }
    }

    /// <summary>
    /// Returns an IName for the tool.
    /// </summary>
    public IName FullName
    {
      get { return _ToolName as IName; }
    }

    /// <summary>
    /// For usage in ArcObjects.
    /// </summary>
    /// <param name="pParam">The output parameter.</param>
    /// <returns> The renderer.</returns>
    public object GetRenderer(IGPParameter pParam)
    {
      return null;
    }

    /// <summary>
    /// For usage in ArcObjects.
    /// </summary>
    public int HelpContext
    {
      get { return 0; }
    }

    /// <summary>
    /// Returns a value indicating whether this tool is licensed to execute.
    /// </summary>
    /// <returns>a boolean value: true to indicate that this tool is licensed to executed.</returns>
    public bool IsLicensed()
    {
      return true;
    }

    /// <summary>
    /// Gets the name of the tool's XML properties file, if one exists.
    /// </summary>
    public string MetadataFile
    {
      get { return "ClassifyFrag.xml"; }
    }

    /// <summary>
    /// Gets the name of the tool.
    /// </summary>
    public string Name
    {
      get { return TOOL_NAME; }
    }

    /// <summary>
    /// Gets an array of IGPParameters, the set of parameters for the tool interface.
    /// </summary>
    public IArray ParameterInfo
    {
      get
      {
        ArrayClass parameters = new ArrayClass();
        // Parameter order here must match the index constants above. Execute reads values by those
        // positions.
        IGPParameterEdit3 pInRasterParameter = new GPParameterClass();
        pInRasterParameter.DataType = new GPRasterLayerTypeClass();
        pInRasterParameter.Value = new GPRasterLayerClass();
        pInRasterParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
        pInRasterParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
        pInRasterParameter.Name = "in_raster";
        pInRasterParameter.DisplayName = "Reclassified Input Landcover Raster";
        pInRasterParameter.Enabled = true;
        parameters.Add(pInRasterParameter);        

        IGPParameterEdit3 pWindowSizeParameter = new GPParameterClass();
        pWindowSizeParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
        pWindowSizeParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
        pWindowSizeParameter.Name = "in_winsize";
        pWindowSizeParameter.DisplayName = "Analysis Window Size";
        pWindowSizeParameter.Enabled = true;
        pWindowSizeParameter.DataType = new GPLongTypeClass();
        IGPLong pWindowSizeValue = new GPLongClass();
        pWindowSizeValue.Value = 5;
        pWindowSizeParameter.Value = (IGPValue) pWindowSizeValue;

        IGPNumericDomain pWindowSizeDomain = new GPNumericDomainClass();
        pWindowSizeDomain.AllowEmpty = false;
        // The window size must be from 3 to 511 inclusive, so windowRadius is from 1 to 255 and
        // stays well below the 1000-cell tile size.
        pWindowSizeDomain.LowLimit = 3;
        pWindowSizeDomain.LowLimitInclusive = true;
        pWindowSizeDomain.SetHighLimit(true, 511);

        pWindowSizeParameter.Domain = (IGPDomain)pWindowSizeDomain;

        parameters.Add(pWindowSizeParameter);

        IGPParameterEdit3 pEdgeBiasParameter = new GPParameterClass();
        pEdgeBiasParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
        pEdgeBiasParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
        pEdgeBiasParameter.Name = "in_edgebias";
        pEdgeBiasParameter.DisplayName = "Class 'Edge' Bias Value";
        pEdgeBiasParameter.Enabled = true;
        pEdgeBiasParameter.DataType = new GPDoubleTypeClass();
        IGPDouble pEdgeBiasValue = new GPDoubleClass();
        pEdgeBiasValue.Value = 0;
        pEdgeBiasParameter.Value = pEdgeBiasValue as IGPValue;

        IGPNumericDomain pEdgeBiasDomain = new GPNumericDomainClass();
        pEdgeBiasDomain.AllowEmpty = false;
        // The edge bias must be from -0.2 to 0.2 inclusive, and its default is 0.
        pEdgeBiasDomain.LowLimit = -0.2;
        pEdgeBiasDomain.LowLimitInclusive = true;
        pEdgeBiasDomain.SetHighLimit(true, 0.2);

        pEdgeBiasParameter.Domain = (IGPDomain)pEdgeBiasDomain;

        parameters.Add(pEdgeBiasParameter);

        IGPParameterEdit3 pOutputClassFragParameter = new GPParameterClass();
        pOutputClassFragParameter.DataType = new GPRasterLayerTypeClass();
        pOutputClassFragParameter.Value = new GPRasterLayerClass();
        pOutputClassFragParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
        pOutputClassFragParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
        pOutputClassFragParameter.Name = "out_classfrag";
        pOutputClassFragParameter.DisplayName = "Output Classified Fragmentation Raster";
        pOutputClassFragParameter.Enabled = true;  
        parameters.Add(pOutputClassFragParameter);

        IGPParameterEdit3 pOutputPFParameter = new GPParameterClass();
        pOutputPFParameter.DataType = new GPRasterLayerTypeClass();
        pOutputPFParameter.Value = new GPRasterLayerClass();
        // Optional outputs. Leaving them empty skips both their computation and their files.
        pOutputPFParameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
        pOutputPFParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
        pOutputPFParameter.Name = "out_percentcover";
        pOutputPFParameter.DisplayName = "Output Percent Coverage Raster";
        pOutputPFParameter.Enabled = true; 
        parameters.Add(pOutputPFParameter);

        IGPParameterEdit3 pOutputPFFParameter = new GPParameterClass();
        pOutputPFFParameter.DataType = new GPRasterLayerTypeClass();
        pOutputPFFParameter.Value = new GPRasterLayerClass();
        pOutputPFFParameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
        pOutputPFFParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
        pOutputPFFParameter.Name = "out_percentpairscover";
        pOutputPFFParameter.DisplayName = "Output Percent Connectivty Raster";
        pOutputPFFParameter.Enabled = true; 
        parameters.Add(pOutputPFFParameter);

        return parameters;
      }  
    }

    /// <summary>
    /// For use in ArcObjects.
    /// </summary>
    /// <param name="paramvalues">An array of parameter values.</param>
    /// <param name="updateValues">A boolean flag indicating whether to update values.</param>
    /// <param name="envMgr">An envrionment manager.</param>
    /// <returns>A message object.</returns>
    public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
    {
      GPUtilities pUtils = new GPUtilities();
      // The same value is passed for both update arguments, and the parameter definitions are
      // rebuilt on each call.
      return pUtils.InternalValidate(this.ParameterInfo, paramvalues, updateValues, updateValues, envMgr);
    }
    #endregion
  }
}
