/*
 * A WinForms control that projects globe positions to pixels around Centre at a scale of
 * 1:MapScale. It paints its layers' shapes in list order and forwards mouse events to whichever
 * interaction handler its ViewHandler holds. Layers are found or created by name, and FindFirst
 * searches them from the bottom up. The ViewHandler is made together with the canvas and attaches
 * each handler assigned to it, so the handler can reach the canvas for projection, layers and
 * redraws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.UICanvas.InteractionHandlers;

namespace Torrimex.Navsuite.UICanvas
{
    /// <summary>
    /// The chart view: draws its layers around Centre at MapScale, and hands its mouse
    /// events to the current interaction handler of its <see cref="ViewHandler"/>.
    /// </summary>
    public class Canvas : Control
    {
        // Chart scale 1 : MapScale on a 96 dpi screen.
        const double MetersPerInch = 0.0254;
        /// <summary>
        /// With these constants, PixelsPerDegree at MapScale 90000 is 111120 × 96 / (90000 ×
        /// 0.0254), about 4666.5.
        /// </summary>
        const double Dpi = 96;

        List<Layer> _Layers = new List<Layer>();
        Dictionary<string, int> _ResourceGroups = new Dictionary<string, int>();
        ViewHandler _ViewHandler;
        PenSet _PenSet;
        GlobePoint _Centre;
        double _MapScale = 50000;
        Point _Cursor;

        public Canvas()
        {
            _ViewHandler = new ViewHandler(this);
            _PenSet = new PenSet(new int[] { 0, 1, 2, 3, 4, 5, 6, 7 });
            _PenSet.CreatePens();
            // Painting into a back buffer keeps the frequent redraws during dragging from
            // flickering.
            DoubleBuffered = true;
        }

        public ViewHandler ViewHandler
        {
            get { return _ViewHandler; }
        }

        public PenSet PenSet
        {
            get { return _PenSet; }
        }

        public GlobePoint Centre
        {
            get { return _Centre; }
            set { _Centre = value; }
        }

        public double MapScale
        {
            get { return _MapScale; }
            set { _MapScale = value; }
        }

        public List<Layer> Layers
        {
            get { return _Layers; }
        }

        /// <summary>
        /// The layer of that name; it is added on top when there is none.
        /// </summary>
        public Layer Layer(string name)
        {
            Layer layer = _Layers.Find(l => l.Name == name);
            if (layer == null)
            {
                layer = new Layer(name);
                // A new layer is appended, so it is painted after the existing ones and lies on
                // top of them.
                _Layers.Add(layer);
            }
            return layer;
        }

        public int ResourceGroupNumber(string resource)
        {
            int group;
            // A resource that was never set belongs to group 0.
            return _ResourceGroups.TryGetValue(resource, out group) ? group : 0;
        }

        public void SetResourceGroupNumber(string resource, int group)
        {
            _ResourceGroups[resource] = group;
        }

        public IShape FindFirst(Layer.ISearch search, out Layer layer)
        {
            foreach (Layer l in _Layers)
            {
                // The first matching shape in the lowest layer wins; when nothing matches, layer
                // comes back null.
                IShape shape = l.Shapes.Find(search.Match);
                if (shape != null)
                {
                    layer = l;
                    return shape;
                }
            }
            layer = null;
            return null;
        }

        double PixelsPerDegree
        {
            get { return GlobeCalc.MetersPerDegree * Dpi / (_MapScale * MetersPerInch); }
        }

        double LonScale
        {
            // One degree of longitude shrinks by cos(latitude) of the centre; at 50.79° the factor
            // is about 0.632.
            get { return Math.Cos(_Centre.Lat * Math.PI / 180); }
        }

        public Point ToDev(GlobePoint pos)
        {
            double m = PixelsPerDegree;
            // Width/2 and Height/2 are integer divisions, and y grows downward, so latitude is
            // subtracted. ToGlobe inverts this mapping apart from the rounding to whole pixels.
            return new Point((int)Math.Round(Width / 2 + (pos.Lon - _Centre.Lon) * LonScale * m),
                (int)Math.Round(Height / 2 - (pos.Lat - _Centre.Lat) * m));
        }

        public GlobePoint ToGlobe(Point p)
        {
            double m = PixelsPerDegree;
            return new GlobePoint(_Centre.Lat - (p.Y - Height / 2) / m, _Centre.Lon + (p.X - Width / 2) / m / LonScale);
        }

        public GlobePoint CursorPosition()
        {
            // Uses the last pointer position OnMouseMove saw, which is (0,0) before any move.
            return ToGlobe(_Cursor);
        }

        public void Redraw()
        {
            // Only marks the control for repainting; OnPaint runs later from the message loop.
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            GlobeContext g = new GlobeContext(this, e.Graphics);
            foreach (Layer layer in _Layers)
            {
                foreach (IShape shape in layer.Shapes)
                {
                    // All shapes of one paint draw through the same GlobeContext, so a pen, brush
                    // or arrow one shape leaves set carries over to the next unless the shape
                    // restores it.
                    shape.Draw(g);
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (_ViewHandler.CurrentInteractionHandler != null)
            {
                // The handler's bool result is ignored here.
                _ViewHandler.CurrentInteractionHandler.MouseDown(this, e);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The cursor is stored before the handler runs, so the handler's calls to
            // CursorPosition see this event's position.
            _Cursor = e.Location;
            if (_ViewHandler.CurrentInteractionHandler != null)
            {
                _ViewHandler.CurrentInteractionHandler.MouseMove(this, e);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (_ViewHandler.CurrentInteractionHandler != null)
            {
                _ViewHandler.CurrentInteractionHandler.MouseUp(this, e);
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (_ViewHandler.CurrentInteractionHandler != null)
            {
                _ViewHandler.CurrentInteractionHandler.MouseLeave(this, e);
            }
        }
    }

    /// <summary>
    /// The user's handling of one view: which interaction handler takes its mouse events.
    /// </summary>
    public class ViewHandler
    {
        Canvas _Canvas;
        InteractionHandler _CurrentInteractionHandler;

        public ViewHandler(Canvas canvas)
        {
            _Canvas = canvas;
        }

        public InteractionHandler CurrentInteractionHandler
        {
            get { return _CurrentInteractionHandler; }
            set
            {
                // Attaching sets the handler's canvas and runs its Initialize; assigning null
                // leaves the canvas forwarding no events.
                _CurrentInteractionHandler = value;
                if (value != null)
                {
                    value.Attach(_Canvas);
                }
            }
        }
    }
}
