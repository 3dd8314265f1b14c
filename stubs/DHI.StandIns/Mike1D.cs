// Stand-in for DHI.Mike1D.Generic, .Spatial.Geometry and .ResultDataAccess: a 1D result file
// (.res1d, .res11) kept as JSON (see README), read with System.Text.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using DHI.Mike1D.Generic;
using DHI.Mike1D.Generic.Spatial.Geometry;

namespace DHI.Mike1D.Generic.Spatial.Geometry
{
    public interface ICoordinate
    {
        double X { get; }
        double Y { get; }
        double M { get; }
    }
}

namespace DHI.Mike1D.Generic
{
    public enum PredefinedQuantity { WaterLevel, WaterDischarge }

    public interface IQuantity
    {
        PredefinedQuantity Id { get; }
    }

    public class Quantity : IQuantity
    {
        public PredefinedQuantity Id { get; private set; }

        public static IQuantity Create(PredefinedQuantity quantity)
        {
            return new Quantity { Id = quantity };
        }
    }

    public class Connection
    {
        public string FilePath { get; private set; }

        public static Connection Create(string filePath)
        {
            return new Connection { FilePath = filePath };
        }
    }

    public class Diagnostics
    {
        public int ErrorCountRecursive { get; internal set; }
    }
}

namespace DHI.Mike1D.ResultDataAccess
{
    /// <summary>
    /// The direction of a reach relative to the order of its digi points' M values.
    /// </summary>
    public enum ReachDirectionType { Positive = 0, Negative = -1 }

    public interface IRes1DGridPoint
    {
        double X { get; }
        double Y { get; }
        double Chainage { get; }
    }

    public interface IRes1DQGridPoint : IRes1DGridPoint
    {
    }

    public interface IDataItem
    {
        int[] IndexList { get; }
        float[] CreateTimeSeriesData(int elementIndex);
    }

    public interface IRes1DReach
    {
        string Name { get; }
        ReachDirectionType DirectionType { get; }
        IList<ICoordinate> DigiPoints { get; }
        IList<IRes1DGridPoint> GridPoints { get; }
        int GridPointIndexForChainage(double chainage);
        IDataItem GetDataItem(IQuantity quantity);
    }

    public interface IResultData
    {
        Connection Connection { get; set; }
        IList<DateTime> TimesList { get; }
        IList<IRes1DReach> Reaches { get; }
        void Load(Diagnostics diagnostics);
    }

    public class Coordinate : ICoordinate
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double M { get; set; }
    }

    public class Res1DGridPoint : IRes1DGridPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Chainage { get; set; }
        public bool IsQ { get; set; }
    }

    public class Res1DQGridPoint : Res1DGridPoint, IRes1DQGridPoint
    {
    }

    public class DataItem : IDataItem
    {
        public string Quantity { get; set; }
        public int[] IndexList { get; set; }
        public List<float[]> TimeData { get; set; }

        /// <summary>
        /// Hands back the stored array itself in this stub, so writing into it changes the loaded
        /// data; the library builds a new array for each call.
        /// </summary>
        public float[] CreateTimeSeriesData(int elementIndex)
        {
            return TimeData[elementIndex];
        }
    }

    public class Res1DReach : IRes1DReach
    {
        public string Name { get; set; }
        public ReachDirectionType DirectionType { get; set; }
        public List<Coordinate> DigiPoints { get; set; }
        public List<Res1DGridPoint> GridPoints { get; set; }
        public List<DataItem> DataItems { get; set; }

        IList<ICoordinate> IRes1DReach.DigiPoints { get { return DigiPoints.ToList<ICoordinate>(); } }

        /// <summary>
        /// A point marked IsQ is a Q grid point, any other a plain grid point.
        /// </summary>
        IList<IRes1DGridPoint> IRes1DReach.GridPoints
        {
            get { return GridPoints.Select(e => e.IsQ ? new Res1DQGridPoint { X = e.X, Y = e.Y, Chainage = e.Chainage, IsQ = true } : e).ToList<IRes1DGridPoint>(); }
        }

        public int GridPointIndexForChainage(double chainage)
        {
            return GridPoints.IndexOf(GridPoints.OrderBy(e => Math.Abs(e.Chainage - chainage)).First());
        }

        public IDataItem GetDataItem(IQuantity quantity)
        {
            return DataItems.FirstOrDefault(e => e.Quantity == quantity.Id.ToString());
        }
    }

    public class ResultData : IResultData
    {
        private class ResultFile
        {
            public List<DateTime> Times { get; set; } = new List<DateTime>();
            public List<Res1DReach> Reaches { get; set; } = new List<Res1DReach>();
        }

        public Connection Connection { get; set; }
        public IList<DateTime> TimesList { get; private set; } = new List<DateTime>();
        public IList<IRes1DReach> Reaches { get; private set; } = new List<IRes1DReach>();

        /// <summary>
        /// A missing or unreadable file is an error in the diagnostics and leaves the data empty.
        /// </summary>
        public void Load(Diagnostics diagnostics)
        {
            try
            {
                ResultFile file = JsonSerializer.Deserialize<ResultFile>(File.ReadAllText(Connection.FilePath));
                TimesList = file.Times;
                Reaches = file.Reaches.ToList<IRes1DReach>();
            }
            catch (Exception)
            {
                diagnostics.ErrorCountRecursive++;
            }
        }
    }
}
