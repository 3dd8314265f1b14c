/*
 * Holds one discharge line: its geometry, its 1D and 2D flow series, and validity flags that each
 * stage may clear. The constructor accepts a plain line or a multiline with one part.
 * Add1DCrossings adds the values of each crossed 1D reach to Flow1D and may reverse the line.
 * SetDFS2File turns the vertices into dfs2 cell indices, and Flow2D is assigned from outside.
 * ExportTotalFlow then aligns both series to the finer time step, adds them per date and writes
 * total, 1D and 2D items to one dfs0 at the output path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DHI.Mike1D.ResultDataAccess;
using ThinkGeo.MapSuite.Core;
using DHI.Generic.MikeZero.DFS.dfs123;
using DHI.Generic.MikeZero.DFS;
using DHI.Projections;

namespace DHI.Discharge.Engine
{
    /// <summary>
    /// Class which gathers all the data related to a line
    /// </summary>
    public class DischargeLine    
    {
        /// <summary>
        /// Get or set if the line is splitted
        /// </summary>
        /// <returns></returns>
        public bool Splitted { get { return _splitted; } set { _splitted = value; } }
        /// <summary>
        /// Gest the name of the line
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get { return Path.GetFileNameWithoutExtension(_outputPath.Name); } }
        /// <summary>
        /// Gets or sets the 1D flow
        /// </summary>
        /// <value>
        /// The flow1 d.
        /// </value>
        public Timeseries Flow1D { get { return _1DFlow; } set { _1DFlow = value; } }
        /// <summary>
        /// Gets or sets the 2D flow
        /// </summary>
        /// <value>
        /// The flow2 d.
        /// </value>
        public Timeseries Flow2D { get { return _2DFlow; } set { _2DFlow = value; } }
        /// <summary>
        /// Gets the original projection
        /// </summary>
        /// <value>
        /// The projection.
        /// </value>
        public string Projection { get { return _projection; } }
        /// <summary>
        /// Holds the result of the geometry check in the constructor, and is also cleared through
        /// the IsValid setter, for example when the 2D dfs0 cannot be read. The class itself only
        /// ever sets it to false.
        /// </summary>
        private bool _validInputs = true;
        /// <summary>
        /// Gets or sets a value indicating whether the line has all the correct information, no empty timeseries.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid { get { return _validInputs && (_valid1D || _valid2D); } set { _validInputs = value; } }
        /// <summary>
        /// Starts true. It is cleared when a vertex falls right of or above the dfs2 grid, when no
        /// 2D series is set at export, or when that series has no temporal axis at save time.
        /// </summary>
        private bool _valid2D = true;
        /// <summary>
        /// Gets a value indicating whether this instance has valid 2 d.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has valid 2 d; otherwise, <c>false</c>.
        /// </value>
        public bool HasValid2D { get { return _valid2D; } }
        /// <summary>
        /// Starts true. It is cleared when the line crosses no reach, crosses reaches in more than
        /// one direction, has no 1D series at export, or that series has no temporal axis at save
        /// time.
        /// </summary>
        private bool _valid1D = true;
        /// <summary>
        /// Gets a value indicating whether this instance has valid1 d.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has valid1 d; otherwise, <c>false</c>.
        /// </value>
        public bool HasValid1D { get { return _valid1D; } }

        /// <summary>
        /// Every reach crossing found by Add1DCrossings. Entries accumulate across calls, and their
        /// directions decide whether the 1D part is kept and whether the line is reversed.
        /// </summary>
        private List<CrossingLocation> _1DCrossing = new List<CrossingLocation>();

        /// <summary>
        /// Gets the dfs2 line.
        /// </summary>
        /// <value>
        /// The d f s2 line.
        /// </value>
        public IList<JK> DFS2Line { get { return _dfs2Line; } }
        /// <summary>
        /// Gets the polyline.
        /// </summary>
        /// <value>
        /// The polyline.
        /// </value>
        public LineShape Polyline { get { return _realLine; } }

        /// <summary>
        /// Stays null when the constructor rejects the feature, so callers check IsValid before
        /// SetDFS2File reads it.
        /// </summary>
        private LineShape _realLine;
        /// <summary>
        /// Its file name without extension gives Name, and its full path is where the dfs0 is
        /// written.
        /// </summary>
        private FileInfo _outputPath;
        /// <summary>
        /// Timeseries with the flow from the one dimentional results
        /// </summary>
        private Timeseries _1DFlow;
        /// <summary>
        /// Timeseries with the flow from the two dimentional results
        /// </summary>
        private Timeseries _2DFlow;
        private bool _splitted;
        /// <summary>
        /// list of jk indexes that conform the 2d line
        /// </summary>
        private IList<JK> _dfs2Line;
        private string _projection;
        /// <summary>
        /// Chooses which crossing direction makes Add1DCrossings reverse the line.
        /// </summary>
        private TwoDType _twoDType;

        /// <summary>
        /// Initializes a new instance of the <see cref="DischargeLine"/> class.
        /// </summary>
        public DischargeLine(FileInfo outputPath, Feature XS, string projection, TwoDType twoD)
        {
            _projection = projection;
            _twoDType = twoD;
            _outputPath = outputPath;
            // Only a plain line or a multiline with exactly one part yields a polyline, read from
            // the feature's well-known binary.
            switch (XS.GetWellKnownType())
            {
                case WellKnownType.Multiline:
                    MultilineShape line = new MultilineShape(XS.GetWellKnownBinary());
                    // A multiline with one part is unwrapped. Zero or several parts are logged and
                    // mark the line invalid, leaving _realLine null.
                    switch (line.Lines.Count)
                    {
                        case 1:
                            _realLine = line.Lines[0];
                            break;
                        case 0:
                            SingletonLogger.Instance.Error($@"ERROR The cross section {_outputPath.Name} is a multiline feature which does seem corrupted. It will be discared.");
                            _validInputs = false;
                            break;
                        default:
                            SingletonLogger.Instance.Error($@"ERROR The cross section {_outputPath.Name}, which is a multiline feature, is not supported. It will be discared.");
                            _validInputs = false;
                            break;
                    }
                    break;
                case WellKnownType.Line:
                    _realLine = new LineShape(XS.GetWellKnownBinary());
                    break;
                default:
                    // Any other shape has no line to work on.
                    _validInputs = false;
                    break;
            }
           
        }

        /// <summary>
        /// Gets and sets a list of pairs jk for each of the cells of the dfs2 that are interesecting with the line.
        /// </summary>
        /// <param name="dfs2File">The DFS2 file.</param>
        public void SetDFS2File(DHI.Generic.MikeZero.DFS.dfs123.Dfs2File dfs2File)
        {
            // The list is rebuilt on each call, so any earlier cell list is dropped.
            _dfs2Line = new List<JK>();
            // The file's projection and equidistant 2D axis supply the origin, orientation, cell
            // size and cell counts used to locate each vertex.
            IDfsProjection projection = dfs2File.FileInfo.Projection;
            IDfsAxisEqD2 axis = (IDfsAxisEqD2)dfs2File.SpatialAxis;
            JK jk;
            // Vertices are converted in order, so the cell list follows the line's direction,
            // including a reversal done earlier by Add1DCrossings.
            foreach (Vertex vertex in _realLine.Vertices)
            {
                jk = _getjkIndexForCoordinate(projection, axis, vertex.X, vertex.Y, false);
                // One vertex right of or above the grid discards the whole 2D part. Cells added so
                // far stay in the list, but HasValid2D becomes false.
                if (jk == null)
                {
                    _valid2D = false;
                    return;
                }
                _dfs2Line.Add(jk);
            }
            _dfs2Line = _dfs2Line.Distinct().ToList();
        }

        /// <summary>
        /// Extracts the quadratic value in m3/s.
        /// </summary>
        public void ExportTotalFlow()
        {
            // Any exception while aligning, adding or saving is logged, and the export ends
            // without rethrowing.
            try
            {
                // Nothing is written when the geometry was rejected or both parts are already
                // invalid.
                if (IsValid)
                {
                    Timeseries ts = null;
                    // A missing series clears its own flag here, so only present series are merged
                    // and saved.
                    if (_1DFlow == null)
                    {
                        _valid1D = false;
                    }
                    if (_2DFlow == null)
                    {
                        _valid2D = false;
                    }
                    // The total is built only when both parts exist. With a single part, ts stays
                    // null and only that part is saved.
                    if (_valid1D && _valid2D)
                    {
                        // The coarser series is resampled onto the finer step over the finer
                        // series' first to last date, and equal steps are left alone. For example,
                        // 1D every 60 s and 2D every 300 s give a 2D series at 60 s between the
                        // first and last 1D dates.
                        if (_1DFlow.TimestepInSecond < _2DFlow.TimestepInSecond) 
                        {
                            // An empty finer series has no range to resample over, so the steps
                            // stay unequal and only a message is logged.
                            if (_1DFlow.Timesteps.Count > 0)
                            {
                                _2DFlow.Resample(_1DFlow.TimestepInSecond, _1DFlow.Timesteps.First().Key, _1DFlow.Timesteps.Last().Key);
                            }
                            else
                            { 
                                SingletonLogger.Instance.Info($"MESSAGE The one dimentional flow was not returned properly for {_outputPath.FullName}");
                            }                           

                        }
                        else if (_2DFlow.TimestepInSecond < _1DFlow.TimestepInSecond)
                        {
                            if (_2DFlow.Timesteps.Count > 0)
                            {
                                _1DFlow.Resample(_2DFlow.TimestepInSecond, _2DFlow.Timesteps.First().Key, _2DFlow.Timesteps.Last().Key);
                            }
                            else
                            {
                                SingletonLogger.Instance.Info($"MESSAGE The two dimentional flow was not returned properly for {_outputPath.FullName}");                                
                            }
                        }
                        ts = new Timeseries(_outputPath, Timeseries.TimeseriesType.FinalOutput);

                        _2DFlow.CleanTimeseries();
                        _1DFlow.CleanTimeseries();
                        float val;
                        // The 1D dates drive the sum. At a date both series share, the values are
                        // added, so 2.5 and 4.0 m3/s give 6.5. A date missing from 2D keeps the 1D
                        // value alone, and dates found only in 2D are left out of the total.
                        foreach (var pair in _1DFlow.Timesteps)
                        {
                            if (_2DFlow.Timesteps.TryGetValue(pair.Key, out val))
                            {
                                ts.AddValue(pair.Key, pair.Value + val);
                            }
                            else
                            {
                                ts.AddValue(pair.Key, pair.Value );
                            }
                        }
                    }                 
                    // The flags are checked again because they may have been cleared above, and
                    // total may be null here.
                    if (_valid1D || _valid2D)
                    {
                        _saveAllTimeseries(ts, _1DFlow, _2DFlow);
                    }
                    else
                    {
                        SingletonLogger.Instance.Info($"MESSAGE No available data to create the file { _outputPath.Name}");
                    }
                }
                else
                {
                    SingletonLogger.Instance.Info($"MESSAGE No flow was returned for {_outputPath.FullName}");
                }
            }
            catch (Exception ex)
            {
                SingletonLogger.Instance.Error($"ERROR The 1D and 2D flows could not be merged for {_outputPath.FullName} ({ex.Message})");
                return;
            }
        }

        /// <summary>
        /// Adds the values of every reach that the line crosses to Flow1D, so Flow1D must already
        /// be set. Call it before SetDFS2File if a reversal of the line should reach the dfs2 cell
        /// list.
        /// </summary>
        public void Add1DCrossings(IResultData resultData)
        {
            foreach (IRes1DReach reach in resultData.Reaches)
            {
                CrossingLocation loc = new CrossingLocation(reach, this);
                if (loc.IsCrossing)
                {
                    Flow1D.AddValues(loc.Values);
                    _1DCrossing.Add(loc);
                }
            }
            if (_1DCrossing.Count > 0)       
            {
                List<RiverCrossing> diff = new List<RiverCrossing>();  
                foreach (CrossingLocation cLoc in _1DCrossing)
                {
                    diff.Add(cLoc.CrossingDirection);
                }
                // When the crossings do not all share one direction, the 1D part is dropped and
                // the line keeps its vertex order. The values already added to Flow1D remain.
                if (diff.Distinct().Count() > 1)
                {
                    _valid1D = false;
                    return;
                }
                // With one shared direction, a dfs2 result reverses the line for LeftToRight and a
                // dfsu result reverses it for RightToLeft. No 2D result, or an error, leaves the
                // line as it is.
                switch (_twoDType)
                {
                    case TwoDType.none:
                    case TwoDType.error:
                        break;
                    case TwoDType.dfs2:
                        if (diff.First() == RiverCrossing.LeftToRight)
                        {
                            _realLine.ReversePoints();
                        }
                        break;
                    case TwoDType.dfsu:
                        if (diff.First() == RiverCrossing.RightToLeft)
                        {
                            _realLine.ReversePoints();
                        }
                        break;
                }
            }
            else
            {
                // With no crossing there is no 1D flow, so only the 2D part can keep the line
                // valid.
                SingletonLogger.Instance.Info($"MESSAGE The line { Name} does not cross any 1D branch, the 1D flow will not be included.");
                _valid1D = false;
            }
        }        
                
        /// <summary>
        /// Gets the jk index for coordinate.
        /// </summary>
        /// <param name="projection">The projection.</param>
        /// <param name="axis">The axis.</param>
        /// <param name="lon">The longitude.</param>
        /// <param name="lat">The lat.</param>
        /// <returns></returns>
        private JK _getjkIndexForCoordinate(DHI.Generic.MikeZero.DFS.IDfsProjection projection, IDfsAxisEqD2 axis, double lon, double lat, bool isLatLong)
        {
            // The dfs2 projection string, origin and orientation define the map from the given
            // coordinates to the grid's x and y.
            var target = new DHI.Projections.Cartography(projection.WKTString, projection.Longitude, projection.Latitude, projection.Orientation, true);
            double x, y;
            // Geographic coordinates go through Geo2Xy and projected ones through Proj2Xy, and
            // both give the x and y that are divided by the cell size.
            if (isLatLong)
            {
                target.Geo2Xy(lon, lat, out x, out y);
            }
            else
            {
                target.Proj2Xy(lon, lat, out x, out y);
            }
            // Adding 0.5 and casting rounds to the nearest cell for positive values, treating cell
            // centres as whole multiples of Dx. For example, x = 1250 with Dx = 100 gives 13.0 and
            // j = 13, while x = 1240 gives 12.9 and j = 12.
            int j = (int)(x / axis.Dx + 0.5) ;
            string name = Path.GetFileNameWithoutExtension(_outputPath.Name);
            // A point left of the grid is clamped to column 0 with a message, and j = 0 also takes
            // this branch and logs.
            if (j <= 0)
            {
                SingletonLogger.Instance.Info($@"MESSAGE: line {name} had a point out of the grid ({j} cells on the left). The new line starts at the edge of the dfs2 extent.");
                j = 0;
            } else if (j >= axis.XCount) {
                SingletonLogger.Instance.Info($@"MESSAGE: line {name} had a point out of the grid ({j - axis.XCount + 1} cells on the right). The 2D flow for this line will be discarded.");
                return null;
            }
            // k uses the same rounding along y with Dy: a point below the grid is clamped to row
            // 0, and one at or above YCount returns null.
            int k = (int)(y / axis.Dy + 0.5);
            if (k <= 0)
            {
                SingletonLogger.Instance.Info($@"MESSAGE: line {name} had a point out of the grid ({k} cells below). The new line starts at the edge of the dfs2 extent.");
                k = 0;
            } else if (k >= axis.YCount) {
                SingletonLogger.Instance.Info($@"MESSAGE: line {name} had a point out of the grid ({k - axis.YCount + 1} cells above). The 2D flow for this  line will be discarded.");
                return null;
            }
            return new JK(j, k);
        }

        /// <summary>
        /// Writes the present total, 1D and 2D series as items of one dfs0, in that order. It runs
        /// only with at least one valid part. It may clear _valid1D or _valid2D, which also changes
        /// HasValid1D, HasValid2D and IsValid afterwards.
        /// </summary>
        private void _saveAllTimeseries(Timeseries total, Timeseries oned, Timeseries twod)
        {
            try
            {
                List<DateTime> times = new List<DateTime>(); 
                DfsFactory factory = new DfsFactory();
                DfsBuilder builder = DfsBuilder.Create("TemporalAxisTest", "dfs Timeseries Bridge", 10000);
                builder.SetItemStatisticsType(StatType.LargeValStat);
                builder.SetDataType(0);
                builder.SetGeographicalProjection(factory.CreateProjectionUndefined());
                builder.SetItemStatisticsType(StatType.LargeValStat);
                string fileName = Path.GetFileNameWithoutExtension(_outputPath.Name);
                // The temporal axis and the date list are overwritten by each present series in
                // turn, so the last of total, 1D and 2D that has an axis decides both.
                if (total != null)
                {
                    if (total.TemporalAxis != null)
                    {
                        builder.SetTemporalAxis(total.TemporalAxis);
                        times = total.Timesteps.Keys.ToList();
                    }
                    else
                    {
                        SingletonLogger.Instance.Warning($@"WARNING: Output timeseries could not be saves total flow item ({fileName})");                        
                    }
                }
                // A part without a temporal axis is dropped from the file by clearing its flag. A
                // total without an axis is still added as an item.
                if (_valid1D)
                {
                    if (oned.TemporalAxis != null)
                    {
                        builder.SetTemporalAxis(oned.TemporalAxis);
                        times = oned.Timesteps.Keys.ToList();
                    }
                    else
                    {
                        SingletonLogger.Instance.Warning($@"WARNING: Output timeseries could not be saves 1D flow item ({fileName})");
                        _valid1D = false;
                    }
                }
                if (_valid2D)
                {
                    if (twod.TemporalAxis != null)
                    {
                        builder.SetTemporalAxis(twod.TemporalAxis);
                        times = twod.Timesteps.Keys.ToList();
                    }
                    else
                    {
                        SingletonLogger.Instance.Warning($@"WARNING: Output timeseries could not be saves 2D flow item ({fileName})");
                        _valid2D = false;
                    }
                }
               
                DfsDynamicItemBuilder totalItemBuilder;
                // Each item is a float discharge in m3/s on a single-point axis, and items are
                // added in the same order their values are written below.
                if (total != null)
                {
                    totalItemBuilder = builder.CreateDynamicItemBuilder();
                    totalItemBuilder.Set("Total discharge", DHI.Generic.MikeZero.eumQuantity.Create(DHI.Generic.MikeZero.eumItem.eumIDischarge, DHI.Generic.MikeZero.eumUnit.eumUm3PerSec), DHI.Generic.MikeZero.DFS.DfsSimpleType.Float);
                    totalItemBuilder.SetValueType(DataValueType.Instantaneous);
                    totalItemBuilder.SetAxis(factory.CreateAxisEqD0());
                    totalItemBuilder.SetReferenceCoordinates(1, 2, 3);
                    builder.AddDynamicItem(totalItemBuilder.GetDynamicItemInfo());
                }

                DfsDynamicItemBuilder oneDItemBuilder;
                if (_valid1D)
                {
                    oneDItemBuilder = builder.CreateDynamicItemBuilder();
                    oneDItemBuilder.Set("1D discharge", DHI.Generic.MikeZero.eumQuantity.Create(DHI.Generic.MikeZero.eumItem.eumIDischarge, DHI.Generic.MikeZero.eumUnit.eumUm3PerSec), DHI.Generic.MikeZero.DFS.DfsSimpleType.Float);
                    oneDItemBuilder.SetValueType(DataValueType.Instantaneous);
                    oneDItemBuilder.SetAxis(factory.CreateAxisEqD0());
                    oneDItemBuilder.SetReferenceCoordinates(1, 2, 3);
                    builder.AddDynamicItem(oneDItemBuilder.GetDynamicItemInfo());
                }

                DfsDynamicItemBuilder twoDItemBuilder;
                if (_valid2D)
                {
                    twoDItemBuilder = builder.CreateDynamicItemBuilder();
                    twoDItemBuilder.Set("2D discharge", DHI.Generic.MikeZero.eumQuantity.Create(DHI.Generic.MikeZero.eumItem.eumIDischarge, DHI.Generic.MikeZero.eumUnit.eumUm3PerSec), DHI.Generic.MikeZero.DFS.DfsSimpleType.Float);
                    twoDItemBuilder.SetValueType(DataValueType.Instantaneous);
                    twoDItemBuilder.SetAxis(factory.CreateAxisEqD0());
                    twoDItemBuilder.SetReferenceCoordinates(1, 2, 3);
                    builder.AddDynamicItem(twoDItemBuilder.GetDynamicItemInfo());
                }


                builder.CreateFile(_outputPath.FullName);
                var outputFile = builder.GetFile();
                float tmpVal;
                // Each call to WriteItemTimeStepNext fills the next item, so per date one value is
                // written for each item in the order the items were added. A date missing from a
                // series is written as 0.
                foreach (var date in times)
                {
                    tmpVal = 0;
                    if (total != null)
                    {
                        total.Timesteps.TryGetValue(date, out tmpVal);
                        outputFile.WriteItemTimeStepNext(0.0, new float[] { tmpVal });
                    }
                    tmpVal = 0;
                    if (_valid1D)
                    {
                        oned.Timesteps.TryGetValue(date, out tmpVal);
                        outputFile.WriteItemTimeStepNext(0.0, new float[] { tmpVal });
                    }
                    tmpVal = 0;
                    if (_valid2D)
                    {
                        twod.Timesteps.TryGetValue(date, out tmpVal);
                        outputFile.WriteItemTimeStepNext(0.0, new float[] { tmpVal });
                    }
                }
                outputFile.Close();
            }
            catch (Exception ex)
            {
                // Errors while building or writing are logged, and the caller gets no exception.
                SingletonLogger.Instance.Error($"ERROR: Output timeseries could not be saves ({ex.Message})");
            }
        }
    }
}
