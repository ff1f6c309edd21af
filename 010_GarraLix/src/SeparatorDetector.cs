/*
 * Decides whether an image file shows a particular separator mark, judging pixels as dark when R,
 * G and B are all below 190 and light when all are above 190. IsSeparator walks the top-left
 * diagonal looking for dark runs and hands each one to CheckSeparator. CheckSeparator centers
 * itself vertically on the run, then requires four dark bars 45 to 64 pixels wide separated by
 * three light gaps 40 to 57 pixels wide.
 */
using System.Drawing;

namespace GarraLix
{
    public class SeparatorDetector
    {
        /// <summary>
        /// Returns true as soon as one dark run on the diagonal passes CheckSeparator, and false
        /// when none does. The bitmap is loaded from the file and disposed when the method returns.
        /// </summary>
        public bool IsSeparator(string sFilePath)
        {
            // Only the first 200 diagonal pixels are examined. For images smaller than that, the
            // limit drops to 10 pixels inside the edge. For example, a 150-wide, 300-high image
            // gives a limit of 140.
            int iMaxX = 200;
            using (Bitmap bitmap = (Bitmap)Bitmap.FromFile(sFilePath))
            {
                if (bitmap.Width < iMaxX) iMaxX = bitmap.Width - 10;
                if (bitmap.Height < iMaxX) iMaxX = bitmap.Height - 10;
                // Samples every third pixel along the diagonal, at (0,0), (3,3), (6,6) and so on.
                for (int i = 0; i < iMaxX; i += 3)
                {
                    Color px = bitmap.GetPixel(i, i);
                    // A pixel with a channel at exactly 190 counts as neither dark nor light
                    // anywhere in this class.
                    if (px.R < 190 && px.G < 190 && px.B < 190)
                    {
                        if (CheckSeparator(bitmap, i, i)) return true;
                        // After a failed check, skips past the rest of this dark run and then the
                        // light area after it, so the same run is not checked again. The for loop
                        // then adds another 3 on top.
                        while (bitmap.GetPixel(i, i).R < 190 && bitmap.GetPixel(i, i).G < 190 && bitmap.GetPixel(i, i).B < 190 && i < iMaxX)
                            i += 3;
                        while (bitmap.GetPixel(i, i).R > 190 && bitmap.GetPixel(i, i).G > 190 && bitmap.GetPixel(i, i).B > 190 && i < iMaxX)
                            i += 3;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks for a horizontal pattern from a dark pixel: dark bar, light gap, dark bar, light
        /// gap, dark bar, light gap, dark bar. After the vertical adjustments, pxlY is the row that
        /// is measured.
        /// </summary>
        private bool CheckSeparator(Bitmap bitmap, int pxlX, int pxlY)
        {
            Color px;
            // Looks up to 50 rows below for a light pixel; if one is found within 40 rows, the row
            // moves up by 40.
            for (int i = pxlY; i < pxlY + 50; i++)
            {
                px = bitmap.GetPixel(pxlX, i);
                if (px.R > 190 && px.G > 190 && px.B > 190)
                {
                    if (i - pxlY < 40)
                        pxlY -= 40;
                    break;
                }
            }
            // Looks up to 50 rows above; at a light pixel within 40 rows or at the top edge, the row
            // moves back down by 40.
            for (int i = pxlY; i > pxlY - 50; i--)
            {
                if (i < 0)
                {
                    pxlY += 40;
                    break;
                }
                px = bitmap.GetPixel(pxlX, i);
                if (px.R > 190 && px.G > 190 && px.B > 190)
                {
                    if (pxlY - i < 40)
                        pxlY += 40;
                    break;
                }
            }

            // Walks left up to 60 columns to the start of the dark run. pxlX ends on the first
            // dark column after a light pixel, or on column 0 when the image edge is reached.
            for (int i = pxlX; i > pxlX - 60; i--)
            {
                if (i < 0)
                {
                    pxlX = i + 1;
                    break;
                }
                px = bitmap.GetPixel(i, pxlY);
                if (px.R > 190 && px.G > 190 && px.B > 190) { pxlX = i + 1; break; }
            }
            // Looks for the end of a dark bar. A light pixel only counts when the pixels at 2 and
            // 5 columns further right and 2 rows lower are also light, so a single light speck
            // does not end the bar.
            for (int i = pxlX; i < pxlX + 75; i += 2)
            {
                px = bitmap.GetPixel(i, pxlY);
                if (px.R > 190 && px.G > 190 && px.B > 190 &&
                    bitmap.GetPixel(i + 2, pxlY + 2).R > 190 && bitmap.GetPixel(i + 2, pxlY + 2).G > 190 && bitmap.GetPixel(i + 2, pxlY + 2).B > 190 &&
                    bitmap.GetPixel(i + 5, pxlY + 2).R > 190 && bitmap.GetPixel(i + 5, pxlY + 2).G > 190 && bitmap.GetPixel(i + 5, pxlY + 2).B > 190)
                {
                    // The bar must be 45 to 64 pixels wide. For example, a bar starting at x = 10
                    // whose end is found at i = 60 measures 50 and passes, and the next search
                    // starts from 60.
                    if (i - pxlX < 45 || i - pxlX > 64) return false;
                    pxlX = i; break;
                }
            }
            // Looks for the next dark pixel, which ends the light gap.
            for (int i = pxlX; i < pxlX + 68; i += 2)
            {
                px = bitmap.GetPixel(i, pxlY);
                if (px.R < 190 && px.G < 190 && px.B < 190)
                {
                    // The light gap must be 40 to 57 pixels wide, or the whole check fails.
                    if (i - pxlX < 40 || i - pxlX > 57) return false;
                    pxlX = i; break;
                }
            }
            for (int i = pxlX; i < pxlX + 75; i += 2)
            {
                px = bitmap.GetPixel(i, pxlY);
                if (px.R > 190 && px.G > 190 && px.B > 190 &&
                    bitmap.GetPixel(i + 2, pxlY + 2).R > 190 && bitmap.GetPixel(i + 2, pxlY + 2).G > 190 && bitmap.GetPixel(i + 2, pxlY + 2).B > 190 &&
                    bitmap.GetPixel(i + 5, pxlY + 2).R > 190 && bitmap.GetPixel(i + 5, pxlY + 2).G > 190 && bitmap.GetPixel(i + 5, pxlY + 2).B > 190)
                {
                    if (i - pxlX < 45 || i - pxlX > 64) return false;
                    pxlX = i; break;
                }
            }            
            for (int i = pxlX; i < pxlX + 68; i += 2)
            {
                px = bitmap.GetPixel(i, pxlY);
                if (px.R < 190 && px.G < 190 && px.B < 190)
                {
                    if (i - pxlX < 40 || i - pxlX > 57) return false;
                    pxlX = i; break;
                }
            }
            for (int i = pxlX; i < pxlX + 75; i += 2)
            {
                px = bitmap.GetPixel(i, pxlY);
                if (px.R > 190 && px.G > 190 && px.B > 190 &&
                    bitmap.GetPixel(i + 2, pxlY + 2).R > 190 && bitmap.GetPixel(i + 2, pxlY + 2).G > 190 && bitmap.GetPixel(i + 2, pxlY + 2).B > 190 &&
                    bitmap.GetPixel(i + 5, pxlY + 2).R > 190 && bitmap.GetPixel(i + 5, pxlY + 2).G > 190 && bitmap.GetPixel(i + 5, pxlY + 2).B > 190)
                {
                    if (i - pxlX < 45 || i - pxlX > 64) return false;
                    pxlX = i; break;
                }
            }
            for (int i = pxlX; i < pxlX + 68; i += 2)
            {
                px = bitmap.GetPixel(i, pxlY);
                if (px.R < 190 && px.G < 190 && px.B < 190)
                {
                    if (i - pxlX < 40 || i - pxlX > 57) return false;
                    pxlX = i; break;
                }
            }
            for (int i = pxlX; i < pxlX + 75; i += 2)
            {
                px = bitmap.GetPixel(i, pxlY);
                if (px.R > 190 && px.G > 190 && px.B > 190 &&
                    bitmap.GetPixel(i + 2, pxlY + 2).R > 190 && bitmap.GetPixel(i + 2, pxlY + 2).G > 190 && bitmap.GetPixel(i + 2, pxlY + 2).B > 190 &&
                    bitmap.GetPixel(i + 5, pxlY + 2).R > 190 && bitmap.GetPixel(i + 5, pxlY + 2).G > 190 && bitmap.GetPixel(i + 5, pxlY + 2).B > 190)
                {
                    if (i - pxlX < 45 || i - pxlX > 64) return false;
                    pxlX = i; break;
                }
            }
            // Reached only when no measured width fell outside its range: three bar-and-gap pairs
            // followed by a fourth bar.
            return true;
        }
    }
}
