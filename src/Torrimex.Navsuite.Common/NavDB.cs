// Nothing of the navigation database is used here; RoutePointShape.cs names its namespace.
namespace Torrimex.Navsuite.NavDB
{
}
