/*
 * Resamples scanned page images to target resolutions and pixel formats, writes them with a
 * suitable encoder, and builds the original, OCR and screen files of an ImageSet. SaveImageSet and
 * SaveDeskewedImageSet pass the page through NormalizeResolution, which turns a ResolutionType
 * into a DPI and calls ChangeResolution. ChangeResolution either resamples onto a new bitmap
 * capped at a letter-size page, or hands indexed images to ChangeTiffResolution. Each result then
 * goes to SaveImage, which picks TIFF compression or an encoder from the pixel format and the file
 * extension. The remaining members adjust JPEG quality, scale rectangles, prepare a page for OCR
 * and draw marks on images; no instance state is shared apart from the two DPI constants.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Drawing.Drawing2D;
using eDocDefinitions;

namespace ZalleNo
{
	public class ImageHelper
	{
		public ImageHelper(){
		}


        /// <summary>
        /// Target DPI for ResolutionType.rtOCR.
        /// </summary>
        public const int ocr_DPI = 300;

        /// <summary>
        /// Target DPI for ResolutionType.rtScreen, and the value forced onto images whose
        /// resolution reads as 0.
        /// </summary>
        public const int screen_DPI = 96;


        /// <summary>
        /// Scans the installed encoders in order and compares the MIME type with a case-sensitive
        /// ==; returns null when no encoder matches, and the Save calls below then receive that
        /// null.
        /// </summary>
        public ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }

        /// <summary>
        /// Same as the four-argument overload, with 32 bpp ARGB as the requested format.
        /// </summary>
        public System.Drawing.Bitmap NormalizeResolution(Image img, ResolutionType res, bool screen)
        {
            return NormalizeResolution(img, res, PixelFormat.Format32bppArgb, screen);
        }

        /// <summary>
        /// The zero-DPI fix below changes the caller's image in place and needs it to be a Bitmap,
        /// or the cast throws.
        /// </summary>
        public System.Drawing.Bitmap NormalizeResolution(Image img, ResolutionType res, PixelFormat pformat, bool screen)
        {
            // libgdiplus (Mono) reads JPEG and BMP files as 0 dpi: take 96 dpi, as GDI+ does.
            if (img.HorizontalResolution == 0 || img.VerticalResolution == 0) ((Bitmap)img).SetResolution(screen_DPI, screen_DPI);
            // rtOCR maps to 300 DPI and rtScreen to 96; any other value passes -1, which makes
            // ChangeResolution keep the source's vertical DPI.
            switch (res)
            {
                case ResolutionType.rtOCR:
                    return ChangeResolution(img, ocr_DPI, pformat, screen);
                case ResolutionType.rtScreen:
                    return ChangeResolution(img, screen_DPI, pformat, screen);
                default:
                    return ChangeResolution(img, -1, pformat, screen);

            }
        }

        /// <summary>
        /// Makes the pixels square by resampling the lower-DPI axis up to the higher one; for
        /// example, 1700x1100 px at 200x100 dpi is 8.5x11 in, and becomes 1700x2200 px at 200x200
        /// dpi.
        /// </summary>
        public System.Drawing.Bitmap ChangeTiffResolution(Image img)
        {
            float srcHResolution = img.HorizontalResolution;
            float srcVResolution = img.VerticalResolution;
            float destResolution;

            if (srcHResolution == srcVResolution)
            {
                // When the DPI is already square, the result is an unchanged copy with the source
                // pixel format, so the caller can dispose it separately from img.
                System.Drawing.Bitmap retBMP = (System.Drawing.Bitmap)img.Clone();

                return retBMP;
            }
            else
            {
                destResolution = Math.Max(srcHResolution, srcVResolution);

                float pageWidthInInch = img.Size.Width / srcHResolution;
                float pageHeightInInch = img.Size.Height / srcVResolution;

                int destPageWidth = Convert.ToInt32(pageWidthInInch * destResolution);
                int destPageHeight = Convert.ToInt32(pageHeightInInch * destResolution);
                // This constructor gives a 32 bpp ARGB bitmap, so an indexed source comes back
                // full-colour from this branch.
                System.Drawing.Bitmap retBMP = new System.Drawing.Bitmap(destPageWidth, destPageHeight);
                retBMP.SetResolution(destResolution, destResolution);
                using (Graphics g = Graphics.FromImage(retBMP))
                {
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.DrawImage(img, 0, 0, destPageWidth, destPageHeight);
                }

                return retBMP;
            }
        }

        /// <summary>
        /// Same as the four-argument overload, with 32 bpp ARGB as the requested format.
        /// </summary>
        public System.Drawing.Bitmap ChangeResolution(Image img, int resolution, bool screen)
        {
            return ChangeResolution(img, resolution, PixelFormat.Format32bppArgb, screen);
        }

        /// <summary>
        /// Resamples img to resolution DPI, keeping its physical size but shrinking it to fit
        /// 8.5x11 inches; the caller owns the returned bitmap.
        /// </summary>
        public System.Drawing.Bitmap ChangeResolution(Image img, int resolution, PixelFormat pformat, bool screen)
        {
            System.Drawing.Bitmap retBMP = null;

            System.Drawing.Image rsImg = null;
            bool releaseImage = false;

            switch (pformat)
            {
                // Graphics.FromImage cannot draw onto an indexed bitmap, so indexed formats are
                // either left to ChangeTiffResolution or drawn from a non-indexed copy into a 24
                // bpp target.
                case PixelFormat.Format1bppIndexed:
                case PixelFormat.Format4bppIndexed:
                case PixelFormat.Format8bppIndexed:
                    if (!screen)
                    {
                        // The resolution argument is not applied on this path: the result keeps
                        // the higher source DPI on both axes.
                        return ChangeTiffResolution(img);
                    }

                    // Change it to 24bit color
                    pformat = PixelFormat.Format24bppRgb;

                    // Temporary non-indexed copy to draw from; releaseImage makes the finally
                    // block dispose it.
                    rsImg = new Bitmap(img);
                    releaseImage = true;
                    break;
                default:
                    break;

            }


            // Otherwise the caller's image is drawn from directly and is not disposed here.
            if (rsImg == null)
            {
                rsImg = img;
            }



            try
            {

                float srcHResolution = rsImg.HorizontalResolution;
                float srcVResolution = rsImg.VerticalResolution;

                if (resolution == -1)
                {
                    // -1 means keep the source's vertical DPI, rounded; for example, 199.9 becomes
                    // 200.
                    resolution = Convert.ToInt32(Math.Round(srcVResolution));
                }

                // Each axis uses its own DPI, so unequal horizontal and vertical resolutions still
                // give the true page size in inches.
                float pageWidthInInch = rsImg.Size.Width / srcHResolution;
                float pageHeightInInch = rsImg.Size.Height / srcVResolution;

                // Letter page in pixels at the target DPI; at 300 DPI that is 2550x3300.
                float pageReqWidth = (float)8.5 * resolution;
                float pageReqHeight = (float)11 * resolution;

                int destPageWidth = Convert.ToInt32(pageWidthInInch * resolution);
                int destPageHeight = Convert.ToInt32(pageHeightInInch * resolution);

                // Pages larger than letter on either axis are shrunk by the larger of the two
                // ratios, which keeps the aspect ratio. For example, A3 at 300 DPI is 3507x4962;
                // wKF 1.375 and hKF 1.504 give 2332x3300. Smaller pages keep their physical size,
                // so their pixel count still follows the target DPI.
                if (destPageWidth > pageReqWidth || destPageHeight > pageReqHeight)
                {
                    float wKF, hKF, kfToUse;

                    wKF = destPageWidth / pageReqWidth;
                    hKF = destPageHeight / pageReqHeight;

                    if (wKF > hKF)
                        kfToUse = wKF;
                    else
                        kfToUse = hKF;

                    destPageWidth = Convert.ToInt32(destPageWidth / kfToUse);
                    destPageHeight = Convert.ToInt32(destPageHeight / kfToUse);
                }

                retBMP = new System.Drawing.Bitmap(destPageWidth, destPageHeight, pformat);
                // Stamps the target DPI so the metadata matches the new pixel size.
                retBMP.SetResolution(resolution, resolution);

                using (Graphics g = Graphics.FromImage(retBMP))
                {
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.DrawImage(rsImg, 0, 0, destPageWidth, destPageHeight);
                }
            }
            finally
            {
                // Only the temporary copy is released; img stays with the caller.
                if (releaseImage)
                {
                    rsImg.Dispose();
                }
            }

            return retBMP;
        }

        /// <summary>
        /// Re-encodes a file as JPEG at the given quality. The pixels are unchanged, but the stored
        /// DPI is forced to 72 first.
        /// </summary>
        public void ChangeJPGQuality(String srcPath, String destPath, long qualityPercent)
        {
            using (System.Drawing.Bitmap bmpSrc = (System.Drawing.Bitmap)Image.FromFile(srcPath))
            {
                bmpSrc.SetResolution(72, 72);
                ImageCodecInfo myImageCodecInfo = GetEncoderInfo("image/jpeg");
                // Create an Encoder object based on the GUID
                // for the Quality parameter category.
                System.Drawing.Imaging.Encoder myEncoder =
                    System.Drawing.Imaging.Encoder.Quality;

                // Create an EncoderParameters object.
                // An EncoderParameters object has an array of EncoderParameter
                // objects. In this case, there is only one
                // EncoderParameter object in the array.
                EncoderParameters myEncoderParameters = new EncoderParameters(1);

                EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, qualityPercent);
                myEncoderParameters.Param[0] = myEncoderParameter;
                bmpSrc.Save(destPath, myImageCodecInfo, myEncoderParameters);
            }
        }

        /// <summary>
        /// Same encoding as the path overload, but with no DPI change; bmpSrc is neither altered
        /// nor disposed.
        /// </summary>
        public void ChangeJPGQuality(System.Drawing.Bitmap bmpSrc, String destPath, long qualityPercent)
        {

            ImageCodecInfo myImageCodecInfo = GetEncoderInfo("image/jpeg");
            // Create an Encoder object based on the GUID
            // for the Quality parameter category.
            System.Drawing.Imaging.Encoder myEncoder =
                System.Drawing.Imaging.Encoder.Quality;

            // Create an EncoderParameters object.
            // An EncoderParameters object has an array of EncoderParameter
            // objects. In this case, there is only one
            // EncoderParameter object in the array.
            EncoderParameters myEncoderParameters = new EncoderParameters(1);

            EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, qualityPercent);
            myEncoderParameters.Param[0] = myEncoderParameter;
            bmpSrc.Save(destPath, myImageCodecInfo, myEncoderParameters);
        }

        /// <summary>
        /// destResolution serves both as a percentage of the pixel size and as the stamped DPI; for
        /// example, 2000x1000 px with 50 gives 1000x500 px tagged 50 dpi.
        /// </summary>
        public void ScaleJPGByResolution(String srcPath, String destPath, int destResolution, long qualityPercent)
        {
            using (System.Drawing.Bitmap bmpSrc = (System.Drawing.Bitmap)Image.FromFile(srcPath))
            {
                float percent = (destResolution / (float)100);
                int destWidth = Convert.ToInt32(bmpSrc.Width * percent);
                int destHeight = Convert.ToInt32(bmpSrc.Height * percent);

                using (System.Drawing.Bitmap bmpDest = new System.Drawing.Bitmap(destWidth, destHeight))
                {
                    bmpDest.SetResolution(destResolution, destResolution);

                    using (Graphics g = Graphics.FromImage(bmpDest))
                    {
                        g.CompositingQuality = CompositingQuality.HighQuality;
                        g.SmoothingMode = SmoothingMode.HighQuality;
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        g.DrawImage(bmpSrc, 0, 0, destWidth, destHeight);
                    }

                    ImageCodecInfo myImageCodecInfo = GetEncoderInfo("image/jpeg");
                    // Create an Encoder object based on the GUID
                    // for the Quality parameter category.
                    System.Drawing.Imaging.Encoder myEncoder =
                        System.Drawing.Imaging.Encoder.Quality;

                    // Create an EncoderParameters object.
                    // An EncoderParameters object has an array of EncoderParameter
                    // objects. In this case, there is only one
                    // EncoderParameter object in the array.
                    EncoderParameters myEncoderParameters = new EncoderParameters(1);

                    EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, qualityPercent);
                    myEncoderParameters.Param[0] = myEncoderParameter;
                    bmpDest.Save(destPath, myImageCodecInfo, myEncoderParameters);
                }
            }

        }

        /// <summary>
        /// Gray conversion runs only for square-DPI sources when grayscale is set. Because the
        /// source pixel format is passed on, an indexed source goes through ChangeTiffResolution
        /// and is only made square, not brought to 300 DPI.
        /// </summary>
        public Bitmap ImageForOCR(Bitmap srcimg, bool grayscale)
        {
            Bitmap retImg = null;

            PixelFormat origPixelFormat = srcimg.PixelFormat;

            if (grayscale && Math.Round(srcimg.HorizontalResolution) == Math.Round(srcimg.VerticalResolution))
            {
                LorlevoAForge aForge = new LorlevoAForge();
                double angle = 0.0;
                // The intermediate gray bitmap is disposed once its resampled copy exists.
                using (Bitmap bmp_Gray = aForge.ConverToGrayAndDetectSkewAngle(srcimg, out angle))
                {
                    retImg = NormalizeResolution(bmp_Gray, ResolutionType.rtOCR, origPixelFormat, false);
                }
            }
            else
            {
                retImg = NormalizeResolution(srcimg, ResolutionType.rtOCR, origPixelFormat, false);
            }



            return retImg;
        }

        /// <summary>
        /// Pages with unequal DPI are saved without deskewing through SaveImageSet, and the
        /// original is not minimized.
        /// </summary>
        public void SaveDeskewedImageSet(ImageSet iSet, Bitmap srcimg, String sSourceFilePath, PixelFormat srcPixelFormat, bool saveScreenImage)
        {
            if (Math.Round(srcimg.HorizontalResolution) != Math.Round(srcimg.VerticalResolution))
            {
                SaveImageSet(iSet, srcimg, sSourceFilePath, srcPixelFormat, saveScreenImage, false);
                return;
            }

            LorlevoAForge aForge = new LorlevoAForge();
            double skewAngle = 0.0;

            using (Bitmap bmp = aForge.ConverToGrayAndDetectSkewAngle(srcimg, out skewAngle))
            {
                Bitmap cpySrcimg = null;
                Bitmap rBmp = null;
                try
                {
                    // The range test uses the magnitude, so -3.5 and 3.5 both rotate by 3.5;
                    // angles of 0.2 or less, or of 10 or more, leave both bitmaps unrotated.
                    skewAngle = Math.Abs(skewAngle);
                    if (skewAngle > 0.2 && skewAngle < 10.0)
                    {
                        // The colour copy and the gray copy get the same rotation, so the original
                        // and OCR files stay aligned.
                        cpySrcimg = aForge.RotateImage(srcimg, skewAngle);
                        rBmp = aForge.RotateImage(bmp, skewAngle);
                    }
                    else
                    {
                        cpySrcimg = (Bitmap)srcimg.Clone();
                        rBmp = (Bitmap)bmp.Clone();
                    }

                    // The original keeps the source DPI; the DPI recorded in iSet comes from this
                    // resampled bitmap.
                    using (Bitmap bmpOrig = NormalizeResolution(cpySrcimg, ResolutionType.rtMinimalImageResolution, srcPixelFormat, false))
                    {
                        iSet.HResolution = (int)Math.Round(bmpOrig.HorizontalResolution);
                        iSet.VResolution = (int)Math.Round(bmpOrig.VerticalResolution);
                        SaveImage(bmpOrig, iSet.OriginalImage, srcPixelFormat, false);
                    }

                    // The OCR file is made from the rotated gray bitmap, not from the colour one.
                    using (Bitmap bmpOCR = NormalizeResolution(rBmp, ResolutionType.rtOCR, srcPixelFormat, false))
                    {
                        SaveImage(bmpOCR, iSet.OcrImage, srcPixelFormat, true);
                    }


                    if (saveScreenImage)
                    {
                        using (Bitmap bmpScreen = NormalizeResolution(cpySrcimg, ResolutionType.rtScreen, srcPixelFormat, true))
                        {
                            SaveImage(bmpScreen, iSet.ScreenImage, srcPixelFormat, false);
                        }
                    }
                }
                finally
                {
                    // Both working copies are owned here; srcimg remains the caller's.
                    if (cpySrcimg != null) cpySrcimg.Dispose();
                    if (rBmp != null) rBmp.Dispose();
                }
            }
        }

        /// <summary>
        /// Opens the file only to read its pixel format and releases it before returning.
        /// </summary>
        public PixelFormat GetPixelFormat(String filePath)
        {
            using (Image img = Image.FromFile(filePath))
            {
                return img.PixelFormat;
            }
        }

        /// <summary>
        /// Indexed formats are always written as single-page TIFF, whatever the extension: CCITT4
        /// for 1 bpp (LZW once the bitmap is no longer 1 bpp) and LZW for 4/8 bpp. For other
        /// formats the extension decides, and an extension not listed here writes nothing.
        /// </summary>
        public void SaveImage(Bitmap bmp, String destPath, PixelFormat pformat, bool ocrImage)
        {
            // The switch uses pformat, the source format, not bmp.PixelFormat: after resampling,
            // bmp is often 32 bpp even when pformat is indexed.
            switch (pformat)
            {
                case PixelFormat.Format1bppIndexed:
                    // CCITT4 takes only 1 bpp: the square-DPI copy of a bilevel page with unequal DPI is full-colour.
                    SaveSingleTiffPage(bmp, destPath, bmp.PixelFormat == PixelFormat.Format1bppIndexed ? EncoderValue.CompressionCCITT4 : EncoderValue.CompressionLZW);
                    break;
                case PixelFormat.Format4bppIndexed:
                case PixelFormat.Format8bppIndexed:
                    // libgdiplus (Mono) cannot write an indexed TIFF: there a full-colour copy of the same
                    // pixels and resolution is written.
                    if (Type.GetType("Mono.Runtime") == null)
                        SaveSingleTiffPage(bmp, destPath, EncoderValue.CompressionLZW);
                    else using (Bitmap rgb = new Bitmap(bmp))
                    {
                        rgb.SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);
                        SaveSingleTiffPage(rgb, destPath, EncoderValue.CompressionLZW);
                    }
                    break;
                default:
                    // The extension is lowercased, so ".TIF" and ".tif" behave the same.
                    switch (Path.GetExtension(destPath).ToLower())
                    {
                        case ".tif":
                        case ".tiff":
                            // Under a .tif or .tiff name, only a 24 bpp source is written as TIFF;
                            // any other format is written with the JPEG encoder to that path.
                            if (pformat == PixelFormat.Format24bppRgb)
                            {
                                bmp.Save(destPath, System.Drawing.Imaging.ImageFormat.Tiff);
                            }
                            else
                            {
                                bmp.Save(destPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                            }
                            break;
                        case ".jpg":
                        case ".jpeg":
                            bmp.Save(destPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                            break;
                        case ".bmp":
                            bmp.Save(destPath, System.Drawing.Imaging.ImageFormat.Bmp);
                            break;
                        case ".gif":
                            bmp.Save(destPath, System.Drawing.Imaging.ImageFormat.Gif);
                            break;
                        case ".png":
                            bmp.Save(destPath, System.Drawing.Imaging.ImageFormat.Png);
                            break;
                    }
                    break;
            }
        }


        /// <summary>
        /// Math.Round uses round-half-to-even by default, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        private int ConvertCoordinateResolution(int X, float resizeKF)
        {
            return (int)Math.Round(X * resizeKF);
        }

        /// <summary>
        /// Both axes are scaled by the width ratio alone; for example, widths 2550 to 850 give a
        /// factor of 1/3, and (300,600,90,45) becomes (100,200,30,15).
        /// </summary>
        public Rectangle ConvertRectResolution(Rectangle rectSource, float srcWidth, float destWidth)
        {
            Rectangle destRect = new Rectangle();

            float resizeKF = destWidth / srcWidth;

            destRect.X = ConvertCoordinateResolution(rectSource.X, resizeKF);
            destRect.Y = ConvertCoordinateResolution(rectSource.Y, resizeKF);
            destRect.Width = ConvertCoordinateResolution(rectSource.Width, resizeKF);
            destRect.Height = ConvertCoordinateResolution(rectSource.Height, resizeKF);

            return destRect;
        }

        /// <summary>
        /// Same as the full overload, with tifOnePage set to true.
        /// </summary>
        public void SaveImageSet(ImageSet iSet, Image img, String sSourceFilePath, PixelFormat srcPixelFormat, bool saveScreenImage, bool minimizeOriginalImage)
        {
            SaveImageSet(iSet, img, sSourceFilePath, srcPixelFormat, saveScreenImage, minimizeOriginalImage, true);
        }

        public void SaveImageSet(ImageSet iSet, Image img, String sSourceFilePath, PixelFormat srcPixelFormat, bool saveScreenImage, bool minimizeOriginalImage, bool tifOnePage)
        {
            // Separate instance; the class holds no instance state, so it behaves like this.
            ImageHelper ihelp = new ImageHelper();

            // Changes the caller's image in place and needs it to be a Bitmap.
            if (img.HorizontalResolution == 0 || img.VerticalResolution == 0) ((Bitmap)img).SetResolution(screen_DPI, screen_DPI);
            // Records the source DPI; the original, OCR and screen files may then be stored at
            // other resolutions.
            iSet.HResolution = (int)Math.Round(img.HorizontalResolution);
            iSet.VResolution = (int)Math.Round(img.VerticalResolution);

            // A bilevel page with square DPI is kept as it is. With tifOnePage, the source file is
            // copied byte for byte, and File.Copy throws if the target exists; otherwise it is
            // written again as CCITT4 TIFF.
            if (img.PixelFormat == PixelFormat.Format1bppIndexed && Math.Round(img.HorizontalResolution) == Math.Round(img.VerticalResolution))
            {
                if (tifOnePage)
                    File.Copy(sSourceFilePath, iSet.OriginalImage);
                else
                    SaveImage((Bitmap)img, iSet.OriginalImage, img.PixelFormat, false);
            }
            else
            {
                // The original keeps the source DPI; indexed sources are only made square.
                using (Bitmap bmp = ihelp.NormalizeResolution(img, ResolutionType.rtMinimalImageResolution, srcPixelFormat, false))
                {
                    // Minimizing redraws at the same pixel size onto a 32 bpp bitmap tagged 96
                    // DPI, then writes it as JPEG regardless of the file name.
                    if (minimizeOriginalImage)
                    {
                        using (System.Drawing.Bitmap bmpSrc = new Bitmap(bmp.Width, bmp.Height))
                        {
                            bmpSrc.SetResolution(screen_DPI, screen_DPI);

                            using (Graphics g = Graphics.FromImage(bmpSrc))
                            {
                                g.CompositingQuality = CompositingQuality.HighQuality;
                                g.SmoothingMode = SmoothingMode.HighQuality;
                                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                                g.DrawImage(bmp, 0, 0, bmp.Width, bmp.Height);
                            }

                            ImageCodecInfo myImageCodecInfo = GetEncoderInfo("image/jpeg");
                            // Quality runs 90, 80, down to 10, overwriting the file each time, and
                            // stops at the first size under 61440 bytes. After the save at 10 it
                            // drops to 0 and stops, so at most nine saves happen.
                            long qualityPercent = 90;
                            try
                            {
                                do
                                {
                                    System.Drawing.Imaging.Encoder myEncoder =
                                        System.Drawing.Imaging.Encoder.Quality;

                                    EncoderParameters myEncoderParameters = new EncoderParameters(1);

                                    EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, qualityPercent);
                                    myEncoderParameters.Param[0] = myEncoderParameter;
                                    bmpSrc.Save(iSet.OriginalImage, myImageCodecInfo, myEncoderParameters);

                                    FileInfo fInfo = new FileInfo(iSet.OriginalImage);

                                    if (fInfo.Length < 61440)
                                    {
                                        break;
                                    }

                                    qualityPercent = qualityPercent - 10;
                                    if (qualityPercent < 10)
                                        break;
                                } while (true);
                            }
                            catch (Exception e)
                            {
                                // A failure is ignored if any file already exists at the path,
                                // such as one from an earlier pass; otherwise it is rethrown with
                                // only its message.
                                if (!File.Exists(iSet.OriginalImage))
                                    throw new System.ApplicationException(e.Message);
                            }
                        }
                    }
                    else
                        SaveImage(bmp, iSet.OriginalImage, srcPixelFormat, false);
                }
            }


            // The original must be written before this point, because the screen and OCR fallbacks
            // copy that file when resampling or saving throws.
            if (saveScreenImage)
            {
                try
                {
                    using (Bitmap scrBitmap = ihelp.NormalizeResolution(img, ResolutionType.rtScreen, srcPixelFormat, true))
                    {
                        SaveImage(scrBitmap, iSet.ScreenImage, srcPixelFormat, false);
                    }
                }
                catch
                {
                    File.Copy(iSet.OriginalImage, iSet.ScreenImage);
                }

            }

            try
            {
                using (Bitmap ocrBitmap = ihelp.NormalizeResolution(img, ResolutionType.rtOCR, srcPixelFormat, false))
                {
                    SaveImage(ocrBitmap, iSet.OcrImage, srcPixelFormat, true);
                }

            }
            catch
            {
                System.IO.File.Copy(iSet.OriginalImage, iSet.OcrImage);
            }
        }


        /// <summary>
        /// Writes a TIFF whose only encoder parameter is the compression scheme ev.
        /// </summary>
        private void SaveSingleTiffPage(Bitmap bmp, String destPath, EncoderValue ev)
        {
            ImageCodecInfo myImageCodecInfo = GetEncoderInfo("image/tiff");
            System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Compression;


            EncoderParameters myEncoderParameters = new EncoderParameters(1);

            EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, (long)ev);

            myEncoderParameters.Param[0] = myEncoderParameter;
            bmp.Save(destPath, myImageCodecInfo, myEncoderParameters);
        }


        /// <summary>
        /// Stream counterpart of the path overload, with the same single compression parameter.
        /// </summary>
        private void SaveSingleTiffPage(Bitmap bmp, Stream strm, EncoderValue ev)
        {
            ImageCodecInfo myImageCodecInfo = GetEncoderInfo("image/tiff");
            System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Compression;

            EncoderParameters myEncoderParameters = new EncoderParameters(1);

            EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, (long)ev);

            myEncoderParameters.Param[0] = myEncoderParameter;
            bmp.Save(strm, myImageCodecInfo, myEncoderParameters);
        }

        /// <summary>
        /// Matches SaveImage: indexed formats are always written as TIFF; any other format keeps
        /// the path's own extension, lowercased, so "Scan.JPG" gives ".jpg".
        /// </summary>
        public String ExtensionFromPixelFormat(string filePath, PixelFormat pformat)
        {
            switch (pformat)
            {
                case PixelFormat.Format1bppIndexed:
                case PixelFormat.Format4bppIndexed:
                case PixelFormat.Format8bppIndexed:
                    return ".tif";
            }

            return Path.GetExtension(filePath).ToLower();
        }

        /// <summary>
        /// Draws a one-pixel outline of rect on the loaded image and saves it to the destination
        /// path; the source file is left unchanged.
        /// </summary>
        public void DrawRectangle(String srcImagePath, String destImagePath, Rectangle rect, Color rectColor)
        {
            using (Image img = Image.FromFile(srcImagePath))
            {
                using (Graphics g = Graphics.FromImage(img))
                {
                    using (Pen p = new Pen(rectColor))
                        g.DrawRectangle(p, rect);
                }
                img.Save(destImagePath);
            }
        }

        /// <summary>
        /// Draws two 8-point black text lines, each centred, near the bottom of img in place;
        /// indexed images return untouched because Graphics cannot draw on them.
        /// </summary>
        public void SetWaterMark(Bitmap img, String sLine1, String sLine2)
        {
            if (img.PixelFormat == PixelFormat.Format1bppIndexed || img.PixelFormat == PixelFormat.Format4bppIndexed || img.PixelFormat == PixelFormat.Format8bppIndexed)
                return;

            using (Graphics g = Graphics.FromImage(img))
            {
                Font f = new Font(FontFamily.GenericSansSerif, 8);
                Brush fBrush = new SolidBrush(Color.Black);
                try
                {
                    SizeF tsize = g.MeasureString(sLine1, f);
                    SizeF tsize2 = g.MeasureString(sLine2, f);
                    // The first point belongs to sLine2, the bottom line, 5 px above the lower
                    // edge; for example, a 2550 px page and 200 px of text start it at x 1175.
                    int startx = (int)(img.Width - tsize2.Width) / 2;
                    int starty = (int)(img.Height - tsize2.Height - 5);
                    Point firstLinePoint = new Point(startx, starty);
                    // sLine1 goes above sLine2, separated by a 2 px gap.
                    startx = (int)(img.Width - tsize.Width) / 2;
                    starty = (int)(starty - tsize.Height - 2);
                    Point secondLinePoint = new Point(startx, starty);
                    g.DrawString(sLine1, f, fBrush, secondLinePoint);
                    g.DrawString(sLine2, f, fBrush, firstLinePoint);
                }
                finally
                {
                    fBrush.Dispose();
                    f.Dispose();
                }
            }
        }

    }
}
