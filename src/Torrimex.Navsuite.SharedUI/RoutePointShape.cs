/*
 * Draws one point of a route on a globe canvas and lets the user hit-test, select and drag it. The
 * shape stores only IDs and a local position, and it looks up the live RoutePoint by ID through
 * its parent RouteShape on each access. While the route or the point is in edit mode, Position and
 * WaypointID come from the local copies instead. BeginEdit copies the stored position in, and
 * EndEdit writes the local position back. Draw gets the point's rank from the voyage handler and
 * lets GetPenAndBrush pick colours from the selection and edit state. It then draws the circle,
 * the numbered label, any waypoint link arrow and a MOB box.
 */
using System;
using System.Drawing;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.NavDB;
using Torrimex.Navsuite.SharedLocalModules;
using Torrimex.Navsuite.UICanvas;
using Torrimex.Navsuite.UICanvas.InteractionHandlers;
using Torrimex.Navsuite.VoyageControl;
using Waypoint=Torrimex.Navsuite.SharedLocalModules.Waypoint;
using Torrimex.Navsuite.Common;

namespace Torrimex.Navsuite.SharedUI
{
	/// <summary>
	/// Represents a <see cref="RoutePoint"/> within a route when it is displayed graphically.
	/// </summary>
	public class RoutePointShape : IPosition, IFeedbackShape, IShape
	{		
		/// <summary>
		/// Contains hit-tests with SelectionRadius + 1 = 25, which is wider than the drawn circle
		/// of 12.
		/// </summary>
		public		const	int		Radius				= 12;
		public		const	int		SelectionRadius		= Radius * 2;

		protected	Guid				_RoutePointID;
		protected	Guid				_WaypointID;
		protected	RouteShape			_RouteShape;
		/// <summary>
		/// Used while editing, or when the route point can no longer be found.
		/// </summary>
		protected	GlobePoint			_LocalPosition;
		protected	HighlightMode		_Highlight;
		protected	bool				_LocalEditMode;
		/// <summary>
		/// Resource group number taken from the parent route shape and passed to
		/// RouteResources.Instance for colours.
		/// </summary>
		private		int					_Group;
		/// <summary>
		/// When non-empty, Draw adds a small circle of radius 3 around the point.
		/// </summary>
		protected	Guid				_LinkID;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="rs">The parent route shape.</param>
		/// <param name="rp">The route point shown by this shape.</param>
		public RoutePointShape(RouteShape rs, RoutePoint rp)
		{
			_RouteShape		= rs;
			_RoutePointID	= rp.ID;
			_WaypointID		= rp.WaypointID;
			// Copying the position lets the shape draw even if the route later lacks the point.
			_LocalPosition	= rp.Position;
			_Group			= rs.ResourceGroupNumber;
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="routeShape">The parent route shape.</param>
		/// <param name="pos">The position to place the point.</param>
		public RoutePointShape(RouteShape routeShape, GlobePoint pos)
		{
			_RouteShape		= routeShape;
			// The route point and waypoint IDs stay Guid.Empty here, so Position relies on the
			// local copy whenever RoutePoint() returns null.
			_LocalPosition	= pos;
			_Group			= routeShape.ResourceGroupNumber;
		}
	
		/// <summary>
		/// Helper method that returns the index of this waypoint within the route.
		/// </summary>
		/// <returns>The index of this waypoint within the owner route.  If the waypoint
		/// is not present then -1 is returned.</returns>
		public int FindIndex()
		{
			// Compares by reference, so only this exact shape instance matches, in a linear scan
			// over the parent.
			for (int i=0; i < _RouteShape.Count; i++)
			{
				if (_RouteShape[i] == this)
				{
					return i;
				}
			}
			return -1;
		}

		public Guid RoutePointID
		{
			get { return _RoutePointID; }
			set { _RoutePointID = value; }
		}
		
		public Guid LinkID
		{
			get { return _LinkID; }
			set 
			{ 
				_LinkID = value; 
				_RouteShape.SetChanged();
			}
		}
		
		public Guid WaypointID
		{
			get
			{
				if (! EditMode)
				{
					// Outside edit mode the stored route point wins, and the local ID is the
					// fallback when the point is gone.
					RoutePoint routePoint = RoutePoint();
					if (routePoint != null)
					{
						return routePoint.WaypointID;
					}
				}
				return _WaypointID;
			}
			set
			{
				_WaypointID = value;
				_RouteShape.SetChanged();
			}
		}
		
		/// <summary>
		/// The waypointid as is in memory, disregarding whether the shape is
		/// in edit mode or not.
		/// </summary>
		public Guid LocalWaypointID
		{
			get { return _WaypointID; }
		}
		
		public RouteShape RouteShape
		{
			get { return _RouteShape; }
		}

		public RoutePoint RoutePoint()
		{
			// Resolved by ID on every call, so the result is null when the route or point has been
			// removed.
			Route route = _RouteShape.Route();
			if (route == null)
			{
				return null;
			}
			return route.Point(_RoutePointID);
		}
		
		private bool EditMode
		{
			// True if the whole route is being edited or only this point is.
			get { return _RouteShape.EditMode || LocalEditMode; }
		}
		
		public bool LocalEditMode
		{
			get { return _LocalEditMode; }
		}
		
		public void BeginEdit()
		{
			// RoutePoint() must not be null here, because it is dereferenced directly.
			_LocalPosition = RoutePoint().Position;
			_LocalEditMode = true;
		}
		
		public bool EndEdit()  // returns whether point is updated
		{
			_LocalEditMode = false;
			// The change is measured before the stored position is overwritten, and the stored
			// position is written even when nothing changed.
			bool updatedPoint = ! RoutePoint().Position.ExactlyEquals(_LocalPosition);
			RoutePoint().Position = _LocalPosition;
			return updatedPoint;
		}
	
		public GlobePoint Position
		{
			get
			{
				if (EditMode)
				{
					return _LocalPosition;
				}
				RoutePoint routePoint = RoutePoint();
				return routePoint == null ? _LocalPosition : routePoint.Position;
			}
		
			set
			{		
				// Outside edit mode the getter still prefers the route point's position, so this
				// value shows only while editing or when the point is missing.
				_LocalPosition = value;
				_RouteShape.SetChanged();
			}
		}
		
		public HighlightMode Highlight
		{
			get { return _Highlight; }
			set { _Highlight = value; }
		}
			
		public bool Contains(IGlobeContext g, GlobePoint pos)
		{
			// When only the current waypoint is shown, every other point is unhittable.
			if (_RouteShape.ShowCurrentWaypointOnly && _RoutePointID != SharedModuleManager.VoyageHandler.CurrentRoutePointID)
			{
				return false;
			}
			Point p = g.ToDev(pos);
			return g.InCircle(Position, SelectionRadius + 1, p);
		}

		public void OnRemove()
		{
			// nothing to do
		}
		
		public string Label { get { return null; } set {} }

		public void Move(GlobePoint pos)
		{
			// ensure point not moved if Waypoint is at a locked resort
			if (_WaypointID != Guid.Empty)
			{
				UserObject userObject = SharedModuleManager.UserObjectHandler.UserObject(_WaypointID);
				if (userObject != null && userObject.OneOf(UserObjectFlags.InLockedResort))
				{
					return;
				}
			}
			
			// In edit mode only the local copy moves, and EndEdit later commits it.
			if (EditMode)
			{
				_LocalPosition = pos;
			}
			else
			{
				RoutePoint().Position = pos;
			}
			_RouteShape.SetChanged();
		}
		
		/// <summary>
		/// Draw this <see cref="RoutePointShape"/> onto a graphics context.
		/// 
		/// <para>If the route of this point no longer exists then this method just does nothing.</para>
		/// </summary>
		/// <param name="g">The graphics context.</param>
		public virtual void Draw(IGlobeContext g)
		{
			// Returns quietly before saving graphics state if the route handler no longer knows
			// this route.
			Route route = SharedModuleManager.RouteHandler.Route(_RouteShape.ID);
			if (route == null)
			{
				return;
			}
			GlobePoint pos = Position;
			// Restored in finally so pen, brush and arrow changes don't leak, including on the
			// early return below.
			IGraphicsSettings save = g.Save();
			try
			{
				RoutePointRank rank = SharedModuleManager.VoyageHandler.Rank(_RoutePointID);
				
				if (_RouteShape.ShowCurrentWaypointOnly && rank != RoutePointRank.Current)
				{
					return;
				}
				
				RouteResources routeResources = RouteResources.Instance(_Group);
	
				Pen pen; 
				Brush fill; 
				Brush textBrush;
				bool drawLabel = GetPenAndBrush(rank, route, out pen, out fill, out textBrush);
	
				bool linkedToWaypoint = _WaypointID != Guid.Empty;
				
				g.Pen = pen;
				// Points linked to a waypoint are drawn hollow, and only unlinked points are
				// filled.
				g.Brush = linkedToWaypoint ? null : fill;
				g.DrawCircle(pos, Radius);

				if (drawLabel)
				{
					DrawLabel(g, rank, textBrush);
				}
				
				if (linkedToWaypoint)
				{
					Layer layer;
					// Finds the linked waypoint's shape anywhere on the canvas by its user object
					// ID.
					UserObjectShape waypointOnRoute = (UserObjectShape) _RouteShape.Canvas.FindFirst(new SearchByUserObjectID(_WaypointID), out layer);
					if (waypointOnRoute == null)
					{
						// should not be seen
						g.Pen = routeResources.GetSharedPen(RouteColorEnum.BrokenWaypointLink);
						g.DrawCross(pos, 3, true);
					}
					else
					{
						GlobePoint waypointPosition = waypointOnRoute.Position;
						// The arrow is drawn only when the waypoint has moved from the route point
						// and has a non-zero position.
						if (! waypointPosition.ExactlyEquals(Position) && ! waypointPosition.IsZero)
						{
							// draw a line showing movement
							g.Pen = routeResources.GetSharedPen(RouteColorEnum.WaypointLink);
							g.Arrow = new ArrowParam(-3, 2, 0.5f);
							g.DrawLine(pos, waypointPosition);
						}
					
						if (SharedModuleManager.VoyageHandler.CurrentRoutePointID == _RoutePointID)
						{
							// draw a white box containing MOB details at the bottom
							// of the display
							UserObject userObject = SharedModuleManager.UserObjectHandler.UserObject(_WaypointID);
							if ((userObject.Flags & UserObjectFlags.ManOverBoard) != 0)
							{
								Graphics graphics = g.Graphics;
								string text = "MOB " + userObject.Position.ToString();
								SizeF textSize=graphics.MeasureString(text, g.Font);
                                Size canvasSize = _RouteShape.Canvas.Size;
								int width = (int)textSize.Width;
								int height = (int)textSize.Height;
                                // Centres the box horizontally: for a canvas 800 wide and text 120
                                // wide, x = 340, placed 10 above the bottom edge.
                                int x = (canvasSize.Width - width) >> 1;
                                int y = canvasSize.Height - height - 10;
                                graphics.FillRectangle(Brushes.White, x, y, width, height);
                                graphics.DrawString(text, g.Font, Brushes.Black, x, y);
							}
						}
					}
				}
	
				if (_LinkID != Guid.Empty)
				{
					g.Pen = routeResources.GetSharedPen(RouteColorEnum.BrokenWaypointLink);
					g.Brush = null;
					g.DrawCircle(pos, 3);
				}
			}
			finally
			{
				g.Restore(save);
			}
		}

		protected void DrawLabel(IGlobeContext g, RoutePointRank rank, Brush textBrush)
		{			
			// The label number is 1-based: index 2 gives "w3", or ">w3" for the current point.
			int index = _RouteShape[this];
			string num = (index + 1).ToString();
			string text = rank == RoutePointRank.Current ? ">w" + num : "w" + num;

			SizeF textSize = g.Graphics.MeasureString(text, g.Font);
			Point devPoint = g.ToDev(Position);
			float x = devPoint.X - (textSize.Width / 2);
			float y = devPoint.Y - (textSize.Height / 2);
			// Each index turns the label by π/5.5, so 11 consecutive points make a full circle,
			// with the label centre placed Radius plus half the text width plus 0.5 from the
			// point.
			double align = index * Math.PI / 5.5;   // angle of the label around the circle
			double radius = Radius + (textSize.Width / 2) + 0.5;
			double dx = radius * Math.Cos(align);
			double dy = radius * Math.Sin(align);
			g.Brush = textBrush;
			g.Graphics.DrawString(text, g.Font, g.Brush, x + (float)dx, y + (float)dy);
		}
		
		protected bool GetPenAndBrush(RoutePointRank rank, Route route, out Pen pen, out Brush fill, out Brush text)
		{
			// A route with a single point gets no label.
			bool drawLabel = _RouteShape.Count > 1;
			SelectionHandler selectionHandler = SharedModuleManager.SelectionHandler;
			// True when the stored route does not contain this point's ID.
			bool localReference = route.Point(_RoutePointID) == null;
			RouteResources rr = RouteResources.Instance(_Group);
			
			text = null;
			// With no rank the text brush stays null for now, and the default branch may fill it
			// in below.
			if (rank == RoutePointRank.None)
			{
				fill = rr.GetSharedBrush(RouteColorEnum.RouteWpt);
			}
			else
			{
				RouteColorEnum colorEnum = RouteColorEnum.RouteWpt;
				switch (rank)
				{
					case RoutePointRank.Future:		colorEnum = RouteColorEnum.ActiveRouteWptFuture; break;
					case RoutePointRank.Next:		colorEnum = RouteColorEnum.ActiveRouteWptNext;   break;
					case RoutePointRank.Current:	colorEnum = RouteColorEnum.ActiveRouteWptCurrent; break;
					case RoutePointRank.Previous:	colorEnum = RouteColorEnum.ActiveRouteWptPrevious; break;
					case RoutePointRank.Past:		colorEnum = RouteColorEnum.ActiveRouteWptPast; break;
				}
				fill = rr.GetSharedBrush(colorEnum);
				text = rr.GetSharedBrush(RouteColorEnum.TextActiveRoute);
			}
			
			// Pen choice precedence: explicit selection highlight, then route being edited, then
			// selected route point, then selected route, then default.
			if (Highlight == HighlightMode.Selection)
			{
				pen = rr.GetSharedPen(RouteColorEnum.SelectedWpt);
				text = rr.GetSharedBrush(RouteColorEnum.TextSelectedWpt);
			}
			else if (_RouteShape.ID == selectionHandler.Edited)
			{
				// Distinguishes editing done through this canvas's view from editing done in
				// another view.
				if (ReferenceEquals(selectionHandler.EditedBy, RouteShape.Canvas.ViewHandler))    // who edited this waypoint
				{
					if (localReference)
					{
						pen = rr.GetSharedPen(RouteColorEnum.EditRouteNew);
						text = rr.GetSharedBrush(RouteColorEnum.TextEditedNew);
					}
					else
					{
						pen = rr.GetSharedPen(RouteColorEnum.EditRouteOld);
						text = rr.GetSharedBrush(RouteColorEnum.TextEditedOld);
					}
				}
				else
				{
					// indicate that waypoint being edited by some other view
					pen = rr.GetSharedPen(RouteColorEnum.EditRouteRemote);
					text = rr.GetSharedBrush(RouteColorEnum.TextEditedOld);
				}
			}
			// highlighting the selected route and waypoint takes precedence over route and leg selection
			else if (_RoutePointID == selectionHandler.SelectedRoutePoint)
			{
				pen = rr.GetSharedPen(RouteColorEnum.SelectedWpt);
				text = rr.GetSharedBrush(RouteColorEnum.TextSelectedWpt);
			}
			else if (_RouteShape.ID == selectionHandler.SelectedRoute)
			{
				// A whole selected route with no selected point draws every point as selected.
				if (selectionHandler.SelectedRoutePoint == Guid.Empty)
				{
					pen = rr.GetSharedPen(RouteColorEnum.SelectedWpt);
					text = rr.GetSharedBrush(RouteColorEnum.TextSelectedWpt);
				}
				else
				{
					pen = rr.GetSharedPen(RouteColorEnum.SelectedRouteWpt);
					text = rr.GetSharedBrush(RouteColorEnum.TextSelectedRouteWpt);
				}
			}
			else
			{
				pen = RouteShape.DefaultPen;
				// Import-labels-only mode hides labels of points without a voyage rank; otherwise
				// a missing text brush falls back to the waypoint number colour.
				if (AppSettingsHelper.DrawImportLabelsOnly && rank == RoutePointRank.None)
				{
					drawLabel = false;
				}
				else if (text == null)
				{
					text = rr.GetSharedBrush(RouteColorEnum.TextRouteWptNumber);
				}
			}
			return drawLabel;
		}
		
		#region Object Overrides
		
		public override string ToString()
		{
			// Prints "null" for the owner instead of throwing when no parent route shape is set.
			return string.Format("RoutePointShape(owner {0}, id {1}, wp {2}, {3})", _RouteShape == null ? "null" : _RouteShape.ID.ToString(), _RoutePointID, _WaypointID, _LocalPosition);
		}
		
		#endregion
	}
}
