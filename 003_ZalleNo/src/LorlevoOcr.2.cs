using System.Drawing.Imaging;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Tesseract;
using AForge.Imaging;
using AForge.Imaging.Filters;

namespace ZalleNo
{
    /// <summary>
    /// Output kinds for recognition: plain text, hOCR, or both.
    /// </summary>
    public enum OcrType { otText, otHOCR, otBoth };
    public enum ResolutionType { rtOCR, rtScreen, rtMinimalImageResolution }
}
