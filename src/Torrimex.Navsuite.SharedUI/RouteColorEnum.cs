/*
 * Defines the colour keys that route drawing code passes to RouteResources to fetch shared pens
 * and brushes. The waypoint and text members are numbered implicitly from 0, and the leg and edit
 * members then reuse the values 0 to 11 explicitly.
 */
using System.Reflection;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.Geo;
namespace Torrimex.Navsuite.SharedUI
{
    #region RouteColorEnum

    [Obfuscation(Feature = "renaming")]
    public enum RouteColorEnum
    {
        /// <summary>
        /// These fifteen members take the implicit values 0 through 14 in declaration order.
        /// </summary>
        ActiveRouteWptPast,
        ActiveRouteWptPrevious,
        ActiveRouteWptCurrent,
        ActiveRouteWptNext,
        ActiveRouteWptFuture,
        TextRouteWptNumber,
        RouteWptText1,
        RouteWptText2,
        RouteWpt,
        OriginPoint,
        TextEditedOld,
        TextEditedNew,
        TextSelectedWpt,
        TextSelectedRouteWpt,
        TextActiveRoute,

        /// <summary>
        /// From here the values restart at 0, so each of these compares equal to the member above
        /// with the same number, such as ActiveRouteLegPast and ActiveRouteWptPast.
        /// </summary>
        ActiveRouteLegPast = 0,
        ActiveRouteLegCurrent = 1,
        ActiveRouteLegFuture = 2,
        EditRouteOld = 3,
        EditRouteNew = 4,
        EditRouteRemote = 5,   // Path of route when editing remote shape
        RouteLeg = 6,
        SelectedWpt = 7,
        SelectedRouteWpt = 8,
        SelectedRouteLeg = 9,
        WaypointLink = 10,
        BrokenWaypointLink = 11
    }
    #endregion
}
