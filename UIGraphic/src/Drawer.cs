using System.Windows.Forms;
using System.Drawing;
using ImageProcessor;
using ROI;
using Tracker;
using System;

namespace UIGraphic
{
    /// <summary>
    /// Draws region-of-interest frames and moment axes.
    /// </summary>
    public class Drawer
    {
        #region Methods

        /// <summary>
        /// Draw the region of interest rectangle of a Window object on a PictureBox
        /// </summary>
        /// <param name="picBox">picturebox object in parameter Form</param>
        /// <param name="roi">Window object which stores the region of interest (rectangle) coordinates</param>
        /// <param name="color">color of the rectangle and its dashed frame</param>
        public static void DrawWindow(PictureBox picBox, Window roi, Color color)
        {
            // This draws straight onto the control and is not kept. The next repaint of the
            // picture box wipes out the rectangle.
            Graphics graphicsObject = picBox.CreateGraphics();
            Pen pen = new Pen(color, 2);

            // DrawReversibleFrame draws in screen coordinates, so the region is mapped from the
            // picture box first. It inverts the pixels, so drawing it again with the same
            // rectangle erases it.
            ControlPaint.DrawReversibleFrame(picBox.RectangleToScreen(roi.RegionOfInterest), color, FrameStyle.Dashed);
            graphicsObject.DrawRectangle(pen, roi.RegionOfInterest);

            graphicsObject.Dispose();
            pen.Dispose();
        }

        /// <summary>
        /// Draw the major and minor axes of a Moment object on a Bitmap
        /// </summary>
        /// <param name="bitmap">selected bitmap/frame from video</param>
        /// <param name="moment">Moment object which stores the axis lengths and the roll angle</param>
        /// <param name="centre">center of major and minor axis</param>
        /// <returns>a bitmap image</returns>
        public static Bitmap DrawMoment(Bitmap bitmap, Moment moment, Point centre)
        {
            Graphics graphicsObject = Graphics.FromImage(bitmap);
            Pen majorAxisPen = new Pen(Color.Red, 2);
            Pen minorAxisPen = new Pen(Color.Blue, 2);

            // The minor axis is drawn at 90 minus the roll angle, so it stays perpendicular to the
            // major axis.
            int length = moment.Length;
            int width = moment.Width;

            // Each half axis runs from the centre outwards, so an axis spans twice its length. For
            // example, length 10 at 30 degrees ends at (+9, -5) and (-9, +5), rounded up before
            // the sign is applied.
            float rollDegrees = moment.ToDegrees(moment.RollRadians);
            float rollRadians = moment.RollRadians;

            // Screen y grows downward, so a negative roll tilts the major axis down to the right
            // and a positive one tilts it up to the right; each branch flips the y signs to match.
            if (rollDegrees < 0)
            {
                // Taking the absolute value lets both branches use angles between 0 and 90
                // degrees, measured from the x axis.
                rollDegrees = -1 * rollDegrees;

                //lower right
                graphicsObject.DrawLine(majorAxisPen, centre,
                    new Point(centre.X + (int)Math.Ceiling(length * Math.Cos(moment.ToRadians(rollDegrees))), centre.Y + (int)Math.Ceiling(length * Math.Sin(moment.ToRadians(rollDegrees)))));

                //upper left
                graphicsObject.DrawLine(majorAxisPen, centre,
                    new Point(centre.X - (int)Math.Ceiling(length * Math.Cos(moment.ToRadians(rollDegrees))), centre.Y - (int)Math.Ceiling(length * Math.Sin(moment.ToRadians(rollDegrees)))));

                //lower left
                graphicsObject.DrawLine(minorAxisPen, centre,
                    new Point(centre.X - (int)Math.Ceiling(width * Math.Cos(moment.ToRadians(90 - rollDegrees))), centre.Y + (int)Math.Ceiling(width * Math.Sin(moment.ToRadians(90 - rollDegrees)))));

                //upper right
                graphicsObject.DrawLine(minorAxisPen, centre,
                    new Point(centre.X + (int)Math.Ceiling(width * Math.Cos(moment.ToRadians(90 - rollDegrees))), centre.Y - (int)Math.Ceiling(width * Math.Sin(moment.ToRadians(90 - rollDegrees)))));
            }
            else
            {
                //upper right
                graphicsObject.DrawLine(majorAxisPen, centre,
                    new Point(centre.X + (int)Math.Ceiling(length * Math.Cos(rollRadians)), centre.Y - (int)Math.Ceiling(length * Math.Sin(rollRadians))));

                //lower left
                graphicsObject.DrawLine(majorAxisPen, centre,
                    new Point(centre.X - (int)Math.Ceiling(length * Math.Cos(rollRadians)), centre.Y + (int)Math.Ceiling(length * Math.Sin(rollRadians))));

                //lower right
                graphicsObject.DrawLine(minorAxisPen, centre,
                    new Point(centre.X + (int)Math.Ceiling(width * Math.Cos(moment.ToRadians(90 - rollDegrees))), centre.Y + (int)Math.Ceiling(width * Math.Sin(moment.ToRadians(90 - rollDegrees)))));

                //upper left
                graphicsObject.DrawLine(minorAxisPen, centre,
                    new Point(centre.X - (int)Math.Ceiling(width * Math.Cos(moment.ToRadians(90 - rollDegrees))), centre.Y - (int)Math.Ceiling(width * Math.Sin(moment.ToRadians(90 - rollDegrees)))));
            }

            graphicsObject.Dispose();
            majorAxisPen.Dispose();
            minorAxisPen.Dispose();

            // The same bitmap is changed in place and returned, not copied.
            return bitmap;
        }

        #endregion
    }
}
