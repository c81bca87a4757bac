// Stand-in for the map servers that the providers talk to (a WMS server). It is no renderer: each
// layer that it is started with is drawn as a flat band in a colour of its own.
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Welririx.GIS.Stubs
{
    public static class MapServer
    {
        static readonly Color[] s_oColours = { Color.Red, Color.Blue, Color.Green, Color.Orange, Color.Purple };

        // dotnet run --project stubs/MapServer -- <port> <layer>...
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
                    HttpListenerContext oContext = oListener.GetContext();
                    try
                    {
                        Answer(oContext, p_sLayers);
                    }
                    catch (Exception ex)
                    {
                        Send(oContext, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
                    }
                }
            });
            return oListener;
        }

        static void Answer(HttpListenerContext p_oContext, string[] p_sLayers)
        {
            NameValueCollection oQuery = p_oContext.Request.QueryString;
            string sRequest = oQuery["REQUEST"];
            string[] sAsked = (oQuery["LAYERS"] ?? oQuery["LAYER"] ?? oQuery["QUERY_LAYERS"] ?? "").Split(',');
            string sUnknown = sAsked.FirstOrDefault(s => !p_sLayers.Contains(s));
            if (sUnknown != null)
            {
                Send(p_oContext, "application/vnd.ogc.se_xml", Encoding.UTF8.GetBytes(String.Format(
                    "<ServiceExceptionReport version=\"1.1.1\"><ServiceException code=\"LayerNotDefined\">Unknown layer: {0}</ServiceException></ServiceExceptionReport>", sUnknown)));
            }
            else if (sRequest == "GetFeatureInfo")
            {
                Send(p_oContext, "text/plain", Encoding.UTF8.GetBytes(String.Join("\n",
                    sAsked.Select(s => String.Format("{0}: feature at X={1} Y={2}", s, oQuery["X"], oQuery["Y"])))));
            }
            else if (sRequest == "GetLegendGraphic")
            {
                SendImage(p_oContext, p_sLayers, sAsked, 20, 20, oQuery["FORMAT"]);
            }
            else
            {
                SendImage(p_oContext, p_sLayers, sAsked, int.Parse(oQuery["WIDTH"]), int.Parse(oQuery["HEIGHT"]), oQuery["FORMAT"]);
            }
        }

        // Draws the shown layers side by side, each as a band in its own colour.
        static void SendImage(HttpListenerContext p_oContext, string[] p_sLayers, string[] p_sShown, int p_iWidth, int p_iHeight, string p_sFormat)
        {
            string sType = p_sFormat.Contains("png") ? "png" : p_sFormat.Contains("jp") ? "jpeg" : "gif";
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
                oImage.Save(oStream, (sType == "png") ? ImageFormat.Png : (sType == "jpeg") ? ImageFormat.Jpeg : ImageFormat.Gif);
                Send(p_oContext, "image/" + sType, oStream.ToArray());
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
