using System;
using System.Collections.Generic;

using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.SharedLocalModules
{
    [Flags]
    public enum UserObjectFlags
    {
        None = 0,
        InLockedResort = 1,
        ManOverBoard = 2,
        Sidewindow = 4
    }

    /// <summary>
    /// The user objects (waypoints and other marks the user placed on the chart).
    /// </summary>
    public class UserObjectHandler
    {
        Dictionary<Guid, UserObject> _UserObjects = new Dictionary<Guid, UserObject>();

        public void Add(UserObject obj)
        {
            _UserObjects[obj.ID] = obj;
        }

        /// <summary>The user object with that ID, or null.</summary>
        public UserObject UserObject(Guid id)
        {
            UserObject obj;
            _UserObjects.TryGetValue(id, out obj);
            return obj;
        }

        public void Move(Guid id, GlobePoint pos)
        {
            UserObject(id).Position = pos;
        }

        public void Delete(Guid id)
        {
            _UserObjects.Remove(id);
        }
    }

    public abstract class UserObject
    {
        Guid _ID = Guid.NewGuid();
        GlobePoint _Position;
        UserObjectFlags _Flags;
        bool _AutoDelete;

        /// <param name="autoDelete">Delete the object when no route point refers to it any more.</param>
        protected UserObject(GlobePoint position, UserObjectFlags flags, bool autoDelete)
        {
            _Position = position;
            _Flags = flags;
            _AutoDelete = autoDelete;
        }

        public Guid ID
        {
            get { return _ID; }
        }

        public GlobePoint Position
        {
            get { return _Position; }
            internal set { _Position = value; }
        }

        public UserObjectFlags Flags
        {
            get { return _Flags; }
        }

        public bool AutoDelete
        {
            get { return _AutoDelete; }
        }

        public bool OneOf(UserObjectFlags flags)
        {
            return (_Flags & flags) != 0;
        }
    }

    /// <summary>A user object that route points link to.</summary>
    public class Waypoint : UserObject
    {
        public Waypoint(GlobePoint position, UserObjectFlags flags, bool autoDelete)
            : base(position, flags, autoDelete)
        {
        }
    }
}
