/*
 * Runs the update check through the page in a window from Ui.Start. Ui.Serve provides an update
 * list, Ui.Click calls the page's script functions, and Ui.WaitFor pumps messages until the
 * message box shows the expected text. Whether a server is opened before or after Start decides if
 * the check made at start can reach it. The tests cover the offer of a newer version, the engine
 * warning, no network, the Stage list, download and launch of the setup, cancel, and a failed
 * download.
 */
using System.IO;
using Microsoft.Win32;
using VALVANIA.EC.UI;
using Xunit;

// The program's version is 1.0.0.0. A window started with no server finds none at start and stays quiet.
public class UpdateTests
{
    [Fact]
    public void Check_at_start_offers_a_newer_version()
    {
        // The server is up before the window starts, so no click is needed and the check made at
        // start alone must open the box.
        using (Ui.Serve("1.0.1.0"))
        using (ExpressCacheApp app = Ui.Start())
        {
            Ui.WaitFor(() => Ui.Visible(app, "messageBox"));
            Assert.StartsWith(app.getText("text_update_available"), Ui.Inner(app, "textApplicationUpdate"));
        }
    }

    [Theory]
    [InlineData("1.0.0.0", true)]
    [InlineData("2.0.0.0", false)]
    public void Check_by_the_user_offers_a_newer_version_and_warns_of_a_newer_engine(string installedEngine, bool warned)
    {
        using (Ui.Registry(Registry.LocalMachine, @"SOFTWARE\Zalvodor Corporation\ExpressCache", "Version", installedEngine))
        using (ExpressCacheApp app = Ui.Start())
        using (Ui.Serve("1.0.1.0", "2.0.0.0"))
        {
            Ui.Click(app, "checkForUpdates");
            Ui.WaitFor(() => Ui.Visible(app, "messageBox"));
            string text = Ui.Inner(app, "textApplicationUpdate");
            Assert.StartsWith(app.getText("text_update_available"), text);
            Assert.Equal(warned, text.Contains(app.getText("text_update_disclaimer")));
            Assert.Contains(">Yes<", Ui.Inner(app, "butApplicationUpdate"));
            Assert.Contains(">No<", Ui.Inner(app, "butApplicationUpdate"));
        }
    }

    [Fact]
    public void Check_by_the_user_reports_no_network_and_no_update()
    {
        using (ExpressCacheApp app = Ui.Start())
        {
            Ui.Click(app, "checkForUpdates");
            // No server listens on the proxy port yet, and the error is checked at once, without
            // waiting.
            Assert.True(Ui.Visible(app, "messageBox"));
            Assert.Equal(app.getText("error_no_network"), Ui.Inner(app, "textApplicationUpdate"));

            // A list with the program's own version must be reported as no update.
            using (Ui.Serve("1.0.0.0"))
            {
                Ui.Click(app, "checkForUpdates");
                Ui.WaitFor(() => Ui.Inner(app, "textApplicationUpdate") == app.getText("text_no_updates"));
            }
        }
    }

    [Fact]
    public void Test_project_asks_the_Stage_list()
    {
        // With this project id set, the list is served only under Stage/Config, so an offer can
        // come only from that folder.
        using (Ui.Registry(Registry.CurrentUser, @"Software\SelleTor\ExpressCache", "PROJECTID", "ECTST-7"))
        using (ExpressCacheApp app = Ui.Start())
        using (Ui.Serve("1.0.1.0", listFolder: "Stage/Config"))
        {
            Ui.Click(app, "checkForUpdates");
            Ui.WaitFor(() => Ui.Inner(app, "textApplicationUpdate").StartsWith(app.getText("text_update_available")));
        }
    }

    [Fact]
    public void Ok_downloads_the_setup_then_starts_it_and_ends_the_program()
    {
        using (ExpressCacheApp app = Ui.Start())
        using (Ui.Serve("1.0.1.0"))
        {
            string folder = app.getCurrentOutputDirectory();
            Ui.Click(app, "checkForUpdates");
            Ui.WaitFor(() => Ui.Visible(app, "messageBox"));

            // The first Ok accepts the offer and switches the text to downloading.
            Ui.Click(app, "OkApplicationUpdate");
            Assert.Equal(app.getText("text_downloading_updates"), Ui.Inner(app, "textApplicationUpdate"));
            Ui.WaitFor(() => Ui.Visible(app, "progressApplicationUpdate") && Ui.Inner(app, "UpdateProgress").EndsWith("%"));
            Ui.WaitFor(() => Ui.Inner(app, "textApplicationUpdate") == app.getText("text_update_completed"));
            Assert.False(Ui.Visible(app, "progressApplicationUpdate"));
            Assert.True(File.Exists(Path.Combine(folder, "ExpressCacheSetup.exe")));

            Ui.Click(app, "OkApplicationUpdate");
            Ui.WaitFor(() => File.Exists(Path.Combine(folder, "ExpressCacheSetup.log")) && !app.Visible);
        }
    }

    [Fact]
    public void Cancel_stops_the_download_and_deletes_the_file()
    {
        using (ExpressCacheApp app = Ui.Start())
        using (Ui.Serve("1.0.1.0", setup: new byte[64 * 1024]))
        {
            string setup = Path.Combine(app.getCurrentOutputDirectory(), "ExpressCacheSetup.exe");
            Ui.Click(app, "checkForUpdates");
            Ui.WaitFor(() => Ui.Visible(app, "messageBox"));
            Ui.Click(app, "OkApplicationUpdate");
            Ui.WaitFor(() => File.Exists(setup) && Ui.Inner(app, "UpdateProgress").EndsWith("%"));

            // Cancel must remove the partly written file and close the box.
            Ui.Click(app, "cancelApplicationUpdate");
            Ui.WaitFor(() => !File.Exists(setup));
            Assert.False(Ui.Visible(app, "messageBox"));
        }
    }

    [Fact]
    public void A_failed_download_is_reported_and_not_started()
    {
        using (ExpressCacheApp app = Ui.Start())
        using (Ui.Serve("1.0.1.0"))
        {
            Ui.Click(app, "checkForUpdates");
            Ui.WaitFor(() => Ui.Visible(app, "messageBox"));
            // The setup can't be saved: the program's folder is gone.
            Directory.Delete(app.getCurrentOutputDirectory(), true);
            Ui.Click(app, "OkApplicationUpdate");
            Ui.WaitFor(() => Ui.Inner(app, "textApplicationUpdate") == app.getText("text_update_download_failed"));
            Assert.False(Ui.Visible(app, "progressApplicationUpdate"));

            // After the failure, Ok only closes the box and starts no setup.
            Ui.Click(app, "OkApplicationUpdate");
            Assert.False(Ui.Visible(app, "messageBox"));
        }
    }
}
