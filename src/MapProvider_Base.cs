/*
 * Holds the machinery shared by map providers: public entry points check their input, fix the tile
 * file extension from the first image path they see, and pass the drawing to protected virtual
 * methods that derived providers override. Tiles are made either one at a time through
 * GenerateTileImage, or by rendering one buffered block of tiles into a temporary image and
 * cutting it into tile files. The HTTP helpers fetch images or text from a map server and write
 * images through CopyTileImage, which skips files no larger than EmptyTileSize and marks that with
 * code 600. Step results are combined into a MapResult with + and checked through IsSuccess before
 * later steps run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace Welririx.GIS
{
    public class MapProvider_Base : Welririx.GIS.IMapProvider
    {
        /// <summary>
        /// Empty until SetTileExtension fills it from the first image path, after which later paths
        /// leave it as it is.
        /// </summary>
        string m_sTileExtension = "";
        string m_sTileCacheDirectory = "";
        /// <summary>
        /// -1 until set; GenerateImageAndChopIntoTiles puts it into folder paths as it stands, so a
        /// block made without setting it lands under a folder named -1.
        /// </summary>
        int m_iZoomLevel = -1;

        /// <summary>
        /// 0 turns the small-file check in CopyTileImage off; a positive value makes it skip any
        /// source of that many bytes or fewer.
        /// </summary>
        int m_iEmptyTileSize = 0;
        public int EmptyTileSize
        {
            get { return m_iEmptyTileSize; }
            set { m_iEmptyTileSize = value; }
        }

        public virtual bool IsStateless
        {
            get { return false; }
        }

        public String TileExtension
        {
            get { return m_sTileExtension; }
            set { m_sTileExtension = value; }
        }

        public String TileCacheDirectory
        {
            get { return m_sTileCacheDirectory; }
            set { m_sTileCacheDirectory = value; }
        }

        public int ZoomLevel
        {
            get { return m_iZoomLevel; }
            set { m_iZoomLevel = value; }
        }

        /// <summary>
        /// Derived providers override this, Dispose and the protected drawing methods; these base
        /// versions throw ApplicationException.
        /// </summary>
        public virtual MapResult Init(string serverConfigFile)
        {
            throw new ApplicationException("Not Implemented");
        }

        public virtual void Dispose()
        {
            throw new ApplicationException("Not Implemented");
        }

        protected virtual MapResult GenerateTileImage(string dataset,MapExtent imageExtent,
            String tileImagePath, Boolean createTileDirectory,int tileSize)
        {
            throw new ApplicationException("Not Implemented");
        }

        /// <summary>
        /// Sets the extension from the tile path when asked, then calls the protected overload; an
        /// exception is added to oResult as an error result instead of escaping, so
        /// BatchGenerateTiles sees it through IsSuccess.
        /// </summary>
        public virtual MapResult GenerateTileImage(string dataset,MapExtent imageExtent,
            String tileImagePath, Boolean createTileDirectory, Boolean p_bSetTileExtension, int p_TileSize)
        {
            MapResult oResult = new MapResult();
            try
            {
                if (p_bSetTileExtension)
                {
                    this.SetTileExtension(tileImagePath);
                }
                oResult = oResult + this.GenerateTileImage(dataset, imageExtent, tileImagePath, createTileDirectory,p_TileSize);
            }
            catch (System.Exception ex)
            {
                oResult += MapUtils.GetErrorResult("MapProvider_Base.GenerateTileImage", ex.ToString());
            }
            return oResult;
        }

        /// <summary>
        /// SetTileExtension runs first so TileExtension is known when the output name is built,
        /// which GenerateImageAndChopIntoTiles needs to find the rendered file.
        /// </summary>
        public MapResult GenerateImage(string[] p_sDatasets, MapExtent p_oImageExtent, int p_iWidth, int p_iHeight, string p_sFilePath)
        {
            this.SetTileExtension(p_sFilePath);
            return this.GenerateMapImage(p_sDatasets, p_oImageExtent, p_iWidth, p_iHeight, p_sFilePath);
        }

        protected virtual MapResult GenerateMapImage(string[] datasets,MapExtent imageExtent,
            int width,int height,string filePath)
        {
            throw new ApplicationException("Not Implemented");
        }

        /// <summary>
        /// Renders a square block of tiles starting at p_iRow, p_iCol as one image with
        /// p_BufferSize pixels of margin on each side, then cuts each tile out and saves it under
        /// its own row and column. A tile count that is not a perfect square is cut to a whole
        /// root, so 10 tiles give a 3 by 3 block.
        /// </summary>
        public MapResult GenerateImageAndChopIntoTiles(string p_sDataset, MapExtent p_oImageExtent, int p_iRow, int p_iCol, int p_iNoOfTilesInImage, int p_BufferSize, int p_TileSize)
        {
            MapResult oResult = new MapResult();
            int iNoOfTilesPerColRow = (int)Math.Sqrt(p_iNoOfTilesInImage);
            int iCroppedImageWidth = p_TileSize * iNoOfTilesPerColRow; //i.e. 768 (256 TimeS 3)
            int iCroppedImageHeight = iCroppedImageWidth;

            // The temporary block image goes in the dataset's folder for this zoom level, named
            // row_col with no extension; the code below reads it back as that name plus a dot and
            // TileExtension.
            String sAbsoluteTileImagePath = Path.Combine(this.TileCacheDirectory, p_sDataset, this.ZoomLevel.ToString());
            if (!Directory.Exists(sAbsoluteTileImagePath))
                Directory.CreateDirectory(sAbsoluteTileImagePath);
            sAbsoluteTileImagePath = Path.Combine(sAbsoluteTileImagePath, String.Format("{0}_{1}", p_iRow, p_iCol));

            // The margin is added on both sides: 768 pixels with a 16-pixel buffer gives an 800 by
            // 800 image, and the offsets in srcRect cut the margin away again.
            oResult = oResult + this.GenerateImage(new String[] { p_sDataset }, p_oImageExtent, iCroppedImageWidth + 2 * p_BufferSize,
                iCroppedImageHeight + 2 * p_BufferSize, sAbsoluteTileImagePath);
            // A failed render, or code 600, which CopyTileImage sets when it skips a file at or
            // below EmptyTileSize, skips both the cropping and the deletion of the temporary file.
            if ((oResult.IsSuccess ) && (oResult.Code != 600))
            {
                String sGeneratedImagePath = String.Format("{0}.{1}", sAbsoluteTileImagePath, this.TileExtension);
                using (Image oCroppedImage = Image.FromFile(sGeneratedImagePath))
                {
                    // Each tile is drawn from its offset in the block into the whole of a
                    // tile-sized bitmap.
                    Rectangle destRect = new Rectangle(0, 0, p_TileSize, p_TileSize);
                    // One bitmap and Graphics are reused for every tile; clearing to transparent
                    // first keeps pixels of the previous tile out of this one.
                    using (Bitmap oTargetImage = new Bitmap(p_TileSize, p_TileSize))
                    using (Graphics g = Graphics.FromImage(oTargetImage))
                    {
                        for (int row = 0; row < iNoOfTilesPerColRow; row++)
                        {
                            for (int col = 0; col < iNoOfTilesPerColRow; col++)
                            {
                                // Example: for row 1, col 2 with 256-pixel tiles and a 16-pixel
                                // buffer, the source rectangle starts at x 528, y 272.
                                Rectangle srcRect = new Rectangle(col * p_TileSize + p_BufferSize, row * p_TileSize + p_BufferSize, p_TileSize, p_TileSize);
                                g.Clear(Color.Transparent);
                                g.DrawImage(oCroppedImage, destRect, srcRect, GraphicsUnit.Pixel);

                                // Stored row and column are the block's start plus the offset
                                // inside it, so tile 1,2 of a block at 10,20 is saved as 11,22.
                                String sCacheDir = MapUtils.GetTileImageDirectory
                                    (this.TileCacheDirectory, p_sDataset, this.ZoomLevel, p_iRow + row, p_iCol + col);
                                String sCacheName=MapUtils.GetTileImageName(p_iRow+row,p_iCol+col,TileExtension);
                                if (!Directory.Exists(sCacheDir)) Directory.CreateDirectory(sCacheDir);
                                String sCachePath = Path.Combine(sCacheDir, sCacheName);
                                
                                // Each tile keeps the file format of the rendered block image.
                                oTargetImage.Save(sCachePath, oCroppedImage.RawFormat);
                            }
                        }
                    }

                }

                // Runs only after the using block has disposed the block image, since
                // Image.FromFile keeps its file open until then.
                File.Delete(sGeneratedImagePath); //Delete the temporary file which has been cropped to pieces.
            }
            return oResult;
        }

        /// <summary>
        /// Renders every tile listed in the XML dataset description with one GenerateTileImage call
        /// each, at a fixed 256 pixels. Results add up in oResult, and the first failure ends both
        /// loops, so no tile after it is tried.
        /// </summary>
        public virtual MapResult BatchGenerateTiles(string tileDatasets, string tileCacheDir)
        {
            MapResult oResult = new MapResult();

            //Parse the tile datasets. 
            List<MapTileDataset> oMapDatasetCollection = MapTileDataset.ListFromXML(tileDatasets);

            String sAbsoluteTileImagePath;

            foreach (MapTileDataset oDataset in oMapDatasetCollection)
            {
                //Process the tiles for each datasets.

                foreach (MapTileDataset.MapTileImage oMapTileImage in oDataset.TileImages)
                {
                    //Generate single tiles...
                    sAbsoluteTileImagePath = new DirectoryInfo(Path.Combine(tileCacheDir, oMapTileImage.Path)).FullName;
                    Debug.WriteLine(sAbsoluteTileImagePath);

                    // Each tile path is relative to tileCacheDir and made absolute first; because
                    // the extension flag is true and SetTileExtension only fills an empty value,
                    // the first tile path fixes TileExtension for the whole batch.
                    oResult+= this.GenerateTileImage(oDataset.Name, oMapTileImage.Extent, sAbsoluteTileImagePath, true,true,256);
                    if (!oResult.IsSuccess)
                        break;
                }
                // Repeats the check so that a failure in the inner loop also ends the outer one.
                if (!oResult.IsSuccess)
                    break;
            }
            return oResult;
        }

        public MapResult GenerateLegend(string[] p_oDatasets, string p_sImagePath)
        {
            MapResult oResult = new MapResult();
            String sMethod = "MapProvider_Base.GenerateLegend";
            
            // A null or empty list gives a MAP_EMPTY_COLLECTION failure and GenerateMapLegend is
            // never called; otherwise the derived provider's result is returned unchanged. This
            // path does not set TileExtension.
            if ((p_oDatasets == null) || (p_oDatasets.Length <= 0))
            {
                oResult = new MapResult((int)MapResultCode.MAP_EMPTY_COLLECTION, MapResultSeverity.Fail, 
                    String.Format("Layer list is empty - unable to generate legend image in {0}",sMethod));
            }
            
            if ( oResult.IsSuccess) 
            {
                oResult = this.GenerateMapLegend(p_oDatasets, p_sImagePath);
            }
            return oResult;
        }
        
        protected virtual MapResult GenerateMapLegend(string[] p_oDatasets, string legendPath)
        {
            throw new ApplicationException("Not Implemented");
        }
        
        /// <summary>
        /// Checks the list as GenerateLegend does, then renders the extent from
        /// GetEqualAspectRatioExtent at a fixed 256 by 256 pixels through GenerateImage.
        /// </summary>
        public virtual MapResult GenerateOverviewImage(string[] p_oDatasets, MapExtent p_oImageExtent, string p_sImagePath)
        {
            MapResult oResult = new MapResult();
            String sMethod = "MapProvider_Base.GenerateOverviewImage";
            if ((p_oDatasets == null) || (p_oDatasets.Length <= 0))
            {
                oResult = new MapResult((int)MapResultCode.MAP_EMPTY_COLLECTION, MapResultSeverity.Fail,
                "Layer list is emptry to generate overview image in " + sMethod);
            }

            if ( oResult.IsSuccess )
            {
                // GenerateImage calls SetTileExtension again with the same path, which then
                // changes nothing.
                this.SetTileExtension(p_sImagePath);

                MapExtent oTargetExtent = p_oImageExtent.GetEqualAspectRatioExtent();
                oResult = this.GenerateImage(p_oDatasets, oTargetExtent,
                    256, 256, p_sImagePath);
            }
            return oResult;
        }

        /// <summary>
        /// Returns an empty MapResult and leaves query as passed in.
        /// </summary>
        public virtual MapResult GetFeatures(ref string query)
        {
            return new MapResult();
        }

        /// <summary>
        /// A new default MapConfigHelp on each call.
        /// </summary>
        public virtual MapConfigHelp GetConfigHelp()
        {
            MapConfigHelp oConfigHelp = new MapConfigHelp();
            return oConfigHelp;
        }
        #region Copied MapObject map provider

        /// <summary>
        /// Copies without creating the destination folder.
        /// </summary>
        protected MapResult CopyTileImage(string p_sSource, string p_sDestination)
        {
            return CopyTileImage(p_sSource, p_sDestination, false);
        }

        /// <summary>
        /// Copies a rendered tile to its cache path, overwriting any file there. When EmptyTileSize
        /// is positive and the source is that size or smaller, nothing is copied and Code becomes
        /// 600. Example: with EmptyTileSize 1000, a 900-byte source is skipped and a 1500-byte one
        /// copied.
        /// </summary>
        protected MapResult CopyTileImage(string p_sSource, string p_sDestination,bool p_bCreateDirectory)
        {
            MapResult oResult = new MapResult();

            try
            {
                FileInfo source = new FileInfo(p_sSource);
                Boolean bGenerateTile = true;
                if ((this.EmptyTileSize >0) && (source.Length <= this.EmptyTileSize))
                {
                    bGenerateTile = false;
                }

                if (bGenerateTile)
                {
                    if (p_bCreateDirectory)
                    {
                        this.CreateFileDirectory(p_sDestination);
                    }
                    source.CopyTo(p_sDestination, true);    
                }
                else
                {
                    oResult.Code = 600;
                }
            }
            catch (System.Exception ex)
            {
                // Only the message is kept here, where GenerateTileImage keeps the full exception
                // text.
                oResult += MapUtils.GetErrorResult("CopyTileImage", ex.Message);
            }

            return oResult;
        }

        // Gets an image from a map server; an answer that is not an image fails with the server's text.
        protected MapResult DownloadImage(HttpClient p_oHttpClient, string p_sUrl, out byte[] p_oImage)
        {
            // Null on every failure path, so callers read the array only after IsSuccess.
            p_oImage = null;
            try
            {
                using (HttpResponseMessage oResponse = p_oHttpClient.GetAsync(p_sUrl).Result)
                {
                    byte[] oBody = oResponse.Content.ReadAsByteArrayAsync().Result;
                    // The status code is not checked; only the content type decides. Formatting
                    // turns a missing header into an empty string, which counts as not an image,
                    // and any image/ subtype passes.
                    if (String.Format("{0}", oResponse.Content.Headers.ContentType).StartsWith("image/"))
                    {
                        p_oImage = oBody;
                        return new MapResult();
                    }
                    // The body that is not an image is decoded as UTF-8 and becomes the error
                    // message.
                    return MapUtils.GetErrorResult("DownloadImage", Encoding.UTF8.GetString(oBody));
                }
            }
            catch (System.Exception ex)
            {
                return MapUtils.GetErrorResult("DownloadImage", ex.Message);
            }
        }

        // Writes a map server's image to the path, with the tile extension added when the path has
        // none, through CopyTileImage so that EmptyTileSize holds.
        protected MapResult SaveImage(HttpClient p_oHttpClient, string p_sUrl, string p_sPath, bool p_bCreateDirectory)
        {
            byte[] oImage;
            MapResult oResult = this.DownloadImage(p_oHttpClient, p_sUrl, out oImage);
            if (oResult.IsSuccess)
            {
                // The bytes go through a temporary file because CopyTileImage works from a file on
                // disk, where its EmptyTileSize check reads the length.
                string sTempPath = Path.GetTempFileName();
                File.WriteAllBytes(sTempPath, oImage);
                // Only a path with no extension gets TileExtension added; one that has an
                // extension is used as given. Example: tiles/3/4 becomes tiles/3/4.png when
                // TileExtension is png.
                if (!Path.HasExtension(p_sPath))
                {
                    p_sPath = String.Format("{0}.{1}", p_sPath, this.TileExtension);
                }
                oResult = this.CopyTileImage(sTempPath, p_sPath, p_bCreateDirectory);
                // The temporary file is removed whether the copy was made or skipped.
                File.Delete(sTempPath);
            }
            return oResult;
        }

        /// <summary>
        /// On success the response body replaces p_sText; on failure it keeps what the caller
        /// passed in. An error status makes GetStringAsync throw, which becomes an error result.
        /// </summary>
        protected MapResult DownloadText(HttpClient p_oHttpClient, string p_sUrl, ref string p_sText)
        {
            try
            {
                p_sText = p_oHttpClient.GetStringAsync(p_sUrl).Result;
            }
            catch (System.Exception ex)
            {
                return MapUtils.GetErrorResult("DownloadText", ex.Message);
            }
            return new MapResult();
        }

        // Stacks the images top to bottom into one image at the path.
        protected MapResult StackImages(List<byte[]> p_oImages, string p_sPath)
        {
            try
            {
                // An empty list makes Max below throw, which is caught and returned as an error
                // result.
                List<Image> oImages = p_oImages.ConvertAll(o => Image.FromStream(new MemoryStream(o)));
                // As wide as the widest image and as tall as all heights added: images of 200x50
                // and 150x30 give 200 by 80, with narrower ones left-aligned.
                using (Bitmap oStack = new Bitmap(oImages.Max(o => o.Width), oImages.Sum(o => o.Height)))
                using (Graphics g = Graphics.FromImage(oStack))
                {
                    int iTop = 0;
                    foreach (Image oImage in oImages)
                    {
                        g.DrawImage(oImage, 0, iTop, oImage.Width, oImage.Height);
                        iTop += oImage.Height;
                        oImage.Dispose();
                    }
                    // Save given only a path does not choose the format from the path's extension.
                    oStack.Save(p_sPath);
                }
            }
            catch (System.Exception ex)
            {
                return MapUtils.GetErrorResult("StackImages", ex.Message);
            }
            return new MapResult();
        }

        protected void CreateFileDirectory(string p_sFilePath)
        {
            // The folder of the full path, so a bare file name gives the current folder.
            string sPath = Path.GetDirectoryName(Path.GetFullPath(p_sFilePath));
            if (Directory.Exists(sPath) == false)
            {
                Directory.CreateDirectory(sPath);
            }
        }

        /// <summary>
        /// Sets TileExtension from the first non-null path seen while it is still empty,
        /// lowercased; later calls leave it alone. Example: C:\tiles\a.PNG gives png and a.tar.gz
        /// gives gz.
        /// </summary>
        private void SetTileExtension(string p_sImageFilePath)
        {
            if (p_sImageFilePath != null)
            {
                if (this.TileExtension == "")
                {
                    string sExtension = "gif";
                    p_sImageFilePath = Path.GetFileName(p_sImageFilePath);
                    int iPos = p_sImageFilePath.LastIndexOf('.');
                    // A dot at position 0 of the file name or no dot in it leaves the default gif.
                    if (iPos > 0)
                    {
                        sExtension = p_sImageFilePath.Substring(iPos + 1);
                    }
                    if (sExtension != null)
                    {
                        this.TileExtension = sExtension.ToLower();
                    }
                }
            }
        }

        /// <summary>
        /// Get and Set go through the virtual OnGet and OnSet so derived providers can handle more
        /// names.
        /// </summary>
        public T Get<T>(string name)
        {
            return this.OnGet<T>(name); 
        }
        
        protected virtual T OnGet<T>(string name)
        {
            // Only TileCacheDirectory is known here, and only when T can hold a string; any other
            // name or type gives default(T), so Get<int> of it returns 0.
            if ((name == "TileCacheDirectory") && (this.TileCacheDirectory is T oValue))
            {
                return oValue;
            }
            return default(T);
        }

        public void Set<T>(string name, T value)
        {
            this.OnSet<T>(name, value); 
        }

        protected virtual void OnSet<T>(string name, T value)
        {
            switch (name)
            {
                case "TileCacheDirectory":
                    // With as, a value that is not a string sets TileCacheDirectory to null rather
                    // than throwing; other names are ignored.
                    this.TileCacheDirectory = value as String;
                    break;
            }
            
        }
        #endregion
    }
}
