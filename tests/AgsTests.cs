/*
 * Checks the ArcGIS provider against the local test server, where layer ids 0 and 1 are roads and
 * rivers, in the order the fixture starts them.
 */
using System.Drawing;
using System.IO;
using Welririx.GIS;

public class AgsTests
{
    /// <summary>
    /// The path holds /MapServer/, which routes these requests to the server's map service answers.
    /// </summary>
    const string Config = "<CONFIG url=\"http://127.0.0.1:18085/arcgis/rest/services/Demo/MapServer\"/>";

    [Fact]
    public void FactoryGivesMapServiceProviderThatWritesImageOfSizeAsked()
    {
        IMapProvider oProvider = Fixture.Create(Config, out string sDir);
        Assert.IsType<MapProvider_ArcGISServer_Services>(oProvider);
        Assert.True(oProvider.GenerateImage(new[] { "0", "1" }, Fixture.Extent, 300, 120, Path.Combine(sDir, "map.png")).IsSuccess);
        Assert.Equal(new Size(300, 120), Fixture.SizeOf(Path.Combine(sDir, "map.png")));
    }

    [Fact]
    public void LegendStacksSwatchesOfLayersAsked()
    {
        IMapProvider oProvider = Fixture.Create(Config, out string sDir);
        Assert.True(oProvider.GenerateLegend(new[] { "1" }, Path.Combine(sDir, "legend.png")).IsSuccess);
        using (Bitmap oLegend = new Bitmap(Path.Combine(sDir, "legend.png")))
        {
            Assert.Equal(20, oLegend.Height);
            // Layer 1 is drawn in the second colour, blue, as one 20-pixel swatch.
            Assert.Equal(Color.Blue.ToArgb(), oLegend.GetPixel(5, 5).ToArgb());
        }
    }

    [Fact]
    public void GetFeaturesBringsBackIdentifyAnswer()
    {
        IMapProvider oProvider = Fixture.Create(Config, out string sDir);
        string sQuery = "geometry=20,10&layers=all:1";
        Assert.True(oProvider.GetFeatures(ref sQuery).IsSuccess);
        // The expected text is the server's serialised JSON, returned through the ref query.
        Assert.Equal("{\"results\":[{\"layerId\":1,\"layerName\":\"rivers\",\"geometry\":\"20,10\"}]}", sQuery);
    }

    [Fact]
    public void UnknownLayerIdFailsWithoutFile()
    {
        IMapProvider oProvider = Fixture.Create(Config, out string sDir);
        MapResult oResult = oProvider.GenerateImage(new[] { "7" }, Fixture.Extent, 300, 120, Path.Combine(sDir, "map.png"));
        Assert.False(oResult.IsSuccess);
        Assert.Contains("Invalid layer id: 7", oResult.Message);
        // Id 7 is out of range for two layers, so the server sends a JSON error instead of an
        // image.
        Assert.False(File.Exists(Path.Combine(sDir, "map.png")));
    }
}
