using System;
using System.Drawing;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.SharedLocalModules;
using Torrimex.Navsuite.UICanvas;

namespace Torrimex.Navsuite.SharedUI
{
	/// <summary>
	/// Shows a <see cref="UserObject"/>. The shape holds the position it is moved to; a route edit
	/// writes it back to the <see cref="UserObjectHandler"/>.
	/// </summary>
	public class UserObjectShape : IPosition, IShape
	{
		/// <summary>
		/// Used both as the half-size of the drawn cross and as the hit radius, so changing it
		/// changes both.
		/// </summary>
		public		const	int		Radius		= 6;

		private		Guid			_ID;
		private		GlobePoint		_Position;
		private		bool			_EditMode;

		public UserObjectShape(UserObject obj)
		{
			_ID			= obj.ID;
			// Move replaces only this field; the UserObject itself is not changed by this class.
			_Position	= obj.Position;
		}

		public Guid ID
		{
			get { return _ID; }
		}

		public GlobePoint Position
		{
			get { return _Position; }
		}

		public bool EditMode
		{
			get { return _EditMode; }
		}

		public void BeginEdit()
		{
			_EditMode = true;
		}

		public void EndEdit()
		{
			_EditMode = false;
		}

		public void Move(GlobePoint pos)
		{
			_Position = pos;
		}

		public bool Contains(IGlobeContext g, GlobePoint pos)
		{
			// The pressed point is converted to device coordinates before the circle test against
			// Radius.
			return g.InCircle(_Position, Radius, g.ToDev(pos));
		}

		public void OnRemove()
		{
		}

		public string Label { get { return null; } set {} }

		public void Draw(IGlobeContext g)
		{
			// The pen is restored afterwards so that shapes drawn later do not inherit black.
			IGraphicsSettings save = g.Save();
			g.Pen = Pens.Black;
			g.DrawCross(_Position, Radius, true);
			g.Restore(save);
		}
	}

	/// <summary>
	/// Search a <see cref="Layer"/> for a <see cref="UserObjectShape"/> with a particular ID.
	/// </summary>
	public class SearchByUserObjectID : Layer.ISearch
	{
		private Guid _ID;

		public SearchByUserObjectID(Guid id)
		{
			_ID = id;
		}

		public bool Match(IShape shape)
		{
			UserObjectShape userObjectShape = shape as UserObjectShape;
			// Shapes of any other type never match, even if they carry the same ID.
			return userObjectShape != null && _ID == userObjectShape.ID;
		}
	}
}
