using System;
using ESRI.ArcGIS.esriSystem;
using Xunit;

namespace LandFragTools.Tests
{
    public class FragAnalyzerTests
    {
        // Rows from the top: 1 covered, 0 not covered, -1 NoData.
        internal static readonly int[][] Landscape =
        {
            new[] { 1, 1, 1, 1, 0, 0 },
            new[] { 1, 1, 1, 1, 0, 0 },
            new[] { 1, 1, 1, 1, 0, 1 },
            new[] { 0, 0, 0, 1, 0, 0 },
            new[] { 0, 0, 0, 0, 0, -1 },
        };

        // The classes of Landscape for a window of 3 and no edge bias, worked out by hand.
        internal static readonly int[][] LandscapeClasses =
        {
            new[] { 1, 1, 1, 2, 0, 0 },
            new[] { 1, 1, 1, 3, 0, 0 },
            new[] { 2, 3, 2, 4, 0, 5 },
            new[] { 0, 0, 0, 5, 0, 0 },
            new[] { 0, 0, 0, 0, 0, -128 },
        };

        /// <summary>
        /// Turns rows from the top into an array indexed [column, row].
        /// </summary>
        internal static T[,] Grid<T>(int[][] rows, Func<int, T> cell)
        {
            var grid = new T[rows[0].Length, rows.Length];
            for (int row = 0; row < rows.Length; row++)
                for (int column = 0; column < rows[0].Length; column++)
                    grid[column, row] = cell(rows[row][column]);
            return grid;
        }

        private static FragAnalysisResults Analyze(Array data, float edgeBias, bool outputs)
        {
            return new FragAnalyzer(3, edgeBias, outputs, outputs).Analyze(data, new CancelTrackerClass(), null);
        }

        [Fact]
        public void ClassifiesEachCellFromItsWindow()
        {
            FragAnalysisResults results = Analyze(Grid(Landscape, v => v), 0f, true);

            Assert.Equal(Grid(LandscapeClasses, v => (sbyte)v), results.Frag);
            // Column 3, row 0: 4 of 6 cells covered, 4 of 6 pairs both covered: Pf equals Pff, edge.
            Assert.Equal(67, results.Pf[3, 0]);
            Assert.Equal(67, results.Pff[3, 0]);
            // Column 3, row 1: 6 of 9 cells, 7 of 10 pairs: Pff above Pf, perforated.
            Assert.Equal(67, results.Pf[3, 1]);
            Assert.Equal(70, results.Pff[3, 1]);
            // The lone cell at column 5, row 2: 1 of 6 cells, no pair both covered.
            Assert.Equal(17, results.Pf[5, 2]);
            Assert.Equal(0, results.Pff[5, 2]);
            Assert.Equal(-128, results.Pf[5, 4]);
            Assert.Equal(-128, results.Pff[5, 4]);
        }

        [Fact]
        public void EdgeBiasTurnsEdgeCellsPerforated()
        {
            // Column 2, row 2 has Pf 77.8 and Pff 72.7: edge without bias, perforated with 0.1.
            Assert.Equal(2, Analyze(Grid(Landscape, v => v), 0f, false).Frag[2, 2]);
            Assert.Equal(3, Analyze(Grid(Landscape, v => v), 0.1f, false).Frag[2, 2]);
        }

        // Three columns in one row: NoData, not covered, covered.
        public static TheoryData<Array> NoDataByType => new TheoryData<Array>
        {
            new sbyte[,] { { -1 }, { 0 }, { 7 } },
            new short[,] { { -1 }, { 0 }, { 7 } },
            new int[,] { { -1 }, { 0 }, { 7 } },
            new float[,] { { float.NaN }, { 0f }, { 7f } },
            new double[,] { { -0.5 }, { 0.0 }, { 7.0 } },
            new byte[,] { { 255 }, { 0 }, { 7 } },
            new ushort[,] { { 65535 }, { 0 }, { 7 } },
            new uint[,] { { uint.MaxValue }, { 0u }, { 7u } },
        };

        [Theory]
        [MemberData(nameof(NoDataByType))]
        public void ReadsNoDataByInputType(Array data)
        {
            // The covered cell sees one covered and one uncovered cell: Pf 50, transitional.
            Assert.Equal(new sbyte[,] { { -128 }, { 0 }, { 4 } }, Analyze(data, 0f, true).Frag);
        }

        [Fact]
        public void RejectsAnUnrecognisedType()
        {
            Assert.Throws<Exception>(() => Analyze(new long[,] { { 1 } }, 0f, true));
        }

        [Fact]
        public void LeavesOutUnrequestedPercentages()
        {
            FragAnalysisResults results = Analyze(Grid(Landscape, v => v), 0f, false);

            Assert.False(results.HasPf);
            Assert.False(results.HasPff);
            Assert.Equal(Grid(LandscapeClasses, v => (sbyte)v), results.Frag);
        }

        [Fact]
        public void ReturnsNullWhenCancelled()
        {
            var cancelTracker = new CancelTrackerClass();
            cancelTracker.Cancel();

            Assert.Null(new FragAnalyzer(3, 0f, true, true).Analyze(Grid(Landscape, v => v), cancelTracker, null));
        }
    }
}
