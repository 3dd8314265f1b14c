// Stand-in for ThinkGeo.MapSuite.Core: shapefile reading and line geometry, handing the work on
// to NetTopologySuite and NetTopologySuite.IO.Esri.Shapefile.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.IO.Esri;

namespace ThinkGeo.MapSuite.Core
{
    /// <summary>
    /// Values are the shapefile's own shape type codes.
    /// </summary>
    public enum ShapeFileType { Polyline = 3, PolylineZ = 13, PolylineM = 23 }

    public enum WellKnownType { Invalid, Line, Multiline }

    public enum ReturningColumnsType { AllColumns }

    public enum GeographyUnit { Meter }

    public enum DistanceUnit { Meter }

    public struct Vertex
    {
        public Vertex(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public class FeatureSourceColumn
    {
        public FeatureSourceColumn(string columnName)
        {
            ColumnName = columnName;
        }

        public string ColumnName { get; private set; }
    }

    public class Feature
    {
        private readonly Geometry _geometry;

        public Feature(Geometry geometry, Dictionary<string, string> columnValues)
        {
            _geometry = geometry;
            ColumnValues = columnValues;
        }

        public Dictionary<string, string> ColumnValues { get; private set; }

        /// <summary>
        /// Any other geometry gives Invalid in this stub, whereas the library names points,
        /// polygons and the other well-known types.
        /// </summary>
        public WellKnownType GetWellKnownType()
        {
            return _geometry is LineString ? WellKnownType.Line : _geometry is MultiLineString ? WellKnownType.Multiline : WellKnownType.Invalid;
        }

        public byte[] GetWellKnownBinary()
        {
            return new WKBWriter().Write(_geometry);
        }
    }

    /// <summary>
    /// An ESRI shapefile (.shp with its .dbf); the attributes are given as text.
    /// </summary>
    public class ShapeFileFeatureSource
    {
        private readonly string _path;

        public ShapeFileFeatureSource(string shapePathFilename)
        {
            _path = shapePathFilename;
        }

        public bool RequireIndex { get; set; }

        public void Open()
        {
        }

        /// <summary>
        /// Each call reads the file anew, so nothing is held open.
        /// </summary>
        public void Close()
        {
        }

        public ShapeFileType GetShapeFileType()
        {
            return (ShapeFileType)(int)Shapefile.GetShapeType(_path);
        }

        public IEnumerable<FeatureSourceColumn> GetColumns()
        {
            using (var reader = Shapefile.OpenRead(_path))
            {
                return reader.Fields.Select(e => new FeatureSourceColumn(e.Name)).ToList();
            }
        }

        public IEnumerable<Feature> GetAllFeatures(ReturningColumnsType returningColumnsType)
        {
            return Shapefile.ReadAllFeatures(_path).Select(e => new Feature(e.Geometry,
                e.Attributes.GetNames().ToDictionary(name => name, name => Convert.ToString(e.Attributes[name], CultureInfo.InvariantCulture)))).ToList();
        }
    }

    public class RectangleShape
    {
        public RectangleShape(Envelope envelope)
        {
            Envelope = envelope;
        }

        public Envelope Envelope { get; private set; }
    }

    public class PointShape
    {
        public PointShape(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }
        public double Y { get; private set; }

        /// <summary>
        /// A point on the rectangle's edge is within it.
        /// </summary>
        public bool IsWithin(RectangleShape rectangle)
        {
            return rectangle.Envelope.Covers(X, Y);
        }

        /// <summary>
        /// The units are ignored in this stub: the result is the plane distance in the coordinates'
        /// own unit, where the library converts from the shape unit to the distance unit.
        /// </summary>
        public double GetDistanceTo(PointShape point, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            return Math.Sqrt((X - point.X) * (X - point.X) + (Y - point.Y) * (Y - point.Y));
        }
    }

    public class MultipointShape
    {
        public Collection<PointShape> Points { get; } = new Collection<PointShape>();
    }

    public class LineShape
    {
        public LineShape()
        {
        }

        public LineShape(byte[] wellKnownBinary) : this((LineString)new WKBReader().Read(wellKnownBinary))
        {
        }

        internal LineShape(LineString line)
        {
            foreach (Coordinate c in line.Coordinates)
                Vertices.Add(new Vertex(c.X, c.Y));
        }

        public Collection<Vertex> Vertices { get; } = new Collection<Vertex>();

        public void ReversePoints()
        {
            List<Vertex> reversed = Vertices.Reverse().ToList();
            Vertices.Clear();
            reversed.ForEach(Vertices.Add);
        }

        /// <summary>
        /// The points where the two lines cross.
        /// </summary>
        public MultipointShape GetCrossing(LineShape targetShape)
        {
            MultipointShape crossing = new MultipointShape();
            Geometry points = _toLineString().Intersection(targetShape._toLineString());
            for (int i = 0; i < points.NumGeometries; i++)
            {
                if (points.GetGeometryN(i) is Point point)
                    crossing.Points.Add(new PointShape(point.X, point.Y));
            }
            return crossing;
        }

        public bool Intersects(LineShape targetShape)
        {
            return _toLineString().Intersects(targetShape._toLineString());
        }

        public RectangleShape GetBoundingBox()
        {
            return new RectangleShape(_toLineString().EnvelopeInternal);
        }

        private LineString _toLineString()
        {
            return new GeometryFactory().CreateLineString(Vertices.Select(e => new Coordinate(e.X, e.Y)).ToArray());
        }
    }

    public class MultilineShape
    {
        public MultilineShape(byte[] wellKnownBinary)
        {
            MultiLineString lines = (MultiLineString)new WKBReader().Read(wellKnownBinary);
            Lines = lines.Geometries.Select(e => new LineShape((LineString)e)).ToList();
        }

        public List<LineShape> Lines { get; private set; }
    }
}
