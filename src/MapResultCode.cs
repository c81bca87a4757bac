/*
 * Numbers for result codes: a general error and an empty collection.
 */
namespace Welririx.GIS
{
    public enum MapResultCode
    {
        MAP_ERROR = 500,
        MAP_EMPTY_COLLECTION = 501
    }
}
