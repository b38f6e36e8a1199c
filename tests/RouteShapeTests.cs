/*
 * Checks how a RouteShape measures, draws, hit-tests and is found on the chart. Colours are read
 * back from rendered bitmaps and compared with the pens and brushes of RouteResources, with the
 * selection and voyage handlers set to pick the route, the point and the voyage ranks. Other tests
 * cover the arrival line, the man-over-board box, the layer searches and palette changes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Xunit;

using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.SharedLocalModules;
using Torrimex.Navsuite.SharedUI;
using Torrimex.Navsuite.UICanvas;
using Torrimex.Navsuite.VoyageControl;

namespace Torrimex.Navsuite.Tests
{
    public class RouteShapeTests : ChartTest
    {
        /// <summary>
        /// Fill colours are read from the shared brush, which the cast requires to be a SolidBrush;
        /// Line reads the colour of the shared pen.
        /// </summary>
        static Color Fill(RouteColorEnum e)
        {
            return ((SolidBrush)Resources.GetSharedBrush(e)).Color;
        }

        static Color Line(RouteColorEnum e)
        {
            return Resources.GetSharedPen(e).Color;
        }

        [Fact]
        public void LengthIsTheSumOfTheLegs()
        {
            // The points are 0, 1 and 3 minutes of latitude north of 50°, giving legs of 1 and 2
            // minutes; the test expects each minute to measure one nautical mile of 1852 m, so
            // 5556 m to 3 decimal places.
            Route route = NewRoute(new[] { new GlobePoint(50, 0), new GlobePoint(50 + 1 / 60.0, 0), new GlobePoint(50 + 3 / 60.0, 0) });
            Assert.Equal(3 * 1852, AddRoute(route).Length.InMeters, 3);
        }

        [Fact]
        public void DrawsLegsAndPointsInRouteAndSelectionColours()
        {
            // (200, 150) is the middle of the leg, (100, 150) the centre of point 0 and (100, 138)
            // a pixel 12 px above it, which is expected in the canvas's first pen colour while
            // nothing is selected.
            Route route = NewRoute(new[] { At(100, 150), At(300, 150) });
            AddRoute(route);
            Bitmap b = Draw();
            AssertColour(Line(RouteColorEnum.RouteLeg), b, 200, 150);
            AssertColour(Fill(RouteColorEnum.RouteWpt), b, 100, 150);
            AssertColour(_Canvas.PenSet[0].Color, b, 100, 138);

            // Selecting the route turns the leg and the pixel above point 0 to the SelectedWpt pen
            // colour.
            _Selection.SelectedRoute = route.ID;
            b = Draw();
            AssertColour(Line(RouteColorEnum.SelectedWpt), b, 200, 150);
            AssertColour(Line(RouteColorEnum.SelectedWpt), b, 100, 138);

            // Selecting point 1 as well gives the leg the SelectedRouteLeg colour, the pixel above
            // point 0 SelectedRouteWpt and the pixel above point 1 SelectedWpt.
            _Selection.SelectedRoutePoint = route.Point(1).ID;
            b = Draw();
            AssertColour(Line(RouteColorEnum.SelectedRouteLeg), b, 200, 150);
            AssertColour(Line(RouteColorEnum.SelectedRouteWpt), b, 100, 138);
            AssertColour(Line(RouteColorEnum.SelectedWpt), b, 300, 138);
        }

        [Fact]
        public void VoyageRanksPickLegAndPointColours()
        {
            // Five points 80 px apart, with point 2 at (200, 150) current and the voyage origin
            // below it at (200, 280); legs are sampled at their midpoints and points at their
            // centres, each expected in the colour for its rank.
            Route route = NewRoute(new[] { At(40, 150), At(120, 150), At(200, 150), At(280, 150), At(360, 150) });
            AddRoute(route);
            _Voyage.CurrentRouteID = route.ID;
            _Voyage.CurrentRoutePointID = route.Point(2).ID;
            _Voyage.Origin = At(200, 280);
            Bitmap b = Draw();
            AssertColour(Line(RouteColorEnum.ActiveRouteLegCurrent), b, 80, 150);
            AssertColour(Line(RouteColorEnum.ActiveRouteLegFuture), b, 160, 150);
            AssertColour(Line(RouteColorEnum.RouteLeg), b, 240, 150);
            AssertColour(Fill(RouteColorEnum.RouteWpt), b, 40, 150);
            AssertColour(Fill(RouteColorEnum.ActiveRouteWptPrevious), b, 120, 150);
            AssertColour(Fill(RouteColorEnum.ActiveRouteWptCurrent), b, 200, 150);
            AssertColour(Fill(RouteColorEnum.ActiveRouteWptNext), b, 280, 150);
            AssertColour(Fill(RouteColorEnum.ActiveRouteWptFuture), b, 360, 150);

            // Rank reports point 0 as Passed while point 2 is current, CurrentNoPrev once point 0
            // itself is current, and None for an ID in no route.
            Assert.Equal(RoutePointRank.Passed, _Voyage.Rank(route.Point(0).ID));
            _Voyage.CurrentRoutePointID = route.Point(0).ID;
            Assert.Equal(RoutePointRank.CurrentNoPrev, _Voyage.Rank(route.Point(0).ID));
            Assert.Equal(RoutePointRank.None, _Voyage.Rank(Guid.NewGuid()));
        }

        [Fact]
        public void ArrivalLineLiesWptArrivalDistBeforeTheDestination()
        {
            // A leg runs south to the destination at (300, 150), with the origin 200 px west of
            // it.
            Route route = NewRoute(new[] { At(300, 40), At(300, 150) });
            AddRoute(route);
            _Voyage.CurrentRouteID = route.ID;
            _Voyage.CurrentRoutePointID = route.Point(1).ID;
            _Voyage.Origin = At(100, 150);
            _Voyage.WptArrivalDist = Distance.Meters(200);
            Bitmap b = Draw();
            // 1:20000 at 96 dpi is 5.29 m a pixel: 200 m west of the destination is x = 262.
            AssertColour(Color.Gray, b, 262, 150);
            // At x = 224, about 400 m west of the destination, the canvas's first pen colour is
            // expected instead of gray.
            AssertColour(_Canvas.PenSet[0].Color, b, 224, 150);
        }

        [Fact]
        public void ManOverBoardBoxShowsForTheCurrentPointsWaypoint()
        {
            Waypoint mob = NewWaypoint(At(300, 100), UserObjectFlags.ManOverBoard);
            Route route = NewRoute(new[] { At(100, 100), At(300, 100) }, Guid.Empty, mob.ID);
            AddRoute(route);
            // Counts white pixels along the row 11 px above the bottom edge, where the box is
            // looked for.
            Func<Bitmap, int> whiteInBox = b =>
            {
                int n = 0;
                for (int x = 0; x < b.Width; x++)
                {
                    n += b.GetPixel(x, b.Height - 11).ToArgb() == Color.White.ToArgb() ? 1 : 0;
                }
                return n;
            };
            // Nothing white is expected there while no route is current; once the point linked to
            // the man-over-board waypoint is current, more than 20 white pixels are expected.
            Assert.Equal(0, whiteInBox(Draw()));
            _Voyage.CurrentRouteID = route.ID;
            _Voyage.CurrentRoutePointID = route.Point(1).ID;
            Assert.True(whiteInBox(Draw()) > 20);
        }

        [Fact]
        public void ContainsOnlyNearALegOrPoint()
        {
            Route route = NewRoute(new[] { At(100, 150), At(300, 150) });
            RouteShape shape = AddRoute(route);
            RoutePointShape point = (RoutePointShape)shape[0];
            using (Bitmap b = new Bitmap(1, 1))
            using (Graphics gr = Graphics.FromImage(b))
            {
                // The 1 x 1 bitmap only supplies the Graphics that the GlobeContext for these hit
                // tests is built on.
                GlobeContext g = new GlobeContext(_Canvas, gr);
                // A position 5 px from the leg, about 26 m, hits and one 20 px away, about 106 m,
                // misses; point 0 is hit 10 px right of its centre but not 40 px below it.
                Assert.True(shape.Contains(g, At(200, 155)));
                Assert.False(shape.Contains(g, At(200, 170)));
                Assert.True(point.Contains(g, At(110, 150)));
                Assert.False(point.Contains(g, At(100, 190)));

                // While the view handler edits, the route shape is not hit even on its leg, and
                // with ShowCurrentWaypointOnly set, point 0, which is not current, is not hit even
                // at its centre.
                _Selection.EditedBy = _Canvas.ViewHandler;
                Assert.False(shape.Contains(g, At(200, 150)));
                shape.ShowCurrentWaypointOnly = true;
                Assert.False(point.Contains(g, At(100, 150)));
            }
        }

        [Fact]
        public void SearchesFindTheShapesUntilRemovedFromTheLayer()
        {
            Waypoint w = NewWaypoint(At(300, 150), UserObjectFlags.None);
            Route route = NewRoute(new[] { At(100, 150), At(300, 150) }, Guid.Empty, w.ID);
            RouteShape shape = AddRoute(route);
            Layer layer;
            // Each search returns the first matching shape and reports its layer; point 1 is found
            // by its waypoint link and point 0 by its route point ID.
            Assert.Same(shape, _Canvas.FindFirst(new RouteShapeSearch(), out layer));
            Assert.Same(_Layer, layer);
            Assert.Same(shape, _Canvas.FindFirst(new SearchByRouteID(route.ID), out layer));
            Assert.Null(_Canvas.FindFirst(new SearchByRouteID(Guid.NewGuid()), out layer));
            Assert.Same(shape[1], _Canvas.FindFirst(new SearchRoutePointWithUserObjectRef(w.ID), out layer));
            Assert.Same(shape[0], _Canvas.FindFirst(new SearchByRoutePointID(route.Point(0).ID), out layer));

            // RemoveFromLayer takes out the route and its point shapes; the waypoint's shape is on
            // the "Waypoints" layer, so the Routes layer ends empty.
            shape.RemoveFromLayer(_Layer);
            Assert.Empty(_Layer.Shapes);
        }

        [Fact]
        public void SetPaletteKeepsPenWidthsAndDash()
        {
            // After SetPalette the pen for the current active leg still has width 2 and the
            // waypoint link pen is still dashed.
            Resources.SetPalette();
            Assert.Equal(2f, Resources.GetSharedPen(RouteColorEnum.ActiveRouteLegCurrent).Width);
            Assert.Equal(DashStyle.Dash, Resources.GetSharedPen(RouteColorEnum.WaypointLink).DashStyle);
        }
    }
}
