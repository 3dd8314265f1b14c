// Stand-in for DHI.Generic.MikeZero and its DFS namespaces: .dfs0, .dfs2 and .dfsu files kept as
// one JSON format (see README), read and written with System.Text.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using DHI.Generic.MikeZero.DFS.dfs123;
using DHI.Generic.MikeZero.DFS.dfsu;

namespace DHI.Generic.MikeZero
{
    public enum eumUnit { eumUUnitUndefined = 0, eumUsec, eumUminute, eumUhour, eumUday, eumUyear, eumUm3PerSec }

    public enum eumItem { eumIDischarge }

    public class eumQuantity
    {
        public eumItem Item { get; private set; }
        public eumUnit Unit { get; private set; }

        public static eumQuantity Create(eumItem item, eumUnit unit)
        {
            return new eumQuantity { Item = item, Unit = unit };
        }
    }
}

namespace DHI.Generic.MikeZero.DFS
{
    public enum StatType { LargeStat, LargeValStat }

    public enum DataValueType { Instantaneous }

    public enum DfsSimpleType { Float }

    public interface IDfsProjection
    {
        string WKTString { get; }
        double Longitude { get; }
        double Latitude { get; }
        double Orientation { get; }
    }

    public interface IDfsTemporalAxis
    {
        eumUnit TimeUnit { get; }
        DateTime StartTime { get; }
        double TimeStep { get; }
        DateTime[] GetDateTimes();
    }

    public interface IDfsAxisEqD2
    {
        double Dx { get; }
        double Dy { get; }
        int XCount { get; }
        int YCount { get; }
    }

    public class DfsProjection : IDfsProjection
    {
        public string WKTString { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public double Orientation { get; set; }
    }

    /// <summary>
    /// The whole content of a file, as stored: time axis, projection, grid or mesh, items and data
    /// (one entry a step, in it one array an item, in that one value a cell or element).
    /// </summary>
    public class DfsFileInfo : IDfsTemporalAxis, IDfsAxisEqD2
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public eumUnit TimeUnit { get; set; } = eumUnit.eumUsec;
        public DateTime StartTime { get; set; }
        public double TimeStep { get; set; }
        public DfsProjection Projection { get; set; } = new DfsProjection();
        public float DeleteValue { get; set; } = 1e-35f;
        public double Dx { get; set; }
        public double Dy { get; set; }
        public int XCount { get; set; }
        public int YCount { get; set; }
        public double[] ElementX { get; set; }
        public double[] ElementY { get; set; }
        public List<string> Items { get; set; } = new List<string>();
        public List<List<float[]>> Data { get; set; } = new List<List<float[]>>();

        [JsonIgnore]
        public IDfsTemporalAxis TimeAxis { get { return this; } }

        [JsonIgnore]
        public double UnitInSeconds
        {
            get { return TimeUnit == eumUnit.eumUminute ? 60 : TimeUnit == eumUnit.eumUhour ? 3600 : TimeUnit == eumUnit.eumUday ? 86400 : 1; }
        }

        public DateTime[] GetDateTimes()
        {
            return Enumerable.Range(0, Data.Count).Select(i => StartTime.AddSeconds(i * TimeStep * UnitInSeconds)).ToArray();
        }
    }

    public class DfsItemData
    {
        public float[] Data { get; set; }
    }

    public interface IDfsFile
    {
        DfsFileInfo FileInfo { get; }
        DfsItemData ReadItemTimeStep(int itemNumber, int timestepIndex);
        void WriteItemTimeStepNext(double time, float[] data);
        void WriteItemTimeStep(int itemNumber, int timestepIndex, double time, float[] data);
        void Close();
    }

    public class DfsFile : IDfsFile
    {
        private readonly string _path;
        private readonly bool _writing;
        private int _nextItem;

        internal DfsFile(string path, DfsFileInfo info, bool writing)
        {
            _path = path;
            FileInfo = info;
            _writing = writing;
        }

        internal DfsFile(string path) : this(path, JsonSerializer.Deserialize<DfsFileInfo>(File.ReadAllText(path)), false)
        {
        }

        public DfsFileInfo FileInfo { get; private set; }

        /// <summary>
        /// Item numbers are 1-based, steps 0-based.
        /// </summary>
        public DfsItemData ReadItemTimeStep(int itemNumber, int timestepIndex)
        {
            return new DfsItemData { Data = FileInfo.Data[timestepIndex][itemNumber - 1] };
        }

        /// <summary>
        /// Fills the items of the current step in order, then goes on to the next step.
        /// </summary>
        public void WriteItemTimeStepNext(double time, float[] data)
        {
            int count = FileInfo.Items.Count;
            WriteItemTimeStep(_nextItem % count + 1, _nextItem / count, time, data);
            _nextItem++;
        }

        /// <summary>
        /// The time is given by the equidistant axis, so it is dropped.
        /// </summary>
        public void WriteItemTimeStep(int itemNumber, int timestepIndex, double time, float[] data)
        {
            while (FileInfo.Data.Count <= timestepIndex)
            {
                FileInfo.Data.Add(FileInfo.Items.Select(e => new float[0]).ToList());
            }
            FileInfo.Data[timestepIndex][itemNumber - 1] = data.ToArray();
        }

        public void Close()
        {
            if (_writing)
                File.WriteAllText(_path, JsonSerializer.Serialize(FileInfo));
        }
    }

    public static class DfsFileFactory
    {
        public static IDfsFile DfsGenericOpen(string path)
        {
            return new DfsFile(path);
        }

        public static Dfs2File Dfs2FileOpen(string path)
        {
            return new Dfs2File(path);
        }

        public static DfsuFile DfsuFileOpen(string path)
        {
            return new DfsuFile(path);
        }
    }

    public class DfsFactory
    {
        /// <summary>
        /// The start time offset is folded into StartTime in this stub, whereas the library keeps
        /// it as the axis's own offset; for example a start of 00:00 with offset 2 in eumUhour
        /// gives StartTime 02:00.
        /// </summary>
        public IDfsTemporalAxis CreateTemporalEqCalendarAxis(eumUnit timeUnit, DateTime start, double startTimeOffset, double timeStep)
        {
            DfsFileInfo axis = new DfsFileInfo { TimeUnit = timeUnit, TimeStep = timeStep };
            axis.StartTime = start.AddSeconds(startTimeOffset * axis.UnitInSeconds);
            return axis;
        }

        public IDfsProjection CreateProjectionUndefined()
        {
            return new DfsProjection();
        }

        /// <summary>
        /// A bare object in this stub, unlike the library, which returns an equidistant
        /// zero-dimensional spatial axis.
        /// </summary>
        public object CreateAxisEqD0()
        {
            return new object();
        }
    }

    public class DfsDynamicItemBuilder
    {
        private string _name;

        /// <summary>
        /// Only the name is kept in this stub; the quantity and simple type, like the value type,
        /// axis and reference coordinates set below, are dropped, whereas the library stores them
        /// all in the item info.
        /// </summary>
        public void Set(string name, eumQuantity quantity, DfsSimpleType type)
        {
            _name = name;
        }

        public void SetValueType(DataValueType valueType)
        {
        }

        public void SetAxis(object axis)
        {
        }

        public void SetReferenceCoordinates(float x, float y, float z)
        {
        }

        public string GetDynamicItemInfo()
        {
            return _name;
        }
    }

    public class DfsBuilder
    {
        private readonly DfsFileInfo _info = new DfsFileInfo();
        private DfsFile _file;

        /// <summary>
        /// The titles and version are ignored in this stub; the library writes them into the file
        /// header.
        /// </summary>
        public static DfsBuilder Create(string fileTitle, string applicationTitle, int applicationVersion)
        {
            return new DfsBuilder();
        }

        /// <summary>
        /// Statistics type and data type are dropped in this stub, while the library records them
        /// for the file.
        /// </summary>
        public void SetItemStatisticsType(StatType statType)
        {
        }

        public void SetDataType(int dataType)
        {
        }

        public void SetGeographicalProjection(IDfsProjection projection)
        {
            _info.Projection = new DfsProjection { WKTString = projection.WKTString, Longitude = projection.Longitude, Latitude = projection.Latitude, Orientation = projection.Orientation };
        }

        public void SetTemporalAxis(IDfsTemporalAxis axis)
        {
            _info.TimeUnit = axis.TimeUnit;
            _info.StartTime = axis.StartTime;
            _info.TimeStep = axis.TimeStep;
        }

        public DfsDynamicItemBuilder CreateDynamicItemBuilder()
        {
            return new DfsDynamicItemBuilder();
        }

        public void AddDynamicItem(string itemInfo)
        {
            _info.Items.Add(itemInfo);
        }

        /// <summary>
        /// As for any file, a missing folder is an error.
        /// </summary>
        public void CreateFile(string path)
        {
            if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(path))))
                throw new DirectoryNotFoundException("Could not find a part of the path '" + path + "'.");
            _file = new DfsFile(path, _info, true);
        }

        public IDfsFile GetFile()
        {
            return _file;
        }
    }
}

namespace DHI.Generic.MikeZero.DFS.dfs123
{
    public class Dfs2File : DfsFile
    {
        internal Dfs2File(string path) : base(path)
        {
        }

        public IDfsAxisEqD2 SpatialAxis { get { return FileInfo; } }
    }
}

namespace DHI.Generic.MikeZero.DFS.dfsu
{
    public class DfsuFile : DfsFile
    {
        internal DfsuFile(string path) : base(path)
        {
        }

        public float DeleteValueFloat { get { return FileInfo.DeleteValue; } }

        public IDfsProjection Projection { get { return FileInfo.Projection; } }
    }

    public static class DfsuUtil
    {
        public static DateTime[] GetDateTimes(DfsuFile file)
        {
            return file.FileInfo.GetDateTimes();
        }
    }
}
