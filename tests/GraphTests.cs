/*
 * Tests how PerformanceGraph scales its Y axis and switches units as the counters grow, how it
 * carries on when a read fails, and how its time window slides. Both tests read the graph's
 * private chart through Ui.Field and call AddData or AddNewPoint directly, so each call is one
 * step whose effect can be checked. Series[0] holds the total read size and Series[1] the cache
 * read size, as the values in GB show.
 */
using System;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using VALVANIA.EC;
using VALVANIA.EC.UI;
using Xunit;

// The window is not shown here, so the graph's own thread never starts and each AddData is one tick.
public class GraphTests
{
    [Fact]
    public void AddData_scales_the_axis_switches_units_and_skips_a_failed_read()
    {
        using (ExpressCacheApp app = Ui.Start(show: false))
        {
            PerformanceGraph graph = Ui.Field<PerformanceGraph>(app, "performanceGraph");
            Chart chart = Ui.Field<Chart>(graph, "chart1");
            Axis axisY = chart.ChartAreas[0].AxisY;
            string folder = app.getCurrentOutputDirectory();

            // The first step, before any counters are passed to Ui.Engine.
            graph.AddData();
            Assert.Equal(1200, axisY.Maximum, 6);
            Assert.Equal(780, axisY.Minimum, 6);
            Assert.Equal("MBytes", Ui.Inner(app, "graphTitleY"));

            // 100,000,000 and 1,000,000,000 bytes are 100 and 1000 MB; the 100 MB point lies below
            // the earlier minimum of 780, so the minimum drops to 0 while the maximum stays at
            // 1200.
            Ui.Engine(folder, "TotalReadSize=100000000\nTotalCacheReadSize=1000000000");
            graph.AddData();
            Assert.Equal(1200, axisY.Maximum, 6);
            Assert.Equal(0, axisY.Minimum);
            Assert.Equal(2, chart.Series[1].Points.Count);

            // 150,000 MB is past 99,999 MB: GB, and the points in MB are gone.
            Ui.Engine(folder, "TotalReadSize=150000000000\nTotalCacheReadSize=99999000000");
            graph.AddData();
            Assert.Equal("GBytes", Ui.Inner(app, "graphTitleY"));
            // The same step that switches the unit clears both series; points in the new unit
            // start with the next step.
            Assert.Empty(chart.Series[0].Points);
            Assert.Empty(chart.Series[1].Points);
            graph.AddData();
            Assert.Equal(150, chart.Series[0].Points.Single().YValue);
            // 99,999,000,000 bytes is 99.999 GB, and the point is 99, so the value is cut off, not
            // rounded.
            Assert.Equal(99, chart.Series[1].Points.Single().YValue);

            // With null the read fails, and the step adds no point to either series.
            Ui.Engine(folder, null);
            graph.AddData();
            Assert.Single(chart.Series[0].Points);
            Assert.Single(chart.Series[1].Points);
        }
    }

    [Fact]
    public void AddNewPoint_drops_points_older_than_55_seconds()
    {
        using (ExpressCacheApp app = Ui.Start(show: false))
        {
            PerformanceGraph graph = Ui.Field<PerformanceGraph>(app, "performanceGraph");
            Chart chart = Ui.Field<Chart>(graph, "chart1");
            DateTime start = DateTime.Now;

            graph.AddNewPoint(start, chart.Series[0], 1);
            graph.AddNewPoint(start.AddSeconds(30), chart.Series[0], 2);
            // At 56 s the point from 0 s is more than 55 s older than the newest and is dropped;
            // the one from 30 s is 26 s old and stays.
            graph.AddNewPoint(start.AddSeconds(56), chart.Series[0], 3);

            Assert.Equal(new double[] { 2, 3 }, chart.Series[0].Points.Select(p => p.YValue));
            Assert.Equal(start.AddSeconds(30).ToOADate(), chart.ChartAreas[0].AxisX.Minimum);
            // The axis starts at the oldest kept point (30 s) and ends at 90 s; OLE dates are
            // fractions of a day, so only nine decimals are compared.
            Assert.Equal(start.AddSeconds(90).ToOADate(), chart.ChartAreas[0].AxisX.Maximum, 9);
        }
    }
}
