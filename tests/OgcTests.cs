/*
 * Checks the WMS provider against the local test server, which knows only roads and rivers,
 * covering images, legends, overview, batch tiles, chopped tiles and feature info.
 */
using System.Drawing;
using System.IO;
using Welririx.GIS;

public class OgcTests
{
    /// <summary>
    /// The URL ends in ? so the provider's parameters form its query string.
    /// </summary>
    const string Config = "<CONFIG wms=\"http://127.0.0.1:18085/wms?\" srs=\"EPSG:4326\"/>";

    [Fact]
    public void FactoryGivesWmsProviderThatWritesImageOfSizeAsked()
    {
        IMapProvider oProvider = Fixture.Create(Config, out string sDir);
        Assert.IsType<MapProvider_OGC>(oProvider);
        Assert.True(oProvider.GenerateImage(new[] { "roads", "rivers" }, Fixture.Extent, 300, 120, Path.Combine(sDir, "map.png")).IsSuccess);
        Assert.Equal(new Size(300, 120), Fixture.SizeOf(Path.Combine(sDir, "map.png")));
    }

    [Fact]
    public void LegendStacksASwatchPerDatasetAndOverviewIsSquare()
    {
        IMapProvider oProvider = Fixture.Create(Config, out string sDir);
        Assert.True(oProvider.GenerateLegend(new[] { "roads", "rivers" }, Path.Combine(sDir, "legend.png")).IsSuccess);
        using (Bitmap oLegend = new Bitmap(Path.Combine(sDir, "legend.png")))
        {
            Assert.Equal(40, oLegend.Height);
            // Each swatch is 20 pixels high; y 5 falls in roads, red, and y 35 in rivers, blue.
            Assert.NotEqual(oLegend.GetPixel(5, 5), oLegend.GetPixel(5, 35));
        }
        Assert.True(oProvider.GenerateOverviewImage(new[] { "roads" }, Fixture.Extent, Path.Combine(sDir, "overview.png")).IsSuccess);
        // The 40 by 20 extent still gives a 256 by 256 overview.
        Assert.Equal(new Size(256, 256), Fixture.SizeOf(Path.Combine(sDir, "overview.png")));
    }

    [Fact]
    public void BatchWritesTilesAndStopsAtFirstFailure()
    {
        IMapProvider oProvider = Fixture.Create(Config, out string sDir);
        string sTiles = "";
        foreach (string sDataset in new[] { "roads", "lakes", "rivers" })
        {
            sTiles += string.Format("<DATASET name=\"{0}\"><TILE path=\"{0}/1/0/0_0.gif\" minx=\"0\" miny=\"0\" maxx=\"5\" maxy=\"5\"/></DATASET>", sDataset);
        }
        MapResult oResult = oProvider.BatchGenerateTiles("<TILEDATASETS>" + sTiles + "</TILEDATASETS>", sDir);
        Assert.False(oResult.IsSuccess);
        // lakes is unknown to the server, whose exception report becomes the failure message.
        Assert.Contains("Unknown layer: lakes", oResult.Message);
        Assert.Equal(new Size(256, 256), Fixture.SizeOf(Path.Combine(sDir, "roads/1/0/0_0.gif")));
        // roads was written before the failure, and rivers, after it, was never tried.
        Assert.False(Directory.Exists(Path.Combine(sDir, "lakes")) || Directory.Exists(Path.Combine(sDir, "rivers")));
    }

    [Fact]
    public void ChopWritesTilesInCacheLayoutAndNoneForEmptyBlock()
    {
        IMapProvider oProvider = Fixture.Create(Config, out string sDir);
        MapProvider_Base oBase = (MapProvider_Base)oProvider;
        oProvider.Set("TileCacheDirectory", sDir);
        oBase.ZoomLevel = 2;
        Assert.True(oBase.GenerateImageAndChopIntoTiles("roads", Fixture.Extent, 4, 6, 4, 16, 256).IsSuccess);
        // At zoom 2 the tile for row 5, column 7 lies at sDir/roads/2/5/5_7.gif, one of four tiles
        // expected from this block.
        Assert.Equal(new Size(256, 256), Fixture.SizeOf(Path.Combine(MapUtils.GetTileImageDirectory(sDir, "roads", 2, 5, 7), "5_7.gif")));
        Assert.Equal(4, Directory.GetFiles(sDir, "*.gif", SearchOption.AllDirectories).Length);
        oBase.EmptyTileSize = int.MaxValue;
        // With EmptyTileSize at int.MaxValue the call gives code 600 and writes no further tiles.
        Assert.Equal(600, oBase.GenerateImageAndChopIntoTiles("roads", Fixture.Extent, 8, 8, 4, 16, 256).Code);
        Assert.Equal(4, Directory.GetFiles(sDir, "*.gif", SearchOption.AllDirectories).Length);
    }

    [Fact]
    public void GetFeaturesBringsBackServerAnswer()
    {
        IMapProvider oProvider = Fixture.Create(Config, out string sDir);
        string sQuery = "QUERY_LAYERS=roads,rivers&X=12&Y=34";
        Assert.True(oProvider.GetFeatures(ref sQuery).IsSuccess);
        // The server answers one line per layer, with the X and Y of the query.
        Assert.Equal("roads: feature at X=12 Y=34\nrivers: feature at X=12 Y=34", sQuery);
    }
}
