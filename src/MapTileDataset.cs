/*
 * Reads a batch of tile requests from XML into datasets, each with a name and a list of tile paths
 * and extents. Datasets and tiles keep their document order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Welririx.GIS
{
    public class MapTileDataset
    {
        public class MapTileImage
        {
            public String Path { get; set; }
            public MapExtent Extent { get; set; }
        }

        public String Name { get; set; }
        public List<MapTileImage> TileImages { get; } = new List<MapTileImage>();

        // <TILEDATASETS><DATASET name=".."><TILE path=".." minx=".." miny=".." maxx=".." maxy=".."/></DATASET></TILEDATASETS>
        public static List<MapTileDataset> ListFromXML(string xml)
        {
            List<MapTileDataset> oDatasets = new List<MapTileDataset>();
            // The root element's name is not checked; only its DATASET children are read, and a
            // dataset with no TILE children gets an empty list.
            foreach (XElement oDatasetElement in XDocument.Parse(xml).Root.Elements("DATASET"))
            {
                // A missing name attribute gives a null name, not an error.
                MapTileDataset oDataset = new MapTileDataset { Name = (string)oDatasetElement.Attribute("name") };
                foreach (XElement oTile in oDatasetElement.Elements("TILE"))
                {
                    // Explicit double casts parse with XML rules, so 1.5 reads the same under any
                    // culture, and a missing bound attribute throws.
                    oDataset.TileImages.Add(new MapTileImage
                    {
                        Path = (string)oTile.Attribute("path"),
                        Extent = new MapExtent((double)oTile.Attribute("minx"), (double)oTile.Attribute("miny"),
                            (double)oTile.Attribute("maxx"), (double)oTile.Attribute("maxy"))
                    });
                }
                oDatasets.Add(oDataset);
            }
            return oDatasets;
        }
    }
}
