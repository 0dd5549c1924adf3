using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using iTextSharp.text.pdf;
using sat_ws;
using Xunit;

[Collection("SAT")]
public class CFDITests
{
    private const string UuidEmitido = "BE5A21DC-4915-5B3C-8666-ABDB75B9713E";
    private const string UuidRecibido = "C8D468E8-4BB3-51A7-B225-E6ED66F3ACD2";

    private static string Muestra(string nombre)
    {
        return Path.Combine(Comun.Base, "Datos", nombre + ".xml");
    }

    private static string CarpetaConCFDI()
    {
        string carpeta = Comun.Temporal();
        File.Copy(Muestra("emitido-enero"), Path.Combine(carpeta, UuidEmitido + ".xml"));
        File.Copy(Muestra("recibido-enero"), Path.Combine(carpeta, UuidRecibido + ".xml"));
        return carpeta;
    }

    private static string CarpetaConMetadatos()
    {
        string carpeta = Comun.Temporal();
        File.WriteAllText(Path.Combine(carpeta, "PAQUETE_01.txt"),
            "Uuid~RfcEmisor~NombreEmisor~RfcReceptor~NombreReceptor~RfcPac~FechaEmision~FechaCertificacionSat~Monto~EfectoComprobante~Estatus~FechaCancelacion\r\n" +
            UuidEmitido + "~AAA010101AAA~CONTRIBUYENTE DE PRUEBA~XAXX010101000~PUBLICO EN GENERAL~SPR190613I52~2025-01-15T10:00:00~2025-01-15T10:59:00~1160.00~I~1~\r\n" +
            UuidRecibido + "~PPR020202PP2~PROVEEDOR DE PRUEBA~AAA010101AAA~CONTRIBUYENTE DE PRUEBA~SPR190613I52~2025-01-20T09:15:00~2025-01-20T09:59:00~928.00~I~1~\r\n");
        return carpeta;
    }

    private static XElement[] Almacen(string nombre, string elemento)
    {
        return XDocument.Load(Path.Combine(Comun.Base, nombre)).Root.Elements(elemento).ToArray();
    }

    [Fact]
    public void DescomprimeLosPaquetesYComprimeUnaCarpeta()
    {
        string origen = Comun.Temporal(), destino = Comun.Temporal(), empaque = Comun.Temporal();
        ZipFile.CreateFromDirectory(CarpetaConCFDI(), Path.Combine(origen, "AAA010101AAA-ComoEmisor-1.zip"));
        ZipFile.CreateFromDirectory(CarpetaConMetadatos(), Path.Combine(origen, "AAA010101AAA-ComoReceptor-2.zip"));

        RecorreCarpetas.DescomprimeZipEncontrados(new DirectoryInfo(origen), origen, destino, ".xml");
        RecorreCarpetas.DescomprimeZipEncontrados(new DirectoryInfo(origen), origen, destino, ".txt");

        Assert.Equal(new[] { UuidEmitido + ".xml", UuidRecibido + ".xml", "PAQUETE_01.txt" }, Directory.GetFiles(destino).Select(Path.GetFileName).OrderBy(n => n));
        Assert.Equal(2, Directory.GetFiles(origen, "*.zip.descomprimidoXML").Length);
        Assert.Empty(Directory.GetFiles(origen, "*.zip"));

        Assert.True(Zip.comprime(destino, empaque));
        Assert.Equal(3, ZipFile.OpenRead(Path.Combine(empaque, "CFDI.zip")).Entries.Count);
        Assert.False(Zip.comprime(destino, empaque));
    }

    [Fact]
    public void CargaLosMetadatosAlAlmacen()
    {
        File.Delete(Path.Combine(Comun.Base, "XMLMetadatos.xml"));
        string carpeta = CarpetaConMetadatos();

        RecorreCarpetas.CargaMetadatosAXML(new DirectoryInfo(carpeta), carpeta);

        XElement[] metadatos = Almacen("XMLMetadatos.xml", "Metadato");
        Assert.Equal(new[] { UuidEmitido, UuidRecibido }, metadatos.Select(m => m.Attribute("Uuid").Value));
        Assert.Equal("928.00", metadatos[1].Attribute("Monto").Value);
        Assert.Equal("", metadatos[1].Attribute("FechaCancelacion").Value);
        Assert.True(File.Exists(Path.Combine(carpeta, "PAQUETE_01.txt.procesado")));
    }

    [Fact]
    public void CargaLosCFDIAlAlmacen()
    {
        File.Delete(Path.Combine(Comun.Base, "XMLCFDI.xml"));
        string carpeta = CarpetaConCFDI();

        RecorreCarpetas.CargaCFDIXMLaXML(new DirectoryInfo(carpeta), carpeta);

        XElement recibido = Almacen("XMLCFDI.xml", "CFDI").Single(c => c.Attribute("UUID").Value == UuidRecibido);
        Assert.Equal("PPR020202PP2", recibido.Attribute("RFCEmisor").Value);
        Assert.Equal("928.00", recibido.Attribute("Total").Value);
        Assert.Equal(2, Directory.GetFiles(carpeta, "*.xml.procesado").Length);
    }

    [Fact]
    public void ValidaElEstatusDeCadaCFDIAnteElSAT()
    {
        File.Delete(Path.Combine(Comun.Base, "XMLValidacionesMasivasEstatusCFDI.xml"));
        XMLValidacionesCFDIanteSAT.CrearXMLValidacionesCFDI();
        string carpeta = Comun.Temporal();
        File.Copy(Muestra("emitido-enero"), Path.Combine(carpeta, "a.xml"));
        XDocument alterado = XDocument.Load(Muestra("recibido-enero"));
        alterado.Root.Attribute("Total").Value = "1.00";
        alterado.Save(Path.Combine(carpeta, "b.xml"));

        RecorreCarpetas.CargaCFDIXMLparaValidacionAnteWSSAT(new DirectoryInfo(carpeta), carpeta);

        // The caller logs Estado, CodigoEstatus and EsCancelable in that order.
        string[] estados = Almacen("XMLValidacionesMasivasEstatusCFDI.xml", "ValidacionCFDI").Select(v => v.Attribute("FolioFiscal").Value).ToArray();
        Assert.Equal(new[] { "No Encontrado", "Vigente" }, estados.OrderBy(e => e));
    }

    [Fact]
    public void GeneraLaRepresentacionImpresaEnPDF()
    {
        string carpeta = Path.Combine(Comun.Base, "ContenedorInternoCFDI", "Archivos - Descomprimidos XML");
        Directory.CreateDirectory(carpeta);
        File.Copy(Muestra("emitido-enero"), Path.Combine(carpeta, "X.xml.procesado"), true);

        byte[] pdf = GeneraPDF.GeneraRepresentacionImpresa("X.xml").ToArray();

        Assert.True(File.Exists(Path.Combine(carpeta, "X.pdf")));
        PdfReader lector = new PdfReader(pdf);
        string texto = Encoding.GetEncoding("ISO-8859-1").GetString(lector.GetPageContent(1));
        foreach (string dato in new[] { UuidEmitido, "AAA010101AAA", "XAXX010101000", "CONTRIBUYENTE", "PUBLICO EN GENERAL", "Servicio de contabilidad",
                                        "1000.00", "160.00", "1160.00", "c2VsbG8gZGVsIGVtaXNvciBlbWl0aWRvLWVuZXJv", "c2VsbG8gZGVsIFNBVCBlbWl0aWRvLWVuZXJv", "SPR190613I52", "P\u00e1gina 1" })
        {
            Assert.Contains(dato, texto);
        }
        Assert.Equal(2, lector.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject).Keys.Count);
    }

    private static DataGridView Rejilla()
    {
        DataGridView rejilla = new DataGridView();
        rejilla.Columns.Add("Uuid", "Uuid");
        rejilla.Columns.Add("Total", "Total");
        rejilla.Rows.Add(UuidEmitido, "1160.00");
        rejilla.Rows.Add(UuidRecibido, "928.00");
        return rejilla;
    }

    // Types the file name into the save dialog and presses one of its buttons.
    private static void ContestaDialogo(string archivo, string boton)
    {
        Comun.Responde(d =>
        {
            Comun.Controles(d).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = archivo;
            Comun.Controles(d).OfType<Button>().First(b => b.Text.Replace("&", "") == boton).PerformClick();
        });
    }

    [Fact]
    public void ExportaLaRejillaAExcel()
    {
        string archivo = Path.Combine(Comun.Temporal(), "reporte.xls");
        ContestaDialogo(archivo, "Save");

        Reportes.ExportarExcel(Rejilla());

        Assert.Equal(new[] { "Uuid\tTotal", UuidEmitido + "\t1160.00", UuidRecibido + "\t928.00" }, File.ReadAllLines(archivo));
    }

    [Fact]
    public void CancelarLaExportacionNoEscribeNada()
    {
        string archivo = Path.Combine(Comun.Temporal(), "reporte.xls");
        ContestaDialogo(archivo, "Cancel");

        Reportes.ExportarExcel(Rejilla());

        Assert.False(File.Exists(archivo));
    }
}
