/*
 * Plots two live lines, total read size and cache read size taken from ExpressCache.GetStats, over
 * a sliding window of about one minute. On Load a background thread starts; every 200 ms it
 * marshals AddData onto the UI thread through chart1.Invoke. AddData reads the stats, picks MB or
 * GB, rescales the Y axis and calls AddNewPoint for each series, which trims old points and
 * scrolls the X axis. The start and stop handlers resume or suspend that thread, and Dispose
 * resumes and then aborts it. The unit label is pushed into the host's web page through a script
 * call.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using VALVANIA;
using VALVANIA.EC;

namespace VALVANIA.EC
{
    public class PerformanceGraph : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Created in Load, started or resumed by startTrending_Click, suspended by
        /// stopTrending_Click and aborted in Dispose.
        /// </summary>
        private System.Threading.Thread addDataRunner;
        public AddDataDelegate addDataDel;

        private System.Windows.Forms.DataVisualization.Charting.Chart chart1;

        private System.ComponentModel.Container components = null;
        private System.DateTime minValue;
        private System.DateTime maxValue;
        private System.Random rand = new Random();

        EC_STATS m_stats;
        ExpressCache m_ec;
        UI.DebugPrint debugPrint;
        UI.ExpressCacheApp MyEC;
        /// <summary>
        /// Unit chosen for the previous sample; AddData compares against it to detect a unit
        /// switch.
        /// </summary>
        bool m_IsMBytes;

        public PerformanceGraph(VALVANIA.EC.UI.ExpressCacheApp ec)
        {
            InitializeComponent();

            debugPrint = new VALVANIA.EC.UI.DebugPrint();

            chart1.SuppressExceptions = true;

            m_stats = new EC_STATS();
            m_ec = new ExpressCache();
            MyEC = ec;
            m_IsMBytes = true;
        }

        public void setBackImage(string strOutputDir)
        {
            chart1.BackImage = strOutputDir + "\\background_chart.png";
        }
        protected override void Dispose(bool disposing)
        {
            if (addDataRunner != null)
            {
                // A suspended thread cannot be aborted, so it is resumed first.
                if ((addDataRunner.ThreadState & ThreadState.Suspended) == ThreadState.Suspended)
                    addDataRunner.Resume();

                // The abort surfaces inside AddDataThreadLoop, whose catch logs it and lets the
                // thread end.
                addDataRunner.Abort(); // stop the thread
            }
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing); // IMPORTANT: leave this at the end of the Dispose() method.
        }

        private void PerformanceGraph_Load(object sender, System.EventArgs e)
        {
            debugPrint.print("Loading");

            ThreadStart tStart = new ThreadStart(AddDataThreadLoop);
            addDataRunner = new System.Threading.Thread(tStart);
            // AddData is subscribed before the thread is started, because the loop invokes this
            // delegate.
            addDataDel += this.AddData;

            startTrending_Click(null, System.EventArgs.Empty);
        }


        public void changeCulture(string strTime)
        {
            chart1.ChartAreas[0].AxisX.Title = strTime;
        }

        private void startTrending_Click(object sender, System.EventArgs e)
        {

            debugPrint.print("startTrending");
            // The initial X window spans 60 seconds from now, stored as OLE automation dates.
            // AddNewPoint replaces it once points arrive.
            minValue = System.DateTime.Now;
            maxValue = minValue.AddSeconds(60);

            chart1.ChartAreas[0].AxisX.Minimum = minValue.ToOADate();
            chart1.ChartAreas[0].AxisX.Maximum = maxValue.ToOADate();

            // Add series.
            chart1.Series.Clear();
            // The designer series are cleared and replaced here. AddData addresses the new series
            // by index 0 and 1, so the order they are added in matters.
            System.Windows.Forms.DataVisualization.Charting.Series s1 =
                       new System.Windows.Forms.DataVisualization.Charting.Series("Series1");
            s1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
            s1.BorderWidth = 1;
            s1.Color = System.Drawing.Color.FromArgb(224, 64, 10);
            s1.ShadowOffset = 1;
            s1.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime;
            chart1.Series.Add(s1);

            System.Windows.Forms.DataVisualization.Charting.Series s2 =
                       new System.Windows.Forms.DataVisualization.Charting.Series("Series2");
            s2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
            s2.BorderWidth = 1;
            s2.ShadowOffset = 1;
            s2.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime;
            chart1.Series.Add(s2);

            
            
            // A thread that was started and later suspended is still alive, so it is resumed;
            // Start is only valid once per thread.
            if (addDataRunner.IsAlive)
                addDataRunner.Resume();
            else
                addDataRunner.Start();
        }


        private void stopTrending_Click(object sender, System.EventArgs e)
        {
            debugPrint.print("stopTrending");
            if (addDataRunner.IsAlive)
                addDataRunner.Suspend();
        }


        private void AddDataThreadLoop()
        {
            try
            {
                while (true)
                {
                    // Invoke runs the delegate synchronously on the thread that owns the chart, so
                    // every chart change happens on the UI thread.
                    chart1.Invoke(addDataDel);
                    System.Threading.Thread.Sleep(200);
                }
            }
            catch
            {
                // Any exception, including the abort, ends the loop.
                debugPrint.print("AddDataLoop aborted");
            }
        }

        public delegate void AddDataDelegate();

        public void javascriptPutInner(String strDivId, String strValue)
        {
            object[] args = { strDivId, strValue };
            // Calls the page script "putinner" with the element id and text, so webBrowser1 must
            // already hold a loaded document.
            MyEC.webBrowser1.Document.InvokeScript("putinner", args);
        }


        public void AddData()
        {
            DateTime time = System.DateTime.Now;

            int iReadSize = 0;
            int iCacheSize = 0;
            double minValue = 0;

            bool prevMBytes = m_IsMBytes;
            // GetStats fills m_stats by reference; a return of zero is treated as success.
            uint ret = m_ec.GetStats(ref m_stats);

            if (ret == 0)
            {
                // convert to MB
                iReadSize = (int)(m_stats.TotalReadSize / 1000000);
                // Divides bytes by 1,000,000; for example, 2,500,000,000 bytes becomes 2500 MB.
                iCacheSize = (int)(m_stats.TotalCacheReadSize / 1000000);

                // Above 99999 MB for either value, both switch to whole GB by integer division, so
                // 150000 MB becomes 150.
                if (iReadSize > 99999 || iCacheSize > 99999)
                {
                    javascriptPutInner("graphTitleY", "GBytes");

                    iCacheSize = iCacheSize / 1000;
                    iReadSize = iReadSize / 1000;
                    m_IsMBytes = false;
                }
                else
                {
                    // set Mbytes
                    javascriptPutInner("graphTitleY", "MBytes");

                    m_IsMBytes = true;
                }

                // The Y maximum is 1.2 times the larger value, and the minimum is the smaller
                // value less 12% of the larger. For read 1000 and cache 400, the axis runs from
                // 280 to 1200.
                if (iReadSize > iCacheSize)
                {
                    this.chart1.ChartAreas[0].AxisY.Maximum = 1.2 * iReadSize;
                    minValue = iCacheSize - iReadSize * 0.12;
                }
                else
                {
                    this.chart1.ChartAreas[0].AxisY.Maximum = 1.2 * iCacheSize;
                    minValue = iReadSize - iCacheSize * 0.12;
                }

                // For read 1000 and cache 50, the minimum would be -70, so it is clamped to 0.
                if (minValue < 0)
                    this.chart1.ChartAreas[0].AxisY.Minimum = 0;
                else
                    this.chart1.ChartAreas[0].AxisY.Minimum = minValue;

                // Adding first series
                AddNewPoint(time, chart1.Series[0], iReadSize);

                // Adding second series
                AddNewPoint(time, chart1.Series[1], iCacheSize);
            }
            else
                debugPrint.print("AddData: Failed GetStats");
            // On a unit switch both series are emptied, including the point just added, so old and
            // new units never share an axis.
            if (prevMBytes != m_IsMBytes)
            {
                chart1.Series[0].Points.Clear();
                chart1.Series[1].Points.Clear();

            }
        }

        /// <summary>
        /// Appends the point, drops points more than 55 seconds older than it, then sets the X axis
        /// to run from the oldest remaining point to 60 seconds after it. The new point itself is
        /// never removed, so Points[0] exists.
        /// </summary>
        public void AddNewPoint(System.DateTime timeStamp, Series ptSeries, int value)
        {
            ptSeries.Points.AddXY(timeStamp.ToOADate(), value);
            double removeBefore = timeStamp.AddSeconds(-55).ToOADate();
            while (ptSeries.Points[0].XValue < removeBefore)
            {
                ptSeries.Points.RemoveAt(0);
            }

            // enable autoscroll
            this.chart1.ChartAreas[0].AxisX.Minimum = ptSeries.Points[0].XValue;
            this.chart1.ChartAreas[0].AxisX.Maximum =
                System.DateTime.FromOADate(ptSeries.Points[0].XValue).AddSeconds(60).ToOADate();

            chart1.Invalidate();
        }
        /// <summary>
        /// Designer layout: the initial Y range is 5 to 25, and X labels and grid fall every 10
        /// seconds. The Load handler is wired here.
        /// </summary>
        private void InitializeComponent()
        {
        	System.Windows.Forms.DataVisualization.Charting.ChartArea area1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
        	System.Windows.Forms.DataVisualization.Charting.Series s1 = new System.Windows.Forms.DataVisualization.Charting.Series();
        	System.Windows.Forms.DataVisualization.Charting.Series s2 = new System.Windows.Forms.DataVisualization.Charting.Series();
        	this.chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
        	((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
        	this.SuspendLayout();
        	// 
        	// chart1
        	// 
        	this.chart1.BackColor = System.Drawing.Color.Empty;
        	this.chart1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        	this.chart1.BackImageAlignment = System.Windows.Forms.DataVisualization.Charting.ChartImageAlignmentStyle.Center;
        	this.chart1.BackSecondaryColor = System.Drawing.Color.Transparent;
        	this.chart1.BorderlineColor = System.Drawing.Color.FromArgb(26, 59, 105);
        	area1.Area3DStyle.Inclination = 15;
        	area1.Area3DStyle.IsClustered = true;
        	area1.Area3DStyle.IsRightAngleAxes = false;
        	area1.Area3DStyle.Perspective = 10;
        	area1.Area3DStyle.Rotation = 10;
        	area1.Area3DStyle.WallWidth = 0;
        	area1.AxisX.IsLabelAutoFit = false;
        	area1.AxisX.LabelStyle.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	area1.AxisX.LabelStyle.Format = "hh:mm:ss";
        	area1.AxisX.LabelStyle.Interval = 10D;
        	area1.AxisX.LabelStyle.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Seconds;
        	area1.AxisX.LabelStyle.IsEndLabelVisible = false;
        	area1.AxisX.LineColor = System.Drawing.Color.FromArgb(64, 64, 64, 64);
        	area1.AxisX.MajorGrid.Interval = 10D;
        	area1.AxisX.MajorGrid.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Seconds;
        	area1.AxisX.MajorGrid.LineColor = System.Drawing.Color.FromArgb(64, 64, 64, 64);
        	area1.AxisX.MajorTickMark.Interval = 10D;
        	area1.AxisX.MajorTickMark.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Seconds;
        	area1.AxisX.Title = "Time";
        	area1.AxisX.TitleFont = new System.Drawing.Font("Verdana", 9F);
        	area1.AxisY.IsLabelAutoFit = false;
        	area1.AxisY.IsStartedFromZero = false;
        	area1.AxisY.LabelStyle.Font = new System.Drawing.Font("Verdana", 8F);
        	area1.AxisY.LabelStyle.Format = "{##,##0.0}";
        	area1.AxisY.LineColor = System.Drawing.Color.FromArgb(64, 64, 64, 64);
        	area1.AxisY.MajorGrid.LineColor = System.Drawing.Color.FromArgb(64, 64, 64, 64);
        	area1.AxisY.Maximum = 25D;
        	area1.AxisY.Minimum = 5D;
        	area1.AxisY.TextOrientation = System.Windows.Forms.DataVisualization.Charting.TextOrientation.Rotated270;
        	area1.AxisY.TitleFont = new System.Drawing.Font("Verdana", 9F);
        	area1.BackColor = System.Drawing.Color.FromArgb(64, 165, 191, 228);
        	area1.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.TopBottom;
        	area1.BorderColor = System.Drawing.Color.FromArgb(64, 64, 64, 64);
        	area1.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
        	area1.InnerPlotPosition.Auto = false;
        	area1.InnerPlotPosition.Height = 85F;
        	area1.InnerPlotPosition.Width = 86F;
        	area1.InnerPlotPosition.X = 10F;
        	area1.InnerPlotPosition.Y = 4F;
        	area1.IsSameFontSizeForAllAxes = true;
        	area1.Name = "Default";
        	area1.Position.Auto = false;
        	area1.Position.Height = 90F;
        	area1.Position.Width = 91F;
        	area1.Position.X = 2F;
        	area1.Position.Y = 2F;
        	area1.ShadowColor = System.Drawing.Color.Transparent;
        	this.chart1.ChartAreas.Add(area1);
        	this.chart1.Location = new System.Drawing.Point(0, 0);
        	this.chart1.Margin = new System.Windows.Forms.Padding(0);
        	this.chart1.Name = "chart1";
        	s1.BorderColor = System.Drawing.Color.FromArgb(180, 26, 59, 105);
        	s1.ChartArea = "Default";
        	s1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
        	s1.Color = System.Drawing.Color.FromArgb(255, 102, 0);
        	s1.Legend = "Default";
        	s1.Name = "System Read";
        	s1.ShadowOffset = 1;
        	s2.ChartArea = "Default";
        	s2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
        	s2.Color = System.Drawing.Color.FromArgb(0, 136, 204);
        	s2.Legend = "Default";
        	s2.Name = "Cache Read";
        	s2.ShadowOffset = 1;
        	this.chart1.Series.Add(s1);
        	this.chart1.Series.Add(s2);
        	this.chart1.Size = new System.Drawing.Size(700, 212);
        	this.chart1.TabIndex = 13;
        	// 
        	// PerformanceGraph
        	// 
        	this.BackColor = System.Drawing.Color.Transparent;
        	this.Controls.Add(this.chart1);
        	this.Font = new System.Drawing.Font("Verdana", 9F);
        	this.Margin = new System.Windows.Forms.Padding(2);
        	this.Name = "PerformanceGraph";
        	this.Size = new System.Drawing.Size(750, 212);
        	this.Load += new System.EventHandler(this.PerformanceGraph_Load);
        	((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
        	this.ResumeLayout(false);
        }
    }
}
