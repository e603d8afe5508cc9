/*
 * Checks that a window started by Ui.Start with the default engine text puts the OEM name and
 * cache device on its page, and that its performance graph plots the read total and cached read
 * total, then follows a rewritten engine file and changes its unit.
 */
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using VALVANIA.EC;
using VALVANIA.EC.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void Window_shows_the_page_with_the_licence_info()
    {
        using (ExpressCacheApp app = Ui.Start())
        {
            Assert.Equal("Example OEM", Ui.Inner(app, "OEMName"));
            Assert.Equal("SSD 0", Ui.Inner(app, "CacheDevice"));
        }
    }

    [Fact]
    public void Live_graph_draws_both_totals_and_follows_the_engine()
    {
        using (ExpressCacheApp app = Ui.Start())
        {
            Chart chart = Ui.Field<Chart>(Ui.Field<PerformanceGraph>(app, "performanceGraph"), "chart1");
            // Waiting for two points on the cached series means the graph has sampled the engine
            // at least twice before the values are read.
            Ui.WaitFor(() => chart.Series[1].Points.Count >= 2);
            // The default engine text gives 1000000000 and 900000000 bytes, which the test expects
            // to be drawn as 1000 and 900 under an MBytes title.
            Assert.Equal(1000, chart.Series[0].Points.Last().YValue);
            Assert.Equal(900, chart.Series[1].Points.Last().YValue);
            Assert.Equal("MBytes", Ui.Inner(app, "graphTitleY"));

            // This overwrites engine.txt in the window's own folder and points EC_ENGINE_FILE at
            // it, so the next sample reads 200000000000 and 150000000000 bytes, expected as 200
            // and 150 GBytes.
            Ui.Engine(app.getCurrentOutputDirectory(), "TotalReadSize=200000000000\nTotalCacheReadSize=150000000000");
            Ui.WaitFor(() => chart.Series[0].Points.Count > 0 && chart.Series[0].Points.Last().YValue == 200);
            Assert.Equal(150, chart.Series[1].Points.Last().YValue);
            Assert.Equal("GBytes", Ui.Inner(app, "graphTitleY"));
        }
    }
}
