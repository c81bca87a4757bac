/*
 * Declares the contracts for map providers: IMapProvider covers setup from a config file, named
 * settings, feature queries and image, legend, overview and tile generation, and ILifetimeHandler
 * takes a timeout and raises Expired.
 */
using System;

namespace Welririx.GIS
{
    public interface ILifetimeHandler
    {
        void SetLifetime(long timeout);
        event EventHandler Expired;
    }

    public interface IMapProvider
    {
        MapResult Init(string serverConfigFile);

        /// <summary>
        /// Settings pass by name; MapProvider_Base handles only TileCacheDirectory.
        /// </summary>
        void Set<T>(string name, T value);

        T Get<T>(string name);

        MapResult GetFeatures(ref string query);
        MapConfigHelp GetConfigHelp();
        MapResult GenerateImage(string[] p_sDatasets, MapExtent p_oImageExtent, int p_iWidth, int p_iHeight, string p_sFilePath);

        MapResult GenerateLegend(string[] p_oDatasets, string p_sImagePath);
        MapResult GenerateOverviewImage(string[] p_oDatasets, MapExtent p_oImageExtent, string p_sImagePath);
        MapResult BatchGenerateTiles(string tileDatasets, string tileCacheDir);

        bool IsStateless { get; }
        void Dispose();
    }
}
