/*
 * Checks two rules of Timeseries: when a constant time step is reported, and which times SetSubset
 * keeps.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DHI.Discharge.Engine.Tests
{
    /// <summary>
    /// The rules of Timeseries that the merge of 1D and 2D rests on.
    /// </summary>
    public class TimeseriesTests
    {
        private static Timeseries Series(params int[] seconds)
        {
            Timeseries series = new Timeseries(new FileInfo(Path.Combine(Path.GetTempPath(), "none.dfs0")), Timeseries.TimeseriesType.Standard);
            series.SetTimesteps(seconds.Select(s => Scenario.T0.AddSeconds(s)).ToList());
            return series;
        }

        [Fact]
        public void TimeStepIsKnownOnlyForEvenSpacing()
        {
            Assert.Equal(7200, Series(0, 7200, 14400).TimestepInSecond);
            Assert.Equal(90, Series(0, 90, 180).TimestepInSecond);
            // Gaps of 60 s and 120 s differ, so the step is reported as 0.
            Assert.Equal(0, Series(0, 60, 180).TimestepInSecond);
        }

        [Fact]
        public void SubsetKeepsThePeriodAndOneSecondPastItsEnd()
        {
            Timeseries series = Series(0, 59, 60, 120, 121, 122);
            // Of the six times, 0 and 59 fall before the period and 122 lies more than one second
            // past its end; 121 is kept.
            series.SetSubset(Scenario.T0.AddSeconds(60), Scenario.T0.AddSeconds(120));
            Assert.Equal(new[] { 60, 120, 121 }, series.Timesteps.Keys.Select(e => (int)(e - Scenario.T0).TotalSeconds));
        }
    }
}
