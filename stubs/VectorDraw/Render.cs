// Plain stand-in for the CAD component VectorDraw (namespace VectorDraw.Render): the render only maps
// world to screen for the drawing control and paints figure vertices as lines and points, with the
// pen colour pushed last or the figure's own colour; point figures get the document's point style.
// No fills, text or line types are drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using VectorDraw.Geometry;

namespace VectorDraw.Render
{
    public class vdRender
    {
        readonly Graphics graphics;
        readonly gPoint center;
        readonly double pixel;
        readonly Size size;
        readonly Stack<Color> pens = new Stack<Color>();
        internal vdRender(Graphics g, Size size, gPoint center, double pixel) { graphics = g; this.size = size; this.center = center; this.pixel = pixel; }
        public double PixelSize => pixel;
        public Box ClipBounds => new Box(new[] { ToWorld(0, size.Height), ToWorld(size.Width, 0) });
        public void PushPenstyle(Color color, bool applyNow) { pens.Push(color); }
        public void PopPenstyle() { if (pens.Count > 0) pens.Pop(); }
        internal gPoint ToWorld(double px, double py) { return new gPoint(center.x + (px - size.Width / 2.0) * pixel, center.y - (py - size.Height / 2.0) * pixel); }
        internal PointF ToScreen(gPoint p) { return new PointF((float)(size.Width / 2.0 + (p.x - center.x) / pixel), (float)(size.Height / 2.0 - (p.y - center.y) / pixel)); }

        internal void Paint(IEnumerable<gPoint> points, Color own, bool lines, float width)
        {
            if (graphics == null) return;
            PointF[] pts = points.Select(ToScreen).Where(p => Math.Abs(p.X) < 1e6 && Math.Abs(p.Y) < 1e6).ToArray();
            using (Pen pen = new Pen(Color.FromArgb(255, pens.Count > 0 ? pens.Peek() : own), width))
            {
                if (lines && pts.Length > 1) graphics.DrawLines(pen, pts);
                else foreach (PointF p in pts) { graphics.DrawLine(pen, p.X - 2, p.Y, p.X + 2, p.Y); graphics.DrawLine(pen, p.X, p.Y - 2, p.X, p.Y + 2); }
            }
        }

        // A point drawn in the document's point style: 0 plus, 1 dot, 2 cross, 3 circle, 4 square, 5 nothing.
        internal void Mark(gPoint p, Color own, int mode, double size, float width)
        {
            PointF q = ToScreen(p);
            float h = (float)size / 2;
            if (graphics == null || mode == 5 || Math.Abs(q.X) > 1e6 || Math.Abs(q.Y) > 1e6) return;
            using (Pen pen = new Pen(Color.FromArgb(255, pens.Count > 0 ? pens.Peek() : own), width))
            {
                if (mode == 0) { graphics.DrawLine(pen, q.X - h, q.Y, q.X + h, q.Y); graphics.DrawLine(pen, q.X, q.Y - h, q.X, q.Y + h); }
                else if (mode == 1) graphics.DrawRectangle(pen, q.X - 0.5f, q.Y - 0.5f, 1, 1);
                else if (mode == 2) { graphics.DrawLine(pen, q.X - h, q.Y - h, q.X + h, q.Y + h); graphics.DrawLine(pen, q.X - h, q.Y + h, q.X + h, q.Y - h); }
                else if (mode == 3) graphics.DrawEllipse(pen, q.X - h, q.Y - h, 2 * h, 2 * h);
                else graphics.DrawRectangle(pen, q.X - h, q.Y - h, 2 * h, 2 * h);
            }
        }

        internal void Grips(IEnumerable<gPoint> points, Color color)
        {
            if (graphics == null) return;
            using (Pen pen = new Pen(Color.FromArgb(255, color)))
                foreach (PointF p in points.Select(ToScreen)) graphics.DrawRectangle(pen, p.X - 3, p.Y - 3, 6, 6);
        }

        public class DrawStatus { }

        public enum RenderingQualityMode { UltraHigh }
    }

    public class vdRenderGlobalProperties
    {
        public Color CursorAxisColor { get; set; } = Color.White;
        public Color CursorPickColor { get; set; } = Color.White;
        public Color GripColor { get; set; } = Color.Blue;
        public Color ReferenceCrossColor { get; set; } = Color.White;
        public Color SelectionPreviewColor { get; set; } = Color.SteelBlue;
        public SelectionPreviewFlags SelectionPreview { get; set; }
        public bool PickAdd { get; set; }
        public bool ShowGripsOnActions { get; set; }
        public int TimerBreakForDraw { get; set; }

        [Flags]
        public enum SelectionPreviewFlags { Section = 1 }
    }

    public class RenderSelect
    {
        public enum SelectingMode { CrossingWindowPolygon, CrossingWindowRectangle, Fence }
    }
}
