// Stand-in for the map servers that the providers talk to (a WMS server and an ArcGIS Server map
// service). It is no renderer: each layer that it is started with is a flat band of its own colour.
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Welririx.GIS.Stubs
{
    public static class MapServer
    {
        static readonly Color[] s_oColours = { Color.Red, Color.Blue, Color.Green, Color.Orange, Color.Purple };

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("Stand-in map server on http://127.0.0.1:{0}/", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int p_iPort, string[] p_sLayers)
        {
            HttpListener oListener = new HttpListener();
            oListener.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", p_iPort));
            oListener.Start();
            Task.Run(() =>
            {
                while (oListener.IsListening)
                {
                    Answer(oListener.GetContext(), p_sLayers);
                }
            });
            return oListener;
        }

        static void Answer(HttpListenerContext p_oContext, string[] p_sLayers)
        {
            NameValueCollection oQuery = p_oContext.Request.QueryString;
            string sPath = p_oContext.Request.Url.AbsolutePath;
            if (sPath.Contains("/MapServer/"))
            {
                AnswerMapService(p_oContext, p_sLayers, sPath.Substring(sPath.LastIndexOf('/') + 1));
                return;
            }
            string sRequest = oQuery["REQUEST"];
            string[] sAsked = (oQuery["LAYERS"] ?? oQuery["LAYER"] ?? oQuery["QUERY_LAYERS"] ?? "").Split(',');
            string sUnknown = sAsked.FirstOrDefault(s => !p_sLayers.Contains(s));
            if (sUnknown != null)
            {
                Send(p_oContext, "application/vnd.ogc.se_xml", Encoding.UTF8.GetBytes(String.Format(
                    "<ServiceExceptionReport><ServiceException>Unknown layer: {0}</ServiceException></ServiceExceptionReport>", sUnknown)));
            }
            else if (sRequest == "GetFeatureInfo")
            {
                // Every GetFeatureInfo answer is plain text, one line per layer with X and Y
                // echoed, whatever INFO_FORMAT asks, unlike a real WMS, which reports features
                // under that pixel in the format asked.
                Send(p_oContext, "text/plain", Encoding.UTF8.GetBytes(String.Join("\n",
                    sAsked.Select(s => String.Format("{0}: feature at X={1} Y={2}", s, oQuery["X"], oQuery["Y"])))));
            }
            else
            {
                bool bLegend = (sRequest == "GetLegendGraphic");
                // BBOX, SRS and STYLES are ignored, so every extent gets the same bands, unlike a
                // real WMS, which draws the area asked.
                SendImage(p_oContext, p_sLayers, sAsked, bLegend ? 20 : int.Parse(oQuery["WIDTH"]), bLegend ? 20 : int.Parse(oQuery["HEIGHT"]), oQuery["FORMAT"]);
            }
        }

        // The map service numbers its layers from 0 in the order given at the start; "layers" is
        // like "show:0,1" for export and "all:0,1" for identify.
        static void AnswerMapService(HttpListenerContext p_oContext, string[] p_sLayers, string p_sOperation)
        {
            NameValueCollection oQuery = p_oContext.Request.QueryString;
            string sLayers = oQuery["layers"] ?? "";
            string[] sIds = sLayers.Substring(sLayers.IndexOf(':') + 1).Split(',');
            string sUnknown = sIds.FirstOrDefault(s => !int.TryParse(s, out int i) || i < 0 || i >= p_sLayers.Length);
            object oAnswer;
            if (p_sOperation == "legend")
            {
                oAnswer = new { layers = p_sLayers.Select((s, i) => new { layerId = i, layerName = s, legend = new[] { new { label = s,
                    contentType = "image/png", imageData = Convert.ToBase64String(Render(p_sLayers, new[] { s }, 20, 20, ImageFormat.Png)) } } }) };
            }
            else if (sUnknown != null)
            {
                oAnswer = new { error = new { code = 400, message = "Invalid layer id: " + sUnknown } };
            }
            else if (p_sOperation == "identify")
            {
                // Gives one result per layer id asked, echoing the geometry, unlike ArcGIS Server
                // identify, which returns only features found near it.
                oAnswer = new { results = sIds.Select(s => new { layerId = int.Parse(s), layerName = p_sLayers[int.Parse(s)], geometry = oQuery["geometry"] }) };
            }
            else
            {
                string[] sSize = oQuery["size"].Split(',');
                SendImage(p_oContext, p_sLayers, sIds.Select(s => p_sLayers[int.Parse(s)]).ToArray(), int.Parse(sSize[0]), int.Parse(sSize[1]), oQuery["format"]);
                return;
            }
            Send(p_oContext, "application/json", JsonSerializer.SerializeToUtf8Bytes(oAnswer));
        }

        static void SendImage(HttpListenerContext p_oContext, string[] p_sLayers, string[] p_sShown, int p_iWidth, int p_iHeight, string p_sFormat)
        {
            ImageFormat oFormat = p_sFormat.Contains("png") ? ImageFormat.Png : p_sFormat.Contains("jp") ? ImageFormat.Jpeg : ImageFormat.Gif;
            Send(p_oContext, "image/" + oFormat.ToString().ToLower(), Render(p_sLayers, p_sShown, p_iWidth, p_iHeight, oFormat));
        }

        // Draws the shown layers side by side, each as a band in its own colour.
        static byte[] Render(string[] p_sLayers, string[] p_sShown, int p_iWidth, int p_iHeight, ImageFormat p_oFormat)
        {
            using (Bitmap oImage = new Bitmap(p_iWidth, p_iHeight))
            using (Graphics g = Graphics.FromImage(oImage))
            using (MemoryStream oStream = new MemoryStream())
            {
                for (int i = 0; i < p_sShown.Length; i++)
                {
                    using (SolidBrush oBrush = new SolidBrush(s_oColours[Array.IndexOf(p_sLayers, p_sShown[i]) % s_oColours.Length]))
                    {
                        g.FillRectangle(oBrush, i * p_iWidth / p_sShown.Length, 0, p_iWidth / p_sShown.Length + 1, p_iHeight);
                    }
                }
                oImage.Save(oStream, p_oFormat);
                return oStream.ToArray();
            }
        }

        static void Send(HttpListenerContext p_oContext, string p_sContentType, byte[] p_oBody)
        {
            p_oContext.Response.ContentType = p_sContentType;
            p_oContext.Response.OutputStream.Write(p_oBody, 0, p_oBody.Length);
            p_oContext.Response.Close();
        }
    }
}
