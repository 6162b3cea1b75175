// Stand-in for the Freeware Pdf2Png library, which no package registry serves. It has only the
// member that the program calls, and hands the rendering on to PDFtoImage.
using System.IO;
using PDFtoImage;

namespace Freeware
{
    public static class Pdf2Png
    {
        /// <summary>
        /// Returns the PNG bytes of one page (1-based) of the PDF, rendered at the given DPI. The
        /// whole stream is read from its start, wherever its position stands.
        /// </summary>
        public static byte[] Convert(Stream pdf, int page, int dpi, string password)
        {
            var pdfBytes = new MemoryStream();
            pdf.Position = 0;
            pdf.CopyTo(pdfBytes);
            using (var png = new MemoryStream())
            {
                Conversion.SavePng(png, pdfBytes.ToArray(), page - 1, password, new RenderOptions(Dpi: dpi));
                return png.ToArray();
            }
        }
    }
}
