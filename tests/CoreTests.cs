/*
 * Checks result accumulation, square extents, tile list parsing, and the base provider's
 * empty-list checks and settings, with no server involved.
 */
using Welririx.GIS;

public class CoreTests
{
    [Fact]
    public void AccumulatedResultKeepsFailureAndSkipCode()
    {
        // The failure in the middle survives the success added after it.
        MapResult oResult = new MapResult() + MapUtils.GetErrorResult("m", "broken") + new MapResult();
        Assert.False(oResult.IsSuccess);
        Assert.Contains("broken", oResult.Message);
        // The last result has code 0, so the 600 added before it is kept.
        Assert.Equal(600, (new MapResult() + new MapResult { Code = 600 } + new MapResult()).Code);
    }

    [Theory]
    [InlineData(0, 0, 10, 4, 0, -3, 10, 7)]
    [InlineData(0, 0, 4, 10, -3, 0, 7, 10)]
    public void EqualAspectRatioExtentIsSquareAboutCentre(double x0, double y0, double x1, double y1, double ex0, double ey0, double ex1, double ey1)
    {
        MapExtent o = new MapExtent(x0, y0, x1, y1).GetEqualAspectRatioExtent();
        Assert.Equal(new[] { ex0, ey0, ex1, ey1 }, new[] { o.MinX, o.MinY, o.MaxX, o.MaxY });
    }

    [Fact]
    public void ListFromXMLReadsDatasetsAndTiles()
    {
        var oList = MapTileDataset.ListFromXML("<TILEDATASETS><DATASET name=\"roads\"><TILE path=\"roads/3/0/0_1.png\" minx=\"0\" miny=\"1.5\" maxx=\"10\" maxy=\"10\"/></DATASET><DATASET name=\"rivers\"/></TILEDATASETS>");
        Assert.Equal(new[] { "roads", "rivers" }, oList.ConvertAll(o => o.Name));
        Assert.Equal("roads/3/0/0_1.png", oList[0].TileImages[0].Path);
        Assert.Equal(1.5, oList[0].TileImages[0].Extent.MinY);
    }

    [Fact]
    public void LegendAndOverviewRefuseEmptyLayerList()
    {
        MapProvider_Base oProvider = new MapProvider_Base();
        // An empty array and null both give the empty collection code.
        Assert.Equal((int)MapResultCode.MAP_EMPTY_COLLECTION, oProvider.GenerateLegend(new string[0], "l.png").Code);
        Assert.Equal((int)MapResultCode.MAP_EMPTY_COLLECTION, oProvider.GenerateOverviewImage(null, new MapExtent(0, 0, 1, 1), "o.png").Code);
    }

    [Fact]
    public void TileCacheDirectoryIsReadUnderTheNameItIsSet()
    {
        MapProvider_Base oProvider = new MapProvider_Base();
        // The value comes back under the same key and type it was set with.
        oProvider.Set("TileCacheDirectory", "/tmp/cache");
        Assert.Equal("/tmp/cache", oProvider.Get<string>("TileCacheDirectory"));
    }
}
