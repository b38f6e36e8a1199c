namespace Torrimex.Navsuite.Common
{
    /// <summary>
    /// Application settings of the chart display, with their defaults.
    /// </summary>
    public static class AppSettingsHelper
    {
        static bool _DrawImportLabelsOnly;
        static double _RouteSelectSensitivity = 400;
        static bool _RouteEditRubberband = true;

        /// <summary>Label only the points of routes that the voyage uses.</summary>
        public static bool DrawImportLabelsOnly
        {
            get { return _DrawImportLabelsOnly; }
            set { _DrawImportLabelsOnly = value; }
        }

        /// <summary>A leg is hit within MapScale / RouteSelectSensitivity metres.</summary>
        public static double RouteSelectSensitivity
        {
            get { return _RouteSelectSensitivity; }
            set { _RouteSelectSensitivity = value; }
        }

        public static bool RouteEditRubberband
        {
            get { return _RouteEditRubberband; }
            set { _RouteEditRubberband = value; }
        }
    }
}
