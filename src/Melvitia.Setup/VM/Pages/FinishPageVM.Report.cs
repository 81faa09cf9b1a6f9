using System;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Melvitia.Setup.VM.Pages
{
    partial class FinishPageVM
    {
        /// <summary>
        /// Writes the report that BuildReportText builds into Text, headed by the product name and the
        /// time it was generated, to a PDF file, and creates its folder first. In the automatic run this
        /// runs on the worker thread, so it touches no UI object.
        /// </summary>
        /// <returns>false if the report could not be written</returns>
        bool GenReport(string pdfFullPath)
        {
            // Characters of the 9 pt monospaced font that fit between the margins of an A4 page.
            const int LINE_CHARS = 94;
            const double MARGIN = 40;
            try
            {
                BuildReportText();
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(pdfFullPath)));

                string report = CdbName + Environment.NewLine + mainWindowVM.Parameters.ReportGeneratedAt
                    + Environment.NewLine + Environment.NewLine + Text;
                XFont font = new XFont("Courier New", 9);
                using (PdfDocument doc = new PdfDocument())
                {
                    PdfPage page = null;
                    XGraphics gfx = null;
                    double y = 0;
                    try
                    {
                        foreach (string line in report.Replace("\r", "").Split('\n'))
                        {
                            // Longer lines are wrapped, a new page is started when one is full.
                            string rest = line;
                            do
                            {
                                if (page == null || y > page.Height.Point - MARGIN)
                                {
                                    if (gfx != null)
                                        gfx.Dispose();
                                    page = doc.AddPage();
                                    gfx = XGraphics.FromPdfPage(page);
                                    y = MARGIN;
                                }
                                string part = rest.Substring(0, Math.Min(rest.Length, LINE_CHARS));
                                if (part.Length > 0)
                                    gfx.DrawString(part, font, XBrushes.Black, MARGIN, y, XStringFormats.TopLeft);
                                y += font.GetHeight();
                                rest = rest.Substring(part.Length);
                            } while (rest.Length > 0);
                        }
                    }
                    finally
                    {
                        if (gfx != null)
                            gfx.Dispose();
                    }
                    doc.Save(pdfFullPath);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
