/*
 * Stores a resampling mode fixed at construction and collects timeseries in a list through
 * AddTimeseries.
 */
using System.Collections.Generic;

namespace DHI.Discharge.Engine
{
  public class TimeseriesProcessor
  {
    #region members
    public enum Resampling { Smaller, Greater, OneDimentional, TwoDimentional };
    private Resampling _resampling;
    private List<Timeseries> timeseries = new List<Timeseries>();
    #endregion
    #region constructor
    public TimeseriesProcessor(Resampling resampling)
    {
      _resampling = resampling;
    }
    #endregion
    #region methods
    public void AddTimeseries(Timeseries ts)
    {
      // Appends in call order; List.Add keeps null and duplicate entries.
      timeseries.Add(ts);
    }
    #endregion
  }
}
