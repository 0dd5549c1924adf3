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
    private static string ValidaPeticion(string parametros)
    {
        string RutaDescarga, RutaPFX, Contraseña, RFCEmisor, FechaInicialCadena, FechaFinalCadena, TipoDescarga;
        ExecuteFunction.ValidaPeticion(parametros, out RutaDescarga, out RutaPFX, out Contraseña, out RFCEmisor, out FechaInicialCadena, out FechaFinalCadena, out TipoDescarga);
        return RutaPFX;
    }

    [Fact]
    public void GeneraElPFXDeLaFiel()
    {
        string bitacora = Comun.Temporal();
        string rutaPFX = ValidaPeticion(Comun.Parametros(bitacora, Comun.RFC, Comun.Password, "9"));

        Assert.True(File.Exists(Path.Combine(bitacora, Comun.RFC + ".pem")));
        Assert.True(new X509Certificate2(rutaPFX, Comun.Password).HasPrivateKey);
    }

    [Fact]
    public void ConContraseñaErroneaNoGeneraPFXYLoRegistra()
    {
        string bitacora = Comun.Temporal();
        ValidaPeticion(Comun.Parametros(bitacora, Comun.RFC, "otra", "9"));

        Assert.False(File.Exists(Path.Combine(bitacora, Comun.RFC + ".pfx")));
        Assert.Contains("No se pudo cargar la llave ingresada", File.ReadAllText(Path.Combine(bitacora, Comun.RFC + ".log")));
    }

    private static string Corre(string programa, string tipoDeProceso, string mes, string tipoDescarga, string bitacora, string entrega, string fiel = Comun.RFC)
    {
        return Comun.EjecutaSatws(Comun.Parametros(bitacora, fiel, Comun.Password, tipoDeProceso) + "#Directorio_Entrega=" + entrega +
            "#FechaIni_Consulta=" + mes + "-01#FechaFin_Consulta=" + mes + "-28#TipoDescarga=" + tipoDescarga, programa);
    }

    private static XElement Solicitud(string programa)
    {
        return XDocument.Load(Path.Combine(programa, "XMLSolicitudes.xml")).Root.Elements("Solicitud").Single();
    }

    private static string[] Contenido(string entrega, string lado)
    {
        return ZipFile.OpenRead(Directory.GetFiles(entrega, Comun.RFC + "-Como" + lado + "-*.zip").Single()).Entries.Select(e => e.Name).ToArray();
    }

    [Fact]
    public void TipoDeProceso1RegistraLasSolicitudesEnProceso()
    {
        string bitacora = Comun.Temporal(), entrega = Comun.Temporal();
        XElement solicitud = Solicitud(Corre(null, "1", "2025-01", "CFDI", bitacora, entrega));

        Assert.NotEqual("", solicitud.Attribute("IdSolicitudCFDIEmitidos").Value);
        Assert.NotEqual("", solicitud.Attribute("IdSolicitudCFDIRecibidos").Value);
        Assert.Equal("2", solicitud.Attribute("EstadoDescargaEmisor").Value);
        Assert.Equal("2", solicitud.Attribute("EstadoDescargaReceptor").Value);
        Assert.Empty(Directory.GetFiles(entrega));
    }

    [Fact]
    public void TipoDeProceso0DescargaLasSolicitudesPendientes()
    {
        string bitacora = Comun.Temporal(), entrega = Comun.Temporal();
        string programa = Corre(null, "1", "2025-01", "CFDI", bitacora, entrega);
        Corre(programa, "0", "2025-01", "CFDI", bitacora, entrega);

        XElement solicitud = Solicitud(programa);
        Assert.Equal("7", solicitud.Attribute("EstadoDescargaEmisor").Value);
        Assert.Equal("7", solicitud.Attribute("EstadoDescargaReceptor").Value);
        Assert.Equal(new[] { "BE5A21DC-4915-5B3C-8666-ABDB75B9713E.xml" }, Contenido(entrega, "Emisor"));
        Assert.Equal(new[] { "C8D468E8-4BB3-51A7-B225-E6ED66F3ACD2.xml" }, Contenido(entrega, "Receptor"));
        Assert.Contains("se descargaron 1 paquetes como RFC Emisor y 1 paquetes como RFC Receptor", File.ReadAllText(Path.Combine(bitacora, Comun.RFC + "-Peticiones.log")));
    }

    [Fact]
    public void TipoDeProceso2SolicitaYDescargaLosMetadatos()
    {
        string bitacora = Comun.Temporal(), entrega = Comun.Temporal();
        XElement solicitud = Solicitud(Corre(null, "2", "2025-01", "Metadata", bitacora, entrega));

        Assert.Equal("7", solicitud.Attribute("EstadoDescargaEmisor").Value);
        Assert.Equal("7", solicitud.Attribute("EstadoDescargaReceptor").Value);
        Assert.EndsWith(".txt", Contenido(entrega, "Emisor").Single());
        Assert.EndsWith(".txt", Contenido(entrega, "Receptor").Single());
    }

    [Fact]
    public void UnRangoSinCFDIQuedaRechazadoConElMensajeDelSAT()
    {
        string bitacora = Comun.Temporal(), entrega = Comun.Temporal();
        XElement solicitud = Solicitud(Corre(null, "2", "2024-01", "CFDI", bitacora, entrega));

        Assert.Equal("5", solicitud.Attribute("EstadoDescargaEmisor").Value);
        Assert.Equal("5", solicitud.Attribute("EstadoDescargaReceptor").Value);
        Assert.Equal("No se encontró la información", solicitud.Attribute("MensajeSATDescargaEmisor").Value);
        Assert.Empty(Directory.GetFiles(entrega));
    }

    [Fact]
    public void UnaFielQueElSATRechazaQuedaEnLaBitacora()
    {
        string bitacora = Comun.Temporal(), entrega = Comun.Temporal();
        string programa = Corre(null, "1", "2025-01", "CFDI", bitacora, entrega, Comun.RFC + "_vencida");

        Assert.Contains("-" + Comun.RFC + "-Error - El certificado no está vigente", File.ReadAllText(Path.Combine(bitacora, Comun.RFC + ".log")));
        Assert.Empty(XDocument.Load(Path.Combine(programa, "XMLSolicitudes.xml")).Root.Elements());
    }
}
