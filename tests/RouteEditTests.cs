/*
 * Drives the route editing of a RouteShape. Most tests start an edit with Edit, which marks the
 * selection and installs a RouteEditIH as the view handler's interaction handler. They then send
 * presses and drags through the canvas and check the point shapes, the stored Route and the
 * waypoints left in the UserObjectHandler. One test calls the shape's editing methods directly, to
 * show how EndEdit writes changes back and which auto-delete waypoints it removes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.SharedLocalModules;
using Torrimex.Navsuite.SharedUI;
using Torrimex.Navsuite.UICanvas;
using Torrimex.Navsuite.UICanvas.InteractionHandlers;

namespace Torrimex.Navsuite.Tests
{
    public class RouteEditTests : ChartTest
    {
        UserObjectHandler _UserObjects = SharedModuleManager.UserObjectHandler;

        /// <summary>
        /// Marks the route as edited by the view handler, puts the shape in edit mode and makes a
        /// RouteEditIH for the "Routes" layer the current interaction handler, so the mouse events
        /// that follow reach it; the editor is returned so a test can set Snap, Mode or
        /// RedrawOnMouseMoveEnabled.
        /// </summary>
        RouteEditIH Edit(RouteShape shape)
        {
            _Selection.Edited = shape.ID;
            _Selection.EditedBy = _Canvas.ViewHandler;
            shape.BeginEdit();
            RouteEditIH editor = new RouteEditIH(shape, "Routes");
            _Canvas.ViewHandler.CurrentInteractionHandler = editor;
            return editor;
        }

        /// <summary>
        /// A drag with the same start and end, as in Drag(50, 50, 50, 50), acts as a click at that
        /// pixel.
        /// </summary>
        void Drag(int x0, int y0, int x1, int y1)
        {
            Mouse("OnMouseDown", MouseButtons.Left, x0, y0);
            Mouse("OnMouseMove", MouseButtons.Left, x1, y1);
            Mouse("OnMouseUp", MouseButtons.Left, x1, y1);
        }

        [Fact]
        public void EndEditCommitsAPointAndDeletesOnlyUnreferencedAutoDeleteWaypoints()
        {
            // w1 is linked only from point 1 of this route, while w2 is linked from point 2 and
            // from the one-point route stored next, so after both points are unlinked only w1 has
            // no route point referring to it.
            Waypoint w1 = NewWaypoint(At(200, 150), UserObjectFlags.None);
            Waypoint w2 = NewWaypoint(At(300, 150), UserObjectFlags.None);
            Route route = NewRoute(new[] { At(100, 150), At(200, 150), At(300, 150) }, Guid.Empty, w1.ID, w2.ID);
            NewRoute(new[] { At(300, 150) }, w2.ID);
            RouteShape shape = AddRoute(route);
            shape.BeginEdit();
            // Each point is registered as changed, put in edit mode and unlinked; only point 1 is
            // then moved, 100 px down.
            foreach (RoutePointShape p in new[] { shape[1], shape[2] })
            {
                shape.RegisterChange(p);
                p.BeginEdit();
                p.WaypointID = Guid.Empty;
            }
            ((RoutePointShape)shape[1]).Move(At(200, 250));
            // As the asserts show, EndEdit writes the moved position and cleared links to the
            // stored route and deletes the auto-delete waypoint that no route point links to any
            // more.
            shape.EndEdit();

            Assert.True(route.Point(1).Position.ExactlyEquals(At(200, 250)));
            Assert.Equal(Guid.Empty, route.Point(1).WaypointID);
            Assert.Equal(Guid.Empty, route.Point(2).WaypointID);
            Assert.Null(_UserObjects.UserObject(w1.ID));
            Assert.NotNull(_UserObjects.UserObject(w2.ID));
        }

        [Fact]
        public void DragMovesAPointOffItsWaypointAndUnlinksIt()
        {
            // Without Snap, dragging the linked point from the waypoint's pixel to (250, 220)
            // moves only the point shape: its local link is cleared, the shape reports a change,
            // and the waypoint's shape stays at (200, 150).
            Waypoint w = NewWaypoint(At(200, 150), UserObjectFlags.None);
            RouteShape shape = AddRoute(NewRoute(new[] { At(100, 150), At(200, 150) }, Guid.Empty, w.ID));
            Edit(shape);
            Drag(200, 150, 250, 220);

            RoutePointShape p = (RoutePointShape)shape[1];
            Assert.Equal(new Point(250, 220), _Canvas.ToDev(p.Position));
            Assert.Equal(Guid.Empty, p.LocalWaypointID);
            Assert.True(shape.HasChanged());
            Layer layer;
            Assert.Equal(new Point(200, 150), _Canvas.ToDev(((UserObjectShape)_Canvas.FindFirst(new SearchByUserObjectID(w.ID), out layer)).Position));
        }

        [Fact]
        public void SnapDragsTheWaypointAlongAndEndEditNormalizesTheRoute()
        {
            // With Snap set, the same drag moves the waypoint too, and after EndEdit the stored
            // point keeps its link and sits exactly on the waypoint's new position.
            Waypoint w = NewWaypoint(At(200, 150), UserObjectFlags.None);
            Route route = NewRoute(new[] { At(100, 150), At(200, 150) }, Guid.Empty, w.ID);
            RouteShape shape = AddRoute(route);
            Edit(shape).Snap = true;
            Drag(200, 150, 250, 220);
            shape.EndEdit();

            Assert.Equal(new Point(250, 220), _Canvas.ToDev(w.Position));
            Assert.True(route.Point(1).Position.ExactlyEquals(w.Position));
            Assert.Equal(w.ID, route.Point(1).WaypointID);
        }

        [Fact]
        public void PressNearALegInsertsAPoint()
        {
            // The press at (200, 155) is 5 px below the leg from x = 100 to x = 300, about 26 m at
            // 5.29 m a pixel and inside the 20000 / 400 = 50 m that AppSettingsHelper's rule
            // gives; a point is inserted as point 1, dragged to (210, 160), and its shape added to
            // the layer.
            RouteShape shape = AddRoute(NewRoute(new[] { At(100, 150), At(300, 150) }));
            Edit(shape);
            Drag(200, 155, 210, 160);

            Assert.Equal(3, shape.Count);
            Assert.Equal(new Point(210, 160), _Canvas.ToDev(shape[1].Position));
            Assert.Contains((IShape)shape[1], _Layer.Shapes);
        }

        [Fact]
        public void PressOnEmptyChartExtendsTheRouteInEditModeWithRubberband()
        {
            // A press away from the route in the default mode adds nothing; in EditStart a click
            // puts a new first point at the click, and in EditEnd a click appends one, giving 4
            // points with the last at (300, 50).
            RouteShape shape = AddRoute(NewRoute(new[] { At(100, 150), At(200, 150) }));
            RouteEditIH editor = Edit(shape);
            Mouse("OnMouseDown", MouseButtons.Left, 300, 50);
            Assert.Equal(2, shape.Count);

            editor.Mode = PolylineEditMode.EditStart;
            Drag(50, 50, 50, 50);
            Assert.Equal(new Point(50, 50), _Canvas.ToDev(shape[0].Position));
            editor.Mode = PolylineEditMode.EditEnd;
            Drag(300, 50, 300, 50);
            Assert.Equal(4, shape.Count);
            Assert.Equal(new Point(300, 50), _Canvas.ToDev(shape[3].Position));

            // RouteEditRubberband is true by default, so moving to (300, 250) draws a line from
            // the last point at (300, 50) to the mouse, and its midpoint (300, 150) is expected in
            // dark red.
            editor.RedrawOnMouseMoveEnabled = true;
            Mouse("OnMouseMove", MouseButtons.None, 300, 250);
            AssertColour(Color.DarkRed, Draw(), 300, 150);
        }

        [Fact]
        public void RightPressDeletesAPointButNotTheCurrentOne()
        {
            // Point 1 is the voyage's current point, so the right press on it is refused while the
            // one on point 2 deletes that point and its shape; the shape is taken beforehand
            // because shape[2] no longer exists after the deletion.
            Route route = NewRoute(new[] { At(100, 150), At(200, 150), At(300, 150) });
            RouteShape shape = AddRoute(route);
            _Voyage.CurrentRouteID = route.ID;
            _Voyage.CurrentRoutePointID = route.Point(1).ID;
            Edit(shape);
            IShape last = (IShape)shape[2];
            Mouse("OnMouseDown", MouseButtons.Right, 200, 150);
            Mouse("OnMouseDown", MouseButtons.Right, 300, 150);

            Assert.Equal(2, shape.Count);
            Assert.Equal(route.Point(1).ID, ((RoutePointShape)shape[1]).RoutePointID);
            Assert.DoesNotContain(last, _Layer.Shapes);
        }
    }
}
