// Nothing of the navigation database is used here; RoutePoint.cs names its namespace.
namespace Torrimex.Navsuite.NavDB
{
}
