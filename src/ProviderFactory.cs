/*
 * Picks and builds a map provider from a server config file: a wms attribute on the root CONFIG
 * element selects the OGC provider, otherwise the ArcGIS Server services one, each loaded by
 * assembly name through reflection.
 */
using System;
using System.IO;

using System.Xml.Linq;
using System.Reflection;

namespace Welririx.GIS
{
    public static class ProviderFactory
    {
        public static IMapProvider CreateProvider(FileInfo serverConfigFile)
        {
            XDocument oConfigFile = XDocument.Load(serverConfigFile.FullName);

            bool isOGC = (null != oConfigFile.Element("CONFIG").Attribute("wms"));

            // determine which assembly to load
            String sProviderClass = (isOGC) ? "Welririx.GIS.MapProvider_OGC" : "Welririx.GIS.MapProvider_ArcGISServer_Services";
            String sProviderAssembly = (isOGC) ? "MapProviderOgc" : "MapProviderAgsServices";
            Assembly oAssembly = Assembly.Load(sProviderAssembly);

            // Returned without calling Init; a class not found in the assembly gives null.
            IMapProvider oProvider = (IMapProvider)oAssembly.CreateInstance(sProviderClass);

            return oProvider;
        }
    }
}
