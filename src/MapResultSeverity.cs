/*
 * Result severities, ordered so that Fail compares greater than Success.
 */
namespace Welririx.GIS
{
    public enum MapResultSeverity
    {
        Success,
        Fail
    }
}
