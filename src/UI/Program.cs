using System;
using System.Windows.Forms;
using VALVANIA.EC.UI;
using System.Threading;

namespace VALVANIA.EC.UI
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

            string strstartFolder = "";
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            bool createdNew;
            // The first instance owns this named mutex for its whole run, so later launches see
            // createdNew as false.
            Mutex m = new Mutex(true, "ExpressCacheAppMutex", out createdNew);

            if (!createdNew)
            {
                // App is already running, so just bring it to front
                ExpressCacheApp.ShowToFront(System.Windows.Forms.Application.ProductName);
                return;
            }

            if (args.Length > 0)
                strstartFolder = args[0];


            Application.Run(new ExpressCacheApp(strstartFolder));

            // Keeps the mutex reachable until the message loop ends, so the name stays held.
            GC.KeepAlive(m);
        }
    }
}
