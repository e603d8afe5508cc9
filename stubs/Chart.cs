// Stand-in for System.Windows.Forms.DataVisualization.Charting: Debian's Mono ships that library hollow
// (ChartAreas.Add and Series.Add throw NotImplementedException). Only the types and members that
// PerformanceGraph uses: it keeps the series' points and the axes' ranges and paints each series as a
// line over the axis range.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum ChartImageAlignmentStyle { Center }
    public enum DateTimeIntervalType { Seconds }
    public enum TextOrientation { Rotated270 }
    public enum GradientStyle { TopBottom }
    public enum ChartDashStyle { Solid }
    public enum SeriesChartType { Line }
    public enum ChartValueType { DateTime }

    public class Chart : Control, ISupportInitialize
    {
        public bool SuppressExceptions { get; set; }
        public string BackImage { get; set; }
        public ChartImageAlignmentStyle BackImageAlignment { get; set; }
        public Color BackSecondaryColor { get; set; }
        public Color BorderlineColor { get; set; }
        public List<ChartArea> ChartAreas { get; } = new List<ChartArea>();
        public List<Series> Series { get; } = new List<Series>();

        public void BeginInit() { }
        public void EndInit() { }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (ChartAreas.Count == 0)
                return;
            Axis x = ChartAreas[0].AxisX;
            Axis y = ChartAreas[0].AxisY;
            // The library lays out the plot area from ChartArea.Position and InnerPlotPosition;
            // this stub uses a fixed margin and ignores BackImage, the grid, the tick marks and
            // the label formats, which are only stored.
            Rectangle plot = new Rectangle(60, 8, Width - 70, Height - 40);
            e.Graphics.FillRectangle(Brushes.White, plot);
            e.Graphics.DrawRectangle(Pens.Gray, plot);
            TextRenderer.DrawText(e.Graphics, y.Maximum.ToString("0.#"), Font, new Point(4, plot.Top), ForeColor);
            TextRenderer.DrawText(e.Graphics, y.Minimum.ToString("0.#"), Font, new Point(4, plot.Bottom - Font.Height), ForeColor);
            TextRenderer.DrawText(e.Graphics, x.Title, Font, new Point(plot.Left + plot.Width / 2, plot.Bottom + 6), ForeColor);
            // An axis left at NaN, the library's default for automatic scaling, is not scaled from
            // the data here: its points come out as NaN, so only axes given fixed ranges draw
            // properly.
            double xRange = x.Maximum - x.Minimum, yRange = y.Maximum - y.Minimum;
            foreach (Series s in Series.Where(s => s.Points.Count > 1))
            {
                PointF[] line = s.Points.Select(p => new PointF(
                    plot.Left + (float)((p.XValue - x.Minimum) / (xRange > 0 ? xRange : 1) * plot.Width),
                    plot.Bottom - (float)((p.YValue - y.Minimum) / (yRange > 0 ? yRange : 1) * plot.Height))).ToArray();
                // With no colour set, this stub uses one fixed blue, while the library takes each
                // series' colour from its palette.
                using (Pen pen = new Pen(s.Color.IsEmpty ? Color.FromArgb(0, 136, 204) : s.Color, s.BorderWidth))
                    e.Graphics.DrawLines(pen, line);
            }
        }
    }

    public class ChartArea
    {
        public Area3DStyle Area3DStyle { get; } = new Area3DStyle();
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        public Color BackColor { get; set; }
        public GradientStyle BackGradientStyle { get; set; }
        public Color BorderColor { get; set; }
        public ChartDashStyle BorderDashStyle { get; set; }
        public ElementPosition InnerPlotPosition { get; } = new ElementPosition();
        public ElementPosition Position { get; } = new ElementPosition();
        public bool IsSameFontSizeForAllAxes { get; set; }
        public string Name { get; set; }
        public Color ShadowColor { get; set; }
    }

    public class Area3DStyle
    {
        public int Inclination { get; set; }
        public bool IsClustered { get; set; }
        public bool IsRightAngleAxes { get; set; }
        public int Perspective { get; set; }
        public int Rotation { get; set; }
        public int WallWidth { get; set; }
    }

    public class ElementPosition
    {
        public bool Auto { get; set; }
        public float Height { get; set; }
        public float Width { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
    }

    public class Axis
    {
        public double Minimum { get; set; } = double.NaN;
        public double Maximum { get; set; } = double.NaN;
        public string Title { get; set; }
        public Font TitleFont { get; set; }
        public bool IsLabelAutoFit { get; set; }
        public bool IsStartedFromZero { get; set; }
        public Color LineColor { get; set; }
        public TextOrientation TextOrientation { get; set; }
        public AxisElement LabelStyle { get; } = new AxisElement();
        public AxisElement MajorGrid { get; } = new AxisElement();
        public AxisElement MajorTickMark { get; } = new AxisElement();
    }

    /// <summary>The axis' label style, grid and tick marks.</summary>
    public class AxisElement
    {
        public Font Font { get; set; }
        public string Format { get; set; }
        public double Interval { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }
        public bool IsEndLabelVisible { get; set; }
        public Color LineColor { get; set; }
    }

    public class Series
    {
        public Series() { }
        public Series(string name) { Name = name; }

        public string Name { get; set; }
        public string ChartArea { get; set; }
        public string Legend { get; set; }
        public SeriesChartType ChartType { get; set; }
        public ChartValueType XValueType { get; set; }
        public Color Color { get; set; }
        public Color BorderColor { get; set; }
        public int BorderWidth { get; set; } = 1;
        public int ShadowOffset { get; set; }
        public DataPointCollection Points { get; } = new DataPointCollection();
    }

    public class DataPointCollection : List<DataPoint>
    {
        public void AddXY(double xValue, double yValue)
        {
            // The library's AddXY returns the new point's index; this one returns nothing.
            Add(new DataPoint { XValue = xValue, YValue = yValue });
        }
    }

    public class DataPoint
    {
        public double XValue { get; set; }
        public double YValue { get; set; }
    }
}
