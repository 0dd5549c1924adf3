/*
 * Runs the program's routines for folders, stores, status checks, PDFs and Excel export against
 * the two sample CFDIs in Datos, and checks the files they leave behind. Each test copies its
 * inputs into a folder from Comun.Temporal. The store files under Comun.Base are deleted first, so
 * each test sees only its own entries. The SAT collection makes xunit run these tests one after
 * another, since they share those store files.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.codec;
using sat_ws;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

[Collection("SAT")]
public class CFDITests
{
    private static readonly string Emitido = Comun.Base + "Datos/emitido-enero.xml", Recibido = Comun.Base + "Datos/recibido-enero.xml";

    /// <summary>
    /// Copies the given files, under their own names, into a new temporary folder.
    /// </summary>
    private static string Carpeta(params string[] cfdis)
    {
        string carpeta = Comun.Temporal();
        foreach (string cfdi in cfdis) File.Copy(cfdi, Path.Combine(carpeta, Path.GetFileName(cfdi)));
        return carpeta;
    }

    /// <summary>
    /// The entries of a store file under Comun.Base, in document order.
    /// </summary>
    private static XElement[] Almacen(string nombre)
    {
        return XDocument.Load(Comun.Base + nombre).Root.Elements().ToArray();
    }

    [Fact]
    public void DescomprimeLosPaquetesYComprimeUnaCarpeta()
    {
        string origen = Comun.Temporal(), destino = Comun.Temporal(), empaque = Comun.Temporal();
        // The ComoEmisor zip holds both CFDIs and the ComoReceptor zip only m.txt; m.txt is then
        // deleted, so destino ends up holding only what gets unpacked.
        ZipFile.CreateFromDirectory(Carpeta(Emitido, Recibido), origen + "/A-ComoEmisor-1.zip");
        File.WriteAllText(destino + "/m.txt", "Uuid");
        ZipFile.CreateFromDirectory(destino, origen + "/A-ComoReceptor-2.zip");
        File.Delete(destino + "/m.txt");

        // One pass per extension; afterwards destino must hold the three files, and both zips must
        // carry the .descomprimidoXML suffix.
        RecorreCarpetas.DescomprimeZipEncontrados(new DirectoryInfo(origen), origen, destino, ".xml");
        RecorreCarpetas.DescomprimeZipEncontrados(new DirectoryInfo(origen), origen, destino, ".txt");
        Assert.Equal(new[] { "emitido-enero.xml", "m.txt", "recibido-enero.xml" }, Directory.GetFiles(destino).Select(Path.GetFileName).OrderBy(n => n));
        Assert.Equal(2, Directory.GetFiles(origen, "*.zip.descomprimidoXML").Length);

        // Three files give three entries in CFDI.zip; a second call into the same folder, where
        // CFDI.zip now exists, must return false.
        Assert.True(Zip.comprime(destino, empaque));
        Assert.Equal(3, ZipFile.OpenRead(empaque + "/CFDI.zip").Entries.Count);
        Assert.False(Zip.comprime(destino, empaque));
    }

    [Fact]
    public void CargaLosMetadatosAlAlmacen()
    {
        File.Delete(Comun.Base + "XMLMetadatos.xml");
        string carpeta = Comun.Temporal();
        // The header line names the attributes and each data line becomes one entry, so U2's Monto
        // reads 928.00.
        File.WriteAllText(carpeta + "/P_01.txt", "Uuid~RfcEmisor~Monto\r\nU1~AAA010101AAA~1160.00\r\nU2~PPR020202PP2~928.00\r\n");

        RecorreCarpetas.CargaMetadatosAXML(new DirectoryInfo(carpeta), carpeta);
        Assert.Equal(new[] { "U1", "U2" }, Almacen("XMLMetadatos.xml").Select(m => m.Attribute("Uuid").Value));
        Assert.Equal("928.00", Almacen("XMLMetadatos.xml")[1].Attribute("Monto").Value);
        Assert.True(File.Exists(carpeta + "/P_01.txt.procesado"));
    }

    [Fact]
    public void CargaLosCFDIAlAlmacen()
    {
        File.Delete(Comun.Base + "XMLCFDI.xml");
        string carpeta = Carpeta(Recibido);

        RecorreCarpetas.CargaCFDIXMLaXML(new DirectoryInfo(carpeta), carpeta);
        XElement cfdi = Almacen("XMLCFDI.xml").Single();
        Assert.Equal(new[] { "C8D468E8-4BB3-51A7-B225-E6ED66F3ACD2", "PPR020202PP2", "928.00" }, new[] { "UUID", "RFCEmisor", "Total" }.Select(a => cfdi.Attribute(a).Value));
        Assert.True(File.Exists(carpeta + "/recibido-enero.xml.procesado"));
    }

    [Fact]
    public void ValidaElEstatusDeCadaCFDIAnteElSAT()
    {
        File.Delete(Comun.Base + "XMLValidacionesMasivasEstatusCFDI.xml");
        XMLValidacionesCFDIanteSAT.CrearXMLValidacionesCFDI();
        string carpeta = Carpeta(Emitido);
        // The altered copy keeps the received CFDI's RFCs and UUID, but its total no longer
        // matches any sample. Its query should come back No Encontrado, while the unaltered issued
        // CFDI comes back Vigente.
        XDocument alterado = XDocument.Load(Recibido);
        alterado.Root.Attribute("Total").Value = "1.00";
        alterado.Save(carpeta + "/b.xml");

        RecorreCarpetas.CargaCFDIXMLparaValidacionAnteWSSAT(new DirectoryInfo(carpeta), carpeta);
        // The caller logs Estado where AgregarEstatusCFDI takes the FolioFiscal.
        Assert.Equal(new[] { "No Encontrado", "Vigente" }, Almacen("XMLValidacionesMasivasEstatusCFDI.xml").Select(v => v.Attribute("FolioFiscal").Value).OrderBy(e => e));
    }

    [Fact]
    public void GeneraLaRepresentacionImpresaEnPDF()
    {
        // GeneraRepresentacionImpresa gets only a file name, so the test puts the CFDI in this
        // folder with the .procesado suffix and expects X.pdf to be written beside it.
        string carpeta = Directory.CreateDirectory(Comun.Base + "ContenedorInternoCFDI/Archivos - Descomprimidos XML").FullName;
        File.Copy(Emitido, carpeta + "/X.xml.procesado", true);

        Stream representacion = GeneraPDF.GeneraRepresentacionImpresa("X.xml");
        representacion.Position = 0;
        PdfReader pdf = new PdfReader(representacion);
        Assert.True(File.Exists(carpeta + "/X.pdf"));
        // Read as ISO-8859-1 so that the á of Página matches as a single byte.
        string texto = Encoding.GetEncoding("ISO-8859-1").GetString(pdf.GetPageContent(1));
        foreach (string dato in new[] { "BE5A21DC-4915-5B3C-8666-ABDB75B9713E", "AAA010101AAA", "XAXX010101000", "CONTRIBUYENTE", "PUBLICO EN GENERAL",
            "Servicio de contabilidad", "1000.00", "160.00", "1160.00", "c2VsbG8gZGVsIGVtaXNvciBlbWl0aWRvLWVuZXJv", "c2VsbG8gZGVsIFNBVCBlbWl0aWRvLWVuZXJv", "SPR190613I52", "P\u00e1gina 1" })
        {
            Assert.Contains(dato, texto);
        }
        PdfDictionary imagenes = pdf.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
        Assert.Equal(2, imagenes.Keys.Count);

        // The square image is the QR code, CCITT G4 with one bit per module (set for white); it reads as the verification address and its query.
        PrStream qr = imagenes.Keys.Select(k => (PrStream)PdfReader.GetPdfObject(imagenes.Get(k))).Single(i => i.GetAsNumber(PdfName.Width).IntValue == i.GetAsNumber(PdfName.Height).IntValue);
        int lado = qr.GetAsNumber(PdfName.Width).IntValue;
        // Decoded rows are padded to whole bytes. With a side of 25, each row takes (25+7)/8 = 4
        // bytes, 100 in all. Pixel 30 is row 1, column 5, so byte 1*4+0 = 4 with mask 0x80 >> 5 =
        // 0x04, because >> binds tighter than &.
        byte[] bits = new byte[(lado + 7) / 8 * lado], gris = new byte[lado * lado];
        new TiffFaxDecoder(1, lado, lado).DecodeT6(bits, PdfReader.GetStreamBytesRaw(qr), 0, lado, 0);
        for (int i = 0; i < gris.Length; i++) gris[i] = (byte)((bits[i / lado * ((lado + 7) / 8) + i % lado / 8] & 0x80 >> i % lado % 8) != 0 ? 255 : 0);
        // PURE_BARCODE tells ZXing that the bitmap holds just the code, unrotated, so it is read
        // directly instead of first being located.
        Assert.Equal("https://verificacfdi.facturaelectronica.sat.gob.mx/default.aspx?id=BE5A21DC-4915-5B3C-8666-ABDB75B9713E&re=AAA010101AAA&rr=XAXX010101000&tt=1160.00&fe=LWVuZXJv",
            new QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(new RGBLuminanceSource(gris, lado, lado, RGBLuminanceSource.BitmapFormat.Gray8))),
            new Dictionary<DecodeHintType, object> { { DecodeHintType.PURE_BARCODE, true } }).Text);
    }

    // Exports a grid of two columns and two rows, the save dialog answered with the file name and the button.
    private static string Exporta(string boton)
    {
        string archivo = Comun.Temporal() + "/reporte.xls";
        Comun.Responde(d =>
        {
            Comun.Controles(d).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = archivo;
            Comun.Controles(d).OfType<Button>().First(b => b.Text.Replace("&", "") == boton).PerformClick();
        });
        DataGridView rejilla = new DataGridView();
        rejilla.Columns.Add("Uuid", "Uuid");
        rejilla.Columns.Add("Total", "Total");
        rejilla.Rows.Add("U1", "1160.00");
        rejilla.Rows.Add("U2", "928.00");
        Reportes.ExportarExcel(rejilla);
        return archivo;
    }

    [Fact]
    public void ExportaLaRejillaAExcel()
    {
        // Rows are expected as tab-separated cells, with the headers first.
        Assert.Equal(new[] { "Uuid\tTotal", "U1\t1160.00", "U2\t928.00" }, File.ReadAllLines(Exporta("Save")));
    }

    [Fact]
    public void CancelarLaExportacionNoEscribeNada()
    {
        // Cancelling must leave no file at the chosen path.
        Assert.False(File.Exists(Exporta("Cancel")));
    }
}
