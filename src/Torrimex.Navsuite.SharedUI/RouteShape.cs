/*
 * Draws a stored route as a polyline of RoutePointShape vertices on a canvas, and supports editing
 * it. AddToLayer builds the shape from the route handler's route and puts it and each vertex into
 * a layer. An edit runs from BeginEdit to EndEdit. In between, RouteEditIH registers moved
 * vertices and deleted waypoint links, and EndEdit writes these back to the route handler and
 * removes auto-delete user objects that nothing references any more. Draw colours each leg with a
 * pen from the RouteResources group, chosen by voyage rank and selection state, and adds the
 * voyage origin line, the arrival line and an edit rubberband. The search classes pick route
 * shapes or linked route points out of a layer, and OriginPointShape marks the voyage origin.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.UICanvas;
using Torrimex.Navsuite.UICanvas.InteractionHandlers;
using Torrimex.Navsuite.SharedLocalModules;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.Common;

namespace Torrimex.Navsuite.SharedUI
{
    public class RouteShape : IPolyline, IFeedbackShape, IShape
    {
        const int NoArrows = -1;
        const int AllArrows = -2;

        Guid _RouteID;
        ArrayList _RoutePoints;
        HighlightMode _Highlight;
        Canvas _Canvas;
        OriginPointShape _OriginPointShape;
        /// <summary>
        /// Resource group read from the canvas for "Route". GetPen uses it to pick the
        /// RouteResources instance, so it must be 0 or 1.
        /// </summary>
        int _Group;

        public int ResourceGroupNumber
        {
        	get { return _Group; }
        }

        /// <summary>
        /// Starts true so that Draw shows no rubberband until RouteEditIH.MouseMove clears it while
        /// a route end is being extended. MouseLeave sets it back.
        /// </summary>
        bool _SuppressRubberband = true;
        bool _EditMode;
        /// <summary>
        /// These three collections exist only between BeginEdit and EndEdit. RegisterChange and
        /// RegisterDelete dereference them, so they must only be called during an edit.
        /// </summary>
        List<IPosition> _ChangedWaypoints;
        List<Guid> _DeletableWaypoints;
        /// <summary>
        /// IDs of auto-delete user objects linked at edit start. EndEdit drops those still linked,
        /// and the rest become deletion candidates.
        /// </summary>
        Dictionary<Guid, UserObject> _ReferencedAutoDeleteWaypoints;
        /// <summary>
        /// Index into the canvas PenSet, used for the voyage origin-to-destination line.
        /// </summary>
        int _DefaultPenIndex;
        // By default show previous legs
        // This will be set to false when simulating because
        // when simulating either passed or unpassed waypoints
        // can be next and the next waypoint is already used
        // to determine which color to draw the line in.
        bool _ShowPast = true;
        bool _ShowCurrentWaypointOnly;

        /// <summary>
        /// A null value means legs are drawn without arrows. Draw assigns it to the graphics
        /// context around each leg loop.
        /// </summary>
        ArrowParam _ArrowParam;

        /// <summary>
        /// Set by every list mutation, and by EndEdit when any change was registered. Only
        /// BeginEdit clears it.
        /// </summary>
        bool _Changed;
        bool _ShowOrigin;

        public RouteShape(Canvas canvas, Guid routeID, int defaultPenIndex)
        {
            _Canvas = canvas;
            _RouteID = routeID;
            _RoutePoints = new ArrayList();
            _OriginPointShape = new OriginPointShape();
            _DefaultPenIndex = defaultPenIndex;

            ShowArrows = true;
            _ShowOrigin = true;

            _ShowCurrentWaypointOnly = false;

            _Group = canvas.ResourceGroupNumber("Route");
        }

        /// <summary>
        /// Returns null when the route handler has no route with this ID. Otherwise the route shape
        /// is added to the layer before its points, with one RoutePointShape per route point in
        /// route order. Because Append calls SetChanged, a freshly built shape reports HasChanged
        /// as true until BeginEdit.
        /// </summary>
        static public RouteShape AddToLayer(Canvas canvas, Guid id, Layer ly, int defaultPenIndex)
        {
            Route route = SharedModuleManager.RouteHandler.Route(id);
            if (route == null)
            {
                return null;
            }

            RouteShape shape = new RouteShape(canvas, id, defaultPenIndex);
            ly.Add(shape);

            int n = route.Count;
            for (int i = 0; i < n; i++)
            {
                RoutePoint point = route.Point(i);
                RoutePointShape p = new RoutePointShape(shape, point);
                shape.Append(p);
                ly.Add(p);
            }
            return shape;
        }

        /// <summary>
        /// Removes the route shape first and then every vertex, each cast to IShape.
        /// </summary>
        public void RemoveFromLayer(Layer ly)
        {
        	ly.Remove(this);
            int n = Count;
            for (int i = 0; i < n; i++)
            {
                ly.Remove((IShape)this[i]);
            }
        }

        public Guid ID
        {
            get { return _RouteID; }
        }

        public bool ShowCurrentWaypointOnly
        {
            get { return _ShowCurrentWaypointOnly; }
            set { _ShowCurrentWaypointOnly = value; }
        }

        public bool ShowPast
        {
            get { return _ShowPast; }
            set { _ShowPast = value; }
        }

        public bool ShowArrows
        {
            // True installs an ArrowParam(-3, 2, 0.33) for Draw to use, and false clears it. The
            // property can only be written.
            set { _ArrowParam = value ? new ArrowParam(-3f, 2f, 0.33f) : null; }
        }

        public bool ShowOrigin
        {
            set { _ShowOrigin = value; }
        }

        public bool SuppressRubberband
        {
            set { _SuppressRubberband = value; }
        }

        /// <summary>
        /// RefreshPoints runs first so that vertex positions and links match the stored route
        /// before editing starts. Collecting through the dictionary indexer collapses several
        /// vertices linked to the same user object into one entry.
        /// </summary>
        public void BeginEdit()
        {
            RefreshPoints();
            _EditMode = true;
            _Changed = false;
            _ChangedWaypoints = new List<IPosition>();
            _DeletableWaypoints = new List<Guid>();
            _ReferencedAutoDeleteWaypoints = new Dictionary<Guid, UserObject>();
            UserObject p;
            foreach (RoutePointShape w in _RoutePoints)
            {
                if (w.WaypointID != Guid.Empty)
                {
                    p = SharedModuleManager.UserObjectHandler.UserObject(w.WaypointID);
                    if (p != null && p.AutoDelete)
                    {
                        _ReferencedAutoDeleteWaypoints[p.ID] = p;
                    }
                }
            }
        }

        /// <summary>
        /// Requires a preceding BeginEdit, since _ChangedWaypoints is dereferenced at once. The
        /// steps run in order: write back changed vertices and user objects, work out which
        /// auto-delete waypoints are no longer linked, delete those with no references, then
        /// normalize the route library if anything changed.
        /// </summary>
        public void EndEdit()
        {
            _EditMode = false;
            RouteHandler r = SharedModuleManager.RouteHandler;
            UserObjectHandler c = SharedModuleManager.UserObjectHandler;
            if (_ChangedWaypoints.Count > 0)
            {
                SetChanged();
            }
            foreach (IPosition pos in _ChangedWaypoints)
            {
                if (pos is RoutePointShape)
                {
                    RoutePointShape p = (RoutePointShape)pos;
                    // A registered vertex whose route point no longer exists is skipped. Otherwise
                    // its position is written when p.EndEdit reports a move, and its link is
                    // compared with the stored one. An empty local link unlinks the point, and any
                    // other value links it to that waypoint.
                    RoutePoint q = p.RoutePoint();
                    if (q != null)
                    {
                        bool wptPositionChanged = p.EndEdit();
                        Guid routeID = p.RouteShape.ID;
                        Guid routePointID = p.RoutePointID;
                        if (wptPositionChanged)
                        {
                            r.MoveRoutePoint(routeID, routePointID, p.Position);
                        }
                        bool wptLinkChanged = p.LocalWaypointID != q.WaypointID;
                        if (wptLinkChanged)
                        {
                            if (p.LocalWaypointID == Guid.Empty)
                            {
                                r.UnlinkWayPoint(routeID, routePointID);
                            }
                            else
                            {
                                r.LinkWayPoint(routeID, routePointID, p.LocalWaypointID);
                            }
                        }
                    }
                }
                else
                {
                    // Every registered entry that is not a RoutePointShape is treated as a
                    // UserObjectShape. Its edit is closed and its new position is stored through
                    // the user object handler.
                    UserObjectShape u = (UserObjectShape)pos;
                    u.EndEdit();
                    c.Move(u.ID, u.Position);
                }
            }
            // Candidates still linked by some vertex are removed here. For example, if A and B
            // were linked at BeginEdit and A was unlinked during the edit, only A is left to be
            // added to _DeletableWaypoints.
            foreach (RoutePointShape w in _RoutePoints)
            {
                Guid id = w.WaypointID;
                if (id != Guid.Empty)
                {
                    _ReferencedAutoDeleteWaypoints.Remove(id);
                }
            }
            _DeletableWaypoints.AddRange(_ReferencedAutoDeleteWaypoints.Keys);
            _ReferencedAutoDeleteWaypoints = null;
            // An object is deleted only if it still exists, is still AutoDelete, and the route
            // handler counts zero references to it. An object still linked from another route
            // therefore survives.
            foreach (Guid id in _DeletableWaypoints)
            {
                UserObject obj = c.UserObject(id);
                if (obj != null && obj.AutoDelete)
                {
                    int refCount = r.CountWaypointReferences(id);
                    if (refCount == 0)
                    {
                        c.Delete(id);
                    }
                }
            }
            _DeletableWaypoints = null;
            if (_ChangedWaypoints != null && _ChangedWaypoints.Count > 0)
            {
                r.NormalizeRouteLib();
            }
            _ChangedWaypoints = null;
        }


        public bool EditMode
        {
            get { return _EditMode; }
        }

        /// <summary>
        /// Returns true if obj was already registered. RouteEditIH.CanMove calls BeginEdit on a
        /// vertex only when this returns false, so each vertex enters edit mode once per edit.
        /// </summary>
        public bool RegisterChange(IPosition obj)
        {
            bool b = _ChangedWaypoints.Contains(obj);
            if (!b)
            {
                _ChangedWaypoints.Add(obj);
            }
            return b;
        }

        /// <summary>
        /// Keeps the list free of duplicates, so EndEdit checks each waypoint once.
        /// </summary>
        public void RegisterDelete(Guid wpid)
        {
            if (!_DeletableWaypoints.Contains(wpid))
            {
                _DeletableWaypoints.Add(wpid);
            }
        }

        public Pen DefaultPen
        {
            get { return _Canvas.PenSet[_DefaultPenIndex]; }
        }

        public void SetChanged()
        {
            _Changed = true;
        }
        public bool HasChanged()
        {
            return _Changed;
        }

        /// <summary>
        /// Returns the first vertex linked to waypointID, or null. Passing Guid.Empty returns the
        /// first unlinked vertex.
        /// </summary>
        public RoutePointShape Waypoint(Guid waypointID)
        {
            foreach (RoutePointShape rp in _RoutePoints)
            {
                if (rp.WaypointID == waypointID)
                {
                    return rp;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up each vertex's route point by ID in the stored route and copies its position and
        /// waypoint link. It expects the route and every point to exist.
        /// </summary>
        void RefreshPoints()
        {
            int n = Count;
            Route route = SharedModuleManager.RouteHandler.Route(_RouteID);
            for (int i = 0; i < n; i++)
            {
                RoutePointShape p = (RoutePointShape)_RoutePoints[i];
                RoutePoint rp = route.Point(p.RoutePointID);
                p.Position = rp.Position;
                p.WaypointID = rp.WaypointID;
            }
        }

        /// <summary>
        /// Sums the lengths between consecutive vertices using the default Curve. Three vertices
        /// give two segments, and zero or one vertex makes n at most 0, so the result is
        /// Distance.Zero.
        /// </summary>
        public Distance Length
        {
            get
            {
                Distance d = Distance.Zero;
                int n = Count - 1;
                IGlobeCalc c = GlobeCalc.Instance(default(Curve));
                for (int i = 0; i < n; i++)
                {
                    d += c.Length(this[i].Position, this[i + 1].Position);
                }
                return d;
            }
        }

        public Route Route()
        {
            return SharedModuleManager.RouteHandler.Route(_RouteID);
        }

        public IPosition Create(GlobePoint pos)
        {
            return new RoutePointShape(this, pos);
        }

        /// <summary>
        /// Returns -1 when v is not a vertex of this route.
        /// </summary>
        public int this[IPosition v]
        {
            get { return _RoutePoints.IndexOf(v); }
        }

        public IPosition this[int index]
        {
            get { return (IPosition)_RoutePoints[index]; }
        }

        public void Append(IPosition v)
        {
            _RoutePoints.Add(v);
            SetChanged();
        }

        public void Prepend(IPosition v)
        {
            _RoutePoints.Insert(0, v);
            SetChanged();
        }

        public void Insert(int index, IPosition v)
        {
            _RoutePoints.Insert(index, v);
            SetChanged();
        }

        public void Remove(int index)
        {
            _RoutePoints.RemoveAt(index);
            SetChanged();
        }

        public int Count
        {
            get { return _RoutePoints.Count; }
        }

        public IPosition[] Vertices
        {
            get { return (IPosition[])_RoutePoints.ToArray(typeof(IPosition)); }
        }

        public void Reverse()
        {
            _RoutePoints.Reverse();
            SetChanged();
        }

        public HighlightMode Highlight
        {
            get { return _Highlight; }
            set { _Highlight = value; }
        }

        public Canvas Canvas
        {
            get { return _Canvas; }
        }

        /// <summary>
        /// Hit tolerance in meters is MapScale divided by RouteSelectSensitivity, so it widens as
        /// the map zooms out. For example, a scale of 50000 and a sensitivity of 500 give 100 m.
        /// </summary>
        Distance Vicinity()
        {
            return Distance.Meters(_Canvas.MapScale / AppSettingsHelper.RouteSelectSensitivity);
        }

        /// <summary>
        /// A route never hits while only its current waypoint is shown, or while this view is
        /// editing a route. Otherwise NearestLine returns -1 when no leg lies within the tolerance.
        /// </summary>
        public bool Contains(IGlobeContext g, GlobePoint pos)
        {
            if (_ShowCurrentWaypointOnly)
            {
                return false;
            }
            if (SharedModuleManager.SelectionHandler.EditedBy == Canvas.ViewHandler)
            {
                // Don't let user select other legs of a route being edited in this view.
                return false;
            }
            Distance d = Vicinity();
            int n = PolylineHelper.NearestLine(this, pos, d);
            return -1 != n;
        }

        public void OnRemove()
        {
        }

        public string Label { get { return null; } set { } }

        public void Move(GlobePoint pos)
        {
        }

        /// <summary>
        /// Each leg takes its pen from GetPen for its end point, so the leg's colour follows that
        /// point's voyage rank.
        /// </summary>
        public virtual void Draw(IGlobeContext g)
        {
            if (_ShowCurrentWaypointOnly)
            {
                return;
            }
            SelectionHandler selHandler = SharedModuleManager.SelectionHandler;
            IGraphicsSettings g2 = g.Save();
            Route route = Route();
            bool isCurrentRoute = SharedModuleManager.VoyageHandler.CurrentRouteID == _RouteID;
            bool isEdited = selHandler.Edited == _RouteID && selHandler.EditedBy == _Canvas.ViewHandler;
            try
            {
                int n = Count - 1;

                bool unpassedLine = false;
                RoutePointShape from = null;
                RoutePointShape to = null;

                VoyageHandler v = SharedModuleManager.VoyageHandler;
                GlobePoint voyageOrigin = v.Origin;
                GlobePoint voyageDestination = v.Destination;
                bool isVoyageOriginDestination = false;

                g.Arrow = _ArrowParam;
                // unpassedLine latches true at the first leg whose start is ranked neither Passed
                // nor None. With _ShowPast false, the legs before it are skipped. For ranks
                // Passed, Previous, Current, leg 0 is skipped and leg 1 is drawn.
                for (int i = 0; i < n; i++)
                {
                    from = (RoutePointShape)_RoutePoints[i];
                    to = (RoutePointShape)_RoutePoints[i + 1];
                    RoutePointRank rank = v.Rank(from.RoutePointID);
                    if (rank != RoutePointRank.Passed && rank != RoutePointRank.None)
                    {
                        // Unpassed waypoint so we've found a leg the hasn't been travelled.
                        unpassedLine = true;
                    }
                    g.Pen = GetPen(to.RoutePointID);
                    if (_ShowPast)
                    {
                        g.DrawLine(from.Position, to.Position, NoArrows);
                    }
                    else if (unpassedLine)
                    {
                        g.DrawLine(from.Position, to.Position, NoArrows);
                    }
                    // Once some leg runs exactly from the voyage origin to the destination, the
                    // separate origin line below is not drawn.
                    if (!isVoyageOriginDestination)
                    {
                        isVoyageOriginDestination = from.Position.ExactlyEquals(voyageOrigin) && to.Position.ExactlyEquals(voyageDestination);
                    }
                }
                g.Arrow = null;
                if (isCurrentRoute)
                {
                    // The origin line and the arrival line are drawn for the current route, except
                    // when it keeps navigating and the voyage is already at its final waypoint.
                    if (!route.KeepNavigating || v.CurrentRoutePointID != route.FinalWaypoint.ID)
                    {
                        if (!isVoyageOriginDestination && _ShowOrigin)
                        {
                            g.Pen = DefaultPen;
                            g.Brush = null;
                            g.Arrow = _ArrowParam;
                            g.DrawLine(voyageOrigin, voyageDestination, NoArrows);
                            _OriginPointShape.Position = voyageOrigin;
                            _OriginPointShape.Draw(g);
                            g.Arrow = null;
                        }
                        if (v.WptArrivalLine)
                        {
                            // The arrival line is a gray segment of 20 m, perpendicular to the
                            // course. Its centre is WptArrivalDist from the destination toward the
                            // origin, and each end lies 10 m to one side at plus or minus 90
                            // degrees from that course.
                            IGlobeCalc calc = GlobeCalc.Instance(default(Curve));
                            Angle theta = calc.Course(voyageDestination, voyageOrigin);
                            GlobePoint mid = calc.Travel(voyageDestination, theta, v.WptArrivalDist);
                            Angle phi = theta + Angle.Deg(90);
                            Angle inPhi = theta + Angle.Deg(-90);
                            GlobePoint end = calc.Travel(mid, phi, Distance.Meters(10));
                            GlobePoint inEnd = calc.Travel(mid, inPhi, Distance.Meters(10));
                            g.Pen = Pens.Gray;
                            g.DrawLine(end, inEnd, 0);
                        }
                    }
                }
                if (isEdited && !_SuppressRubberband)
                {
                    if (AppSettingsHelper.RouteEditRubberband)
                    {
                        RouteEditIH editHandler = (RouteEditIH)_Canvas.ViewHandler.CurrentInteractionHandler.Get(typeof(RouteEditIH));
                        if (editHandler != null)
                        {
                            // The anchor is the last vertex (n is Count - 1) when extending the
                            // end, the first when extending the start, and none otherwise. The
                            // Count check avoids indexing an empty route, where n would be -1.
                            int anchor = editHandler.Mode == PolylineEditMode.EditEnd ? n : editHandler.Mode == PolylineEditMode.EditStart ? 0 : -1;
                            if (anchor != -1 && _RoutePoints.Count > 0)
                            {
                                GlobePoint mouse = _Canvas.CursorPosition();
                                GlobeLine line = new GlobeLine(this[anchor].Position, mouse);
                                g.Pen = Pens.DarkRed;
                                line.Draw(g);
                            }
                        }
                    }
                }
                g.Arrow = null;
            }
            finally
            {
                // Restore runs in finally so that pen, brush and arrow settings are put back even
                // if drawing throws.
                g.Restore(g2);
            }
        }

        /// <summary>
        /// Voyage rank takes precedence over edit state, which takes precedence over selection.
        /// Current and CurrentNoPrev map to ActiveRouteLegFuture, Previous maps to
        /// ActiveRouteLegCurrent, and Passed and PassedNext map to ActiveRouteLegPast. Any other
        /// rank except None keeps RouteLeg.
        /// </summary>
        private Pen GetPen(Guid routePointID)
        {
            RouteResources r = RouteResources.Instance(_Group);
            VoyageHandler v = SharedModuleManager.VoyageHandler;
            SelectionHandler s = SharedModuleManager.SelectionHandler;
            RoutePointRank routePointRank = v.Rank(routePointID);
            Pen pen;
            if (routePointRank != RoutePointRank.None)
            {
                RouteColorEnum colour = RouteColorEnum.RouteLeg;
                switch (routePointRank)
                {
                    case RoutePointRank.Current:
                    case RoutePointRank.CurrentNoPrev:
                        colour = RouteColorEnum.ActiveRouteLegFuture;
                        break;
                    case RoutePointRank.Previous:
                        colour = RouteColorEnum.ActiveRouteLegCurrent;
                        break;
                    case RoutePointRank.PassedNext:
                    case RoutePointRank.Passed:
                        colour = RouteColorEnum.ActiveRouteLegPast;
                        break;
                }
                pen = r.GetSharedPen(colour);
            }
            else if (ID == s.Edited)
            {
                if (s.EditedBy == Canvas.ViewHandler)
                {
                    pen = r.GetSharedPen(RouteColorEnum.EditRouteOld);
                }
                else
                {
                    pen = r.GetSharedPen(RouteColorEnum.EditRouteRemote);
                }
            }
            else if (ID == s.SelectedRoute)
            {
                // A selected route with no selected point gets the SelectedWpt pen, and one with a
                // selected point gets SelectedRouteLeg.
                if (s.SelectedRoutePoint == Guid.Empty)
                {
                    pen = r.GetSharedPen(RouteColorEnum.SelectedWpt);
                }
                else
                {
                    pen = r.GetSharedPen(RouteColorEnum.SelectedRouteLeg);
                }
            }
            else
            {
                pen = r.GetSharedPen(RouteColorEnum.RouteLeg);
            }
            return pen;
        }

        public override string ToString()
        {
            return string.Format("RouteShape({0},n={1})", _RouteID, _RoutePoints.Count);
        }
    }

    public class RouteShapeSearch : Layer.ISearch
    {
        public bool Match(IShape shape)
        {
            return (shape is RouteShape);
        }

    }

    public class SearchByRouteID : Layer.ISearch
    {
        Guid _ID;

        public SearchByRouteID(Guid id)
        {
            _ID = id;
        }

        public bool Match(IShape shape)
        {
            RouteShape route = shape as RouteShape;
            if (route == null)
            {
                return false;
            }
            return _ID == route.ID;
        }
    }

    /// <summary>
    /// Matches route points linked to the given waypoint. Passing Guid.Empty matches unlinked
    /// points.
    /// </summary>
    public class SearchRoutePointWithUserObjectRef : Layer.ISearch
    {
        Guid _WaypointID;

        public SearchRoutePointWithUserObjectRef(Guid wpid)
        {
            _WaypointID = wpid;
        }

        public bool Match(IShape shape)
        {
            return shape is RoutePointShape && ((RoutePointShape)shape).WaypointID == _WaypointID;
        }
    }

    public class RouteEditIH : PolylineIH
    {
        bool _RedrawOnMouseMoveEnabled;

        public RouteEditIH(RouteShape route, string layerName)
            : base(route, layerName)
        {
            // Vertices are picked within a 12-unit radius, preferring the nearest one.
            Radius = 12;
            PreferNearest = true;
        }

        RouteShape RouteShape
        {
            get { return (RouteShape)Polyline; }
        }

        protected override void Initialize()
        {
        }

        override public bool IsVertex(IShape shape)
        {
            return shape is RoutePointShape || shape is UserObjectShape;
        }

        /// <summary>
        /// Tolerance in meters is MapScale divided by 100. For example, a scale of 20000 gives 200
        /// m.
        /// </summary>
        protected override Distance Vicinity()
        {
            return Distance.Meters(Canvas.MapScale / 100);
        }

        /// <summary>
        /// Decides whether a dragged shape may move and prepares its edit state. There are three
        /// cases: a vertex of this route, a user object, or a route point outside this polyline.
        /// </summary>
        protected override bool CanMove(IShape shape)
        {
            if (Contains(shape))
            {
                if (Snap)
                {
                    return true;
                }
                // Allow snapping to same point as another route point.
                RoutePointShape rp = (RoutePointShape)shape;
                GlobePoint v = rp.Position;
                int i = RouteShape.Count;
                while (i-- > 0)
                {
                    IPosition v2 = RouteShape[i];
                    if (v2.Position.ExactlyEquals(v))
                    {
                        if (rp == v2)
                        {
                            rp.LinkID = rp.WaypointID = Guid.Empty;
                            return true;
                        }
                        return false;
                    }
                }
                return false;
            }
            else if (shape is UserObjectShape)
            {
                // A user object can move only with snapping on, when this route has a vertex
                // linked to it and it lacks the Sidewindow flag. Its edit begins on the first such
                // move.
                if (!Snap)
                {
                    return false;
                }
                UserObjectShape uos = (UserObjectShape)shape;
                RoutePointShape w = RouteShape.Waypoint(uos.ID);
                if (w == null)
                {
                    return false;
                }
                UserObject obj = SharedModuleManager.UserObjectHandler.UserObject(uos.ID);
                if (obj == null)
                {
                    return false;
                }
                bool dynamic = !obj.OneOf(UserObjectFlags.Sidewindow);       // Any user object that can be moved.
                if (dynamic && !uos.EditMode)
                {
                    RouteShape.RegisterChange(uos);
                    uos.BeginEdit();
                }
                return dynamic;
            }
            // A route point outside this polyline must be linked, belong to a non-temporary route,
            // and share its waypoint with a vertex of this route. With snapping it is registered
            // and edited once, and without snapping it loses its links and cannot move.
            RoutePointShape p = (RoutePointShape)shape;
            if (p.WaypointID == Guid.Empty && p.LinkID == Guid.Empty)
            {
                return false;
            }
            if (p.RouteShape.Route().IsTemporary)
            {
                return false;
            }
            if (RouteShape.Waypoint(p.WaypointID) == null)
            {
                return false;
            }
            if (Snap)
            {
                if (!RouteShape.RegisterChange(p))
                {
                    p.BeginEdit();
                }
            }
            else
            {
                p.LinkID = p.WaypointID = Guid.Empty;
            }
            return Snap;
        }

        /// <summary>
        /// Only the voyage's current route point is protected. When there is no current point,
        /// everything may be deleted.
        /// </summary>
        protected override bool CanDelete(IShape shape)
        {
            Guid currentRPID = SharedModuleManager.VoyageHandler.CurrentRoutePointID;
            if (currentRPID == Guid.Empty)
            {
                return true;
            }
            return !(shape is RoutePointShape) || ((RoutePointShape)shape).RoutePointID != currentRPID;
        }


        public bool RedrawOnMouseMoveEnabled
        {
            get { return _RedrawOnMouseMoveEnabled; }
            set { _RedrawOnMouseMoveEnabled = value; }
        }

        /// <summary>
        /// The redraw happens only while extending an end or the start. Clearing the suppression
        /// flag lets Draw show the rubberband to the cursor.
        /// </summary>
        public override bool MouseMove(object sender, MouseEventArgs ev)
        {
            base.MouseMove(sender, ev);
            if (_RedrawOnMouseMoveEnabled)
            {
                if (Mode == PolylineEditMode.EditEnd || Mode == PolylineEditMode.EditStart)
                {
                    RouteShape.SuppressRubberband = false;
                    Canvas.Redraw();
                }
            }
            return false;
        }

        /// <summary>
        /// Hides the rubberband once the cursor leaves the canvas.
        /// </summary>
        public override bool MouseLeave(object sender, EventArgs ev)
        {
            RouteShape.SuppressRubberband = true;
            return base.MouseLeave(sender, ev);
        }

        /// <summary>
        /// Expects a RoutePointShape. Its linked waypoint is queued so that EndEdit can check it
        /// for auto-deletion.
        /// </summary>
        protected override void DeleteNotify(IShape shape)
        {
            RoutePointShape p = shape as RoutePointShape;
            if (p.WaypointID != Guid.Empty)
            {
                RouteShape.RegisterDelete(p.WaypointID);
            }
        }

    }

    //========================================================================================
    public class OriginPointShape : IPosition, IShape
    {
        GlobePoint _Position;

        public OriginPointShape()
        {
        }

        public bool Contains(IGlobeContext g, GlobePoint pos)
        {
            return false;
        }

        public void OnRemove()
        {
        }

        public string Label { get { return null; } set { } }

        public void Move(GlobePoint pos)
        {
        }

        /// <summary>
        /// Drawn as a circle of radius 12 at Position, which RouteShape.Draw sets to the voyage
        /// origin before each call. Contains always returns false, so the marker is never hit.
        /// </summary>
        public void Draw(IGlobeContext g)
        {
            g.DrawCircle(Position, 12);
        }

        public GlobePoint Position
        {
            get { return _Position; }
            set { _Position = value; }
        }

    }
}
