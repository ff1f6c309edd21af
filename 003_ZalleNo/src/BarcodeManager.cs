/*
 * Reads barcodes with Spire.Barcode's BarcodeScanner. The caller picks a symbology from the
 * class's own enum and scans a bitmap, a file, one rectangle or a list of zones. Every public read
 * first maps the enum to Spire's BarCodeType through ConvertType, then calls BarcodeScanner.Scan
 * on the whole image, one rectangle or each zone in turn. The ReadFirstBarcode variants return the
 * first decoded string or "", while ReadBarcodes returns all strings found. The class keeps no
 * state, so its methods can be called in any order and on a shared instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Spire.Barcode;

namespace ZalleNo
{
    public class BarcodeManager
    {
        /// <summary>
        /// Maps each enum member one-to-one onto the Spire BarCodeType of the same name; only
        /// PDF417 and PDF417Macro change spelling, to Pdf417 and Pdf417Macro. Every public read
        /// calls this first, so an unmapped value stops the read before any scanning.
        /// </summary>
        private BarCodeType ConvertType(LorlevoBarcodeType barType)
        {
            switch (barType)
            {
                case LorlevoBarcodeType.Codabar: return BarCodeType.Codabar;
                case LorlevoBarcodeType.Code11: return BarCodeType.Code11;
                case LorlevoBarcodeType.Code128: return BarCodeType.Code128;
                case LorlevoBarcodeType.Code25: return BarCodeType.Code25;
                case LorlevoBarcodeType.Code39: return BarCodeType.Code39;
                case LorlevoBarcodeType.Code39Extended: return BarCodeType.Code39Extended;
                case LorlevoBarcodeType.Code93: return BarCodeType.Code93;
                case LorlevoBarcodeType.Code93Extended: return BarCodeType.Code93Extended;
                case LorlevoBarcodeType.DataMatrix: return BarCodeType.DataMatrix;
                case LorlevoBarcodeType.DeutschePostIdentcode: return BarCodeType.DeutschePostIdentcode;
                case LorlevoBarcodeType.DeutschePostLeitcode: return BarCodeType.DeutschePostLeitcode;
                case LorlevoBarcodeType.EAN128: return BarCodeType.EAN128;
                case LorlevoBarcodeType.EAN13: return BarCodeType.EAN13;
                case LorlevoBarcodeType.EAN14: return BarCodeType.EAN14;
                case LorlevoBarcodeType.EAN8: return BarCodeType.EAN8;
                case LorlevoBarcodeType.Interleaved25: return BarCodeType.Interleaved25;
                case LorlevoBarcodeType.ITF14: return BarCodeType.ITF14;
                case LorlevoBarcodeType.ITF6: return BarCodeType.ITF6;
                case LorlevoBarcodeType.MSI: return BarCodeType.MSI;
                case LorlevoBarcodeType.OPC: return BarCodeType.OPC;
                case LorlevoBarcodeType.PDF417: return BarCodeType.Pdf417;
                case LorlevoBarcodeType.PDF417Macro: return BarCodeType.Pdf417Macro;
                case LorlevoBarcodeType.Planet: return BarCodeType.Planet;
                case LorlevoBarcodeType.PostNet: return BarCodeType.PostNet;
                case LorlevoBarcodeType.PZN: return BarCodeType.PZN;
                case LorlevoBarcodeType.QRCode: return BarCodeType.QRCode;
                case LorlevoBarcodeType.RoyalMail4State: return BarCodeType.RoyalMail4State;
                case LorlevoBarcodeType.RSS14: return BarCodeType.RSS14;
                case LorlevoBarcodeType.RSS14Truncated: return BarCodeType.RSS14Truncated;
                case LorlevoBarcodeType.RSSExpanded: return BarCodeType.RSSExpanded;
                case LorlevoBarcodeType.RSSLimited: return BarCodeType.RSSLimited;
                case LorlevoBarcodeType.SCC14: return BarCodeType.SCC14;
                case LorlevoBarcodeType.SingaporePost4State: return BarCodeType.SingaporePost4State;
                case LorlevoBarcodeType.SSCC18: return BarCodeType.SSCC18;
                case LorlevoBarcodeType.SwissPostParcel: return BarCodeType.SwissPostParcel;
                case LorlevoBarcodeType.UPCA: return BarCodeType.UPCA;
                case LorlevoBarcodeType.UPCE: return BarCodeType.UPCE;
                case LorlevoBarcodeType.USPS: return BarCodeType.USPS;
                // Reached only by values outside the named members, such as an integer cast to the
                // enum, e.g. (LorlevoBarcodeType)99.
                default: throw (new ApplicationException("Unknown LorlevoBarcodeType"));
            }
        }

        /// <summary>
        /// Each member needs a matching case in ConvertType; a member added here without one falls
        /// to the default case there and throws ApplicationException.
        /// </summary>
        public enum LorlevoBarcodeType
        {
            Codabar,
	        Code11,
	        Code128,
	        Code25,
	        Code39,
            Code39Extended,
            Code93,
            Code93Extended,
            DataMatrix, DeutschePostIdentcode, DeutschePostLeitcode, EAN128, EAN13, EAN14, EAN8, Interleaved25, ITF14, ITF6, MSI, OPC, PDF417, PDF417Macro, Planet, PostNet, PZN, QRCode, RoyalMail4State, RSS14, RSS14Truncated, RSSExpanded, RSSLimited, SCC14, SingaporePost4State, SSCC18, SwissPostParcel, UPCA, UPCE, USPS
        }
        

        /// <summary>
        /// Scans the whole bitmap when zones is null or empty, otherwise each zone in list order,
        /// stopping at the first zone that yields anything. The outer catch also swallows the
        /// unknown-type exception from ConvertType, so a failure and "nothing found" both return
        /// "".
        /// </summary>
        public string ReadFirstBarcode(Bitmap bmp, List<Rectangle> zones, LorlevoBarcodeType barType)
        {
            try
            {
                BarCodeType bcsType;
                bcsType = ConvertType(barType);

                if (zones == null || zones.Count == 0)
                {
                    string[] res = BarcodeScanner.Scan(bmp, bcsType);
                    if (res.Length > 0)
                        return res[0];
                    return "";
                }

                // Example: with zones A, B, C, if A throws and B yields {"X","Y"}, the method
                // returns "X" and never scans C.
                for (int i = 0; i < zones.Count; i++)
                {
                    // The per-zone catch skips a zone whose scan throws, e.g. a rectangle lying
                    // outside the bitmap, so later zones are still tried.
                    try
                    {
                        string[] res = BarcodeScanner.Scan(bmp, zones[i], bcsType);
                        if (res.Length > 0)
                            return res[0];
                    }
                    catch { }
                }

            }
            catch
            {}
            return "";
        }

        /// <summary>
        /// Unlike the zone-list variant, nothing is caught here: an unknown type or a scanner error
        /// reaches the caller, and only an empty result gives "".
        /// </summary>
        public string ReadFirstBarcode(Bitmap bmp, Rectangle rect, LorlevoBarcodeType barType)
        {
            BarCodeType bcsType;
            bcsType = ConvertType(barType);
            
            string[] res = BarcodeScanner.Scan(bmp, rect, bcsType);
            if (res.Length > 0)
                return res[0];
            
            return "";
        }

        /// <summary>
        /// Null or empty zones return the scanner's whole-image array directly. Otherwise results
        /// from every zone are appended in zone order, and duplicates from overlapping zones are
        /// kept. A zone that throws is dropped, but an unknown type throws from ConvertType before
        /// any scan.
        /// </summary>
        public string[] ReadBarcodes(Bitmap bmp, List<Rectangle> zones, LorlevoBarcodeType barType)
        {
            BarCodeType bcsType;
            bcsType = ConvertType(barType);


            if (zones == null || zones.Count == 0)
            {
                return BarcodeScanner.Scan(bmp, bcsType);
            }

            List<string> lResults = new List<string>();

            for (int i = 0; i < zones.Count; i++)
            {

                try
                {
                    string[] res = BarcodeScanner.Scan(bmp, zones[i], bcsType);
                    foreach (string s in res)
                        lResults.Add(s);
                }
                catch { }
            }
            // Example: zone A gives {"1"}, zone B throws, zone C gives {"2","3"}; the result is
            // {"1","2","3"}.
            return (lResults.ToArray());
        }

        /// <summary>
        /// Loads the file into a bitmap and scans it as one full-size rectangle. The using block
        /// disposes the bitmap after the scan returns its strings, so the results stay valid.
        /// </summary>
        public string[] ReadBarcodes(String filePath, LorlevoBarcodeType barType)
        {
            using (Bitmap bmp = new Bitmap(filePath))
            {
                // Covers the whole image; a 2480×3508 bitmap gives the rectangle (0, 0, 2480,
                // 3508).
                Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
                return ReadBarcodes(bmp, rect, barType);
            }
        }

        /// <summary>
        /// Same whole-image scan for a bitmap the caller owns; it is not disposed here.
        /// </summary>
        public string[] ReadBarcodes(Bitmap bmp, LorlevoBarcodeType barType)
        {
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            return ReadBarcodes(bmp, rect, barType);
        }

        /// <summary>
        /// The whole-image overloads end here; exceptions from the type mapping or the scanner are
        /// not caught.
        /// </summary>
        public string[] ReadBarcodes(Bitmap bmp, Rectangle rect, LorlevoBarcodeType barType)
        {
            BarCodeType bcsType;
            bcsType = ConvertType(barType);
            
            return BarcodeScanner.Scan(bmp, rect, bcsType);

        }


    }
}
