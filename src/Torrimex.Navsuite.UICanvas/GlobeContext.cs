/*
 * Carries the drawing state shapes use while a canvas paints: a pen, a brush and an arrow setting
 * applied to a Graphics, with positions projected through the canvas. A shape can Save the three
 * settings, change them and Restore them afterwards. It draws circles, crosses and lines at globe
 * positions, with sizes in pixels. ArrowParam's length and width are multiplied by the pen width,
 * so arrows scale with the line.
 */
using System;
using System.Drawing;

using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.UICanvas
{
    /// <summary>
    /// Arrow head drawn on a line: Length back from the tip and Width to each side, in pen widths,
    /// with the tip at the fraction Position along the line.
    /// </summary>
    public class ArrowParam
    {
        float _Length;
        float _Width;
        float _Position;

        public ArrowParam(float length, float width, float position)
        {
            _Length = length;
            _Width = width;
            _Position = position;
        }

        public float Length
        {
            get { return _Length; }
        }

        public float Width
        {
            get { return _Width; }
        }

        public float Position
        {
            get { return _Position; }
        }
    }

    /// <summary>What <see cref="IGlobeContext.Save"/> keeps for <see cref="IGlobeContext.Restore"/>.</summary>
    public interface IGraphicsSettings
    {
    }

    public interface IGlobeContext
    {
        Point ToDev(GlobePoint pos);
        bool InCircle(GlobePoint centre, int radius, Point p);
        IGraphicsSettings Save();
        void Restore(IGraphicsSettings settings);
        Pen Pen { get; set; }
        Brush Brush { get; set; }
        ArrowParam Arrow { get; set; }
        Font Font { get; }
        Graphics Graphics { get; }
        void DrawCircle(GlobePoint centre, int radius);
        void DrawCross(GlobePoint centre, int size, bool diagonal);
        void DrawLine(GlobePoint from, GlobePoint to);
        void DrawLine(GlobePoint from, GlobePoint to, int arrowSegment);
    }

    /// <summary>
    /// Draws on a <see cref="System.Drawing.Graphics"/> at the projection of a <see cref="Canvas"/>.
    /// </summary>
    public class GlobeContext : IGlobeContext
    {
        class Settings : IGraphicsSettings
        {
            /// <summary>
            /// Only references are kept; the pen and brush objects are not copied.
            /// </summary>
            public Pen Pen;
            public Brush Brush;
            public ArrowParam Arrow;
        }

        Canvas _Canvas;
        Graphics _Graphics;
        Pen _Pen;
        Brush _Brush;
        ArrowParam _Arrow;

        public GlobeContext(Canvas canvas, Graphics graphics)
        {
            _Canvas = canvas;
            _Graphics = graphics;
        }

        public Point ToDev(GlobePoint pos)
        {
            return _Canvas.ToDev(pos);
        }

        public bool InCircle(GlobePoint centre, int radius, Point p)
        {
            Point c = ToDev(centre);
            // Compares squared pixel distance with squared radius, so no square root is needed; a
            // point exactly on the rim counts as inside.
            return (c.X - p.X) * (c.X - p.X) + (c.Y - p.Y) * (c.Y - p.Y) <= radius * radius;
        }

        public IGraphicsSettings Save()
        {
            Settings s = new Settings();
            s.Pen = _Pen;
            s.Brush = _Brush;
            s.Arrow = _Arrow;
            return s;
        }

        public void Restore(IGraphicsSettings settings)
        {
            // The cast throws InvalidCastException for settings not made by GlobeContext.Save.
            Settings s = (Settings)settings;
            _Pen = s.Pen;
            _Brush = s.Brush;
            _Arrow = s.Arrow;
        }

        public Pen Pen
        {
            get { return _Pen; }
            set { _Pen = value; }
        }

        public Brush Brush
        {
            get { return _Brush; }
            set { _Brush = value; }
        }

        public ArrowParam Arrow
        {
            get { return _Arrow; }
            set { _Arrow = value; }
        }

        public Font Font
        {
            get { return _Canvas.Font; }
        }

        public Graphics Graphics
        {
            get { return _Graphics; }
        }

        public void DrawCircle(GlobePoint centre, int radius)
        {
            Point c = ToDev(centre);
            if (_Brush != null)
            {
                // The fill goes first so the outline stays visible on top of it; with no brush,
                // only the outline is drawn.
                _Graphics.FillEllipse(_Brush, c.X - radius, c.Y - radius, 2 * radius, 2 * radius);
            }
            // The pen must be set before drawing, since Graphics throws ArgumentNullException for
            // a null pen.
            _Graphics.DrawEllipse(_Pen, c.X - radius, c.Y - radius, 2 * radius, 2 * radius);
        }

        public void DrawCross(GlobePoint centre, int size, bool diagonal)
        {
            Point c = ToDev(centre);
            // Without diagonal, d is 0 and the strokes are horizontal and vertical: size 5 at
            // (100,100) draws (95,100)-(105,100) and (100,105)-(100,95). With diagonal set, both
            // strokes tilt 45°.
            int d = diagonal ? size : 0;
            _Graphics.DrawLine(_Pen, c.X - size, c.Y - d, c.X + size, c.Y + d);
            _Graphics.DrawLine(_Pen, c.X - d, c.Y + size, c.X + d, c.Y - size);
        }

        public void DrawLine(GlobePoint from, GlobePoint to)
        {
            // -2 puts the arrow on every segment.
            DrawLine(from, to, -2);
        }

        /// <summary>
        /// Draws the line; the arrow, when set, goes on segment arrowSegment (-1 none, -2 all).
        /// The line is one straight segment, 0.
        /// </summary>
        public void DrawLine(GlobePoint from, GlobePoint to, int arrowSegment)
        {
            Point a = ToDev(from);
            Point b = ToDev(to);
            _Graphics.DrawLine(_Pen, a, b);
            double len = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
            // len > 0 skips the arrow when both ends land on the same pixel, where the unit vector
            // below would divide by zero.
            if (_Arrow != null && (arrowSegment == -2 || arrowSegment == 0) && len > 0)
            {
                // The unit direction from a to b, scaled to one pen width.
                float ux = (float)((b.X - a.X) / len) * _Pen.Width, uy = (float)((b.Y - a.Y) / len) * _Pen.Width;
                PointF tip = new PointF(a.X + (b.X - a.X) * _Arrow.Position, a.Y + (b.Y - a.Y) * _Arrow.Position);
                // Trace with a=(0,0), b=(100,0), pen width 2 and ArrowParam(3, 2, 0.5): u=(2,0),
                // tip=(50,0), base=(56,0), and the two strokes run from the tip to (56,4) and to
                // (56,-4).
                PointF back = new PointF(tip.X + ux * _Arrow.Length, tip.Y + uy * _Arrow.Length);
                _Graphics.DrawLine(_Pen, tip, new PointF(back.X - uy * _Arrow.Width, back.Y + ux * _Arrow.Width));
                _Graphics.DrawLine(_Pen, tip, new PointF(back.X + uy * _Arrow.Width, back.Y - ux * _Arrow.Width));
            }
        }
    }
}
