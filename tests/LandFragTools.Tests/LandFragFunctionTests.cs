/*
 * Runs the ClassifyFrag tool end to end as the host would: each test writes an ASCII grid into its
 * own temporary folder, gets the tool from the factory, sets the parameter values as text, and
 * validates or executes it. It then reads the output grids back and compares them with the
 * hand-worked classes in FragAnalyzerTests, or with a direct FragAnalyzer run. The static
 * Map.Layers list and the shared _environment are the only state outside the output files. A test
 * that sets OverwriteOutput changes only its own instance, because xUnit builds a new instance for
 * each test.
 */
using System;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using Xunit;

namespace LandFragTools.Tests
{
    public class LandFragFunctionTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh folder, and
        /// Dispose deletes it with everything in it.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("landfrag").FullName;
        /// <summary>
        /// OverwriteOutput starts false, so an output file that already exists fails validation
        /// until a test switches it on.
        /// </summary>
        private readonly GPEnvironmentManagerClass _environment = new GPEnvironmentManagerClass();

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Writes rows from the top as an ASCII grid, -1 standing for NoData.
        /// </summary>
        private string WriteInput(int[][] rows)
        {
            // Every call writes to the same name, so a second input in one test would replace the
            // first.
            string path = Path.Combine(_folder, "landcover.asc");
            // The header has six lines, which is why ReadGrid skips six. A negative cell becomes
            // -9999, the declared NODATA_value, so the row { 0, -1 } is written as "0 -9999".
            File.WriteAllLines(path, new[]
            {
                "ncols " + rows[0].Length, "nrows " + rows.Length,
                "xllcenter 15", "yllcenter 15", "cellsize 30", "NODATA_value -9999"
            }.Concat(rows.Select(row => string.Join(" ", row.Select(v => v < 0 ? -9999 : v)))));
            return path;
        }

        private static int[][] ReadGrid(string path)
        {
            // Rows come back from the top as [row][column], the reverse of FragAnalyzer's [column,
            // row]. int.Parse throws if an output holds anything but single-space-separated
            // integers.
            return File.ReadAllLines(path).Skip(6).Select(line => line.Split(' ').Select(int.Parse).ToArray()).ToArray();
        }

        /// <summary>
        /// The tool as the host gets it from the factory, with its parameters set to the values.
        /// </summary>
        private static IGPFunction Tool(out IArray parameters, params string[] values)
        {
            IGPFunction tool = new LandFragToolsFactory().GetFunction("ClassifyFrag");
            // The parameter order is input raster, window size, edge bias, Frag output, Pf output
            // and Pff output, as the calls to Execute show. Parameters past the values given stay
            // empty.
            parameters = tool.ParameterInfo;
            for (int index = 0; index < values.Length; index++)
                ((IGPParameter)parameters.get_Element(index)).Value.SetAsText(values[index]);
            return tool;
        }

        private void Execute(params string[] values)
        {
            // Execute is called without Validate first, so the tool has to check its own inputs.
            Tool(out IArray parameters, values).Execute(parameters, new CancelTrackerClass(), _environment, new GPMessagesClass());
        }

        [Fact]
        public void ClassifiesIntoAFolderWithAllThreeOutputs()
        {
            // Map.Layers is static and every run adds to it, so it is cleared here so that only
            // this run's layers are compared below.
            Map.Layers.Clear();
            string frag = Path.Combine(_folder, "frag");
            string pf = Path.Combine(_folder, "pf");
            string pff = Path.Combine(_folder, "pff");

            Execute(WriteInput(FragAnalyzerTests.Landscape), "3", "0", frag, pf, pff);

            Assert.Equal(FragAnalyzerTests.LandscapeClasses, ReadGrid(frag));
            int[][] pfGrid = ReadGrid(pf);
            int[][] pffGrid = ReadGrid(pff);
            // The pairs are [row][column]: column 3 of rows 0 and 1, the lone cell at column 5 of
            // row 2, and the NoData cell at column 5 of row 4, which reads -128.
            Assert.Equal(new[] { 67, 67, 17, -128 }, new[] { pfGrid[0][3], pfGrid[1][3], pfGrid[2][5], pfGrid[4][5] });
            Assert.Equal(new[] { 67, 70, 0, -128 }, new[] { pffGrid[0][3], pffGrid[1][3], pffGrid[2][5], pffGrid[4][5] });
            Assert.True(File.Exists(frag + ".stats"));
            // The layers arrive in the order frag, pf, pff, because AddOutputsToMap defaults to
            // true in the environment.
            Assert.Equal(new[] { frag, pf, pff }, Map.Layers.Select(layer => layer.Path));
            var legend = (RasterUniqueValueRenderer)Map.Layers[0].Renderer;
            // Single fails unless exactly one class in the renderer has the value 2.
            int edge = Enumerable.Range(0, legend.get_ClassCount(0)).Single(index => Equals(legend.get_Value(0, index), 2));
            Assert.Equal("Edge", legend.get_Label(0, edge));
        }

        [Fact]
        public void ClassifiesIntoAGeodatabase()
        {
            // The .gdb is a plain folder here, and the output is a file inside it.
            string frag = Path.Combine(Directory.CreateDirectory(Path.Combine(_folder, "out.gdb")).FullName, "frag");

            Execute(WriteInput(FragAnalyzerTests.Landscape), "3", "0", frag);

            Assert.Equal(FragAnalyzerTests.LandscapeClasses, ReadGrid(frag));
        }

        [Fact]
        public void WritesOnlyTheFragOutputWhenPercentagesAreLeftEmpty()
        {
            string output = Directory.CreateDirectory(Path.Combine(_folder, "out")).FullName;

            Execute(WriteInput(FragAnalyzerTests.Landscape), "3", "0", Path.Combine(output, "frag"));

            // Order sorts the names. Only the Frag raster and its statistics exist, so no Pf or
            // Pff file was written.
            Assert.Equal(new[] { "frag", "frag.stats" }, Directory.GetFiles(output).Select(Path.GetFileName).Order());
        }

        [Theory]
        [InlineData("2", "0")]
        [InlineData("3", "0.3")]
        public void RejectsAWindowSizeOrEdgeBiasOutOfRange(string windowSize, string edgeBias)
        {
            string frag = Path.Combine(_folder, "frag");
            IGPFunction tool = Tool(out IArray parameters, WriteInput(FragAnalyzerTests.Landscape), windowSize, edgeBias, frag);

            Assert.Equal(esriGPMessageSeverity.esriGPMessageSeverityError, tool.Validate(parameters, true, _environment).MaxSeverity);
            var messages = new GPMessagesClass();
            // Execute reports the error as well and writes no output, so the check does not depend
            // on Validate having run.
            tool.Execute(parameters, new CancelTrackerClass(), _environment, messages);
            Assert.Equal(esriGPMessageSeverity.esriGPMessageSeverityError, messages.MaxSeverity);
            Assert.False(File.Exists(frag));
        }

        [Fact]
        public void ReplacesAnExistingOutputOnlyWhenOverwriteIsOn()
        {
            string frag = Path.Combine(_folder, "frag");
            File.WriteAllText(frag, "an earlier output");
            IGPFunction tool = Tool(out IArray parameters, WriteInput(FragAnalyzerTests.Landscape), "3", "0", frag);

            Assert.Equal(esriGPMessageSeverity.esriGPMessageSeverityError, tool.Validate(parameters, true, _environment).MaxSeverity);
            // The same tool and parameters, which failed validation above, now replace the earlier
            // file.
            _environment.OverwriteOutput = true;
            tool.Execute(parameters, new CancelTrackerClass(), _environment, new GPMessagesClass());
            Assert.Equal(FragAnalyzerTests.LandscapeClasses, ReadGrid(frag));
        }

        [Fact]
        public void ClassifiesEveryColumnOfARasterWiderThanOneTile()
        {
            // 1003 covered columns in 3 rows, with NoData in the last tile: every other cell is
            // interior, and a cell no tile writes would stay 0.
            int[][] rows = Enumerable.Range(0, 3).Select(_ => Enumerable.Repeat(1, 1003).ToArray()).ToArray();
            rows[1][1001] = -1;
            string frag = Path.Combine(_folder, "frag");

            Execute(WriteInput(rows), "3", "0", frag);

            // Only the NoData cell is expected as -128. Its neighbours still come out as 1, as in
            // a fully covered window.
            Assert.Equal(rows.Select(row => row.Select(v => v < 0 ? -128 : 1)), ReadGrid(frag));
        }

        [Fact]
        public void ClassifiesCellsAtTileSeamsAsInOneBlock()
        {
            // 1003 by 1003 cells make four tiles. Every cell, seams included, gets the class that
            // analysing the whole grid at once gives it.
            var random = new Random(7);
            int[][] rows = Enumerable.Range(0, 1003).Select(_ => Enumerable.Range(0, 1003).Select(_ => random.Next(5) < 3 ? 1 : 0).ToArray()).ToArray();
            string frag = Path.Combine(_folder, "frag");

            Execute(WriteInput(rows), "5", "0", frag);

            // This is the reference result: a single FragAnalyzer call over the whole grid. whole
            // is [column, row], so it is read row by row to match ReadGrid.
            sbyte[,] whole = new FragAnalyzer(5, 0f, false, false).Analyze(FragAnalyzerTests.Grid(rows, v => v), new CancelTrackerClass(), null).Frag;
            Assert.Equal(Enumerable.Range(0, 1003).Select(row => Enumerable.Range(0, 1003).Select(column => (int)whole[column, row])), ReadGrid(frag));
        }
    }
}
