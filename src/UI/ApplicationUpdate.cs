/*
 * Checks a remote XML list for a newer application build, downloads its installer and drives the
 * update dialog shown in MyEC's web browser. init must run first: it creates the registry helper
 * and sets the local paths of the list and the installer. CheckForUpdates resets the state flags
 * and starts an asynchronous download of the list. CompletedLista then compares versions and
 * either opens the dialog, for user-started checks, or notifies MyEC. doApplicationUpdate reads
 * the three flags to close the box, start the installer download, or launch the downloaded
 * installer and exit. cancelApplicationUpdate stops a running download.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Net;
using System.Resources;

namespace VALVANIA.EC.UI
{
    class ApplicationUpdate
    {
        /// <summary>
        /// CheckForUpdates resets these three flags and doApplicationUpdate reads them to choose
        /// its action. mIsUpdateCompleted is set only after the installer download succeeds.
        /// </summary>
        private bool mIsUpdateCompleted = false;
        private bool mIsUpdateFailed = false;
        private bool mIsUpdateExists = false;
        /// <summary>
        /// True when the user started the check. Only then are no-update, network and
        /// download-failure results shown in the dialog.
        /// </summary>
        private bool mIsFromUser = false;
        /// <summary>
        /// Outcome passed to OpenApplicationUpdateDialog to pick the message and the buttons.
        /// </summary>
        private enum mUpdateStatus { new_update, no_update, download_failed, network_error};
        /// <summary>
        /// Static, so every instance shares one registry helper and each init call replaces it.
        /// </summary>
        private static CRegHelper MyRH;

        /// <summary>
        /// Base of the production list location. CheckForUpdates uses the test base instead when
        /// the PROJECTID registry value contains "ECTST".
        /// </summary>
        private String LISTA_URL = "http://updates.example/cache/Config";
        private String LISTA_URL_TEST = "http://updates.example/cache/Stage/Config";
        private String LISTA_NAME = "ExpressCacheLista.xml";
        private String EC_SETUP_NAME = "ExpressCacheSetup.exe";

        /// <summary>
        /// Button markup templates. The &lt;/TAG_BUTTON_OK&gt; and &lt;/TAG_BUTTON_CANCEL&gt;
        /// placeholders are replaced with localized labels from MyRM before the markup goes into
        /// the page, and each link calls a page script function.
        /// </summary>
        private String BUTTONS_APPLICATION_UPDATE = "<table><tr><td><a class=\"flatButtonR\" href=\"javascript:cancelApplicationUpdate();\"></TAG_BUTTON_CANCEL></a></td><td><a class=\"flatButtonG\" href=\"javascript:OkApplicationUpdate();\"></TAG_BUTTON_OK></a></td></tr></table>";
        private String BUT_OK_APPLICATION_UPDATE = "<table width=\"170\"><tr><td><a class=\"flatButtonG\" href=\"javascript:OkApplicationUpdate();\"></TAG_BUTTON_OK></a></td></tr></table>";
        /// <summary>
        /// Uses the cancel link, but its callers give it an OK label, so its single button only
        /// dismisses the dialog.
        /// </summary>
        private String BUT_OK_NO_APPLICATION_UPDATE = "<table width=\"170\"><tr><td><a class=\"flatButtonG\" href=\"javascript:cancelApplicationUpdate();\"></TAG_BUTTON_CANCEL></a></td></tr></table>";
        private String BUT_CANCEL_APPLICATION_UPDATE = "<table width=\"170\"><tr><td><a class=\"flatButtonR\" href=\"javascript:cancelApplicationUpdate();\"></TAG_BUTTON_CANCEL></a></td></tr></table>";

        /// <summary>
        /// init sets the local paths of the list and the installer. CompletedLista fills
        /// mNewApplicationUrl and mNewEngineVersion from the downloaded list.
        /// </summary>
        private String mLista = String.Empty;
        private String mNewApplicationUrl = String.Empty;
        private String mNewApplicationFile = String.Empty;
        public String mNewEngineVersion = String.Empty;

        private ExpressCacheApp MyEC;
        private ResourceManager MyRM;
        /// <summary>
        /// Kept so that cancelApplicationUpdate can cancel the current download. downloadFile
        /// replaces it with a new client on each call.
        /// </summary>
        private System.Net.WebClient webClient;

        
        public DebugPrint debugPrint;

        public delegate void putInnerCallback(String strDivId, String strValue);

        /// <summary>
        /// Builds both file paths by joining MyEC's output directory, a backslash and LISTA_NAME or
        /// EC_SETUP_NAME.
        /// </summary>
        public void init(ExpressCacheApp ec, ResourceManager rm)
        {
            MyEC = ec;
            MyRM = rm;
            MyRH = new CRegHelper();
            MyRH.Init();
            debugPrint = new DebugPrint();

            mLista = MyEC.getCurrentOutputDirectory() + "\\" + LISTA_NAME;
            mNewApplicationFile = MyEC.getCurrentOutputDirectory() + "\\" + EC_SETUP_NAME;

            debugPrint.print("Lista: " + mLista);
            debugPrint.print("New application file: " + mNewApplicationFile);
        }

        /// <summary>
        /// Deserializes a lista from the file, with DTDs ignored and no external resources
        /// resolved. Any failure, such as a missing file or malformed XML, is logged and yields
        /// null, which CompletedLista treats as a failed download.
        /// </summary>
        public lista readXML(String strFullPath)
        {
            debugPrint.print("readXML: lista: " + strFullPath);
            TextReader reader = null;
            try
            {
                // Create an instance of the XmlSerializer specifying type and namespace.
                reader = new StreamReader(strFullPath);
                XmlSerializer serializer = new XmlSerializer(typeof(lista));
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Ignore;
                settings.XmlResolver = null;
                XmlReader xmlReader = XmlReader.Create(reader, settings);

                // Use the Deserialize method to restore the object's state.
                lista myLista = (lista)serializer.Deserialize(xmlReader);
                reader.Close();
                return myLista;
            }
            catch (Exception excep)
            {
                Console.WriteLine(excep.Message);
                debugPrint.print("readXML: Exception: " + excep.Message);
                if (reader != null)
                {
                    reader.Close();
                }
                return null;
            }
        }

        /// <summary>
        /// Only starts the check. The result arrives later in CompletedLista, so nothing about an
        /// update is known when this returns.
        /// </summary>
        public void CheckForUpdates(Boolean isFromUser)
        {
            mIsUpdateCompleted = false;
            mIsUpdateFailed = false;
            mIsUpdateExists = false;
            mIsFromUser = isFromUser;

            debugPrint.print("Checking for updates");
            String strTmp;
            // GetValueKey yields an empty string when the key or value is missing, and the
            // production list is then used.
            strTmp = MyRH.GetValueKey("PROJECTID");
            if (strTmp.Contains("ECTST") == true)
            {
                downloadFile(LISTA_URL_TEST + "/" + LISTA_NAME, mLista, true);
            }
            else
            {
                downloadFile(LISTA_URL + "/" + LISTA_NAME, mLista, true);
            }
        }

        /// <summary>
        /// Serializes myLista to the file. Returns false and logs on any failure.
        /// </summary>
        public bool writeXML(String strFullPath, lista myLista)
        {
            TextWriter writer = null;
            try
            {
                // Create an instance of the XmlSerializer specifying type and namespace.
                writer = new StreamWriter(strFullPath);
                XmlSerializer serializer = new XmlSerializer(typeof(lista));


                // Use the Serialize method to store the object's state.
                serializer.Serialize(writer, myLista);
                writer.Close();
            }
            catch (Exception excep)
            {
                Console.WriteLine(excep.Message);
                debugPrint.print("writeXML: Exception: " + excep.Message);
                if (writer != null)
                {
                    writer.Close();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Probes the URL with a synchronous request that blocks the caller. Any exception, such as
        /// a name lookup failure or an HTTP error status, makes it return false.
        /// </summary>
        private bool IsConnectionAvailable(String strURL)
        {
            Uri MyUri = new Uri(strURL);

            System.Net.WebRequest reqFO = System.Net.WebRequest.Create(MyUri);

            System.Net.WebResponse resFO = null;
            try
            {
                resFO = reqFO.GetResponse();
                resFO.Close();
                reqFO = null;
                return true;
            }
            catch (Exception e)
            {
                debugPrint.print("IsConnectionAvailable: Exception: " + e.Message);
                if (resFO != null)
                {
                    resFO.Close();
                    reqFO = null;
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes any old file at strDestination and attaches CompletedLista for the list, or
        /// CompletedUpdates plus ProgressChanged for the installer. It then starts the download
        /// asynchronously. Failures reach the dialog only when mIsFromUser is set.
        /// </summary>
        private void downloadFile(String strURL, String strDestination, Boolean IsLista)
        {
            if (IsConnectionAvailable(strURL) == true)
            {
                webClient = new System.Net.WebClient();
                // A failed delete is only logged, and the download still starts.
                if (File.Exists(strDestination) == true)
                {
                    try
                    {
                        File.Delete(strDestination);
                    }
                    catch (Exception e1)
                    {
                        debugPrint.print("downloadFile: Delete file Exception: " + e1.Message);
                    }
                }


                if (IsLista == true)
                {
                    webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(CompletedLista);
                }
                else
                {
                    try
                    {
                        webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(CompletedUpdates);
                        webClient.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(ProgressChanged);
                    }
                    catch (Exception e3)
                    {
                        debugPrint.print("downloadFile: Exception: " + e3.Message);
                    }
                }

                try
                {
                    webClient.DownloadFileAsync(new Uri(strURL), strDestination);
                }
                catch (System.Net.WebException e2)
                {
                    debugPrint.print("downloadFile: Exception: " + e2.Message);
                    if (mIsFromUser == true)
                    {
                        OpenApplicationUpdateDialog(mUpdateStatus.download_failed);
                    }
                }
            }
            else
            {
                if (mIsFromUser == true)
                {
                    OpenApplicationUpdateDialog(mUpdateStatus.network_error);
                }
            }
        }

        /// <summary>
        /// Passes the percentage as text to the page's showProgressBar script with the
        /// UpdateProgress id; for example, 42 becomes "42%".
        /// </summary>
        void ProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            object[] param = new object[] { "UpdateProgress", e.ProgressPercentage.ToString() + "%" };
            MyEC.webBrowser1.Document.InvokeScript("showProgressBar", param);
        }

        /// <summary>
        /// Relies on readXML returning null to detect a list download that failed or was cancelled.
        /// </summary>
        private void CompletedLista(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            lista myLista = readXML(mLista);
            if (myLista != null)
            {
                listaApplication_Installer appDetails = myLista.Application_Installer;

                String strNewVersion;
                strNewVersion = appDetails.version;
                mNewEngineVersion = appDetails.engine_version;

                String strCurrentVersion;
                strCurrentVersion = MyEC.getAppVersion();

                mNewApplicationUrl = appDetails.url;

                // Both strings must parse as System.Version, or the constructor throws. Comparison
                // is numeric per component, so 1.10.0 counts as newer than 1.9.5.
                Version newAppBuildVersion = new Version(strNewVersion);
                Version currentAppBuildVersion = new Version(strCurrentVersion);

                debugPrint.print("CompletedLista: New application: " + mNewApplicationUrl);
                debugPrint.print("CompletedLista: Current version: " + strCurrentVersion);
                debugPrint.print("CompletedLista: Engine version: " + mNewEngineVersion);
                debugPrint.print("CompletedLista: Lista version: " + strNewVersion);

                
                
                // Only a strictly newer build counts. An equal version takes the no-update branch.
                if (newAppBuildVersion > currentAppBuildVersion)
                {
                    mIsUpdateExists = true;
                    if (mIsFromUser == true)
                    {
                        MyEC.BringWebToFront();
                        OpenApplicationUpdateDialog(mUpdateStatus.new_update);
                    }
                    else
                    {
                        // Background checks do not open the dialog themselves; MyEC is notified
                        // instead.
                        MyEC.OnNewApplicationUpdate();
                    }
                }
                else
                {
                    mIsUpdateExists = false;
                    if (mIsFromUser == true)
                    {
                        OpenApplicationUpdateDialog(mUpdateStatus.no_update);
                    }
                }
            }
            else if (mIsFromUser == true)
            {
                OpenApplicationUpdateDialog(mUpdateStatus.download_failed);
            }
        }

        /// <summary>
        /// On cancel, deletes the partial installer. On error, hides the progress layer and shows
        /// the failure dialog. On success, switches the dialog to a single OK button and sets
        /// mIsUpdateCompleted, so the next doApplicationUpdate call launches the installer.
        /// </summary>
        private void CompletedUpdates(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            String strTmp;
            if (e.Cancelled == true)
            {
                debugPrint.print("CompletedUpdates: Application update cancelled");

                if (mNewApplicationFile != String.Empty && File.Exists(mNewApplicationFile) == true)
                {
                    try
                    {
                        File.Delete(mNewApplicationFile);
                    }
                    catch (Exception e1)
                    {
                        debugPrint.print("CompletedUpdates: failed to delete application file" + e1.Message);
                    }
                }
            }
            else if (e.Error != null)
            {
                debugPrint.print("CompletedUpdates: Application update failed: " + e.Error.Message);
                MyEC.javascriptToggleLayer("progressApplicationUpdate", false);
                OpenApplicationUpdateDialog(mUpdateStatus.download_failed);
            }
            else
            {
                debugPrint.print("CompletedUpdates: Application update completed");
                MyEC.putInner("textApplicationUpdate", MyEC.getText("text_update_completed"));
                strTmp = BUT_OK_APPLICATION_UPDATE;
                strTmp = strTmp.Replace("</TAG_BUTTON_OK>", MyRM.GetString("but_ok"));
                javascriptPutInner("butApplicationUpdate", strTmp);
                MyEC.javascriptToggleLayer("progressApplicationUpdate", false);
                mIsUpdateCompleted = true;
            }
        }

        /// <summary>
        /// Fills the dialog text and the Yes/No buttons, then opens the dialog with the
        /// newApplicationUpdate script. A red disclaimer is appended when MyEC.IsEngineNewInLista
        /// returns true.
        /// </summary>
        public void OpenNewApplicationUpdateDialog()
        {
            string body;
            String strTmp;
            string text1 = MyEC.getText("text_update_available");
            if (MyEC.IsEngineNewInLista() == true)
            {
                String strDisclaimer = MyEC.getText("text_update_disclaimer");
                body = text1 + "<br><br><font color=#FF0000>"
                + strDisclaimer + "</font>";
            }
            else
            {
                body = text1;
            }
            javascriptPutInner("textApplicationUpdate", body);

            strTmp = BUTTONS_APPLICATION_UPDATE;
            strTmp = strTmp.Replace("</TAG_BUTTON_OK>", MyRM.GetString("but_yes"));
            strTmp = strTmp.Replace("</TAG_BUTTON_CANCEL>", MyRM.GetString("but_no"));
            javascriptPutInner("butApplicationUpdate", strTmp);
            MyEC.BringWebToFront();
            MyEC.webBrowser1.Document.InvokeScript("newApplicationUpdate");
        }

        /// <summary>
        /// new_update returns early because OpenNewApplicationUpdateDialog opens the dialog itself.
        /// The other cases fill text and one button, then share the closing calls after the switch.
        /// </summary>
        private void OpenApplicationUpdateDialog(mUpdateStatus status)
        {
            String strTmp;

            switch (status)
            {
                case mUpdateStatus.new_update:
                    {
                        OpenNewApplicationUpdateDialog();
                        return;
                    }
                case mUpdateStatus.no_update:
                    {
                        javascriptPutInner("textApplicationUpdate", MyEC.getText("text_no_updates"));
                        strTmp = BUT_OK_NO_APPLICATION_UPDATE;
                        strTmp = strTmp.Replace("</TAG_BUTTON_CANCEL>", MyRM.GetString("but_ok"));
                        javascriptPutInner("butApplicationUpdate", strTmp);
                        break;
                    }
                case mUpdateStatus.network_error:
                    {
                        strTmp = BUT_OK_NO_APPLICATION_UPDATE;
                        strTmp = strTmp.Replace("</TAG_BUTTON_CANCEL>", MyRM.GetString("but_ok"));
                        javascriptPutInner("textApplicationUpdate", MyEC.getText("error_no_network"));
                        javascriptPutInner("butApplicationUpdate", strTmp);
                        // Marks the check as failed so that doApplicationUpdate only closes the
                        // message box.
                        mIsUpdateFailed = true;
                    }
                    break;
                // Reached for download_failed, the only value left.
                default:
                    {
                        strTmp = BUT_OK_NO_APPLICATION_UPDATE;
                        strTmp = strTmp.Replace("</TAG_BUTTON_CANCEL>", MyRM.GetString("but_ok"));
                        javascriptPutInner("textApplicationUpdate", MyEC.getText("text_update_download_failed"));
                        javascriptPutInner("butApplicationUpdate", strTmp);
                        mIsUpdateFailed = true;
                    }
                    break;
            }
            MyEC.BringWebToFront();
            MyEC.webBrowser1.Document.InvokeScript("newApplicationUpdate");
        }

        /// <summary>
        /// Calls the page's putinner script with an element id and the HTML to place in it.
        /// </summary>
        public void javascriptPutInner(String strDivId, String strValue)
        {
            object[] param = new object[] { strDivId, strValue };
            MyEC.webBrowser1.Document.InvokeScript("putinner", param);
        }

        /// <summary>
        /// After a completed download, starts the installer and exits the app. After a failure, or
        /// when no update exists, closes the message box. Otherwise, shows a Cancel button and
        /// starts downloading the installer from mNewApplicationUrl.
        /// </summary>
        public void doApplicationUpdate()
        {
            if (mIsUpdateCompleted == true)
            {
                if (mNewApplicationFile != String.Empty)
                {
                    try
                    {
                        Process.Start(mNewApplicationFile);
                    }
                    catch (Exception e1)
                    {
                        debugPrint.print("doApplicationUpdate Exception: " + e1.Message);
                    }
                }
                // Runs even when starting the installer threw, so the app still exits.
                MyEC.ApplicationExitWithDelay();
            }
            else
            {
                if (mIsUpdateFailed == true || mIsUpdateExists == false)
                {
                    MyEC.javascriptToggleLayer("messageBox", false);
                }
                else
                {
                    debugPrint.print("doApplicationUpdate: Downloading new application");
                    javascriptPutInner("textApplicationUpdate", MyRM.GetString("text_downloading_updates"));
                    String strTmp = BUT_CANCEL_APPLICATION_UPDATE;
                    strTmp = strTmp.Replace("</TAG_BUTTON_CANCEL>", MyRM.GetString("but_cancel"));
                    javascriptPutInner("butApplicationUpdate", strTmp);

                    // Removes an earlier installer before the new download; downloadFile also
                    // deletes it if present.
                    if (mNewApplicationFile != String.Empty)
                    {
                        try
                        {
                            File.Delete(mNewApplicationFile);
                        }
                        catch (Exception e1)
                        {
                            debugPrint.print("doApplicationUpdate Exception: " + e1.Message);
                        }
                    }

                    // Empty until a list has been read. Then nothing is downloaded and the dialog
                    // keeps the downloading text.
                    if (mNewApplicationUrl != String.Empty)
                    {
                        downloadFile(mNewApplicationUrl, mNewApplicationFile, false);
                    }
                }
            }
        }

        /// <summary>
        /// Cancelling raises DownloadFileCompleted with Cancelled set, for whichever download is
        /// running. With no client yet, this only logs.
        /// </summary>
        public void cancelApplicationUpdate()
        {
            debugPrint.print("Application update cancelling");
            if (webClient != null)
            {
                webClient.CancelAsync();
            }
        }
    }
}
