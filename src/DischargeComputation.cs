/*
 * Reads cross-section lines from the shapefile named in the tool input and drives the whole
 * discharge computation for them. The constructor opens the layer and checks that it has the
 * configured attribute column and polyline geometry. It then builds one DischargeLine per feature
 * and records whether loading succeeded. ProcessDischargeLines runs only after a successful load.
 * It extracts 1D flows if requested, then 2D flows with the calculator matching the 2D file type,
 * then has every line export its total flow. Finally it removes the shared temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ThinkGeo.MapSuite.Core;

namespace DHI.Discharge.Engine
{
    public class DischargeComputation
    {
        private ToolInputPfsFile _inputPfs;
        private List<DischargeLine> _lines = new List<DischargeLine>();
        private ShapeFileFeatureSource _layer;
        /// <summary>
        /// Set only by _loadLines, and only once the layer has returned at least one feature. It
        /// gates ProcessDischargeLines.
        /// </summary>
        private bool _isLoaded;
        public DischargeComputation(ToolInputPfsFile inputFile)
        {
            try
            {
                _inputPfs = inputFile;
                _layer = new ShapeFileFeatureSource(_inputPfs.CSFileName.FullName);
                _layer.RequireIndex = false;
                _layer.Open();
                // Lines load only if the checks pass, and the layer is closed either way. An
                // exception before Close skips it and is only logged, leaving _isLoaded false.
                if (_checkPfs())
                {
                    _loadLines();
                }
                _layer.Close();
                if (_isLoaded)
                {
                    SingletonLogger.Instance.Info("MESSAGE Input summary: From = " + _inputPfs.StartTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + ", To = " + _inputPfs.EndTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + ", 2D : " + _inputPfs.TwoDFileType + ", 1D : " + _inputPfs.OneDInclude);
                }
                else
                {
                    SingletonLogger.Instance.Info("MESSAGE Input summary: Lines were not loaded and the tool will not run.");
                }
            }
            catch (Exception e)
            {
                SingletonLogger.Instance.Error("ERROR Input file load error: " + e.Message);
            }
        }

        private void _loadLines()
        {
            _isLoaded = false;
            List<Feature> features = new List<Feature>();
            string projection = string.Empty;
            try
            {
                features = _layer.GetAllFeatures(ReturningColumnsType.AllColumns).ToList();
                // The projection file is expected beside the shapefile with the same base name,
                // and only its first line is read as the projection text. When it is absent, each
                // line gets an empty projection and the result file's projection is used later.
                string projectionFile = Path.Combine(_inputPfs.CSFileName.DirectoryName, Path.GetFileNameWithoutExtension(_inputPfs.CSFileName.Name) + ".prj");
                if (File.Exists(projectionFile))
                {
                    projection = File.ReadAllLines(projectionFile).First();
                }
                else
                {
                    SingletonLogger.Instance.Warning("WARNING: The feature class projection is not defined and result file projection will be used.");
                }
            }
            catch
            {
                SingletonLogger.Instance.Error("ERROR: The feature class could not be loaded.");
                return;
            }
            if (features.Count == 0)
            {
                SingletonLogger.Instance.Error("ERROR: The feature class does not contain any feautre.");
                return;
            }
            foreach (Feature feature in features)
            {
                try
                {
                    // The output dfs0 is named from the feature's attribute value. A failing
                    // feature is skipped, and the warning shows how many lines loaded before it,
                    // not its position. For example, a third feature failing after two successes
                    // is reported as "# 2".
                    FileInfo output = _inputPfs.NewOutputDfs0(feature.ColumnValues[_inputPfs.AttributeName]);
                    DischargeLine line = new DischargeLine(output, feature, projection, _inputPfs.TwoDFileType);
                    _lines.Add(line);
                }
                catch
                {
                    SingletonLogger.Instance.Warning("WARNING: The line # " + _lines.Count() + " could not be loaded.");
                }
            }
            // This is reached even if every feature failed, which leaves _lines empty but still
            // marked as loaded.
            _isLoaded = true;
        }

        private bool _checkPfs()
        {
            try
            {
                List<FeatureSourceColumn> columns = _layer.GetColumns().ToList();
                // The column name must match exactly.
                if (columns.Where(e => e.ColumnName == _inputPfs.AttributeName).Count() == 0)
                {
                    SingletonLogger.Instance.Error("ERROR: The feature class does not have any attribute called '" + _inputPfs.AttributeName + "'");
                    return false;
                }
                if ((_layer.GetShapeFileType() != ShapeFileType.Polyline) && (_layer.GetShapeFileType() != ShapeFileType.PolylineM) && (_layer.GetShapeFileType() != ShapeFileType.PolylineZ))
                {
                    SingletonLogger.Instance.Error("ERROR: The cross section shapefile must contains lines.");
                    return false;
                }
            }
            catch (Exception e)
            {
                SingletonLogger.Instance.Error("ERROR: Input file check error: " + e.Message);
                return false;
            }
            return true;
        }

        public void ProcessDischargeLines()
        {
            if (_isLoaded)
            {
                try
                {
                    // 1D extraction runs before the 2D step. The dfsu calculator also receives the
                    // 1D flag and uses it to decide whether to reverse line vertices.
                    if (_inputPfs.OneDInclude)
                    {
                        SingletonLogger.Instance.Info("MESSAGE Starting 1D flows extraction.");
                        Res11Calculator _res11Calculator = new Res11Calculator(_inputPfs.StartTime, _inputPfs.EndTime, _inputPfs.OneDFileName);
                        _res11Calculator.Run(_lines);
                        SingletonLogger.Instance.Info("MESSAGE 1D flows extraction finished.");
                    }

                    switch (_inputPfs.TwoDFileType)
                    {
                        case TwoDType.dfs2:
                            SingletonLogger.Instance.Info("MESSAGE Starting dfs2 flows extraction.");
                            GridCalculator _gc = new GridCalculator(_inputPfs.StartTime, _inputPfs.EndTime, _inputPfs.TwoDFileName);
                            _gc.Run(_lines);
                            _gc.CleanLogs(_inputPfs.Directory);
                            SingletonLogger.Instance.Info("MESSAGE dfs2 flows extraction finished.");
                            break;
                        case TwoDType.dfsu:
                            SingletonLogger.Instance.Info("MESSAGE Starting dfsu flows extraction.");
                            DfsuCalculator _dfsuc = new DfsuCalculator(_inputPfs.StartTime, _inputPfs.EndTime, _inputPfs.TwoDFileName, _inputPfs.OneDInclude);
                            _dfsuc.Run(_lines);
                            SingletonLogger.Instance.Info("MESSAGE dfsu flows extraction finished.");
                            break;
                        case TwoDType.error:
                            SingletonLogger.Instance.Info("MESSAGE 2D file is not recognised, it be a .dfsu file or a .dfs2 file. 2D flow will not be computed.");
                            break;
                    }

                    SingletonLogger.Instance.Info("MESSAGE Starting timeseries aggragation.");
                    // Every line is exported, including lines that a calculator marked invalid.
                    foreach (DischargeLine line in _lines)
                    {
                        line.ExportTotalFlow();
                    }
                    SingletonLogger.Instance.Info("MESSAGE timeseries aggragation finished.");
                }
                catch (Exception e)
                {
                    SingletonLogger.Instance.Error("ERROR Discharge computation error: " + e.Message);
                }
                try
                {
                    // Deletes the entire shared TEMPFOLDER tree recursively, including folders
                    // made by other calculator instances. Any error, such as a missing folder, is
                    // ignored.
                    Directory.Delete(Calculator.TEMPFOLDER, true);
                }
                catch
                {
                }
            }
            else
            {
                SingletonLogger.Instance.Warning("WARNING: Discharge computation did not process because the input files could not be loaded.");
            }
        }
    }
}
