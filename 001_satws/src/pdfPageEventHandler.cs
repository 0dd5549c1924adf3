using iTextSharp.text;
using iTextSharp.text.pdf;

namespace sat_ws
{
    /// <summary>
    /// Page event of the in-memory writer: writes the page number centred in the bottom margin
    /// that the document keeps free, on every page.
    /// </summary>
    class pdfPageEventHandler : PdfPageEventHelper
    {
        public override void OnEndPage(PdfWriter writer, Document document)
        {
            ColumnText.ShowTextAligned(writer.DirectContent, Element.ALIGN_CENTER,
                new Phrase("Página " + writer.PageNumber, FontFactory.GetFont("Helvetica", 10)),
                (document.Left + document.Right) / 2, document.BottomMargin / 2, 0);
        }
    }
}
