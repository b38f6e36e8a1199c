/*
 * Maps integer palette indexes to System.Drawing colours and keeps matching sets of GDI+ pens and
 * brushes, one slot per index given to the constructor. Slots stay null until CreatePens or
 * CreateBrushes runs. Later runs reuse the same objects and only reset their colours, and Dispose
 * releases whatever was created.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Torrimex.Navsuite.UICanvas
{
    /// <summary>
    /// The chart colours by palette index.
    /// </summary>
    public static class Palette
    {
        /// <summary>
        /// Indexes are sparse: one that is not listed, such as 8, makes Colour throw
        /// KeyNotFoundException. Some colours repeat, for example Red at both 1 and 96.
        /// </summary>
        static Dictionary<int, Color> _Colors = new Dictionary<int, Color>
        {
            { 0, Color.Black }, { 1, Color.Red }, { 2, Color.Green }, { 3, Color.Blue },
            { 4, Color.Yellow }, { 5, Color.Cyan }, { 6, Color.Magenta }, { 7, Color.White },
            { 15, Color.LightGray }, { 27, Color.DarkOrange }, { 30, Color.Olive }, { 34, Color.SlateGray },
            { 42, Color.Beige },
            { 90, Color.Silver }, { 91, Color.Pink }, { 92, Color.Tomato }, { 93, Color.Gold },
            { 94, Color.Khaki }, { 95, Color.DarkGray }, { 96, Color.Red }, { 97, Color.OrangeRed },
            { 98, Color.SteelBlue }, { 99, Color.DodgerBlue }, { 100, Color.Purple },
            { 101, Color.Black }, { 102, Color.DimGray }, { 103, Color.Navy }, { 104, Color.LightYellow },
            { 105, Color.Orange }, { 106, Color.Magenta }, { 107, Color.DarkMagenta }, { 108, Color.Orchid },
            { 109, Color.LightGreen }, { 131, Color.Teal }, { 132, Color.Crimson },
            { 140, Color.Brown }, { 141, Color.Green }, { 142, Color.Blue }, { 143, Color.MidnightBlue },
            { 144, Color.DarkRed }
        };

        public static Color Colour(int index)
        {
            return _Colors[index];
        }
    }

    /// <summary>
    /// Pens in the palette colours of the given indexes. CreatePens again takes the palette's
    /// colours and keeps each pen's width and dash.
    /// </summary>
    public class PenSet : IDisposable
    {
        /// <summary>
        /// The caller's array is kept by reference, so changing its entries changes what the next
        /// CreatePens assigns. Slot i of _Pens belongs to _Indexes[i].
        /// </summary>
        int[] _Indexes;
        Pen[] _Pens;

        public PenSet(int[] indexes)
        {
            _Indexes = indexes;
            _Pens = new Pen[indexes.Length];
        }

        public void CreatePens()
        {
            for (int i = 0; i < _Indexes.Length; i++)
            {
                // Because a pen is built only into an empty slot, repeat runs create no new GDI+
                // objects, and pens that callers already hold remain the ones in the set.
                if (_Pens[i] == null)
                {
                    _Pens[i] = new Pen(Palette.Colour(_Indexes[i]));
                }
                // For a pen kept from an earlier run, this line is what picks up a changed entry
                // in _Indexes.
                _Pens[i].Color = Palette.Colour(_Indexes[i]);
            }
        }

        public Pen this[int index]
        {
            // Returns null for every slot until CreatePens has run. An index at or past the
            // constructor array's length throws IndexOutOfRangeException.
            get { return _Pens[index]; }
        }

        public void Dispose()
        {
            foreach (Pen p in _Pens)
            {
                if (p != null)
                {
                    p.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Brush counterpart of PenSet, with the same lazy creation and colour refresh, handing out its
    /// SolidBrush objects as Brush.
    /// </summary>
    public class BrushSet : IDisposable
    {
        int[] _Indexes;
        SolidBrush[] _Brushes;

        public BrushSet(int[] indexes)
        {
            _Indexes = indexes;
            _Brushes = new SolidBrush[indexes.Length];
        }

        public void CreateBrushes()
        {
            for (int i = 0; i < _Indexes.Length; i++)
            {
                if (_Brushes[i] == null)
                {
                    _Brushes[i] = new SolidBrush(Palette.Colour(_Indexes[i]));
                }
                _Brushes[i].Color = Palette.Colour(_Indexes[i]);
            }
        }

        public Brush this[int index]
        {
            get { return _Brushes[index]; }
        }

        public void Dispose()
        {
            foreach (Brush b in _Brushes)
            {
                if (b != null)
                {
                    b.Dispose();
                }
            }
        }
    }
}
