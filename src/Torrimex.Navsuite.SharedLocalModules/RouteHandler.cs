/*
 * Holds routes in memory keyed by ID; each route is an ordered list of route points, and a point
 * may link to a waypoint by the waypoint's ID. The handler finds routes and points by ID and moves
 * or relinks points in place. It also counts links to a waypoint across every stored route.
 * NormalizeRouteLib copies each linked waypoint's position, looked up through the shared
 * UserObjectHandler, onto its route points.
 */
using System;
using System.Collections.Generic;

using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.SharedLocalModules
{
    /// <summary>
    /// The route library.
    /// </summary>
    public class RouteHandler
    {
        /// <summary>
        /// One route per ID; storing a route with an existing ID replaces the old one.
        /// </summary>
        Dictionary<Guid, Route> _Routes = new Dictionary<Guid, Route>();

        /// <summary>The route with that ID, or null.</summary>
        public Route Route(Guid id)
        {
            Route route;
            _Routes.TryGetValue(id, out route);
            return route;
        }

        /// <summary>Adds the route, or replaces the one with its ID.</summary>
        public void StoreRoute(Route route)
        {
            _Routes[route.ID] = route;
        }

        public void MoveRoutePoint(Guid routeID, Guid routePointID, GlobePoint pos)
        {
            // Changes the stored RoutePoint object itself. An unknown route or point ID makes a
            // lookup return null, and the chained access then throws NullReferenceException.
            Route(routeID).Point(routePointID).Position = pos;
        }

        public void LinkWayPoint(Guid routeID, Guid routePointID, Guid waypointID)
        {
            Route(routeID).Point(routePointID).WaypointID = waypointID;
        }

        public void UnlinkWayPoint(Guid routeID, Guid routePointID)
        {
            // Unlinking is linking to Guid.Empty, the value RoutePoint documents as meaning no
            // link.
            LinkWayPoint(routeID, routePointID, Guid.Empty);
        }

        /// <summary>The number of route points, in all routes, linked to the waypoint.</summary>
        public int CountWaypointReferences(Guid waypointID)
        {
            int n = 0;
            foreach (Route route in _Routes.Values)
            {
                for (int i = 0; i < route.Count; i++)
                {
                    // A waypoint linked twice in one route counts twice.
                    if (route.Point(i).WaypointID == waypointID)
                    {
                        n++;
                    }
                }
            }
            return n;
        }

        /// <summary>Brings each route point linked to a waypoint to the waypoint's position.</summary>
        public void NormalizeRouteLib()
        {
            foreach (Route route in _Routes.Values)
            {
                for (int i = 0; i < route.Count; i++)
                {
                    RoutePoint point = route.Point(i);
                    // A point whose waypoint is not found keeps its current position.
                    UserObject waypoint = SharedModuleManager.UserObjectHandler.UserObject(point.WaypointID);
                    if (waypoint != null)
                    {
                        point.Position = waypoint.Position;
                    }
                }
            }
        }
    }

    public class Route
    {
        Guid _ID;
        List<RoutePoint> _Points;
        bool _KeepNavigating;
        bool _IsTemporary;

        public Route(Guid id, IEnumerable<RoutePoint> points)
        {
            _ID = id;
            // Copies the sequence into a new list, so later changes to the caller's list don't
            // alter the route; the RoutePoint objects themselves are shared, not copied.
            _Points = new List<RoutePoint>(points);
        }

        public Guid ID
        {
            get { return _ID; }
        }

        public int Count
        {
            get { return _Points.Count; }
        }

        public RoutePoint Point(int index)
        {
            // Throws ArgumentOutOfRangeException outside 0..Count-1.
            return _Points[index];
        }

        /// <summary>The point with that ID, or null.</summary>
        public RoutePoint Point(Guid id)
        {
            // Linear search; if IDs repeat, the first point with the ID wins.
            return _Points.Find(p => p.ID == id);
        }

        /// <summary>Go on navigating when the final waypoint is reached.</summary>
        public bool KeepNavigating
        {
            get { return _KeepNavigating; }
            set { _KeepNavigating = value; }
        }

        public RoutePoint FinalWaypoint
        {
            // The last point; on an empty route this throws ArgumentOutOfRangeException.
            get { return _Points[_Points.Count - 1]; }
        }

        public bool IsTemporary
        {
            get { return _IsTemporary; }
            set { _IsTemporary = value; }
        }
    }

    public class RoutePoint
    {
        Guid _ID;
        Guid _WaypointID;
        GlobePoint _Position;

        public RoutePoint(Guid id, GlobePoint position, Guid waypointID)
        {
            _ID = id;
            _Position = position;
            _WaypointID = waypointID;
        }

        public Guid ID
        {
            get { return _ID; }
        }

        /// <summary>The <see cref="Waypoint"/> this point is linked to, or Guid.Empty.</summary>
        public Guid WaypointID
        {
            get { return _WaypointID; }
            // Only code in this assembly can relink a point, as LinkWayPoint does.
            internal set { _WaypointID = value; }
        }

        public GlobePoint Position
        {
            get { return _Position; }
            set { _Position = value; }
        }
    }
}
