/*
 * Gives every caller the same RouteHandler, UserObjectHandler, SelectionHandler and VoyageHandler,
 * creating each one on its first read and returning that instance afterwards. Also defines
 * SelectionHandler, which records which route is being edited and by which view, plus the selected
 * route and route point.
 */
using System;

using Torrimex.Navsuite.UICanvas;
using Torrimex.Navsuite.VoyageControl;

namespace Torrimex.Navsuite.SharedLocalModules
{
    /// <summary>
    /// The modules that the views of the chart program share, each made when first used.
    /// </summary>
    public static class SharedModuleManager
    {
        static RouteHandler _RouteHandler;
        static UserObjectHandler _UserObjectHandler;
        static SelectionHandler _SelectionHandler;
        static VoyageHandler _VoyageHandler;

        public static RouteHandler RouteHandler
        {
            // The ?? assigns a new handler only while the field is still null, so every later read
            // returns that same object.
            get { return _RouteHandler ?? (_RouteHandler = new RouteHandler()); }
        }

        public static UserObjectHandler UserObjectHandler
        {
            get { return _UserObjectHandler ?? (_UserObjectHandler = new UserObjectHandler()); }
        }

        public static SelectionHandler SelectionHandler
        {
            get { return _SelectionHandler ?? (_SelectionHandler = new SelectionHandler()); }
        }

        public static VoyageHandler VoyageHandler
        {
            get { return _VoyageHandler ?? (_VoyageHandler = new VoyageHandler()); }
        }
    }

    public class SelectionHandler
    {
        Guid _Edited;
        /// <summary>
        /// The edited route and the view editing it are separate properties, so a caller sets both
        /// together, as the route edit example does before starting the edit.
        /// </summary>
        ViewHandler _EditedBy;
        Guid _SelectedRoute;
        Guid _SelectedRoutePoint;

        /// <summary>The route being edited, by the view <see cref="EditedBy"/>.</summary>
        public Guid Edited
        {
            get { return _Edited; }
            set { _Edited = value; }
        }

        public ViewHandler EditedBy
        {
            get { return _EditedBy; }
            set { _EditedBy = value; }
        }

        public Guid SelectedRoute
        {
            get { return _SelectedRoute; }
            set { _SelectedRoute = value; }
        }

        public Guid SelectedRoutePoint
        {
            get { return _SelectedRoutePoint; }
            set { _SelectedRoutePoint = value; }
        }
    }
}
