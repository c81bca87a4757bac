/*
 * Talks to a WMS 1.1.1 server whose base URL and SRS come from the CONFIG element's wms and srs
 * attributes in Init. GetMap serves both whole images and square tiles through one URL helper
 * passed to the base SaveImage. The legend makes one GetLegendGraphic request per dataset and
 * stacks the results, and feature queries are sent as text with the SRS filled in. Init must run
 * first to create the HttpClient shared by all requests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Xml.Linq;

namespace Welririx.GIS
{
    /// <summary>
    /// WMS 1.1.1 client: GetMap, GetLegendGraphic and GetFeatureInfo.
    /// </summary>
    public class MapProvider_OGC : MapProvider_Base
    {
        string m_sWmsUrl = "";
        string m_sSrs = "";
        HttpClient m_oHttpClient;

        public override MapResult Init(string serverConfigFile)
        {
            try
            {
                XElement oConfig = XDocument.Load(serverConfigFile).Element("CONFIG");
                // Parameters are appended straight after this value, so it must already end in ?
                // or &, as in a base URL ending /wms?.
                m_sWmsUrl = (string)oConfig.Attribute("wms");
                m_sSrs = (string)oConfig.Attribute("srs");
                m_oHttpClient = new HttpClient();
            }
            catch (Exception ex)
            {
                return MapUtils.GetErrorResult("MapProvider_OGC.Init", ex.Message);
            }
            return new MapResult();
        }

        public override void Dispose()
        {
            m_oHttpClient?.Dispose();
        }

        string GetMapUrl(string p_sLayers, MapExtent p_oExtent, int p_iWidth, int p_iHeight)
        {
            // STYLES is left empty, asking for default styles; invariant culture keeps the BBOX
            // decimals with a point, so the commas stay separators.
            return String.Format(CultureInfo.InvariantCulture,
                "{0}SERVICE=WMS&VERSION=1.1.1&REQUEST=GetMap&LAYERS={1}&STYLES=&SRS={2}&BBOX={3},{4},{5},{6}&WIDTH={7}&HEIGHT={8}&FORMAT=image/{9}",
                m_sWmsUrl, p_sLayers, m_sSrs, p_oExtent.MinX, p_oExtent.MinY, p_oExtent.MaxX, p_oExtent.MaxY, p_iWidth, p_iHeight, this.TileExtension);
        }

        protected override MapResult GenerateMapImage(string[] datasets, MapExtent imageExtent, int width, int height, string filePath)
        {
            return this.SaveImage(m_oHttpClient, this.GetMapUrl(String.Join(",", datasets), imageExtent, width, height), filePath, true);
        }

        protected override MapResult GenerateTileImage(string dataset, MapExtent imageExtent,
            String tileImagePath, Boolean createTileDirectory, int tileSize)
        {
            return this.SaveImage(m_oHttpClient, this.GetMapUrl(dataset, imageExtent, tileSize, tileSize), tileImagePath, createTileDirectory);
        }

        protected override MapResult GenerateMapLegend(string[] p_oDatasets, string legendPath)
        {
            List<byte[]> oImages = new List<byte[]>();
            foreach (string sDataset in p_oDatasets)
            {
                byte[] oImage;
                // Legends are always requested as PNG, whatever TileExtension is.
                MapResult oResult = this.DownloadImage(m_oHttpClient, String.Format(
                    "{0}SERVICE=WMS&VERSION=1.1.1&REQUEST=GetLegendGraphic&LAYER={1}&FORMAT=image/png", m_sWmsUrl, sDataset), out oImage);
                // The first failed download ends the loop, so no legend is stacked from a partial
                // list.
                if (!oResult.IsSuccess)
                {
                    return oResult;
                }
                oImages.Add(oImage);
            }
            return this.StackImages(oImages, legendPath);
        }

        public override MapResult GetFeatures(ref string query)
        {
            // Only SERVICE, VERSION, REQUEST and SRS are added here; the caller's query must carry
            // the layers, box, size and pixel, and is replaced by the answer.
            return this.DownloadText(m_oHttpClient, String.Format(
                "{0}SERVICE=WMS&VERSION=1.1.1&REQUEST=GetFeatureInfo&SRS={1}&{2}", m_sWmsUrl, m_sSrs, query), ref query);
        }
    }
}
