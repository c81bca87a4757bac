/*
 * Declares an empty class with no members.
 */
namespace Welririx.GIS
{
    public class MapConfigHelp
    {
    }
}
