using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SelraLor
{
    /// <summary>
    /// Tessellation preview of ExportOptionsDialogue: two circles drawn as polygons, the outer one
    /// following the deviation slider and the inner one the angle slider. A slider at step n gives
    /// a polygon of 6 + 8n sides, the step the dialogue uses for the deviation (step 0: hexagons).
    /// </summary>
    public class ImageResolution : Control
    {
        private int mOuter = 0;
        private int mInner = 0;

        public ImageResolution()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
        }

        public int outerCircleResolution
        {
            get { return mOuter; }
            set { mOuter = value; Invalidate(); }
        }

        public int innerCircleResolution
        {
            get { return mInner; }
            set { mInner = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            float radius = (Math.Min(Width, Height) - 4) / 2f;
            DrawPolygon(e.Graphics, radius, 6 + 8 * mOuter);
            DrawPolygon(e.Graphics, radius / 2, 6 + 8 * mInner);
        }

        private void DrawPolygon(Graphics g, float radius, int sides)
        {
            PointF[] points = new PointF[sides];
            for (int i = 0; i < sides; i++)
            {
                double angle = 2 * Math.PI * i / sides;
                points[i] = new PointF(Width / 2f + radius * (float)Math.Cos(angle), Height / 2f + radius * (float)Math.Sin(angle));
            }
            g.DrawPolygon(Pens.Black, points);
        }
    }
}
