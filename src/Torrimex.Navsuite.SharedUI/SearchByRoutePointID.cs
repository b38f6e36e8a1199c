using System;
using Torrimex.Navsuite.UICanvas;

namespace Torrimex.Navsuite.SharedUI
{
	/// <summary>
	/// Search a <see cref="Layer"/> for a <see cref="RoutePointShape"/> with a particular ID.
	/// </summary>
	public class SearchByRoutePointID : Layer.ISearch
	{
		private Guid _ID;
		
		public SearchByRoutePointID(Guid id)
		{
			_ID = id;
		}
		
		public bool Match(IShape shape)
		{
			// Shapes of any other type, or a null shape, give null here and never match.
			RoutePointShape routePointShape = shape as RoutePointShape;
			if (routePointShape == null)
			{
				return false;
			}
			return _ID == routePointShape.RoutePointID;
		}
	}
}
