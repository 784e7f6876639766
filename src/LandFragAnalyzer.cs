/*
 * Converts a two-dimensional raster, indexed [column, row], into a grid of three-state coverage
 * values. It then slides a square window over that grid to compute, for each pixel, the percentage
 * of covered cells (Pf), the percentage of covered adjacent pairs (Pff) and a class code derived
 * from the two. FragAnalyzer.Analyze drives the work: InitArrays converts the input and allocates
 * the output grids, then a row-major scan fills the shared AnalysisWindow for each pixel that
 * needs a result and reads the class, Pf or Pff from it. The window caches each measure until the
 * next Fill, and when it moves right along the same row it reuses the columns it already holds.
 * Results come back as sbyte grids in a FragAnalysisResults, or as null if the cancel tracker
 * stops the run.
 */
using System;
using ESRI.ArcGIS.esriSystem;

namespace LandFragTools
{
    /// <summary>
    /// Bundles the class, Pf and Pff grids from one Analyze run. The properties hand back the
    /// stored arrays themselves, so any change a caller makes is also seen through this object.
    /// </summary>
    public class FragAnalysisResults
    {
        /// <summary>
        /// Per-pixel grids indexed [column, row]; -128 marks NoData pixels.
        /// </summary>
        private sbyte[,] _frag;
        private sbyte[,] _pf;
        private sbyte[,] _pff;

        // Constructor
        public FragAnalysisResults(sbyte[,] frag, sbyte[,] pf, sbyte[,] pff)
        {
            _frag = frag;
            _pf = pf;
            _pff = pff;
        }

        // Properties
        public bool HasPf
        {
            // A Pf grid that was not requested in Analyze is a 1×1 placeholder whose upper bound
            // in dimension 0 is 0, so this reads false; a requested grid with more than one column
            // reads true.
            get { return _pf.GetUpperBound(0) > 0; }
        }

        public bool HasPff
        {
            // Same test as HasPf, applied to the Pff grid or its 1×1 placeholder.
            get { return _pff.GetUpperBound(0) > 0; }
        }

        public sbyte[,] Frag
        {
            get { return _frag; }
        }

        public sbyte[,] Pf
        {
            get { return _pf; }
        }

        public sbyte[,] Pff
        {
            get { return _pff; }
        }
    }

    public class FragAnalyzer
    {
        /// <summary>
        /// Holds a square copy of the coverage grid centred on one pixel and computes Pf, Pff and
        /// the class for it only when asked. Fill must run before any Get method. Each Get result
        /// is cached until the next Fill, and EvalClass reads Pf and Pff through the getters, so it
        /// fills those caches as a side effect.
        /// </summary>
        private class AnalysisWindow
        {
            private int _windowSize;
            /// <summary>
            /// Indexed [column, row] like the coverage grid; cells that fall off the raster hold
            /// NoData.
            /// </summary>
            private CoverageValue[,] _windowData;
            /// <summary>
            /// Centre of the last Fill. Starting at -1 means the first Fill can never take the
            /// column-shift path.
            /// </summary>
            private int _oldRow;
            private int _oldCol;
            /// <summary>
            /// Each cached result has a validity flag that Fill clears and the matching Get method
            /// sets.
            /// </summary>
            private int _class;
            private bool _validClass;
            private double _pf;
            private bool _validPf;
            private double _pff;
            private bool _validPff;

            // Constructor
            public AnalysisWindow(int windowSize)
            {
                _windowSize = windowSize;
                _windowData = new CoverageValue[_windowSize, _windowSize];
                _oldRow = -1;
                _oldCol = -1;
            }

            // Selectors
            public int GetClass(float edgeBias)
            {
                // edgeBias is not part of the cache key: a second call with a different bias
                // before the next Fill returns the class computed with the first bias.
                if (!_validClass)
                {
                    _class = EvalClass(edgeBias);
                    _validClass = true;
                }
                return _class;
            }

            public double GetPf()
            {
                if (!_validPf)
                {
                    _pf = EvalPf();
                    _validPf = true;

                    // Save compute time by piggybacking off a straightforward 
                    // PF eval to also get the PFF results if we have no pixels 
                    // inside the coverage area.
                    if (!_validPff)
                    {
                        // A Pf of 0 or 100 is copied into the Pff cache instead of running
                        // EvalPff. So whichever of GetPf and GetPff runs first after a Fill
                        // decides which measure is evaluated directly.
                        if (_pf >= 100 || _pf <= 0)
                        {
                            _pff = _pf;
                            _validPff = true;
                        }
                    }
                }
                return _pf;
            }

            public double GetPff()
            {
                if (!_validPff)
                {
                    _pff = EvalPff();
                    _validPff = true;

                    // Save compute time by piggybacking off a straightforward 
                    // PFF eval to also get the PF results if we have no pixels 
                    // inside the coverage area.
                    if (!_validPf)
                    {
                        // Mirror of the check in GetPf, taken only when Pf has not been cached
                        // since the last Fill.
                        if (_pff >= 100 || _pff <= 0)
                        {
                            _pf = _pff;
                            _validPf = true;
                        }
                    }
                }
                return _pff;
            }

            // Modifiers
            public void Fill(CoverageValue[,] inputData, int inputCenterCol, int inputCenterRow)
            {
                // Dimension 0 of inputData is columns and dimension 1 is rows, matching how
                // InitArrays allocates _coverage.
                int colUpperBound = inputData.GetUpperBound(0);
                int rowUpperBound = inputData.GetUpperBound(1);

                // (size − 1) / 2 is the offset from the centre to the edge. For a window of 5
                // centred on column 10, dataColLeft is 8 and the window spans columns 8 to 12. For
                // an even size such as 4 the offset is 1, so the window runs from one cell before
                // the centre to two cells after it.
                int dataRowTop = inputCenterRow - (_windowSize - 1) / 2;
                int dataColLeft = inputCenterCol - (_windowSize - 1) / 2;
                int dataRow;
                int dataCol;

                int windowRow;
                int windowCol;

                int startCol = 0;

                // Cells are reused only when the new centre is on the same row as the last one and
                // less than a full window width to its right. Analyze moves left to right along
                // each row, so deltaCol is at least 1 there, and any pixels it skips (such as
                // NoData ones) only widen the gap.
                int deltaCol = inputCenterCol - _oldCol;
                if (inputCenterRow == _oldRow && deltaCol < _windowSize)
                {
                    // We can save some re-work by shifting the columns we've 
                    // filled with data left in smaller increments. First we 
                    // shift the columns leftward into place in the window:
                    startCol = _windowSize - deltaCol;
                    // Example: size 5 and deltaCol 1 give startCol 4. Window columns 1–4 move to
                    // 0–3, and only column 4 is then read from the grid. With deltaCol 0 every
                    // column is copied onto itself and none is refilled.
                    for (windowCol = 0; windowCol < startCol; windowCol++)
                    {
                        for (windowRow = 0; windowRow < _windowSize; windowRow++)
                        {
                            _windowData[windowCol, windowRow] = _windowData[windowCol + deltaCol, windowRow];
                        }
                    }
                    // Now we position the data at the oldCenterCol + deltaCol 
                    // column. In this case that column is always the old right 
                    // edge (dataColLeft + _windowSize) of the window.
                }

                // Fill the remaining columns normally. We always start at the 
                // left edge (dataColLeft) of the window.
                for (windowCol = startCol; windowCol < _windowSize; windowCol++)
                {
                    // Cells whose column or row lies outside the grid become NoData, so windows at
                    // the raster edge treat the missing area like NoData input.
                    dataCol = dataColLeft + windowCol;

                    // Optimize column bounds checking:
                    // In the greater scheme of things, the comparison of booleans 
                    // below is by far faster than checking each row sample's data 
                    // for being inside the bounds of inputData as well.
                    bool invalidColumn = (dataCol < 0) || (dataCol > colUpperBound);

                    for (windowRow = 0; windowRow < _windowSize; windowRow++)
                    {
                        dataRow = dataRowTop + windowRow;

                        // Optimize further: use comparison of booleans to determine 
                        // if the row is bounds as well.
                        if (((dataRow < 0) || (dataRow > rowUpperBound)) | invalidColumn)
                        {
                            _windowData[windowCol, windowRow] = CoverageValue.NoData;
                        }
                        else
                        {
                            _windowData[windowCol, windowRow] = inputData[dataCol, dataRow];
                        }
                    }
                }
                // Recording the centre lets the next call decide whether the shift path applies.
                _oldCol = inputCenterCol;
                _oldRow = inputCenterRow;

                //===== Now we invalidate our cached results =====
                _validPf = false;
                _validPff = false;
                _validClass = false;
            }

            // Evaluation routines
            private double EvalPf()
            {
                // Pf is the percentage of counted cells that are Covered. A cell whose underlying
                // value is zero counts toward the total only. A nonzero cell counts toward both
                // totals if it is Covered and is ignored otherwise. Example: 25 cells with 15
                // Covered, 5 zero and 5 of another nonzero value give 100 · 15 / 20 = 75.
                CoverageValue datum;
                int countAll = 0;
                int countCov = 0;
                for (int r = 0; r < _windowSize; r++)
                {
                    for (int c = 0; c < _windowSize; c++)
                    {
                        datum = _windowData[c, r];
                        if ((sbyte)datum != 0)
                        {
                            if (datum == CoverageValue.Covered)
                            {
                                countAll++;
                                countCov++;
                            }
                        }
                        else
                        {
                            countAll++;
                        }
                    }
                }

                // A window with no counted cells returns 0, which EvalClass treats as class 0.
                if (countAll == 0)
                {
                    return 0;
                }
                return 100.0 * countCov / countAll;
            }

            private double EvalPff()
            {
                // Pff is the percentage of pairs that contribute to coveredCount in which both
                // cells are Covered. Each cell is paired with its right and lower neighbour, so
                // every horizontal and vertical pair is seen once: 2 · n · (n − 1) pairs, which is
                // 40 for n = 5. Example: 12 contributing pairs, 9 of them both Covered, give 75.
                CoverageValue pixel0, pixel1;
                int coveredCount = 0;
                int coveredPairCount = 0;


                for (int r = 0; r < _windowSize; r++)
                {
                    for (int c = 0; c < _windowSize; c++)
                    {
                        pixel0 = _windowData[c, r];

                        // See if there's a comparison needed
                        if (c + 1 < _windowSize)
                        {
                            pixel1 = _windowData[c + 1, r];
                            PffPairEval(pixel0, pixel1, ref coveredCount, ref coveredPairCount);
                        }

                        if (r + 1 < _windowSize)
                        {
                            pixel1 = _windowData[c, r + 1];
                            PffPairEval(pixel0, pixel1, ref coveredCount, ref coveredPairCount);
                        }
                    }
                }

                // No pair touched a Covered cell, so 0 is returned rather than dividing by zero.
                if (coveredCount == 0)
                {
                    return 0;
                }
                return 100.0 * coveredPairCount / coveredCount;
            }

            /// <summary>
            /// Adds to coveredCount when one cell is Covered and the other is Covered or has
            /// underlying value zero. Adds to coveredPairCount only when both cells are Covered. A
            /// pair in which either cell holds a nonzero value other than Covered adds nothing, and
            /// swapping the two arguments never changes the outcome.
            /// </summary>
            private void PffPairEval(CoverageValue val1, CoverageValue val2, ref int coveredCount, ref int coveredPairCount)
            {
                if ((sbyte)val1 != 0)
                {
                    // Pixel 0 is in
                    if (val1 == CoverageValue.Covered)
                    {
                        // Pixel 1 is also in
                        if ((sbyte)val2 != 0)
                        {
                            if (val2 == CoverageValue.Covered)
                            {
                                coveredCount++;
                                coveredPairCount++;
                            }
                        }
                        else
                        {
                            // Pixel 1 is NoData, call that a pair to prevent 
                            // coverage edges from getting really high Pff values.
                            coveredCount++;
                        }
                    }
                }
                else
                {
                    // Pixel 0 is null, still gives a pair if Pixel 1 is covered
                    if (val2 == CoverageValue.Covered)
                    {
                        coveredCount++;
                    }
                }
            }

            /// <summary>
            /// Maps Pf to a code: ≤0 gives 0, ≤40 gives 5, ≤60 gives 4 and ≥100 gives 1. Only for
            /// Pf strictly between 60 and 100 is Pff computed, giving 2 when Pf − Pff ≥ 100 ·
            /// edgeBias and 3 otherwise. Example with Pf 80 and Pff 70: edgeBias 0.05 gives 80 − 75
            /// = 5, so 2; edgeBias 0.2 gives 80 − 90 &lt; 0, so 3.
            /// </summary>
            private int EvalClass(float edgeBias)
            {
                int c;

                // Reading through GetPf fills its cache, so the later GetPf call in Analyze for
                // the same pixel does no extra work.
                double pF = GetPf();

                if (pF <= 0)
                {
                    c = 0; // Outside
                }
                else if (pF <= 40)
                {
                    c = 5; // Rare
                }
                else if (pF <= 60)
                {
                    c = 4; // Transitional
                }
                else if (pF >= 100)
                {
                    c = 1; // Interior
                }
                else
                {
                    double pFF = GetPff();
                    if (pF - (pFF + 100 * edgeBias) >= 0)
                    {
                        c = 2; // Edge
                    }
                    else
                    {
                        c = 3; // Perforated
                    }
                }
                return c;
            }
        }

        //======================================================================
        private CoverageValue[,] _coverage;     // Coverage type of each pixel
        /// <summary>
        /// InitArrays assigns new arrays to _class, _pf and _pff on every call, so results returned
        /// by an earlier Analyze keep their own arrays.
        /// </summary>
        private sbyte[,] _class;                // FRAG results pixels
        private sbyte[,] _pf;                   // Pf results pixels 
        private sbyte[,] _pff;                  // Pff results pixels 
        /// <summary>
        /// Grid sizes (upper bound + 1) of the current input, set by InitArrays.
        /// </summary>
        private int _rows;
        private int _cols;
        private int _windowSize;
        private float _edgeBias;
        private bool _outputPf;
        private bool _outputPff;

        // Constructor
        public FragAnalyzer(int windowSize, float edgeBias,
            bool outputPf, bool outputPff)
        {
            // windowSize is passed unchanged to AnalysisWindow. edgeBias is multiplied by 100 in
            // the class test, so a bias of 0.1 moves the boundary between codes 2 and 3 by 10
            // percentage points.
            _windowSize = windowSize;
            _edgeBias = edgeBias;
            _outputPf = outputPf;
            _outputPff = outputPff;
        }

        // Properties
        public int WindowSize
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _windowSize; }
        }

        // Analysis
        private void InitArrays(System.Array inputData)
        {
            // Sizes every output grid from the input's bounds and converts each input cell to a
            // CoverageValue. The conversion rule is chosen once from the type of element [0, 0],
            // so the input must not be empty and every cell must be convertible to that type.
            int rows, cols;

            cols = inputData.GetUpperBound(0);
            rows = inputData.GetUpperBound(1);

            _rows = rows + 1;
            _cols = cols + 1;

            _coverage = new CoverageValue[_cols, _rows];
            _class = new sbyte[_cols, _rows];

            // An output that was not requested gets a 1×1 placeholder, which HasPf and HasPff read
            // as absent.
            if (_outputPf)
            {
                _pf = new sbyte[_cols, _rows];
            }
            else
            {
                _pf = new sbyte[1, 1];
            }

            if (_outputPff)
            {
                _pff = new sbyte[_cols, _rows];
            }
            else
            {
                _pff = new sbyte[1, 1];
            }

            int col;
            int row;
            int result;
            // Signed types map negative values to NoData, zero to NotCovered and positive values
            // to Covered. Unsigned types have no negatives, so their maximum value marks NoData
            // and any other nonzero value is Covered. Example: byte 255 gives NoData, 0 gives
            // NotCovered and 7 gives Covered; short −1 gives NoData.
            TypeCode rasterType = Convert.GetTypeCode(inputData.GetValue(0, 0));
            switch (rasterType)
            {
                case TypeCode.SByte:
                    sbyte S_Not = Convert.ToSByte(0);
                    for (row = 0; row < _rows; row++)
                    {
                        for (col = 0; col < _cols; col++)
                        {
                            result = Convert.ToSByte(inputData.GetValue(col, row)).CompareTo(S_Not);
                            if (result < 0)
                            {
                                _coverage[col, row] = CoverageValue.NoData;
                            }
                            else if (result == 0)
                            {
                                _coverage[col, row] = CoverageValue.NotCovered;
                            }
                            else
                            {
                                _coverage[col, row] = CoverageValue.Covered;
                            }
                        }
                    }
                    break;
                case TypeCode.Byte:
                    byte B_Null = 255;
                    byte B_Not = Convert.ToByte(0);
                    for (row = 0; row < _rows; row++)
                    {
                        for (col = 0; col < _cols; col++)
                        {
                            byte b = Convert.ToByte(inputData.GetValue(col, row));
                            if (b.CompareTo(B_Null) == 0)
                            {
                                _coverage[col, row] = CoverageValue.NoData;
                            }
                            else
                            {
                                result = b.CompareTo(B_Not);
                                if (result == 0)
                                {
                                    _coverage[col, row] = CoverageValue.NotCovered;
                                }
                                else
                                {
                                    _coverage[col, row] = CoverageValue.Covered;
                                }
                            }
                        }
                    }
                    break;
                case TypeCode.UInt16:
                    ushort U_Null = 65535;
                    for (row = 0; row < _rows; row++)
                    {
                        for (col = 0; col < _cols; col++)
                        {
                            ushort u = Convert.ToUInt16(inputData.GetValue(col, row));
                            if (u.CompareTo(U_Null) == 0)
                            {
                                _coverage[col, row] = CoverageValue.NoData;
                            }
                            else
                            {
                                result = u.CompareTo(Convert.ToUInt16(0));
                                if (result == 0)
                                {
                                    _coverage[col, row] = CoverageValue.NotCovered;
                                }
                                else
                                {
                                    _coverage[col, row] = CoverageValue.Covered;
                                }
                            }
                        }
                    }
                    break;
                case TypeCode.Int16:
                    for (row = 0; row < _rows; row++)
                    {
                        for (col = 0; col < _cols; col++)
                        {
                            result = Convert.ToInt16(inputData.GetValue(col, row)).CompareTo(Convert.ToInt16(0));
                            if (result < 0)
                            {
                                _coverage[col, row] = CoverageValue.NoData;
                            }
                            else if (result == 0)
                            {
                                _coverage[col, row] = CoverageValue.NotCovered;
                            }
                            else
                            {
                                _coverage[col, row] = CoverageValue.Covered;
                            }
                        }
                    }
                    break;
                case TypeCode.UInt32:
                    uint UI_Null = uint.MaxValue;
                    for (row = 0; row < _rows; row++)
                    {
                        for (col = 0; col < _cols; col++)
                        {

                            uint ui = Convert.ToUInt32(inputData.GetValue(col, row));
                            if (ui.CompareTo(UI_Null) == 0)
                            {
                                _coverage[col, row] = CoverageValue.NoData;
                            }
                            else
                            {
                                result = ui.CompareTo(0u);
                                if (result == 0)
                                {
                                    _coverage[col, row] = CoverageValue.NotCovered;
                                }
                                else
                                {
                                    _coverage[col, row] = CoverageValue.Covered;
                                }
                            }
                        }
                    }
                    break;
                case TypeCode.Int32:
                    for (row = 0; row < _rows; row++)
                    {
                        for (col = 0; col < _cols; col++)
                        {
                            result = Convert.ToInt32(inputData.GetValue(col, row)).CompareTo(0);
                            if (result < 0)
                            {
                                _coverage[col, row] = CoverageValue.NoData;
                            }
                            else if (result == 0)
                            {
                                _coverage[col, row] = CoverageValue.NotCovered;
                            }
                            else
                            {
                                _coverage[col, row] = CoverageValue.Covered;
                            }
                        }
                    }
                    break;
                // Single.CompareTo and Double.CompareTo order NaN below every number, so NaN cells
                // become NoData.
                case TypeCode.Single:
                    for (row = 0; row < _rows; row++)
                    {
                        for (col = 0; col < _cols; col++)
                        {
                            result = Convert.ToSingle(inputData.GetValue(col, row)).CompareTo(0f);
                            if (result < 0)
                            {
                                _coverage[col, row] = CoverageValue.NoData;
                            }
                            else if (result == 0)
                            {
                                _coverage[col, row] = CoverageValue.NotCovered;
                            }
                            else
                            {
                                _coverage[col, row] = CoverageValue.Covered;
                            }
                        }
                    }
                    break;
                case TypeCode.Double:
                    for (row = 0; row < _rows; row++)
                    {
                        for (col = 0; col < _cols; col++)
                        {
                            result = Convert.ToDouble(inputData.GetValue(col, row)).CompareTo(0d);
                            if (result < 0)
                            {
                                _coverage[col, row] = CoverageValue.NoData;
                            }
                            else if (result == 0)
                            {
                                _coverage[col, row] = CoverageValue.NotCovered;
                            }
                            else
                            {
                                _coverage[col, row] = CoverageValue.Covered;
                            }
                        }
                    }
                    break;
                default:
                    // Any other element type, such as 64-bit integers or Decimal, ends the
                    // analysis here before any pixel is classified.
                    throw new Exception(string.Format("Unrecognized raster format: {0}",
                        rasterType.ToString()));
            }
        }

        /// <summary>
        /// Converts the input, then scans row by row, left to right, which is the order the
        /// window's column shift relies on. Both the cancel check and the progress step run after
        /// each complete row. statusBar may be null, but cancelTracker is always called.
        /// </summary>
        public FragAnalysisResults Analyze(System.Array inputData, ITrackCancel cancelTracker, IStatusBar statusBar)
        {
            // -128, the sbyte minimum, marks NoData pixels in every output grid; class codes and
            // rounded percentages (0–100) never reach it.
            sbyte S_Null = Convert.ToSByte(-128);

            int r;
            int c;
            // One window serves the whole raster, so its column shift and caches carry from pixel
            // to pixel along a row.
            AnalysisWindow window = new AnalysisWindow(_windowSize);

            InitArrays(inputData);

            for (r = 0; r < _rows; r++)
            {
                for (c = 0; c < _cols; c++)
                {
                    switch (_coverage[c, r])
                    {
                        case CoverageValue.NoData:
                            _class[c, r] = S_Null;
                            if (_outputPf)
                            {
                                _pf[c, r] = S_Null;
                            }
                            if (_outputPff)
                            {
                                _pff[c, r] = S_Null;
                            }
                            break;
                        case CoverageValue.NotCovered:
                            _class[c, r] = 0;
                            // A NotCovered pixel is class 0 without looking at its window; the
                            // window is filled only when a Pf or Pff grid needs a value.
                            if (_outputPf || _outputPff)
                            {
                                window.Fill(_coverage, c, r);
                                if (_outputPf)
                                {
                                    // Convert.ToSByte rounds the percentage to the nearest whole
                                    // number, so 66.67 becomes 67, and the result stays within
                                    // 0–100.
                                    _pf[c, r] = Convert.ToSByte(window.GetPf());
                                }
                                if (_outputPff)
                                {
                                    _pff[c, r] = Convert.ToSByte(window.GetPff());
                                }
                            }
                            break;
                        case CoverageValue.Covered:
                            window.Fill(_coverage, c, r);
                            // GetClass runs first, so the Pf it computes (and Pff, for Pf between
                            // 60 and 100) is read from the cache by the calls below.
                            _class[c, r] = Convert.ToSByte(window.GetClass(_edgeBias));
                            if (_outputPf)
                            {
                                _pf[c, r] = Convert.ToSByte(window.GetPf());
                            }
                            if (_outputPff)
                            {
                                _pff[c, r] = Convert.ToSByte(window.GetPff());
                            }
                            break;
                    }
                }
                // Cancelling discards the partly filled grids; the caller gets null rather than
                // partial results.
                if (!cancelTracker.Continue())
                {
                    return null;
                }
                if (statusBar != null)
                {
                    statusBar.StepProgressBar();
                }
            }
            // The fields are passed as they are, so the results object shares these arrays until
            // the next Analyze assigns new ones to the fields.
            return new FragAnalysisResults(_class, _pf, _pff);
        }
    }
}
