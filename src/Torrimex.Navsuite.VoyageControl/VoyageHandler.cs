/*
 * Tracks, by ID only, which route the voyage follows and which point on it is current, and
 * resolves both on demand through SharedModuleManager.RouteHandler. Destination and Rank look the
 * route up afresh on every call. When the route or point cannot be found, Destination falls back
 * to an empty point and Rank falls back to RoutePointRank.None. Rank classifies any point of the
 * current route by where it lies relative to the current point.
 */
using System;

using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.SharedLocalModules;

namespace Torrimex.Navsuite.VoyageControl
{
    public enum RoutePointRank
    {
        None,
        Past,
        Passed,
        PassedNext,
        Previous,
        Current,
        CurrentNoPrev,
        Next,
        Future
    }

    /// <summary>
    /// The voyage: the route followed and its current (destination) point.
    /// </summary>
    public class VoyageHandler
    {
        Guid _CurrentRouteID;
        Guid _CurrentRoutePointID;
        GlobePoint _Origin;
        bool _WptArrivalLine = true;
        Distance _WptArrivalDist = Distance.Meters(185.2);

        public Guid CurrentRouteID
        {
            get { return _CurrentRouteID; }
            set { _CurrentRouteID = value; }
        }

        public Guid CurrentRoutePointID
        {
            get { return _CurrentRoutePointID; }
            set { _CurrentRoutePointID = value; }
        }

        /// <summary>Where the current leg began.</summary>
        public GlobePoint Origin
        {
            get { return _Origin; }
            set { _Origin = value; }
        }

        /// <summary>The position of the current route point.</summary>
        public GlobePoint Destination
        {
            get
            {
                Route route = SharedModuleManager.RouteHandler.Route(_CurrentRouteID);
                RoutePoint point = route == null ? null : route.Point(_CurrentRoutePointID);
                // A missing route or point yields a default-constructed GlobePoint rather than
                // null or an exception.
                return point == null ? new GlobePoint() : point.Position;
            }
        }

        /// <summary>Show the arrival line, WptArrivalDist before the destination.</summary>
        public bool WptArrivalLine
        {
            get { return _WptArrivalLine; }
            set { _WptArrivalLine = value; }
        }

        public Distance WptArrivalDist
        {
            get { return _WptArrivalDist; }
            set { _WptArrivalDist = value; }
        }

        /// <summary>The place of the route point on the current route against the current point.</summary>
        public RoutePointRank Rank(Guid routePointID)
        {
            Route route = SharedModuleManager.RouteHandler.Route(_CurrentRouteID);
            int current = -1;
            int index = -1;
            // The route == null test in the loop condition lets a missing route skip the scan,
            // leaving both indexes at -1. If an ID occurs more than once, the last match wins.
            for (int i = 0; route != null && i < route.Count; i++)
            {
                if (route.Point(i).ID == _CurrentRoutePointID)
                {
                    current = i;
                }
                if (route.Point(i).ID == routePointID)
                {
                    index = i;
                }
            }
            if (current < 0 || index < 0)
            {
                return RoutePointRank.None;
            }
            if (index == current)
            {
                // The current point gets CurrentNoPrev when it sits at index 0, where no point
                // comes before it.
                return current == 0 ? RoutePointRank.CurrentNoPrev : RoutePointRank.Current;
            }
            // Example with the current point at index 3: index 2 gives Previous, 0 or 1 gives
            // Passed, 4 gives Next, and 5 or more gives Future.
            if (index < current)
            {
                return index == current - 1 ? RoutePointRank.Previous : RoutePointRank.Passed;
            }
            return index == current + 1 ? RoutePointRank.Next : RoutePointRank.Future;
        }
    }
}
