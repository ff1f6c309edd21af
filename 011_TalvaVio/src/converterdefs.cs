/*
 * Shared static settings for the converter, holding the name of the configuration list and the
 * file extensions it accepts.
 */
using System;

namespace TalvaVio
{
    public static class converterdefs
    {
        public static string SYS_LIST_NAME = "Lorlevo Converter Config";
        /// <summary>
        /// Entries are lowercase extensions with no leading dot.
        /// </summary>
        public static string[] supported_formats = { "tif", "tiff", "pdf", "jpg", "jpeg", "gif", "bmp", "png", "doc", "docx", "dot", "dotx", "rtf" };
        public static byte[] eCode = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    }
}
