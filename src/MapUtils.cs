/*
 * Builds the shared error result and the tile cache paths.
 */
using System;
using System.IO;

namespace Welririx.GIS
{
    public static class MapUtils
    {
        public static MapResult GetErrorResult(string p_sMethod, string p_sMessage)
        {
            return new MapResult((int)MapResultCode.MAP_ERROR, MapResultSeverity.Fail,
                String.Format("Error in {0}: {1}", p_sMethod, p_sMessage));
        }

        public static String GetTileImageDirectory(string p_sCacheDir, string p_sDataset, int p_iZoom, int p_iRow, int p_iCol)
        {
            // The folder is cache/dataset/zoom/row, without the column; with GetTileImageName,
            // roads at zoom 2, row 5, column 7 in gif gives roads/2/5/5_7.gif.
            return Path.Combine(p_sCacheDir, p_sDataset, p_iZoom.ToString(), p_iRow.ToString());
        }

        public static String GetTileImageName(int p_iRow, int p_iCol, string p_sExtension)
        {
            return String.Format("{0}_{1}.{2}", p_iRow, p_iCol, p_sExtension);
        }
    }
}
