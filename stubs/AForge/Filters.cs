// Stand-in for the AForge.Imaging library (not served on NuGet): only the two filters ZalleNo's
// LorlevoAForge calls, Grayscale.CommonAlgorithms.BT709.Apply and RotateBilinear{FillColor}.Apply,
// done with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Imaging.Filters
{
    /// <summary>
    /// Turns a colour image into an 8 bpp grayscale image: gray = R*red + G*green + B*blue.
    /// </summary>
    public class Grayscale
    {
        public static class CommonAlgorithms
        {
            /// <summary>
            /// Luma weights of ITU-R BT.709.
            /// </summary>
            public static readonly Grayscale BT709 = new Grayscale(0.2126, 0.7152, 0.0722);
        }

        private readonly double mRed, mGreen, mBlue;

        public Grayscale(double red, double green, double blue)
        {
            mRed = red;
            mGreen = green;
            mBlue = blue;
        }

        public Bitmap Apply(Bitmap image)
        {
            int w = image.Width, h = image.Height;
            Rectangle rect = new Rectangle(0, 0, w, h);
            using (Bitmap src = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(src))
                {
                    g.DrawImage(image, rect);
                }
                Bitmap dst = new Bitmap(w, h, PixelFormat.Format8bppIndexed);
                ColorPalette pal = dst.Palette;
                for (int i = 0; i < 256; i++)
                    pal.Entries[i] = Color.FromArgb(i, i, i);
                dst.Palette = pal;
                dst.SetResolution(image.HorizontalResolution, image.VerticalResolution);

                BitmapData sd = src.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                BitmapData dd = dst.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                try
                {
                    byte[] srow = new byte[w * 4];
                    byte[] drow = new byte[dd.Stride];
                    for (int y = 0; y < h; y++)
                    {
                        Marshal.Copy(sd.Scan0 + y * sd.Stride, srow, 0, srow.Length);
                        for (int x = 0; x < w; x++)
                        {
                            // 32bpp pixels are stored as B, G, R, A.
                            double v = mRed * srow[x * 4 + 2] + mGreen * srow[x * 4 + 1] + mBlue * srow[x * 4];
                            drow[x] = (byte)Math.Min(255, Math.Round(v));
                        }
                        Marshal.Copy(drow, 0, dd.Scan0 + y * dd.Stride, drow.Length);
                    }
                }
                finally
                {
                    src.UnlockBits(sd);
                    dst.UnlockBits(dd);
                }
                return dst;
            }
        }
    }

    /// <summary>
    /// Rotates an image counterclockwise by an angle in degrees with bilinear interpolation. The result
    /// is enlarged to hold the whole rotated image; the uncovered corners get FillColor.
    /// </summary>
    public class RotateBilinear
    {
        private readonly double mAngle;

        public Color FillColor { get; set; } = Color.Black;

        public RotateBilinear(double angle)
        {
            mAngle = angle;
        }

        public Bitmap Apply(Bitmap image)
        {
            double rad = mAngle * Math.PI / 180;
            double cos = Math.Abs(Math.Cos(rad)), sin = Math.Abs(Math.Sin(rad));
            int w = (int)Math.Round(image.Width * cos + image.Height * sin);
            int h = (int)Math.Round(image.Width * sin + image.Height * cos);

            Bitmap dst = new Bitmap(w, h, image.PixelFormat);
            dst.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (Graphics g = Graphics.FromImage(dst))
            {
                g.Clear(FillColor);
                g.InterpolationMode = InterpolationMode.Bilinear;
                g.TranslateTransform(w / 2f, h / 2f);
                // Image y runs downward, so a counterclockwise turn is a negative angle here.
                g.RotateTransform((float)-mAngle);
                g.DrawImage(image, new Rectangle(-image.Width / 2, -image.Height / 2, image.Width, image.Height));
            }
            return dst;
        }
    }
}
