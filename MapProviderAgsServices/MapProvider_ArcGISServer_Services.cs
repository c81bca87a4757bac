/*
 * Talks to an ArcGIS Server map service over its REST interface, with the service address read
 * from the CONFIG element's url attribute in Init. Map images and tiles both come from the export
 * operation, built by one URL helper and handed to the base class's SaveImage. The legend comes
 * from one JSON request whose swatches are filtered by layer id and then stacked, and identify
 * answers are fetched as text. Init must run first, since it creates the HttpClient that every
 * request shares and that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Xml.Linq;

namespace Welririx.GIS
{
    /// <summary>
    /// ArcGIS Server map-service (REST) client: export, legend and identify; datasets are layer ids.
    /// </summary>
    public class MapProvider_ArcGISServer_Services : MapProvider_Base
    {
        string m_sServiceUrl = "";
        HttpClient m_oHttpClient;

        public override MapResult Init(string serverConfigFile)
        {
            try
            {
                // A file with no CONFIG root makes Element return null, so the dereference throws
                // and the catch turns it into an error result.
                m_sServiceUrl = (string)XDocument.Load(serverConfigFile).Element("CONFIG").Attribute("url");
                m_oHttpClient = new HttpClient();
            }
            catch (Exception ex)
            {
                return MapUtils.GetErrorResult("MapProvider_ArcGISServer_Services.Init", ex.Message);
            }
            return new MapResult();
        }

        public override void Dispose()
        {
            // The null check covers a provider whose Init never ran or failed before the client
            // was made.
            m_oHttpClient?.Dispose();
        }

        string GetExportUrl(string p_sLayers, MapExtent p_oExtent, int p_iWidth, int p_iHeight)
        {
            // Invariant culture writes decimals as 0.5 rather than 0,5, which would split the
            // comma-separated bbox wrongly; datasets are shown by id, as in layers=show:0,1.
            return String.Format(CultureInfo.InvariantCulture,
                "{0}/export?bbox={1},{2},{3},{4}&size={5},{6}&format={7}&transparent=true&layers=show:{8}&f=image",
                m_sServiceUrl, p_oExtent.MinX, p_oExtent.MinY, p_oExtent.MaxX, p_oExtent.MaxY, p_iWidth, p_iHeight, this.TileExtension, p_sLayers);
        }

        protected override MapResult GenerateMapImage(string[] datasets, MapExtent imageExtent, int width, int height, string filePath)
        {
            return this.SaveImage(m_oHttpClient, this.GetExportUrl(String.Join(",", datasets), imageExtent, width, height), filePath, true);
        }

        protected override MapResult GenerateTileImage(string dataset, MapExtent imageExtent,
            String tileImagePath, Boolean createTileDirectory, int tileSize)
        {
            return this.SaveImage(m_oHttpClient, this.GetExportUrl(dataset, imageExtent, tileSize, tileSize), tileImagePath, createTileDirectory);
        }

        protected override MapResult GenerateMapLegend(string[] p_oDatasets, string legendPath)
        {
            string sLegend = "";
            MapResult oResult = this.DownloadText(m_oHttpClient, m_sServiceUrl + "/legend?f=json", ref sLegend);
            if (!oResult.IsSuccess)
            {
                return oResult;
            }
            List<byte[]> oImages = new List<byte[]>();
            try
            {
                foreach (JsonElement oLayer in JsonDocument.Parse(sLegend).RootElement.GetProperty("layers").EnumerateArray())
                {
                    // JsonElement.ToString gives a number's raw text, so layerId 1 matches the
                    // dataset string "1".
                    if (p_oDatasets.Contains(oLayer.GetProperty("layerId").ToString()))
                    {
                        foreach (JsonElement oSwatch in oLayer.GetProperty("legend").EnumerateArray())
                        {
                            oImages.Add(Convert.FromBase64String(oSwatch.GetProperty("imageData").GetString()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return MapUtils.GetErrorResult("MapProvider_ArcGISServer_Services.GenerateMapLegend", ex.Message);
            }
            return this.StackImages(oImages, legendPath);
        }

        public override MapResult GetFeatures(ref string query)
        {
            // The caller's query is sent, and the same variable is then overwritten with the
            // response text.
            return this.DownloadText(m_oHttpClient, String.Format("{0}/identify?{1}&f=json", m_sServiceUrl, query), ref query);
        }
    }
}
