/*
 * Base class for the chart tests. Each test gets a fresh 400 x 300 canvas with a "Routes" layer,
 * plus helpers that store routes and auto-delete waypoints in the SharedModuleManager handlers,
 * add them as shapes and place them by device pixel. Other helpers render the canvas to a bitmap
 * and feed mouse events into it. The constructor clears the voyage and selection fields, so every
 * test starts with no current route and nothing selected or edited, and Dispose releases the
 * canvas after the test.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.SharedLocalModules;
using Torrimex.Navsuite.SharedUI;
using Torrimex.Navsuite.UICanvas;
using Torrimex.Navsuite.VoyageControl;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torrimex.Navsuite.Tests
{
    /// <summary>
    /// A 400 x 300 chart at 1:20000 with a "Routes" layer; no voyage, nothing selected.
    /// </summary>
    public abstract class ChartTest : IDisposable
    {
        protected Canvas _Canvas = new Canvas();
        protected Layer _Layer;
        protected VoyageHandler _Voyage = SharedModuleManager.VoyageHandler;
        protected SelectionHandler _Selection = SharedModuleManager.SelectionHandler;

        protected ChartTest()
        {
            _Canvas.Size = new Size(400, 300);
            _Canvas.Centre = new GlobePoint(50, 0);
            _Canvas.MapScale = 20000;
            _Layer = _Canvas.Layer("Routes");
            // These are cleared because the handlers come from SharedModuleManager and would
            // otherwise keep what an earlier test set, such as the current point in
            // VoyageRanksPickLegAndPointColours.
            _Voyage.CurrentRouteID = _Voyage.CurrentRoutePointID = Guid.Empty;
            _Selection.Edited = _Selection.SelectedRoute = _Selection.SelectedRoutePoint = Guid.Empty;
            _Selection.EditedBy = null;
        }

        /// <summary>
        /// Tests place points by device pixel; the geographic position follows from the centre and
        /// scale set in the constructor.
        /// </summary>
        protected GlobePoint At(int x, int y)
        {
            return _Canvas.ToGlobe(new Point(x, y));
        }

        /// <summary>A stored route; point i links to links[i] where given.</summary>
        protected Route NewRoute(GlobePoint[] positions, params Guid[] links)
        {
            // Point i gets links[i] when i < links.Length and Guid.Empty otherwise, so
            // NewRoute(three points, Guid.Empty, w1.ID) links only point 1, to w1.
            Route route = new Route(Guid.NewGuid(), positions.Select((p, i) =>
                new RoutePoint(Guid.NewGuid(), p, i < links.Length ? links[i] : Guid.Empty)));
            SharedModuleManager.RouteHandler.StoreRoute(route);
            return route;
        }

        protected RouteShape AddRoute(Route route)
        {
            return RouteShape.AddToLayer(_Canvas, route.ID, _Layer, 0);
        }

        /// <summary>An auto-delete waypoint, shown on the "Waypoints" layer.</summary>
        protected Waypoint NewWaypoint(GlobePoint p, UserObjectFlags flags)
        {
            Waypoint w = new Waypoint(p, flags, true);
            SharedModuleManager.UserObjectHandler.Add(w);
            // The shape keeps the position it was built with; moving the waypoint in the handler
            // replaces only the waypoint's own field.
            _Canvas.Layer("Waypoints").Add(new UserObjectShape(w));
            return w;
        }

        protected Bitmap Draw()
        {
            Bitmap b = new Bitmap(_Canvas.Width, _Canvas.Height);
            _Canvas.DrawToBitmap(b, new Rectangle(Point.Empty, _Canvas.Size));
            return b;
        }

        protected static void AssertColour(Color expected, Bitmap b, int x, int y)
        {
            // ARGB values are compared because Color equality also compares names, so a named
            // colour and a pixel with the same ARGB would not be equal.
            Assert.Equal(expected.ToArgb(), b.GetPixel(x, y).ToArgb());
        }

        /// <summary>Sends a mouse event through the canvas, as Windows Forms does.</summary>
        protected void Mouse(string handler, MouseButtons button, int x, int y)
        {
            // The mouse handlers are protected, so they are found by name through reflection; the
            // event has one click and no wheel delta, and a wrong name makes GetMethod return null
            // and Invoke throw.
            typeof(Canvas).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(_Canvas, new object[] { new MouseEventArgs(button, 1, x, y, 0) });
        }

        protected static RouteResources Resources
        {
            get { return RouteResources.Instance(0); }
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test, releasing the canvas made for that test.
            _Canvas.Dispose();
        }
    }
}
