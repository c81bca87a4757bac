/*
 * Shares one local test server and helpers that make a configured provider in a fresh folder and
 * read an image's size.
 */
using System.Drawing;
using System.IO;
using System.Net;
using Welririx.GIS;

public static class Fixture
{
    /// <summary>
    /// Started once, on first use of Fixture, and left running for all tests; layer order gives
    /// roads id 0 and rivers id 1.
    /// </summary>
    static readonly HttpListener s_oServer = Welririx.GIS.Stubs.MapServer.Start(18085, new[] { "roads", "rivers" });
    public static readonly MapExtent Extent = new MapExtent(0, 0, 40, 20);

    // A provider made and initialised as callers do it, in a new folder whose name has a dot.
    public static IMapProvider Create(string p_sConfig, out string p_sDir)
    {
        Assert.True(s_oServer.IsListening);
        p_sDir = Directory.CreateTempSubdirectory("map.test").FullName;
        string sConfig = Path.Combine(p_sDir, "config.xml");
        File.WriteAllText(sConfig, p_sConfig);
        IMapProvider oProvider = ProviderFactory.CreateProvider(new FileInfo(sConfig));
        Assert.True(oProvider.Init(sConfig).IsSuccess);
        return oProvider;
    }

    public static Size SizeOf(string p_sPath)
    {
        // Disposing the image releases its lock on the file.
        using (Image oImage = Image.FromFile(p_sPath))
        {
            return oImage.Size;
        }
    }
}
