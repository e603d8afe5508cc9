using System;

namespace VALVANIA.EC.UI
{
    /// <summary>
    /// The update list on the update server (ExpressCacheLista.xml), read and written with XmlSerializer.
    /// </summary>
    public class lista
    {
        public listaApplication_Installer Application_Installer;
    }

    /// <summary>
    /// The newest program's version, the engine version it comes with and where its setup is.
    /// </summary>
    public class listaApplication_Installer
    {
        public String version;
        public String engine_version;
        public String url;
    }
}
