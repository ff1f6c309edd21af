/*
 * Holds one image's state: a flag saying whether it came from a scanner, and three independent
 * strings for its original, screen and OCR forms. All four start as false or null, and the setters
 * store values without checking them.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace GarraLix
{
    public class ImageSet
    {
        private bool imageFromScanner = false;
        public bool ImageFromScanner {
            get { return imageFromScanner; }
            set { imageFromScanner = value; }
        }

        private string originalImage = null;
        public string OriginalImage
        {
            get { return originalImage; }
            set { originalImage = value; }
        }

        private string screenImage = null;
        public string ScreenImage
        {
            get { return screenImage; }
            set { screenImage = value; }
        }

        private string ocrImage = null;
        public string OcrImage
        {
            get { return ocrImage; }
            set { ocrImage = value; }
        }
    }
}
