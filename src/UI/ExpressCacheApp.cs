/*
 * Loads an HTML page into a browser that fills the window and hands itself to the page's scripts
 * as ObjectForScripting, so the public methods here are what the page reaches through
 * window.external. The constructor builds the graph and the activation, engine, registry and
 * update helpers, then navigates. Work that touches the page waits for DocumentCompleted: it lays
 * the graph over the browser, writes the licence's OEM name and cache device into the page, sets
 * the graph's background and time label, and starts an update check. The update helper gets this
 * window and the shared string table.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VALVANIA.EC.UI
{
    /// <summary>
    /// The main window: the page in a WebBrowser that fills it, with the live graph over the page's graph
    /// area. The page calls back into it through window.external.
    /// </summary>
    [ComVisible(true)]
    public class ExpressCacheApp : Form
    {
        /// <summary>
        /// The ShowWindow command that restores a minimized window to its normal size and place.
        /// </summary>
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(String lpClassName, String lpWindowName);
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public WebBrowser webBrowser1;
        private PerformanceGraph performanceGraph;
        private ActivationHelper activationHelper;
        private ExpressCache expressCache;
        private CRegHelper regHelper;
        private ApplicationUpdate applicationUpdate;
        /// <summary>
        /// The localized string table from the assembly's resources; getText reads it, and
        /// applicationUpdate gets the same instance through init.
        /// </summary>
        private ResourceManager rm = new ResourceManager("VALVANIA.EC.UI.Strings", typeof(ExpressCacheApp).Assembly);
        /// <summary>
        /// May be null or empty, in which case getCurrentOutputDirectory falls back to the
        /// program's base folder.
        /// </summary>
        private String startFolder;

        public ExpressCacheApp(String strStartFolder)
        {
            startFolder = strStartFolder;
            Text = Application.ProductName;
            ClientSize = new Size(770, 340);

            // Built here but added to Controls only once the page has loaded; the point (10, 110)
            // places it over the page's graph area.
            performanceGraph = new PerformanceGraph(this);
            performanceGraph.Location = new Point(10, 110);
            activationHelper = new ActivationHelper();
            expressCache = new ExpressCache();
            regHelper = new CRegHelper();
            regHelper.Init();
            applicationUpdate = new ApplicationUpdate();
            applicationUpdate.init(this, rm);

            webBrowser1 = new WebBrowser();
            webBrowser1.Dock = DockStyle.Fill;
            // The real WebBrowser accepts an ObjectForScripting only from a COM-visible class,
            // which is why ExpressCacheApp carries ComVisible(true).
            webBrowser1.ObjectForScripting = this;
            // Attached before Navigate so that the first load's event cannot be missed.
            webBrowser1.DocumentCompleted += webBrowser1_DocumentCompleted;
            Controls.Add(webBrowser1);
            // The page always comes from the base folder, even when a start folder was given.
            webBrowser1.Navigate(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExpressCacheApp.html"));
        }

        // The page's functions exist only once it has loaded, so all that touches it starts here.
        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // A control added later sits behind the ones before it in the z-order, so the graph
            // needs BringToFront to show above the docked browser.
            Controls.Add(performanceGraph);
            performanceGraph.BringToFront();
            // OEMName and CacheDevice are written only when the call returns true; otherwise those
            // parts of the page keep their original content.
            if (activationHelper.getOEMName(expressCache))
            {
                putInner("OEMName", activationHelper.OEMName);
                putInner("CacheDevice", activationHelper.CacheDevice);
            }
            performanceGraph.setBackImage(getCurrentOutputDirectory());
            performanceGraph.changeCulture(getText("text_time"));
            // Called with false at load; the page's own CheckForUpdates passes true.
            applicationUpdate.CheckForUpdates(false);
        }

        /// <summary>
        /// Restores and activates the running instance's window, found by its title.
        /// </summary>
        public static void ShowToFront(String name)
        {
            // A null class name matches a window of any class with exactly this title; when none
            // is found nothing is shown or activated.
            IntPtr hWnd = FindWindow(null, name);
            if (hWnd != IntPtr.Zero)
            {
                ShowWindow(hWnd, SW_RESTORE);
                SetForegroundWindow(hWnd);
            }
        }

        public String getCurrentOutputDirectory()
        {
            // Example: with no start folder and a base folder of "C:\EC\", this returns "C:\EC",
            // with no trailing separator.
            if (!String.IsNullOrEmpty(startFolder))
                return startFolder;
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }

        public String getAppVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public String getText(String key)
        {
            // ResourceManager gives null for a key that is not in the table.
            return rm.GetString(key, CultureInfo.CurrentUICulture);
        }

        public void putInner(String strDivId, String strValue)
        {
            // Runs the page's putinner function, so it works only after the page has loaded.
            webBrowser1.Document.InvokeScript("putinner", new object[] { strDivId, strValue });
        }

        public void javascriptToggleLayer(String strDivId, bool visible)
        {
            webBrowser1.Document.InvokeScript("togglelayer", new object[] { strDivId, visible });
            // Once the message box is hidden, the graph goes back on top of the browser, where
            // BringWebToFront may have left the page.
            if (strDivId == "messageBox" && visible == false)
                performanceGraph.BringToFront();
        }

        public void BringWebToFront()
        {
            // Restores a minimized window first, because Activate alone does not undo minimizing.
            if (WindowState == FormWindowState.Minimized)
                WindowState = FormWindowState.Normal;
            Activate();
            // Puts the page above the graph, so a message on the page is not hidden behind it.
            webBrowser1.BringToFront();
        }

        public void OnNewApplicationUpdate()
        {
            applicationUpdate.OpenNewApplicationUpdateDialog();
        }

        // Versions compare as CompletedLista compares them, part by part.
        public bool IsEngineNewInLista()
        {
            // An empty value means no installed engine version, and any listed engine then counts
            // as new.
            String strInstalled = regHelper.GetStringValueKey(regHelper.RegECLocation, "Version");
            if (strInstalled == String.Empty)
                return true;
            return new Version(applicationUpdate.mNewEngineVersion) > new Version(strInstalled);
        }

        // The delay lets the setup start before the program ends.
        public void ApplicationExitWithDelay()
        {
            // A Windows Forms timer, so the Tick handler runs on the UI thread; the handler stops
            // the timer first so that Exit is called only once, after about 1000 ms.
            Timer timer = new Timer();
            timer.Interval = 1000;
            timer.Tick += delegate { timer.Stop(); Application.Exit(); };
            timer.Start();
        }

        // Called by the page through window.external.
        public void CheckForUpdates()
        {
            applicationUpdate.CheckForUpdates(true);
        }

        public void OkApplicationUpdate()
        {
            applicationUpdate.doApplicationUpdate();
        }

        public void cancelApplicationUpdate()
        {
            applicationUpdate.cancelApplicationUpdate();
            // Cancelling also hides the message box, which puts the graph back in front.
            javascriptToggleLayer("messageBox", false);
        }
    }
}
