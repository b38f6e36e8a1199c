/*
 * Defines the base for handlers that receive a canvas's mouse events, and a handler that edits a
 * polyline with the mouse. A left press picks the movable vertex shapes under the pointer. When no
 * vertex is under it, the press instead creates a vertex and inserts it on a nearby leg or adds it
 * at an end. Later moves drag every picked shape to the pointer until release. A right press
 * removes one vertex of the polyline from both the polyline and the layer. Subclasses change these
 * rules by overriding IsVertex, Vicinity, CanMove, CanDelete and DeleteNotify.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.UICanvas.InteractionHandlers
{
    /// <summary>
    /// Takes the mouse events of a <see cref="Canvas"/> while it is the current interaction handler.
    /// </summary>
    public abstract class InteractionHandler
    {
        Canvas _Canvas;

        public Canvas Canvas
        {
            get { return _Canvas; }
        }

        internal void Attach(Canvas canvas)
        {
            _Canvas = canvas;
            // The canvas is set before Initialize runs, so overrides can already use Canvas.
            Initialize();
        }

        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// This handler when it is of that type, else null.
        /// </summary>
        public InteractionHandler Get(Type type)
        {
            // Matches the type itself and any base type or interface this handler has.
            return type.IsInstanceOfType(this) ? this : null;
        }

        public virtual bool MouseDown(object sender, MouseEventArgs ev)
        {
            return false;
        }

        public virtual bool MouseMove(object sender, MouseEventArgs ev)
        {
            return false;
        }

        public virtual bool MouseUp(object sender, MouseEventArgs ev)
        {
            return false;
        }

        public virtual bool MouseLeave(object sender, EventArgs ev)
        {
            return false;
        }
    }

    public enum PolylineEditMode
    {
        None,
        EditStart,
        EditEnd
    }

    /// <summary>
    /// Edits a polyline with the mouse. A left press drags the vertex shapes under it that CanMove
    /// allows; near a leg it inserts a new vertex, and on empty chart in EditEnd / EditStart mode
    /// it appends / prepends one. A right press on a vertex deletes it when CanDelete allows.
    /// </summary>
    public class PolylineIH : InteractionHandler
    {
        IPolyline _Polyline;
        string _LayerName;
        int _Radius = 6;
        bool _PreferNearest;
        bool _Snap;
        PolylineEditMode _Mode;
        /// <summary>
        /// Non-null from a left press until the next release; MouseMove drags only while it is set.
        /// </summary>
        List<IShape> _Dragged;

        public PolylineIH(IPolyline polyline, string layerName)
        {
            _Polyline = polyline;
            _LayerName = layerName;
        }

        public IPolyline Polyline
        {
            get { return _Polyline; }
        }

        /// <summary>A vertex is hit within Radius pixels.</summary>
        public int Radius
        {
            get { return _Radius; }
            set { _Radius = value; }
        }

        public bool PreferNearest
        {
            get { return _PreferNearest; }
            set { _PreferNearest = value; }
        }

        /// <summary>Move what a dragged vertex is linked to along with it.</summary>
        public bool Snap
        {
            get { return _Snap; }
            set { _Snap = value; }
        }

        public PolylineEditMode Mode
        {
            get { return _Mode; }
            set { _Mode = value; }
        }

        /// <summary>Whether the shape is a vertex of this polyline.</summary>
        public bool Contains(IShape shape)
        {
            IPosition v = shape as IPosition;
            // The code treats a non-negative index in the polyline as membership.
            return v != null && _Polyline[v] >= 0;
        }

        public virtual bool IsVertex(IShape shape)
        {
            return shape is IPosition;
        }

        protected virtual Distance Vicinity()
        {
            // Gives the ground length of Radius pixels along the canvas's top edge: at MapScale
            // 90000, 6 pixels are 6/4666.5 of a degree of 111 120 m, about 143 m.
            return GlobeCalc.Instance(default(Curve)).Length(Canvas.ToGlobe(Point.Empty), Canvas.ToGlobe(new Point(_Radius, 0)));
        }

        protected virtual bool CanMove(IShape shape)
        {
            return true;
        }

        protected virtual bool CanDelete(IShape shape)
        {
            return true;
        }

        protected virtual void DeleteNotify(IShape shape)
        {
        }

        double DevDistance(IShape shape, Point p)
        {
            Point d = Canvas.ToDev(((IPosition)shape).Position);
            return Math.Sqrt((d.X - p.X) * (d.X - p.X) + (d.Y - p.Y) * (d.Y - p.Y));
        }

        List<IShape> VerticesAt(Point p)
        {
            List<IShape> found = new List<IShape>();
            foreach (Layer layer in Canvas.Layers)
            {
                // Searches every layer, not only this handler's layer, so marks or other shapes
                // within Radius are found too; the distance limit is inclusive.
                found.AddRange(layer.Shapes.FindAll(s => IsVertex(s) && DevDistance(s, p) <= _Radius));
            }
            // PreferNearest sorts by ascending pixel distance, and OrderBy keeps layer order for
            // ties; otherwise hits come layer by layer.
            return _PreferNearest ? found.OrderBy(s => DevDistance(s, p)).ToList() : found;
        }

        public override bool MouseDown(object sender, MouseEventArgs ev)
        {
            Layer layer = Canvas.Layer(_LayerName);
            List<IShape> vertices = VerticesAt(ev.Location);
            if (ev.Button == MouseButtons.Right)
            {
                // Only the first hit that belongs to this polyline is deleted.
                IShape v = vertices.Find(Contains);
                if (v == null || !CanDelete(v))
                {
                    return false;
                }
                // The index is read while the vertex is still in the polyline, so the polyline
                // removal must come before anything else.
                _Polyline.Remove(_Polyline[(IPosition)v]);
                layer.Remove(v);
                DeleteNotify(v);
            }
            else if (ev.Button == MouseButtons.Left)
            {
                // _Dragged is set even when it ends up empty, so the press counts as a drag until
                // release.
                _Dragged = vertices.FindAll(CanMove);
                // A vertex is created only when nothing at all is under the pointer, so hits that
                // CanMove refuses also block creation.
                if (vertices.Count == 0)
                {
                    GlobePoint pos = Canvas.ToGlobe(ev.Location);
                    IPosition v = _Polyline.Create(pos);
                    int leg = PolylineHelper.NearestLine(_Polyline, pos, Vicinity());
                    if (leg >= 0)
                    {
                        // leg + 1 places the new vertex right after the leg's first end, between
                        // its two ends.
                        _Polyline.Insert(leg + 1, v);
                    }
                    else if (_Mode == PolylineEditMode.EditEnd)
                    {
                        _Polyline.Append(v);
                    }
                    else if (_Mode == PolylineEditMode.EditStart)
                    {
                        _Polyline.Prepend(v);
                    }
                    else
                    {
                        // In mode None, a press away from every leg creates nothing but still
                        // redraws and reports handled.
                        v = null;
                    }
                    if (v != null)
                    {
                        layer.Add((IShape)v);
                        // The new vertex joins the drag, so holding the button moves it straight
                        // away.
                        _Dragged.Add((IShape)v);
                    }
                }
            }
            else
            {
                // Middle and other buttons cause no change and no redraw.
                return false;
            }
            Canvas.Redraw();
            return true;
        }

        public override bool MouseMove(object sender, MouseEventArgs ev)
        {
            if (_Dragged == null)
            {
                return false;
            }
            GlobePoint pos = Canvas.ToGlobe(ev.Location);
            foreach (IShape shape in _Dragged)
            {
                // All dragged shapes go to the same position, so shapes picked together stay
                // stacked on each other.
                shape.Move(pos);
            }
            Canvas.Redraw();
            return true;
        }

        public override bool MouseUp(object sender, MouseEventArgs ev)
        {
            bool dragging = _Dragged != null;
            _Dragged = null;
            // Reports whether a left press had started a drag; a right press never starts one.
            return dragging;
        }

        public override bool MouseLeave(object sender, EventArgs ev)
        {
            // Leaving redraws the canvas but keeps _Dragged as it is.
            Canvas.Redraw();
            return false;
        }
    }
}
