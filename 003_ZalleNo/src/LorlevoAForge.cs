/*
 * Makes new bitmaps from a page image with AForge filters, leaving the caller's bitmap untouched.
 * ConverToGrayAndDetectSkewAngle returns a BT709 grayscale copy and sets the angle to 0.
 * RotateImage turns a bitmap by the negated angle with a white fill. In each method a working copy
 * is disposed in finally, and the returned bitmap belongs to the caller.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using AForge.Imaging;
using AForge.Imaging.Filters;

namespace ZalleNo
{
    public class LorlevoAForge
    {
        public Bitmap ConverToGrayAndDetectSkewAngle(Bitmap bmp, out double angle)
        {
            Bitmap result = null;
            Bitmap source = null;
            try {
                // new Bitmap(image) copies an indexed bitmap into a non-indexed one, so the
                // grayscale filter can read it.
                switch (bmp.PixelFormat)
                {
                    case PixelFormat.Indexed:
                    case PixelFormat.Format1bppIndexed:
                    case PixelFormat.Format4bppIndexed:
                    case PixelFormat.Format8bppIndexed:
                        source = new Bitmap(bmp);
                        break;
                    default:
                        source = (Bitmap)bmp.Clone();
                        break;
                }
                try
                {
                    result = Grayscale.CommonAlgorithms.BT709.Apply(source);
                }
                catch
                {
                    result = (Bitmap)source.Clone();
                }
                // The out parameter is set only on this path; it stays 0 whichever branch produced
                // result.
                angle = 0;
            } finally {
                // The working copy is freed even when an exception leaves this method.
                if (source != null)
                    source.Dispose();
            }
            return result;
        }

        /// <summary>
        /// The grayscale output of the method above is 8bpp indexed, so it is redrawn below as
        /// 24bpp RGB before rotating.
        /// </summary>
        public Bitmap RotateImage(Bitmap bmp, double angle)
        {
            Bitmap result = null;
            Bitmap source = null;
            try {
                switch (bmp.PixelFormat)
                {
                    case PixelFormat.Indexed:
                    case PixelFormat.Format1bppIndexed:
                    case PixelFormat.Format4bppIndexed:
                    case PixelFormat.Format8bppIndexed:
                    case PixelFormat.Format32bppArgb:
                    case PixelFormat.Format32bppPArgb:
                    case PixelFormat.Format32bppRgb:
                        // Indexed and 32bpp images are redrawn onto 24bpp RGB, at their resolution,
                        // because the bilinear rotation takes only 8bpp grayscale and 24bpp RGB.
                        source = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format24bppRgb);
                        source.SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);
                        using (Graphics g = Graphics.FromImage(source))
                        {
                            // Transparent pixels land on white, as a blank page.
                            g.Clear(Color.White);
                            g.CompositingQuality = CompositingQuality.HighQuality;
                            g.SmoothingMode = SmoothingMode.HighQuality;
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
                            g.DrawImage(bmp, rect);
                        }
                        break;
                    default:
                        source = (Bitmap)bmp.Clone();
                        break;
                }
                // The angle is negated, so an angle of 2 turns the image by -2 degrees.
                RotateBilinear filter = new RotateBilinear(-angle);
                // Areas the rotated image no longer covers are painted white.
                filter.FillColor = Color.White;
                result = filter.Apply(source);
            } finally {
                // Only the working copy is disposed, and result is separate from it.
                if (source != null) source.Dispose();
            }
            
            return result;
        }
    }
}
