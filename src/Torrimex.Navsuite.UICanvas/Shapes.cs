/*
 * Declares the contracts for shapes drawn through an IGlobeContext, a Layer that lists them, and a
 * hit test for polylines. Layer.Remove calls a shape's OnRemove only after taking the shape out of
 * the list. PolylineHelper.NearestLine measures from a point to each leg of an IPolyline on a flat
 * metre grid centred on that point.
 */
using System;
using System.Collections.Generic;

using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.UICanvas
{
    public interface IShape
    {
        void Draw(IGlobeContext g);
        bool Contains(IGlobeContext g, GlobePoint pos);
        void Move(GlobePoint pos);
        void OnRemove();
        string Label { get; set; }
    }

    public interface IPosition
    {
        GlobePoint Position { get; }
    }

    public enum HighlightMode
    {
        None,
        Selection
    }

    public interface IFeedbackShape
    {
        HighlightMode Highlight { get; set; }
    }

    /// <summary>
    /// A line through vertices, as edited by a <see cref="InteractionHandlers.PolylineIH"/>.
    /// </summary>
    public interface IPolyline
    {
        IPosition this[int index] { get; }
        int this[IPosition v] { get; }
        int Count { get; }
        IPosition Create(GlobePoint pos);
        void Append(IPosition v);
        void Prepend(IPosition v);
        void Insert(int index, IPosition v);
        void Remove(int index);
        IPosition[] Vertices { get; }
        void Reverse();
    }

    /// <summary>
    /// A named list of shapes on a <see cref="Canvas"/>, drawn in the order they were added.
    /// </summary>
    public class Layer
    {
        public interface ISearch
        {
            bool Match(IShape shape);
        }

        string _Name;
        List<IShape> _Shapes = new List<IShape>();

        public Layer(string name)
        {
            _Name = name;
        }

        public string Name
        {
            get { return _Name; }
        }

        /// <summary>
        /// This is the live list, not a copy, so shapes removed through it directly do not get
        /// OnRemove.
        /// </summary>
        public List<IShape> Shapes
        {
            get { return _Shapes; }
        }

        public void Add(IShape shape)
        {
            _Shapes.Add(shape);
        }

        public void Remove(IShape shape)
        {
            // Add allows duplicates, and List.Remove drops only the first occurrence and returns
            // false for an absent shape, so OnRemove runs once per actual removal.
            if (_Shapes.Remove(shape))
            {
                shape.OnRemove();
            }
        }
    }

    public static class PolylineHelper
    {
        /// <summary>
        /// Returns the index of the leg (from vertex i to i + 1) nearest to pos within maxDist, else -1.
        /// </summary>
        public static int NearestLine(IPolyline line, GlobePoint pos, Distance maxDist)
        {
            int best = -1;
            double bestDist = maxDist.InMeters;
            // k scales longitude by the cosine of pos's latitude, so at 60° a degree of longitude
            // counts as half a degree of latitude. m turns degrees into metres.
            double k = Math.Cos(pos.Lat * Math.PI / 180);
            double m = GlobeCalc.MetersPerDegree;
            for (int i = 0; i < line.Count - 1; i++)
            {
                GlobePoint a = line[i].Position;
                GlobePoint b = line[i + 1].Position;
                double ax = (a.Lon - pos.Lon) * k * m, ay = (a.Lat - pos.Lat) * m;
                double dx = (b.Lon - a.Lon) * k * m, dy = (b.Lat - a.Lat) * m;
                double len = dx * dx + dy * dy;
                // t is the clamped fraction along the leg of the leg's point nearest pos, which
                // sits at the origin. A zero-length leg uses vertex a. Example: a=(lat 0, lon 0),
                // b=(lat 0, lon 1), pos=(lat 0.001, lon 0.5), k≈1, gives ax=-0.5m, ay=-0.001m,
                // dx=m, dy=0, t=0.5, d=0.001m.
                double t = len == 0 ? 0 : Math.Max(0, Math.Min(1, -(ax * dx + ay * dy) / len));
                double d = Math.Sqrt(Math.Pow(ax + t * dx, 2) + Math.Pow(ay + t * dy, 2));
                // Seeding bestDist with maxDist keeps farther legs out, and with <= a later leg at
                // equal distance wins. With fewer than two vertices the loop never runs and -1 is
                // returned.
                if (d <= bestDist)
                {
                    best = i;
                    bestDist = d;
                }
            }
            return best;
        }
    }

    public class GlobeLine
    {
        GlobePoint _From;
        GlobePoint _To;

        public GlobeLine(GlobePoint from, GlobePoint to)
        {
            _From = from;
            _To = to;
        }

        public void Draw(IGlobeContext g)
        {
            g.DrawLine(_From, _To, -1);
        }
    }
}
