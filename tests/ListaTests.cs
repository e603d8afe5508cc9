/*
 * Checks that a list written by ApplicationUpdate.writeXML reads back field by field with readXML,
 * and that readXML gives null for a file that is not complete XML.
 */
using System.IO;
using VALVANIA.EC.UI;
using Xunit;

public class ListaTests
{
    [Fact]
    public void readXML_gives_back_a_written_list_and_null_for_a_broken_one()
    {
        using (ExpressCacheApp app = Ui.Start(show: false))
        {
            ApplicationUpdate update = Ui.Field<ApplicationUpdate>(app, "applicationUpdate");
            string file = Path.Combine(app.getCurrentOutputDirectory(), "lista.xml");
            lista written = new lista { Application_Installer = new listaApplication_Installer { version = "1.2.3.4", engine_version = "5.6.7.8", url = "http://updates.example/setup.exe" } };

            Assert.True(update.writeXML(file, written));
            lista read = update.readXML(file);
            Assert.Equal("1.2.3.4", read.Application_Installer.version);
            Assert.Equal("5.6.7.8", read.Application_Installer.engine_version);
            Assert.Equal("http://updates.example/setup.exe", read.Application_Installer.url);

            // Elements left open make the XML invalid; readXML returns null instead of throwing.
            File.WriteAllText(file, "<lista><Application_Installer>");
            Assert.Null(update.readXML(file));
        }
    }
}
