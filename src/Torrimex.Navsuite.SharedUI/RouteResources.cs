/*
 * Holds the shared brushes and pens used to draw route legs, built once per resource group by the
 * static constructor, which creates two instances for group 0 and group 1. Each instance builds a
 * BrushSet and a PenSet from its own table of palette indices, then sets the pen widths and the
 * dash style. Callers such as RouteShape fetch an instance with Instance(group) and look up a pen
 * or brush by RouteColorEnum value. SetPalette rebuilds both sets, and Dispose releases them.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.UICanvas;
using Torrimex.Navsuite.SharedLocalModules;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.SingletonManagement;
using Torrimex.Navsuite.UICanvas.InteractionHandlers;

namespace Torrimex.Navsuite.SharedUI
{
    public class RouteResources : IDisposable
    {
    	/// <summary>
    	/// Holds exactly two entries, for groups 0 and 1. Any other group number passed to Instance
    	/// throws IndexOutOfRangeException.
    	/// </summary>
    	static RouteResources[] _Instance;
        bool _Disposed;
        private BrushSet _BrushSet;
        private PenSet _PenSet;

        public static RouteResources Instance(int group)
        {
        	return _Instance[group];
        }

        static RouteResources()
        {
            // The registry is marked inConstruction before both instances are built and
            // constructed afterwards, so it can tell a partly built singleton from a finished one.
            SingletonRegistry.SetInstantiationState(MethodInfo.GetCurrentMethod().DeclaringType,
                InstantiationState.inConstruction);

			_Instance = new RouteResources[2];
        	_Instance[0] = new RouteResources(0);
        	_Instance[1] = new RouteResources(1);
            
			SingletonRegistry.SetInstantiationState(MethodInfo.GetCurrentMethod().DeclaringType,
                InstantiationState.constructed);
        }

        private RouteResources(int group)
        {
        	// Each position in these tables is a slot addressed by a RouteColorEnum value cast to
        	// int. Group 1 repeats entries, so several of its slots share one palette index.
        	int[] brushes = group == 0 ? 
        		new int[] 
        		{ 
        			90, 91, 92, 93, 94,
        			101, 102, 103, 104, 109,
        			140, 141, 142, 143, 144
        		}
        	: 
        		new int[] 
        		{ 
        			42, 42, 42, 42, 42,
        			42, 42, 42, 42, 15,
        			34, 34, 34, 34, 30
        		};
            _BrushSet = new BrushSet(brushes);
            _BrushSet.CreateBrushes();

            int[] pens = group == 0 ? 
            	new int[] 
            	{ 
            		95, 96, 97, 98, 99, 100,
            		105, 106, 107, 108, 131, 132
            	} 
            : 
            	new int[] 
            	{ 
            		34, 27, 1, 98, 99, 100,
            		34, 106, 107, 108, 131, 132
            	};
            _PenSet = new PenSet(pens);
            _PenSet.CreatePens();
            // Widths are set after CreatePens so that they apply to the pens just created. Slots 0
            // to 10 are widened to 2, slot 11 keeps the width PenSet gives it, and slot 10 is also
            // dashed.
            _PenSet[0].Width = 2f;
            _PenSet[1].Width = 2f;
            _PenSet[2].Width = 2f;
            _PenSet[4].Width = 2f;
            _PenSet[3].Width = 2f;
            _PenSet[5].Width = 2f;
            _PenSet[6].Width = 2f;
            _PenSet[7].Width = 2f;
            _PenSet[8].Width = 2f;
            _PenSet[9].Width = 2f;
            _PenSet[10].Width = 2f;
            _PenSet[10].DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
        }

        public Brush GetSharedBrush(RouteColorEnum e)
        {
            return _BrushSet[(int)e];
        }
        public Pen GetSharedPen(RouteColorEnum e)
        {
            return _PenSet[(int)e];
        }

        /// <summary>
        /// Recreates both sets from the same index tables, for example after the palette changes.
        /// </summary>
        public void SetPalette()
        {
            _PenSet.CreatePens();
            _BrushSet.CreateBrushes();
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The registry is set to inDestruction on the first call only, because _Disposed makes any
        /// later call do nothing. The sets are disposed and dropped only when appCall is true.
        /// </summary>
        private void Dispose(bool appCall)
        {
            if (!_Disposed)
            {
                SingletonRegistry.SetInstantiationState(MethodInfo.GetCurrentMethod().DeclaringType,
                    InstantiationState.inDestruction);
                if (appCall)
                {
                    _BrushSet.Dispose();
                    _PenSet.Dispose();
                    _BrushSet = null;
                    _PenSet = null;
                }
                _Disposed = true;
            }
        }

        #endregion
    }
}
