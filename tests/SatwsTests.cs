/*
 * Tests satws in the "SAT" collection, so the local server fixture is running. ValidaPeticion is
 * called directly to check PFX generation from the FIEL and logging of a wrong password. Corre
 * runs the whole program and returns the first Solicitud element from XMLSolicitudes.xml. The
 * tests then check the state attributes, the zip files delivered to the delivery folder, and the
 * log lines.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using sat_ws;
using Xunit;

[Collection("SAT")]
public class SatwsTests
{
    private static string ValidaPeticion(string bitacora, string password)
    {
        string RutaDescarga, RutaPFX, Contraseña, RFCEmisor, FechaInicialCadena, FechaFinalCadena, TipoDescarga;
        // Only RutaPFX is used. The .pem, .pfx and .log files are written into bitacora, named
        // after the RFC.
        ExecuteFunction.ValidaPeticion(Comun.Parametros(bitacora, password, "9"), out RutaDescarga, out RutaPFX, out Contraseña, out RFCEmisor, out FechaInicialCadena, out FechaFinalCadena, out TipoDescarga);
        return RutaPFX;
    }

    [Fact]
    public void GeneraElPFXDeLaFiel()
    {
        string bitacora = Comun.Temporal();
        // Loading the PFX with the same password proves it was built with the private key.
        Assert.True(new X509Certificate2(ValidaPeticion(bitacora, "12345678a"), "12345678a").HasPrivateKey);
        Assert.True(File.Exists(Path.Combine(bitacora, Comun.RFC + ".pem")));
    }

    [Fact]
    public void ConContraseñaErroneaNoGeneraPFXYLoRegistra()
    {
        string bitacora = Comun.Temporal();
        ValidaPeticion(bitacora, "otra");
        Assert.False(File.Exists(Path.Combine(bitacora, Comun.RFC + ".pfx")));
        Assert.Contains("No se pudo cargar la llave ingresada", File.ReadAllText(Path.Combine(bitacora, Comun.RFC + ".log")));
    }

    // Runs satws in programa with the process type, year, download type and FIEL; returns the request it logged.
    private static XElement Corre(string programa, string entrega, string tipoDeProceso, string año = "2025", string tipoDescarga = "CFDI", string fiel = Comun.RFC)
    {
        // entrega serves both as the log directory and as the delivery directory, so logs and zips
        // land together. The query covers January 1 to 31 of año.
        Comun.EjecutaSatws(Comun.Parametros(entrega, "12345678a", tipoDeProceso, fiel) + "#Directorio_Entrega=" + entrega + "#FechaIni_Consulta=" + año +
            "-01-01#FechaFin_Consulta=" + año + "-01-31#TipoDescarga=" + tipoDescarga, programa);
        // Returns null when the file has no Solicitud element, which the last test relies on.
        return XDocument.Load(Path.Combine(programa, "XMLSolicitudes.xml")).Root.Element("Solicitud");
    }

    private static string[] Contenido(string entrega, string lado)
    {
        // Single() fails unless exactly one zip matches, for example "*-ComoEmisor-*.zip".
        return ZipFile.OpenRead(Directory.GetFiles(entrega, "*-Como" + lado + "-*.zip").Single()).Entries.Select(e => e.Name).ToArray();
    }

    [Fact]
    public void TipoDeProceso1SolicitaYTipoDeProceso0DescargaLoPendiente()
    {
        string programa = Comun.Temporal(), entrega = Comun.Temporal();
        // After type "1", both states are "2" and no zip has been delivered yet.
        XElement solicitud = Corre(programa, entrega, "1");
        Assert.Equal(new[] { "2", "2" }, new[] { solicitud.Attribute("EstadoDescargaEmisor").Value, solicitud.Attribute("EstadoDescargaReceptor").Value });
        Assert.Empty(Directory.GetFiles(entrega, "*.zip"));

        // Reuses the same programa, so this run finds the XMLSolicitudes.xml left by the first run
        // and moves both states to "7".
        solicitud = Corre(programa, entrega, "0");
        Assert.Equal(new[] { "7", "7" }, new[] { solicitud.Attribute("EstadoDescargaEmisor").Value, solicitud.Attribute("EstadoDescargaReceptor").Value });
        Assert.Equal(new[] { "BE5A21DC-4915-5B3C-8666-ABDB75B9713E.xml" }, Contenido(entrega, "Emisor"));
        Assert.Equal(new[] { "C8D468E8-4BB3-51A7-B225-E6ED66F3ACD2.xml" }, Contenido(entrega, "Receptor"));
        Assert.Contains("se descargaron 1 paquetes como RFC Emisor y 1 paquetes como RFC Receptor", File.ReadAllText(Path.Combine(entrega, Comun.RFC + "-Peticiones.log")));
    }

    [Fact]
    public void TipoDeProceso2SolicitaYDescargaLosMetadatos()
    {
        string entrega = Comun.Temporal();
        XElement solicitud = Corre(Comun.Temporal(), entrega, "2", tipoDescarga: "Metadata");
        Assert.Equal(new[] { "7", "7" }, new[] { solicitud.Attribute("EstadoDescargaEmisor").Value, solicitud.Attribute("EstadoDescargaReceptor").Value });
        // With TipoDescarga=Metadata, the receiver package holds a single .txt file instead of
        // XML.
        Assert.EndsWith(".txt", Contenido(entrega, "Receptor").Single());
    }

    [Fact]
    public void UnRangoSinCFDIQuedaRechazadoConElMensajeDelSAT()
    {
        // Year 2024 gives a January range for which the SAT reply carries the quoted message.
        XElement solicitud = Corre(Comun.Temporal(), Comun.Temporal(), "2", "2024");
        Assert.Equal("5", solicitud.Attribute("EstadoDescargaEmisor").Value);
        Assert.Equal("No se encontró la información", solicitud.Attribute("MensajeSATDescargaEmisor").Value);
    }

    [Fact]
    public void UnaFielQueElSATRechazaQuedaEnLaBitacora()
    {
        string entrega = Comun.Temporal();
        // No Solicitud is recorded when the expired certificate is rejected.
        Assert.Null(Corre(Comun.Temporal(), entrega, "2", fiel: Comun.RFC + "_vencida"));
        // Once for the requests and once for the verification, which stops there.
        Assert.Equal(2, File.ReadLines(Path.Combine(entrega, Comun.RFC + ".log")).Count(l => l.EndsWith("-Error - El certificado no está vigente")));
    }
}
