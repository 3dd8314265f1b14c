// Stand-in for DHI.Projections: grid coordinates from map coordinates, handing the projection on
// to ProjNET.
using System;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace DHI.Projections
{
    /// <summary>
    /// A grid whose origin, given in degrees, is projected into the system of the WKT; points are
    /// returned relative to that origin, turned by the orientation (degrees clockwise from north to
    /// the grid's y axis). A geographic WKT leaves coordinates as they are.
    /// </summary>
    public class Cartography
    {
        private readonly MathTransform _toProjection;
        private readonly double _originX;
        private readonly double _originY;
        private readonly double _orientation;

        public Cartography(string wkt, double longitude, double latitude, double orientation, bool validate)
        {
            ProjectedCoordinateSystem projected = new CoordinateSystemFactory().CreateFromWkt(wkt) as ProjectedCoordinateSystem;
            if (projected != null)
            {
                _toProjection = new CoordinateTransformationFactory().CreateFromCoordinateSystems(projected.GeographicCoordinateSystem, projected).MathTransform;
            }
            _orientation = orientation * Math.PI / 180;
            Geo2Proj(longitude, latitude, out _originX, out _originY);
        }

        public void Proj2Xy(double projX, double projY, out double x, out double y)
        {
            double dx = projX - _originX;
            double dy = projY - _originY;
            x = dx * Math.Cos(_orientation) - dy * Math.Sin(_orientation);
            y = dx * Math.Sin(_orientation) + dy * Math.Cos(_orientation);
        }

        public void Geo2Xy(double longitude, double latitude, out double x, out double y)
        {
            double projX, projY;
            Geo2Proj(longitude, latitude, out projX, out projY);
            Proj2Xy(projX, projY, out x, out y);
        }

        private void Geo2Proj(double longitude, double latitude, out double projX, out double projY)
        {
            projX = longitude;
            projY = latitude;
            if (_toProjection != null)
                _toProjection.Transform(ref projX, ref projY);
        }
    }
}
