/*
 * Builds a printable PDF of an electronic invoice from an XML file that was already extracted to
 * disk, and also keeps a small XML log of status checks. GeneraRepresentacionImpresa loads the
 * extracted XML into a DataSet and copies values out of fixed table indexes and column names into
 * locals. It uses the folio, RFCs, total and the tail of the seal to build the QR payload, then
 * renders a series of iTextSharp tables into one Document. Two writers feed that Document: one
 * writes a .pdf file beside the source, and one fills a MemoryStream that goes back to the caller.
 * XMLValidacionesCFDIanteSAT keeps a separate log file: CrearXMLValidacionesCFDI must create it
 * before AgregarEstatusCFDI can load and append to it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Data;
using iTextSharp;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Xml.Serialization;
using iTextSharp.text.pdf.qrcode;



namespace sat_ws
{
    /// <summary>
    /// Static helper with no instance state; every call rereads the source XML and rebuilds both
    /// outputs from scratch.
    /// </summary>
    class GeneraPDF
    {

        /// <summary>
        /// Loaded once, when the class is first used, from Logotipo.png in the startup folder; if
        /// the image cannot be read, the type initializer fails and every member of GeneraPDF
        /// becomes unusable. Each render rescales this one shared instance to the same bounds.
        /// </summary>
        public static iTextSharp.text.Image Logo = iTextSharp.text.Image.GetInstance(Application.StartupPath + "\\Logotipo.png");

        private static System.Globalization.CultureInfo _ci;
        private static System.Globalization.CultureInfo _ci2;

        public static bool _esvistaPrevia = false;


        /// <summary>
        /// RutaXML is the base file name, not a full path: the method adds the folder and the
        /// ".procesado" suffix itself. It returns the MemoryStream copy of the PDF and also writes
        /// a .pdf file as a side effect.
        /// </summary>
        public static MemoryStream GeneraRepresentacionImpresa(string RutaXML)
        {

            DataSet _xml = new DataSet();

            // For example, RutaXML "abc.xml" reads "abc.xml.procesado" from the extracted-XML
            // folder. ReadXml infers one DataTable per repeated or attributed element, and the
            // index-based lookups below rely on that inferred order.
            _xml.ReadXml(Application.StartupPath + @"\ContenedorInternoCFDI\Archivos - Descomprimidos XML\" + RutaXML + ".procesado");
           
            // Helvetica base fonts are used by name, so no font file is needed; the white variant
            // is only for the dark header row of the concepts table.
            Font _F_P12Bold = FontFactory.GetFont("Helvetica-Bold", 12);
            Font _F_P12BoldBlanco = FontFactory.GetFont("Helvetica-Bold", 12, BaseColor.White);

            Font _F_P10Regular = FontFactory.GetFont("Helvetica", 10);
            Font _F_P10Bold = FontFactory.GetFont("Helvetica-Bold", 10);

            //------------------------
            //--- VALORES

            string _RFCEmisor = "";
            // Every value starts as an empty string, so a missing table row or optional attribute
            // renders as a blank cell rather than a null.
            string _RFCReceptor = "";
            string _NombreEmisor = "";
            string _NombreReceptor = "";
            string _TipoFactura = "";
            string _ImporteTotal = "";
            string _ImporteSubtotal = "";
            string _FechaExp = "";
            string _LugarExp = "";
            string _Serie = "";
            string _Version = "";
            string _RegimenFiscal = "";
            string _MetodoPago = "";
            string _FormaPago = "";
            string _TotalImpuestosTrasladados = "";
            string _TotalImpuestosRetenidos = "";
            string _NoCertificadoSAT = "";
            string _FechaCert = "";
            string _SelloCFDi = "";
            string _SelloSAT = "";
            string _RFCPAC = "";
            string _FolioFiscal = "";
            string _Moneda = "";
            string _CadenaQR = "";
            
            // Tables[0] is expected to hold the root invoice attributes. If it had several rows,
            // the last row's values would win, because each pass overwrites the locals.
            foreach (DataRow rr_eftc in _xml.Tables[0].Rows)
            {

                _TipoFactura = rr_eftc["TipoDeComprobante"].ToString();
                _ImporteTotal = rr_eftc["Total"].ToString();
                _ImporteSubtotal = rr_eftc["SubTotal"].ToString();
                _FechaExp = rr_eftc["Fecha"].ToString();
                _Version = rr_eftc["Version"].ToString();

                // DataRow's string indexer throws when the column does not exist, so each optional
                // attribute is read inside its own try and keeps its empty default when the XML
                // lacks it. Required ones such as Total are read without protection and abort the
                // method if absent.
                try
                {
                    _Serie = rr_eftc["Serie"].ToString();
                }
                catch (Exception ex)
                {

                }
                try
                {
                    _LugarExp = rr_eftc["LugarExpedicion"].ToString();
                }
                catch (Exception ex)
                {

                }
                //Metodo de Pago
                try
                {
                    _MetodoPago = rr_eftc["MetodoPago"].ToString();
                }
                catch (Exception ex)
                {
                }
                //Forma Pago
                try
                {
                    _FormaPago = rr_eftc["FormaPago"].ToString();
                }
                catch (Exception ex)
                {
                }
                //Moneda
                try
                {
                    _Moneda = rr_eftc["Moneda"].ToString();
                }
                catch (Exception ex)
                {
                }
               
                
            }
            // Index 1 is taken as the issuer table because it carries Nombre, Rfc and the optional
            // RegimenFiscal columns read here.
            foreach (DataRow rr_eftc in _xml.Tables[1].Rows)
            {

                _NombreEmisor = rr_eftc["Nombre"].ToString();
                _RFCEmisor = rr_eftc["Rfc"].ToString();

                try
                {
                    _RegimenFiscal = rr_eftc["RegimenFiscal"].ToString();
                }
                catch(Exception ex)
                {

                }
               
                

            }
            // Index 2 is read the same way for the receiver's Nombre and Rfc.
            foreach (DataRow rr_eftc in _xml.Tables[2].Rows)
            {
                _NombreReceptor = rr_eftc["Nombre"].ToString();
                _RFCReceptor = rr_eftc["Rfc"].ToString();
                try
                {
                    string _UsoCFDI = rr_eftc["UsoCFDI"].ToString();
                }
                catch (Exception ex)
                {
                }
                

            }
            // Index 5 is expected to hold the tax summary; both totals are optional, so an invoice
            // with only transferred or only withheld taxes leaves the other blank.
            foreach (DataRow rr_eftc in _xml.Tables[5].Rows)
            {
                try
                {
                    _TotalImpuestosTrasladados = rr_eftc["TotalImpuestosTrasladados"].ToString();
                }
                catch(Exception ex)
                {

                }
                
                try
                {
                    _TotalImpuestosRetenidos = rr_eftc["TotalImpuestosRetenidos"].ToString();
                }
                catch (Exception ex)
                {
                }
                

            }
            // The stamp table is looked up by name instead of index, so its position in the
            // inferred schema does not matter. UUID, FechaTimbrado, RfcProvCertif, SelloSAT,
            // SelloCFD and NoCertificadoSAT are all read without a try, so a stamp row lacking any
            // of them throws.
            foreach (DataRow rr_eftc in _xml.Tables["TimbreFiscalDigital"].Rows)
            {


                _FolioFiscal = rr_eftc["UUID"].ToString();
                _FechaCert = rr_eftc["FechaTimbrado"].ToString();
                _RFCPAC = rr_eftc["RfcProvCertif"].ToString();
                _SelloSAT = rr_eftc["SelloSAT"].ToString();
                _SelloCFDi = rr_eftc["SelloCFD"].ToString();
                _NoCertificadoSAT = rr_eftc["NoCertificadoSAT"].ToString();

            }
            //------------------------
            //--- QR

            //Creamos la Cadena para el Código QR
            _CadenaQR = "https://verificacfdi.facturaelectronica.sat.gob.mx/default.aspx?id=" + _FolioFiscal +
                "&re=" + _RFCEmisor + "&rr=" + _RFCReceptor + "&tt=" + _ImporteTotal +
                "&fe=" + _SelloCFDi.Substring(_SelloCFDi.Length - 8, 8);

                //------------------------
                //--- GENERA PDF

                  // _mspdf goes back to the caller open; the block closes only the file.
                  MemoryStream _mspdf = new MemoryStream();
                  // The output name strips ".xml" or ".XML" from RutaXML, so "abc.xml" becomes
                  // "abc.pdf" in the same folder, and FileMode.Create overwrites an earlier PDF.
                  // The using block disposes the file stream when the method returns from inside
                  // it.
                  using (FileStream _fspdf = new FileStream(Application.StartupPath + @"\ContenedorInternoCFDI\Archivos - Descomprimidos XML\" + RutaXML.Replace(".xml","").Replace(".XML","") + ".pdf", FileMode.Create))
            {
                // Letter page with 25-point left, right and top margins and a 60-point bottom
                // margin.
                Document _Doc = new Document(PageSize.Letter, 25, 25, 25, 60);

                _Doc.AddAuthor("Facturación Electrónica");
                _Doc.AddCreator("Luis Herrera Soto");
                _Doc.AddTitle("Representación Impresa CFDI");

                _Doc.AddCreationDate();

                // Two writers are attached to one Document, so every element added later goes to
                // both the file and the memory stream. Only the second writer is kept for further
                // configuration.
                PdfWriter.GetInstance(_Doc, _fspdf);
                PdfWriter _PdfWriter = PdfWriter.GetInstance(_Doc, _mspdf);

                pdfPageEventHandler _PageEvent = new pdfPageEventHandler();
                // With CloseStream false, closing the document leaves _mspdf open and readable.
                // The file writer keeps the default, so its stream is closed by the document
                // close.
                _PdfWriter.CloseStream = false;
                _PdfWriter.SetFullCompression();
                _PdfWriter.ViewerPreferences = PdfWriter.PageModeUseNone;
                // Full compression, PDF 1.7, the viewer preference and the page event apply only
                // to the memory-stream writer, so the returned bytes and the saved file can differ
                // in those settings.
                _PdfWriter.PageEvent = _PageEvent;
                _PdfWriter.SetPdfVersion(PdfWriter.PdfVersion17);

                // Open must come before any Add; adding content to an unopened Document throws.
                _Doc.Open();

                //-----------------------------------------

                PdfPTable tt_enc_gen = new PdfPTable(3);
                // Widths are relative, so the columns take 240/900, 240/900 and 420/900 of the
                // full page width set on the next line.
                float[] _wi = new float[] { 240f, 240f, 420f };
                tt_enc_gen.SetWidths(_wi);
                tt_enc_gen.WidthPercentage = 100f;
                Logo.ScaleToFit(150f, 90f);
                Logo.SetAbsolutePosition(20f, 690f);

                PdfPCell celda_logo = new PdfPCell(Logo);
                celda_logo.BorderColor = new BaseColor(255, 255, 255);
                // The logo fills column 0 for six rows, and the six label/value pairs added next
                // fill columns 1 and 2, one pair per row. The three blank cells then make a
                // seventh, full-width spacer row, so the row count must stay at six pairs if
                // fields are added or removed.
                celda_logo.Rowspan = 6;
                tt_enc_gen.CompleteRow();
                tt_enc_gen.AddCell(celda_logo);

                //-----------------------------------------
                //---Fila 1 Datos Factura
                tt_enc_gen.DefaultCell.Border = PdfPCell.NO_BORDER;

                tt_enc_gen.AddCell(new Phrase(new Chunk("Folio Fiscal: ", _F_P12Bold)));
                tt_enc_gen.AddCell(new Phrase(_FolioFiscal));

                tt_enc_gen.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;

                tt_enc_gen.AddCell(new Phrase(new Chunk("Serie: ", _F_P12Bold)));
                tt_enc_gen.AddCell(new Phrase(_Serie));

                tt_enc_gen.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;

                tt_enc_gen.AddCell(new Phrase(new Chunk("Lugar Expedicion: ", _F_P12Bold)));
                tt_enc_gen.AddCell(new Phrase(_LugarExp));


                tt_enc_gen.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;

                tt_enc_gen.AddCell(new Phrase(new Chunk("Fecha Expedicion: ", _F_P12Bold)));
                tt_enc_gen.AddCell(new Phrase(_FechaExp));

                tt_enc_gen.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;

                tt_enc_gen.AddCell(new Phrase(new Chunk("Efecto del Comprobante: ", _F_P12Bold)));
                tt_enc_gen.AddCell(new Phrase(_TipoFactura));

                tt_enc_gen.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;

                tt_enc_gen.AddCell(new Phrase(new Chunk("Regimen Fiscal: ", _F_P12Bold)));
                tt_enc_gen.AddCell(new Phrase(_RegimenFiscal));

                tt_enc_gen.AddCell(new Phrase(" "));
                tt_enc_gen.AddCell(new Phrase(" "));
                tt_enc_gen.AddCell(new Phrase(" "));

                _Doc.Add(tt_enc_gen);

                // Two empty lines separate the header block from the issuer/receiver table.
                _Doc.Add(Chunk.Newline);
                _Doc.Add(Chunk.Newline);

                //-----------------------
                //--- Tabla con los datos del Receptor y Emisor de la Factura

                PdfPTable tt_encreteman = new PdfPTable(4);

                // Four columns hold two label/value pairs per row: RFCs on the first row, names on
                // the second.
                float[] sizes_encreteman = new float[] { 160f, 240f, 160f, 240f };
                tt_encreteman.SetWidths(sizes_encreteman);
                tt_encreteman.WidthPercentage = 100f;


                tt_encreteman.DefaultCell.Border = PdfPCell.NO_BORDER;

                tt_encreteman.AddCell(new Phrase(new Chunk("RFC Emisor: ", _F_P12Bold)));
                tt_encreteman.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                tt_encreteman.AddCell(new Phrase(_RFCEmisor));

                tt_encreteman.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                tt_encreteman.AddCell(new Phrase(new Chunk("RFC Receptor: ", _F_P12Bold)));

                tt_encreteman.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                tt_encreteman.AddCell(new Phrase(_RFCReceptor));

                tt_encreteman.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                tt_encreteman.AddCell(new Phrase(new Chunk("Nombre Emisor: ", _F_P12Bold)));
                tt_encreteman.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                tt_encreteman.AddCell(new Phrase(_NombreEmisor));

                tt_encreteman.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                tt_encreteman.AddCell(new Phrase(new Chunk("Nombre Receptor: ", _F_P12Bold)));
                tt_encreteman.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                tt_encreteman.AddCell(new Phrase(_NombreReceptor));

                tt_encreteman.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                // Four blank cells complete a spacer row; a PdfPTable drops a trailing row that is
                // only partly filled.
                tt_encreteman.AddCell(new Phrase(" "));
                tt_encreteman.AddCell(new Phrase(" "));
                tt_encreteman.AddCell(new Phrase(" "));
                tt_encreteman.AddCell(new Phrase(" "));

                _Doc.Add(tt_encreteman);

                //-----------------------
                //--- Tabla de Conceptos de la Factura
                PdfPTable tt_conceptos = new PdfPTable(6);

                // The description column is three times as wide as each of the five numeric
                // columns (300 against 100).
                float[] sizes_tt_conceptos = new float[] { 300f, 100f, 100f, 100f, 100f, 100f };
                tt_conceptos.SetWidths(sizes_tt_conceptos);
                tt_conceptos.WidthPercentage = 100f;
                tt_conceptos.DefaultCell.Border = PdfPCell.NO_BORDER;
                // The header row uses a dark background with white bold text; the background is
                // reset to white right after the six header cells.
                tt_conceptos.DefaultCell.BackgroundColor = new BaseColor(102, 0, 102);

                tt_conceptos.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                tt_conceptos.AddCell(new Phrase(new Chunk("DESCRIPCION: ", _F_P12BoldBlanco)));
                tt_conceptos.DefaultCell.HorizontalAlignment = Element.ALIGN_CENTER;
                tt_conceptos.AddCell(new Phrase(new Chunk("IMPORTE", _F_P12BoldBlanco)));
                tt_conceptos.DefaultCell.HorizontalAlignment = Element.ALIGN_CENTER;
                tt_conceptos.AddCell(new Phrase(new Chunk("VALOR UNITARIO", _F_P12BoldBlanco)));
                tt_conceptos.DefaultCell.HorizontalAlignment = Element.ALIGN_CENTER;
                tt_conceptos.AddCell(new Phrase(new Chunk("CLAVE", _F_P12BoldBlanco)));
                tt_conceptos.DefaultCell.HorizontalAlignment = Element.ALIGN_CENTER;
                tt_conceptos.AddCell(new Phrase(new Chunk("CANTIDAD", _F_P12BoldBlanco)));
                tt_conceptos.DefaultCell.HorizontalAlignment = Element.ALIGN_CENTER;
                tt_conceptos.AddCell(new Phrase(new Chunk("CLAVE PROD", _F_P12BoldBlanco)));

                // Six blank white cells form a spacer row between the header and the first concept
                // line.
                tt_conceptos.DefaultCell.BackgroundColor = new BaseColor(255, 255, 255);
                tt_conceptos.AddCell(new Phrase(" "));
                tt_conceptos.AddCell(new Phrase(" "));
                tt_conceptos.AddCell(new Phrase(" "));
                tt_conceptos.AddCell(new Phrase(" "));
                tt_conceptos.AddCell(new Phrase(" "));
                tt_conceptos.AddCell(new Phrase(" "));

                // _Indice counts concept rows from 0, so rows 0, 2, 4 get the light grey
                // background and rows 1, 3, 5 get white.
                int _Indice = 0;
                // Index 4 is expected to hold one row per concept line, and the six values are
                // added in the same order as the header labels above.
                foreach (DataRow rr_eftc in _xml.Tables[4].Rows)
                {
                    if (IsOdd(_Indice))
                    {
                        tt_conceptos.DefaultCell.BackgroundColor = new BaseColor(255, 255, 255);
                    }
                    else
                    {
                        tt_conceptos.DefaultCell.BackgroundColor = new BaseColor(240, 240, 240);
                    }
                    tt_conceptos.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                    // The description is left-aligned; the alignment then switches to right, and
                    // the remaining columns of the row inherit it.
                    tt_conceptos.AddCell(new Phrase(new Chunk(rr_eftc["Descripcion"].ToString(), _F_P10Regular)));

                    tt_conceptos.DefaultCell.HorizontalAlignment = Element.ALIGN_RIGHT;
                    tt_conceptos.AddCell(new Phrase(new Chunk(rr_eftc["Importe"].ToString(), _F_P10Regular)));
                    tt_conceptos.AddCell(new Phrase(new Chunk(rr_eftc["ValorUnitario"].ToString(), _F_P10Regular)));
                    tt_conceptos.AddCell(new Phrase(new Chunk(rr_eftc["Claveunidad"].ToString(), _F_P10Regular)));
                    tt_conceptos.AddCell(new Phrase(new Chunk(rr_eftc["Cantidad"].ToString(), _F_P10Regular)));
                    try
                    {
                        tt_conceptos.AddCell(new Phrase(new Chunk(rr_eftc["ClaveProdServ"].ToString(), _F_P10Regular)));
                    }
                    catch (Exception ex)
                    {
                    }

                    _Indice = _Indice + 1;

                }
                _Doc.Add(tt_conceptos);

                //-----------------------
                //--- Tabla Impuestos y Totales
                //-----------
                PdfPTable tt_impu_total = new PdfPTable(4);

                // Relative widths 160/360/200/100 give columns for a payment label, its value, an
                // amount label and a right-aligned amount.
                float[] sizes_impu_total = new float[] { 160f, 360f, 200f, 100f };
                tt_impu_total.SetWidths(sizes_impu_total);
                tt_impu_total.WidthPercentage = 100f;


                tt_impu_total.DefaultCell.Border = PdfPCell.NO_BORDER;
                // Leading blank row separating this block from the concepts table.
                tt_impu_total.AddCell(new Phrase(" "));
                tt_impu_total.AddCell(new Phrase(" "));
                tt_impu_total.AddCell(new Phrase(" "));
                tt_impu_total.AddCell(new Phrase(" "));


                //-----
                //FILA 1 
                //
                tt_impu_total.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                // Each row pairs payment data on the left with an amount on the right. The
                // alignment is set back to left at the start of each row because the amount cell
                // left it right-aligned.
                tt_impu_total.AddCell(new Phrase(new Chunk("Moneda: ", _F_P10Bold)));
                tt_impu_total.AddCell(new Phrase(new Chunk(_Moneda, _F_P10Regular)));
                tt_impu_total.AddCell(new Phrase(new Chunk("Subtotal: ", _F_P10Bold)));

                tt_impu_total.DefaultCell.HorizontalAlignment = Element.ALIGN_RIGHT;
                tt_impu_total.AddCell(new Phrase(new Chunk(_ImporteSubtotal, _F_P10Regular)));

                //----
                //FILA 2
                //
                tt_impu_total.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                tt_impu_total.AddCell(new Phrase(new Chunk("Forma de Pago: ", _F_P10Bold)));
                tt_impu_total.AddCell(new Phrase(new Chunk(_FormaPago, _F_P10Regular)));

                tt_impu_total.AddCell(new Phrase(new Chunk("Impuestos Trasladados: ", _F_P10Bold)));
                tt_impu_total.DefaultCell.HorizontalAlignment = Element.ALIGN_RIGHT;
                tt_impu_total.AddCell(new Phrase(new Chunk(_TotalImpuestosTrasladados, _F_P10Regular)));


                //----
                //FILA 3
                //
                tt_impu_total.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                tt_impu_total.AddCell(new Phrase(new Chunk("Método de Pago: ", _F_P10Bold)));
                tt_impu_total.AddCell(new Phrase(new Chunk(_MetodoPago, _F_P10Regular)));

                tt_impu_total.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                tt_impu_total.AddCell(new Phrase(new Chunk("Impuestos Retenidos: ", _F_P10Bold)));
                tt_impu_total.DefaultCell.HorizontalAlignment = Element.ALIGN_RIGHT;
                tt_impu_total.AddCell(new Phrase(new Chunk(_TotalImpuestosRetenidos, _F_P10Regular)));

                //----
                //FILA 4
                //
                tt_impu_total.AddCell(new Phrase(" "));
                // The Total row leaves the first two columns blank so the label and amount line up
                // under the other amounts.
                tt_impu_total.AddCell(new Phrase(" "));

                tt_impu_total.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                tt_impu_total.AddCell(new Phrase(new Chunk("Total: ", _F_P10Bold)));

                tt_impu_total.DefaultCell.HorizontalAlignment = Element.ALIGN_RIGHT;
                tt_impu_total.AddCell(new Phrase(new Chunk(_ImporteTotal, _F_P10Regular)));


                //----
                //FILA 5
                //
                tt_impu_total.AddCell(new Phrase(" "));
                // Trailing blank row before the seal block.
                tt_impu_total.AddCell(new Phrase(" "));
                tt_impu_total.AddCell(new Phrase(" "));
                tt_impu_total.AddCell(new Phrase(" "));

                _Doc.Add(tt_impu_total);

                //-----------------------
                //--- Tabla con los datos del Sello Digital
                PdfPTable tt_sellodigital = new PdfPTable(1);

                // A single full-width column lets the long seal strings wrap across the whole
                // page.
                tt_sellodigital.WidthPercentage = 100f;
                tt_sellodigital.DefaultCell.Border = PdfPCell.NO_BORDER;

                tt_sellodigital.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                tt_sellodigital.AddCell(new Phrase(new Chunk("Sello Digital CFDI: ", _F_P10Bold)));
                tt_sellodigital.AddCell(new Phrase(new Chunk(_SelloCFDi, _F_P10Regular)));

                tt_sellodigital.AddCell(new Phrase(new Chunk("Sello Digital SAT: ", _F_P10Bold)));
                tt_sellodigital.AddCell(new Phrase(new Chunk(_SelloSAT, _F_P10Regular)));

                tt_sellodigital.AddCell(new Phrase(" "));

                _Doc.Add(tt_sellodigital);

                //-----------------------
                //--- Tabla con el QR y los datos de certificación
                PdfPTable tt_dsdcondatoscert = new PdfPTable(3);

                float[] sizes_dsdcondatoscert = new float[] { 120f, 140f, 200f };
                tt_dsdcondatoscert.SetWidths(sizes_dsdcondatoscert);
                tt_dsdcondatoscert.WidthPercentage = 100f;
                tt_dsdcondatoscert.DefaultCell.Border = PdfPCell.NO_BORDER;

                //Creamos el QR
                iTextSharp.text.Image _codigoQR = new BarcodeQRCode(_CadenaQR, 30, 30, null).GetImage();
                // The QR image is generated with small size hints and then scaled to fit a 120 by
                // 120 point box inside its cell.
                _codigoQR.ScaleToFit(120f, 120f);

                //FILA 1-
                //
                PdfPCell _celda_qr = new PdfPCell(_codigoQR);
                _celda_qr.BorderColor = new BaseColor(255, 255, 255);
                // The QR spans three rows in column 0, and the three label/value pairs for PAC
                // RFC, certification date and SAT certificate number fill columns 1 and 2.
                _celda_qr.Rowspan = 3;
                tt_dsdcondatoscert.CompleteRow();
                tt_dsdcondatoscert.AddCell(_celda_qr);


                tt_dsdcondatoscert.DefaultCell.HorizontalAlignment = Element.ALIGN_LEFT;
                tt_dsdcondatoscert.AddCell(new Phrase(new Chunk("RFC PAC: ", _F_P10Bold)));
                tt_dsdcondatoscert.AddCell(new Phrase(new Chunk(_RFCPAC, _F_P10Regular)));


                tt_dsdcondatoscert.AddCell(new Phrase(new Chunk("Fecha Certificación: ", _F_P10Bold)));
                tt_dsdcondatoscert.AddCell(new Phrase(new Chunk(_FechaCert, _F_P10Regular)));

                tt_dsdcondatoscert.AddCell(new Phrase(new Chunk("Número serie certificado SAT: ", _F_P10Bold)));
                tt_dsdcondatoscert.AddCell(new Phrase(new Chunk(_NoCertificadoSAT, _F_P10Regular)));


                _Doc.Add(tt_dsdcondatoscert);

                //-----------------------
                //--- Mensaje de Representación Impresa
                PdfPTable tt_repimp = new PdfPTable(1);

                tt_repimp.WidthPercentage = 100f;
                tt_repimp.DefaultCell.Border = PdfPCell.NO_BORDER;

                //-----
                //FILA 1 
                tt_repimp.DefaultCell.HorizontalAlignment = Element.ALIGN_CENTER;
                // Fixed notice, centred across the full width, closing the page content.
                tt_repimp.AddCell(new Phrase(new Chunk("Este documento es una representación impresa de un CFDI", _F_P10Bold)));

                _Doc.Add(tt_repimp);

                // Closing the Document flushes both writers and closes the file stream, while
                // _mspdf stays open.
                _Doc.Close();
                _PdfWriter.Close();
                // The stream's position is left at its end after writing, so a caller has to
                // rewind before reading. The return happens inside the using block, so the file
                // stream is disposed after the returned value is taken.
                return _mspdf;
            }

        }

        public static bool IsOdd(int value)
        {
            // Uses the remainder, so negative values also work: -3 % 2 is -1, which is not 0, so
            // the result is true.
            return value % 2 != 0;
        }

        }







    #region Clases


    /// <summary>
    /// Cell event that draws a rounded outline with a 2-point corner radius on the background
    /// canvas of the cell's bounds, stroked in white.
    /// </summary>
    public class RoundRectangle : IPdfPCellEvent
    {
        public void CellLayout(PdfPCell cell, iTextSharp.text.Rectangle rect, PdfContentByte[] canvas)
        {
            // The background canvas is drawn beneath the cell text, so the outline never covers
            // the cell content.
            PdfContentByte cb = canvas[PdfPTable.BACKGROUNDCANVAS];
            cb.RoundRectangle(
                rect.Left + 0f,
                rect.Bottom + 0f,
                rect.Width - 0f,
                rect.Height - 0f, 2f);
            cb.SetColorStroke(BaseColor.White);
            cb.SetColorFill(iTextSharp.text.BaseColor.Blue);
            cb.Stroke();
        }
    }

    /// <summary>
    /// An interface used to perform a split. When the chunk is
    /// added to a PdfPCell, and the content no longer fits in the cell,
    /// this interface is used to split the chunk on a given position.
    /// </summary>
    public class DefaultSplitCharacter : ISplitCharacter
    {
        /**
        * The default class that is used to split chunks into words.
        */
        public static readonly ISplitCharacter DEFAULT = new DefaultSplitCharacter();

        /**
         * An interface method that allows you to split words where
         * you want.
         * @see com.itextpdf.text.pdf.SplitCharacter#isSplitCharacter(int, int, int, char[], PdfChunk[])
         */
        public bool IsSplitCharacter(int start, int current, int end, char[] cc, PdfChunk[] ck)
        {
            // A position breaks a line when its character is a control character or space
            // (anything at or below ' ') or U+2010.
            char c = GetCurrentCharacter(current, cc, ck);
            if (c <= ' ' || c == '\u2010') return true;
            // Every other character below 0x2002 is not a break point, which keeps ordinary words
            // together.
            if (c < 0x2002)
                return false;
            // At 0x2002 and above, only these fixed code-point ranges allow a break between any
            // two characters; everything outside them stays joined.
            return ((c >= 0x2002 && c <= 0x200b)
                    || (c >= 0x2e80 && c < 0xd7a0)
                    || (c >= 0xf900 && c < 0xfb00)
                    || (c >= 0xfe30 && c < 0xfe50)
                    || (c >= 0xff61 && c < 0xffa0));
        }

        protected char GetCurrentCharacter(int current, char[] cc, PdfChunk[] ck)
        {
            // Without chunk data, the raw character at the current position is used.
            if (ck == null) return cc[current];
            // The chunk index is clamped to the last chunk, so with 3 chunks and current 10 the
            // character is mapped through ck[2]; the chunk converts the stored value to its
            // Unicode equivalent.
            return (char)ck[Math.Min(current, ck.Length - 1)].GetUnicodeEquivalent(cc[current]);
        }
        }

    #endregion


    /// <summary>
    /// Keeps one XML file in the startup folder that records status results per folio, each as a
    /// timestamped entry.
    /// </summary>
    class XMLValidacionesCFDIanteSAT
    {

        /// <summary>
        /// Idempotent: it only writes a file with an empty ValidacionesCFDIanteSAT root when none
        /// exists, and leaves existing entries untouched.
        /// </summary>
        public static void CrearXMLValidacionesCFDI()
        {
            string _PathXMLValMasvCFDI = Application.StartupPath + @"\XMLValidacionesMasivasEstatusCFDI.xml";
            if (!File.Exists(_PathXMLValMasvCFDI))
            {
                XDocument xml_valcfdimasv = new XDocument(
                     new XDeclaration("1.0", "utf-8", "yes"),
                     new XElement("ValidacionesCFDIanteSAT"));

                xml_valcfdimasv.Save(_PathXMLValMasvCFDI);
            }
        }

        /// <summary>
        /// Must run after CrearXMLValidacionesCFDI, because XDocument.Load throws when the file is
        /// missing. Each call appends a new entry without checking for the same FolioFiscal, so
        /// repeated checks build a history.
        /// </summary>
        public static void AgregarEstatusCFDI(string FolioFiscal, string EstatusSAT, string CodigoEstatus)
        {
            string _PathXMLValMasvCFDI = Application.StartupPath + @"\XMLValidacionesMasivasEstatusCFDI.xml";
            // The whole file is loaded and later rewritten on every call, so its cost grows with
            // the number of stored entries.
            XDocument xml_valcfdimasv = XDocument.Load(_PathXMLValMasvCFDI);
            // FechaSolicitud uses local time in year-month-day, 'T', 24-hour time with
            // milliseconds, and no time-zone offset.
            xml_valcfdimasv.Element("ValidacionesCFDIanteSAT")
                .Add(new XElement("ValidacionCFDI", 
                                    new XAttribute("FolioFiscal", FolioFiscal),
                                    new XAttribute("EstatusSAT", EstatusSAT),
                                    new XAttribute("CodigoEstatusSAT", CodigoEstatus),
                                    new XAttribute("FechaSolicitud", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff"))
                                    )
                    );

            // Saving overwrites the file in place with the appended entry included.
            xml_valcfdimasv.Save(_PathXMLValMasvCFDI);

        }
        

    }


}
