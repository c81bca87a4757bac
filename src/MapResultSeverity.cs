namespace Welririx.GIS
{
    public enum MapResultSeverity
    {
        Success,
        Warning,
        Fail
    }
}
