/*
 * Builds a five-point route whose fourth point is linked to a waypoint at the same position. It
 * stores the route, makes it the voyage's current route, and shows it on a chart canvas with an
 * edit handler attached. While the window is open, the mouse changes only the shape. After the
 * window closes, a changed shape is copied back into a new Route under the same ID, and the stored
 * route and whether the waypoint still exists are printed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.SharedLocalModules;
using Torrimex.Navsuite.SharedUI;
using Torrimex.Navsuite.UICanvas;
using Torrimex.Navsuite.UICanvas.InteractionHandlers;
using Torrimex.Navsuite.VoyageControl;

namespace Torrimex.Navsuite.Examples
{
    /// <summary>
    /// Shows a route on a chart for editing with the mouse: drag a point, press near a leg to insert
    /// one, press on empty chart to extend the route, right-press a point to delete it. Closing the
    /// window commits the edit and prints the route.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            RouteHandler routes = SharedModuleManager.RouteHandler;
            UserObjectHandler userObjects = SharedModuleManager.UserObjectHandler;
            // The waypoint sits exactly on track row 3 (50.79, -1.12), so the route point linked
            // to it starts at the waypoint's position.
            Waypoint waypoint = new Waypoint(new GlobePoint(50.79, -1.12), UserObjectFlags.None, true);
            userObjects.Add(waypoint);

            double[,] track = { { 50.76, -1.30 }, { 50.78, -1.25 }, { 50.80, -1.20 }, { 50.79, -1.12 }, { 50.82, -1.06 } };
            List<RoutePoint> points = new List<RoutePoint>();
            for (int i = 0; i < track.GetLength(0); i++)
            {
                // Only row index 3 is linked to the waypoint; the other points carry no link.
                points.Add(new RoutePoint(Guid.NewGuid(), new GlobePoint(track[i, 0], track[i, 1]), i == 3 ? waypoint.ID : Guid.Empty));
            }
            Route route = new Route(Guid.NewGuid(), points);
            routes.StoreRoute(route);

            VoyageHandler voyage = SharedModuleManager.VoyageHandler;
            voyage.CurrentRouteID = route.ID;
            // Point(2) picks the third point by index, here (50.80, -1.20).
            voyage.CurrentRoutePointID = route.Point(2).ID;
            voyage.Origin = new GlobePoint(50.77, -1.22);

            Form form = new Form();
            form.Text = "Route edit";
            form.ClientSize = new Size(800, 500);
            Canvas canvas = new Canvas();
            canvas.Dock = DockStyle.Fill;
            canvas.Centre = new GlobePoint(50.79, -1.18);
            canvas.MapScale = 90000;
            form.Controls.Add(canvas);

            // Layer("Routes") creates the routes layer first, so the "Waypoints" layer, created on
            // the next line, is painted over it.
            RouteShape shape = RouteShape.AddToLayer(canvas, route.ID, canvas.Layer("Routes"), 0);
            canvas.Layer("Waypoints").Add(new UserObjectShape(waypoint));

            SelectionHandler selection = SharedModuleManager.SelectionHandler;
            selection.Edited = route.ID;
            selection.EditedBy = canvas.ViewHandler;
            shape.BeginEdit();
            RouteEditIH editor = new RouteEditIH(shape, "Routes");
            editor.Mode = PolylineEditMode.EditEnd;
            editor.RedrawOnMouseMoveEnabled = true;
            // Assigning the handler attaches it to the canvas, and from then on the canvas passes
            // every mouse down, move, up and leave to it.
            canvas.ViewHandler.CurrentInteractionHandler = editor;

            Application.Run(form);

            // Nothing is written back unless the shape changed. Vertices added during editing have
            // no route point ID yet, so they get fresh ones before the route is rebuilt.
            if (shape.HasChanged())
            {
                List<RoutePoint> edited = new List<RoutePoint>();
                foreach (RoutePointShape p in shape.Vertices)
                {
                    if (p.RoutePointID == Guid.Empty)
                    {
                        p.RoutePointID = Guid.NewGuid();
                    }
                    edited.Add(new RoutePoint(p.RoutePointID, p.Position, p.WaypointID));
                }
                // StoreRoute replaces the stored route that has the same ID, so the original Route
                // object leaves the library.
                routes.StoreRoute(new Route(route.ID, edited));
            }
            shape.EndEdit();

            // Reads the route back from the library, so the output shows what was stored, edited
            // or not.
            route = routes.Route(route.ID);
            for (int i = 0; i < route.Count; i++)
            {
                RoutePoint p = route.Point(i);
                Console.WriteLine("{0}: {1} waypoint {2}", i + 1, p.Position, p.WaypointID);
            }
            Console.WriteLine("waypoint {0} {1}", waypoint.ID, userObjects.UserObject(waypoint.ID) == null ? "deleted" : "exists");
        }
    }
}
