/*
 * Runs each provider operation once, using the config file named in the first argument, writing
 * into the folder named in the second, for the datasets named after that, and then lists every
 * file written. The factory picks the provider from the config file. Init must run before the tile
 * cache folder and zoom level are set and the jobs begin.
 */
using System;
using System.IO;

namespace Welririx.GIS.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string sOutDir = Directory.CreateDirectory(args[1]).FullName;
            string sTileDir = Path.Combine(sOutDir, "tiles");
            // At least one dataset must be given, since the chop step reads the first.
            string[] sDatasets = args[2..];
            MapExtent oExtent = new MapExtent(0, 0, 40, 20);

            IMapProvider oProvider = ProviderFactory.CreateProvider(new FileInfo(args[0]));
            Print("Init", oProvider.Init(args[0]));
            oProvider.Set("TileCacheDirectory", sTileDir);
            // The cast needs a provider derived from MapProvider_Base, as both providers shown
            // are.
            MapProvider_Base oBase = (MapProvider_Base)oProvider;
            oBase.ZoomLevel = 3;

            Print("GenerateImage", oProvider.GenerateImage(sDatasets, oExtent, 400, 200, Path.Combine(sOutDir, "map.png")));
            Print("GenerateLegend", oProvider.GenerateLegend(sDatasets, Path.Combine(sOutDir, "legend.png")));
            Print("GenerateOverviewImage", oProvider.GenerateOverviewImage(sDatasets, oExtent, Path.Combine(sOutDir, "overview.png")));
            string sTiles = "";
            foreach (string sDataset in sDatasets)
            {
                // Paths follow the cache layout dataset/zoom/row/row_col.ext, here zoom 3, row 2,
                // column 0.
                sTiles += String.Format("<DATASET name=\"{0}\"><TILE path=\"{0}/3/2/2_0.png\" minx=\"0\" miny=\"0\" maxx=\"10\" maxy=\"10\"/></DATASET>", sDataset);
            }
            Print("BatchGenerateTiles", oProvider.BatchGenerateTiles(String.Format("<TILEDATASETS>{0}</TILEDATASETS>", sTiles), sTileDir));
            Print("GenerateImageAndChopIntoTiles", oBase.GenerateImageAndChopIntoTiles(sDatasets[0], oExtent, 0, 0, 4, 16, 256));

            // The query is in the dialect of the provider that the factory chose.
            string sLayers = String.Join(",", sDatasets);
            string sQuery = (oProvider.GetType().Name == "MapProvider_OGC")
                ? String.Format("QUERY_LAYERS={0}&BBOX=0,0,40,20&WIDTH=400&HEIGHT=200&X=200&Y=100", sLayers)
                : String.Format("geometry=20,10&layers=all:{0}&mapExtent=0,0,40,20&imageDisplay=400,200,96&tolerance=2", sLayers);
            // GetFeatures replaces sQuery with the server's answer, which is printed next.
            Print("GetFeatures", oProvider.GetFeatures(ref sQuery));
            Console.WriteLine(sQuery);
            oProvider.Dispose();

            foreach (string sFile in Directory.GetFiles(sOutDir, "*", SearchOption.AllDirectories))
            {
                Console.WriteLine("written: {0}", sFile);
            }
        }

        static void Print(string p_sJob, MapResult p_oResult)
        {
            Console.WriteLine("{0}: success={1} code={2} {3}", p_sJob, p_oResult.IsSuccess, p_oResult.Code, p_oResult.Message);
        }
    }
}
