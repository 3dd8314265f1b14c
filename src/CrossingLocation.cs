/*
 * Finds where a discharge line crosses one 1D river reach and reads the discharge time series at
 * the nearest Q grid point. The constructor turns the reach into a polyline with _reachToLine and
 * intersects it with the line's polyline. It maps each intersection to its closest Q grid point
 * through _getQpts, and marks the line invalid if there is more than one crossing. With exactly
 * one crossing, it finds the digitised reach segment holding the point, classifies the crossing
 * direction from the sign of a cross product, and takes the discharge series stored for that grid
 * point. Results are exposed through read-only properties, and IsCrossing becomes true only after
 * a series has been read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DHI.Mike1D.Generic;
using DHI.Mike1D.ResultDataAccess;
using ThinkGeo.MapSuite.Core;
using ICoordinate = DHI.Mike1D.Generic.Spatial.Geometry.ICoordinate;

namespace DHI.Discharge.Engine
{
    /// <summary>
    /// Store the timeseries at the crossing
    /// </summary>
    public class CrossingLocation
    {
        /// <summary>
        /// Stays null unless the discharge series for the crossing grid point was found.
        /// </summary>
        private float[] _values;

        private bool _isCrossing;
        private string _reachname;

        private Vertex _upstream;
        private Vertex _downstream;

        /// <summary>
        /// Remains NotSet if no segment of the discharge line intersects the reach segment, or if
        /// the deciding vertex lies exactly on the reach line.
        /// </summary>
        private RiverCrossing _direction = RiverCrossing.NotSet;

        #region public properties
        public float[] Values
        {
            get { return _values; }
        }

        public bool IsCrossing
        {
            get { return _isCrossing; }
        }

        public string ReachName
        {
            get { return _reachname; }
        }

        public RiverCrossing CrossingDirection
        {
            get { return _direction; }
        }
        #endregion

        /// <summary>
        /// Find crossing location
        /// There neeeds an handling with polyline lines that cross a
        /// section more than one time
        /// </summary>
        public CrossingLocation(IRes1DReach reach, DischargeLine crossSection)
        {
            // convert reach to polyline
            LineShape reachLine = _reachToLine(reach);
            
            // find crossing
            List<IRes1DQGridPoint> crossingList = new List<IRes1DQGridPoint>();

            // An empty result means no crossing, so every field keeps its default and IsCrossing
            // stays false.
            MultipointShape points = reachLine.GetCrossing(crossSection.Polyline);

            // get nearest grid point on Q dimension and raise error if
            // the cross section line crosses a reach at more than 1 location 
            if (points.Points.Count > 0)
            {
                foreach (PointShape point in points.Points)
                {
                    crossingList.Add(_getQpts(point, reach));
                }
            }

            // Returning here, before ReachName is set, leaves IsCrossing false for a line that
            // crosses the reach several times.
            if (crossingList.Count > 1)
            {
                SingletonLogger.Instance.Error("ERROR: Line " + crossSection.Name + " crosses the branch " + reach.Name +
                    " at " + crossingList.Count.ToString() + " locations (" +
                         string.Join(",", crossingList.Select(e => e.Chainage.ToString("0.00"))) +
                        "). The 2D flow for this line will be discarded");
                crossSection.IsValid = false;
                return;
            }
            #region get discharge values at crossing
            // only one cross point is found now
            if (crossingList.Count == 1)
            {
                _reachname = reach.Name;

                // here we assume that we only have 1 cross section per reach
                // now get the points in reach that defines the same line as the cross section
                for (int i = 0; i < reach.DigiPoints.Count() - 1; i++)
                {
                    ICoordinate coordinate1 = reach.DigiPoints[i];
                    ICoordinate coordinate2 = reach.DigiPoints[i + 1];

                    LineShape temp = new LineShape();
                    temp.Vertices.Add(new Vertex(coordinate1.X, coordinate1.Y));
                    temp.Vertices.Add(new Vertex(coordinate2.X, coordinate2.Y));

                    // The test uses the segment's axis-aligned bounding box, and the loop does not
                    // break, so when several boxes contain the point the last matching segment is
                    // kept.
                    if (points.Points[0].IsWithin(temp.GetBoundingBox()))
                    {
                        _upstream = new Vertex(coordinate1.X, coordinate1.Y);
                        _downstream = new Vertex(coordinate2.X, coordinate2.Y);
                    }
                }

                LineShape reachSegment = new LineShape();
                reachSegment.Vertices.Add(_upstream);
                reachSegment.Vertices.Add(_downstream);

                // detect crossing direction
                for (int j = 0; j < crossSection.Polyline.Vertices.Count() - 1; j++)
                {
                    LineShape lineSegment = new LineShape
                    {
                        Vertices =
                        {
                            crossSection.Polyline.Vertices[j],
                            crossSection.Polyline.Vertices[j + 1]
                        }
                    };
                    // Only the discharge-line segment that actually cuts the reach segment decides
                    // the direction.
                    if (!lineSegment.Intersects(reachSegment)) continue;
                    // This is the 2D cross product of the reach direction (upstream to downstream)
                    // with the vector from upstream to the segment's first vertex. A positive
                    // value puts that vertex left of the flow. Example: upstream (0,0), downstream
                    // (10,0), vertex (5,3) gives 10*3 - 0*5 = 30 > 0, so LeftToRight, while vertex
                    // (5,-3) gives -30, so RightToLeft.
                    if ((_downstream.X - _upstream.X)*
                        (crossSection.Polyline.Vertices[j].Y - _upstream.Y) -
                        (_downstream.Y - _upstream.Y)*
                        (crossSection.Polyline.Vertices[j].X - _upstream.X) > 0)
                    {
                        _direction = RiverCrossing.LeftToRight;
                        break;
                    }
                    // A value of exactly zero means the vertex lies on the reach line, so the loop
                    // stops and the direction stays NotSet.
                    if ((_downstream.X - _upstream.X)*
                        (crossSection.Polyline.Vertices[j].Y - _upstream.Y) -
                        (_downstream.Y - _upstream.Y)*
                        (crossSection.Polyline.Vertices[j].X - _upstream.X) >= 0) break;
                    _direction = RiverCrossing.RightToLeft;
                    break;
                }
                // The line is marked invalid, but the discharge series is still looked up below.
                if (_direction == RiverCrossing.NotSet)
                {
                    crossSection.IsValid = false;
                    SingletonLogger.Instance.Error("ERROR: Internal error: cannot retrieve cross section direction for Line " + crossSection.Name + ".");
                }
                // get discharge at crossing
                IQuantity quantity =
                    Quantity.Create(PredefinedQuantity.WaterDischarge);

                IDataItem qDataItem = reach.GetDataItem(quantity);

                // The chainage comes from the nearest Q grid point, not from the exact
                // intersection point.
                int gridPointIndex = reach.GridPointIndexForChainage(crossingList[0].Chainage);

                // IndexList gives, for each stored element, its grid point index. The position
                // found here is the element index that CreateTimeSeriesData expects, and it is -1
                // when this grid point has no stored discharge.
                int valIndex = qDataItem.IndexList.ToList().FindIndex(delegate(int e)
                {
                    return e == gridPointIndex;
                }
                    );

                if (valIndex != -1)
                {
                    SingletonLogger.Instance.Info("MESSAGE Line " + crossSection.Name + " crosses the branch " +
                                                  reach.Name + " at chainage " +
                                                  crossingList[0].Chainage + ".");
                    _values = qDataItem.CreateTimeSeriesData(valIndex);
                    _isCrossing = true;
                    // Returning here skips the warning below, which is reached only when no stored
                    // element matches the grid point.
                    return;
                }
                SingletonLogger.Instance.Warning(
                    "WARNING: Internal error: canNot retrieve river chainage for Line " + crossSection.Name + ".");
            }
            #endregion
        }

        /// <summary>
        /// Orders the digitised points by DirectionType and by whether M rises or falls from first
        /// to last point. DirectionType 0 with rising M, or -1 with falling M, keeps the stored
        /// order, and the opposite combinations reverse it.
        /// </summary>
        private LineShape _reachToLine(IRes1DReach reach)
        {
            Dictionary<int, Vertex> tempReach = new Dictionary<int, Vertex>();

            int i;
            Vertex ver;


            if (((int)reach.DirectionType == 0 && reach.DigiPoints.First().M < reach.DigiPoints.Last().M) ||
                ((int)reach.DirectionType == -1 && reach.DigiPoints.First().M > reach.DigiPoints.Last().M))
            {
                i = 0;
                foreach (ICoordinate digipoint in reach.DigiPoints)
                {
                    ver = new Vertex(digipoint.X, digipoint.Y);
                    tempReach.Add(i, ver);
                    i++;
                }
            }
            else if (((int)reach.DirectionType == -1 && reach.DigiPoints.First().M < reach.DigiPoints.Last().M) ||
                    ((int)reach.DirectionType == 0 && reach.DigiPoints.First().M > reach.DigiPoints.Last().M))
            {
                // Keys count down from Count-1, so reading keys from 0 upward gives the reversed
                // order. Example: points A, B, C get keys 2, 1, 0 and come out as C, B, A.
                i = reach.DigiPoints.Count - 1;
                foreach (ICoordinate digipoint in reach.DigiPoints)
                {
                    ver = new Vertex(digipoint.X, digipoint.Y);
                    tempReach.Add(i, ver);
                    i--;
                }
            }
            LineShape temp = new LineShape();
            for (i = 0; i < reach.DigiPoints.Count; i++)
            {
                temp.Vertices.Add(tempReach[i]);
            }
            return temp;
        }

        private IRes1DQGridPoint _getQpts(PointShape crossingPoint, IRes1DReach reach)
        {
            // Keying by distance lets a sort on the key put the nearest grid point first.
            Dictionary<double, IRes1DGridPoint> dist = new Dictionary<double, IRes1DGridPoint>();
            foreach (IRes1DGridPoint point in reach.GridPoints)
            {
                // Only Q grid points are candidates, because discharge is defined on them.
                var q = point as Res1DQGridPoint;
                if (q == null) continue;
                PointShape ps = new PointShape(point.X, point.Y);
                // The distance is taken with coordinates treated as metres.
                double tempdist = crossingPoint.GetDistanceTo(ps, GeographyUnit.Meter, DistanceUnit.Meter);
                dist.Add(tempdist, point);
            }


            if (dist.Count > 0)
            {
                var v = dist.OrderBy(e => e.Key).ToList();
                return (IRes1DQGridPoint)v.First().Value;
            }
            // Null is returned when the reach has no Q grid points.
            return null;
        }

    }
}
