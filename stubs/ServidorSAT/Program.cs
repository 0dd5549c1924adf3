// Stand-in for the SAT's authentication, request, verification, download and CFDI status query services,
// which cannot be reached from here: plain http on 127.0.0.1, port from the first argument or Puerto in
// its config. Its CFDIs are the sample CFDI 3.3 files in Datos.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml.Linq;

namespace ServidorSAT
{
    class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/", Sat = "http://DescargaMasivaTerceros.sat.gob.mx";
        static readonly Dictionary<string, DateTime> tokens = new Dictionary<string, DateTime>();
        static readonly Dictionary<string, XElement> solicitudes = new Dictionary<string, XElement>();

        static void Main(string[] args)
        {
            HttpListener servidor = new HttpListener();
            servidor.Prefixes.Add("http://127.0.0.1:" + (args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Puerto"]) + "/");
            servidor.Start();
            while (true)
            {
                HttpListenerContext contexto = servidor.GetContext();
                object respuesta;
                try
                {
                    respuesta = Atiende(contexto.Request);
                }
                catch (Exception ex)
                {
                    contexto.Response.StatusCode = 500;
                    respuesta = new XElement(Soap + "Body", new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", ex.Message)));
                }
                byte[] datos = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", respuesta).ToString());
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.OutputStream.Write(datos, 0, datos.Length);
                contexto.Response.Close();
            }
        }

        static object Atiende(HttpListenerRequest peticion)
        {
            XElement sobre = XElement.Load(peticion.InputStream, LoadOptions.PreserveWhitespace);
            string accion = peticion.Headers["SOAPAction"].Trim('"').Split('/').Last();
            if (accion == "Autentica") return Cuerpo(Autentica(sobre));
            if (accion == "Consulta") return Cuerpo(Consulta(Nodo(sobre, "expresionImpresa").Value.Split('=', '&')));

            // The other services refuse a missing, unknown or expired token with code 300.
            DateTime expira;
            string codigo = tokens.TryGetValue((peticion.Headers["Authorization"] ?? "").Replace("WRAP access_token=", "").Trim('"'), out expira) && DateTime.UtcNow < expira ? "5000" : "300";
            XElement datos = Nodo(sobre, accion == "Descargar" ? "peticionDescarga" : "solicitud"), solicitud, firmado = new XElement(datos);
            // The request is signed without its Signature, by the certificate in its KeyInfo; code 301 otherwise.
            firmado.Elements().Remove();
            if (codigo == "5000" && !Firmado(new X509Certificate2(Convert.FromBase64String(Nodo(datos, "X509Certificate").Value)), firmado, Nodo(datos, "Signature"))) codigo = "301";
            if (accion == "Descargar")
            {
                string id = datos.Attribute("IdPaquete").Value;
                solicitudes.TryGetValue(id.Split('_')[0], out solicitud);
                if (codigo == "5000" && solicitud == null) codigo = "5004";
                return new[] { new XElement(Soap + "Header", new XElement(Sat + "respuesta", Estatus(codigo))),
                    Cuerpo(new XElement(Sat + "RespuestaDescargaMasivaTercerosSalida", new XElement(Sat + "Paquete", codigo == "5000" ? Paquete(id, solicitud) : ""))) };
            }
            XElement resultado = new XElement(Sat + (accion + "Result"), Estatus(codigo));
            if (codigo == "5000" && accion == "SolicitaDescarga")
            {
                string id = Guid.NewGuid().ToString().ToUpper();
                solicitudes[id] = datos;
                resultado.Add(new XAttribute("IdSolicitud", id));
                Console.WriteLine("Solicitud " + id + ": " + string.Join(" ", datos.Attributes()));
            }
            else if (codigo == "5000")
            {
                // State 2 the first time a request is asked about; then 3 with its package, or 5 with 5004 when no CFDI matches it.
                string id = datos.Attribute("IdSolicitud").Value;
                solicitud = solicitudes[id];
                solicitud.SetAttributeValue("Verificaciones", ((int?)solicitud.Attribute("Verificaciones") ?? 0) + 1);
                int cfdis = Coincidentes(solicitud).Count();
                // Unlike the SAT, which reports whatever stage its processing has reached, a
                // request here is always pending (2) on its first verification and settled on the
                // second, however little time has passed.
                string estado = (int)solicitud.Attribute("Verificaciones") == 1 ? "2" : cfdis > 0 ? "3" : "5";
                if (estado == "5") resultado.SetAttributeValue("Mensaje", Estatus("5004")[1].Value);
                resultado.Add(new XAttribute("EstadoSolicitud", estado), new XAttribute("CodigoEstadoSolicitud", estado == "5" ? "5004" : "5000"),
                    new XAttribute("NumeroCFDIs", estado == "3" ? cfdis : 0), estado == "3" ? new XElement(Sat + "IdsPaquetes", id + "_01") : null);
            }
            return Cuerpo(new XElement(Sat + (accion + "Response"), resultado));
        }

        // Checks the signature of the timestamp against the certificate sent with it; the token lasts until the timestamp expires.
        static XElement Autentica(XElement sobre)
        {
            X509Certificate2 certificado = new X509Certificate2(Convert.FromBase64String(Nodo(sobre, "BinarySecurityToken").Value));
            if (!Firmado(certificado, Nodo(sobre, "Timestamp"), Nodo(sobre, "Signature")))
            {
                throw new Exception("La firma del mensaje no es válida");
            }
            if (DateTime.Now > certificado.NotAfter) throw new Exception("El certificado no está vigente");
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = ((DateTime)Nodo(sobre, "Expires")).ToUniversalTime();
            XNamespace ns = "http://DescargaMasivaTerceros.gob.mx";
            return new XElement(ns + "AutenticaResponse", new XElement(ns + "AutenticaResult", token));
        }

        // The digest is the SHA1 of firmado, and the signature the RSA-SHA1 of the SignedInfo, both in exclusive c14n.
        static bool Firmado(X509Certificate2 certificado, XElement firmado, XElement firma)
        {
            XElement signedInfo = Nodo(firma, "SignedInfo");
            return Convert.ToBase64String(SHA1.Create().ComputeHash(Canonico(firmado))) == Nodo(signedInfo, "DigestValue").Value &&
                certificado.GetRSAPublicKey().VerifyData(Canonico(signedInfo), Convert.FromBase64String(Nodo(firma, "SignatureValue").Value), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
        }

        static byte[] Canonico(XElement elemento)
        {
            XmlDsigExcC14NTransform c14n = new XmlDsigExcC14NTransform();
            c14n.LoadInput(new MemoryStream(Encoding.UTF8.GetBytes(elemento.ToString(SaveOptions.DisableFormatting))));
            return ((MemoryStream)c14n.GetOutput()).ToArray();
        }

        // The sample CFDIs issued (a request for issued) or received (for received) by the request's RFC, dated within its range.
        static IEnumerable<XElement> Coincidentes(XElement solicitud)
        {
            string lado = (string)solicitud.Attribute("RfcEmisor") == null ? "Receptor" : "Emisor";
            return Muestras().Where(c => Rfc(c, lado) == solicitud.Attribute("Rfc" + lado).Value &&
                (DateTime)c.Attribute("Fecha") >= (DateTime)solicitud.Attribute("FechaInicial") && (DateTime)c.Attribute("Fecha") <= (DateTime)solicitud.Attribute("FechaFinal"));
        }

        // A CFDI package holds one UUID.xml per CFDI; a metadata package one .txt, a header line and one '~'-separated line per CFDI.
        static string Paquete(string id, XElement solicitud)
        {
            MemoryStream zip = new MemoryStream();
            using (ZipArchive archivo = new ZipArchive(zip, ZipArchiveMode.Create))
            {
                string txt = "Uuid~RfcEmisor~NombreEmisor~RfcReceptor~NombreReceptor~RfcPac~FechaEmision~FechaCertificacionSat~Monto~EfectoComprobante~Estatus~FechaCancelacion\r\n";
                foreach (XElement c in Coincidentes(solicitud))
                {
                    XElement timbre = Nodo(c, "TimbreFiscalDigital");
                    if (solicitud.Attribute("TipoSolicitud").Value == "CFDI")
                    {
                        using (Stream s = archivo.CreateEntry(timbre.Attribute("UUID").Value + ".xml").Open()) c.Save(s);
                    }
                    txt += string.Join("~", timbre.Attribute("UUID").Value, Rfc(c, "Emisor"), Nodo(c, "Emisor").Attribute("Nombre").Value, Rfc(c, "Receptor"), Nodo(c, "Receptor").Attribute("Nombre").Value,
                        timbre.Attribute("RfcProvCertif").Value, c.Attribute("Fecha").Value, timbre.Attribute("FechaTimbrado").Value, c.Attribute("Total").Value, c.Attribute("TipoDeComprobante").Value, "1", "\r\n");
                }
                if (solicitud.Attribute("TipoSolicitud").Value != "CFDI")
                {
                    using (StreamWriter s = new StreamWriter(archivo.CreateEntry(id + ".txt").Open())) s.Write(txt);
                }
            }
            return Convert.ToBase64String(zip.ToArray());
        }

        // Vigente for a sample CFDI with the same RFCs (re, rr), total (tt) and UUID (id); No Encontrado otherwise.
        static XElement Consulta(string[] expresion)
        {
            bool existe = Muestras().Any(c => Rfc(c, "Emisor") == expresion[1] && Rfc(c, "Receptor") == expresion[3] && c.Attribute("Total").Value == expresion[5] &&
                Nodo(c, "TimbreFiscalDigital").Attribute("UUID").Value.Equals(expresion[7], StringComparison.OrdinalIgnoreCase));
            XNamespace t = "http://tempuri.org/", a = "http://schemas.datacontract.org/2004/07/Sat.Cfdi.Negocio.ConsultaCfdi.Servicio";
            return new XElement(t + "ConsultaResponse", new XElement(t + "ConsultaResult",
                new XElement(a + "CodigoEstatus", existe ? "S - Comprobante obtenido satisfactoriamente." : "N - 602: Comprobante no encontrado."),
                new XElement(a + "EsCancelable", existe ? "Cancelable sin aceptación" : ""), new XElement(a + "Estado", existe ? "Vigente" : "No Encontrado")));
        }

        static IEnumerable<XElement> Muestras()
        {
            return Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "/Datos", "*.xml").Select(f => XElement.Load(f));
        }

        static XElement Nodo(XElement padre, string nombre)
        {
            return padre.Descendants().First(e => e.Name.LocalName == nombre);
        }

        static string Rfc(XElement comprobante, string nodo)
        {
            return Nodo(comprobante, nodo).Attribute("Rfc").Value;
        }

        static XAttribute[] Estatus(string codigo)
        {
            return new[] { new XAttribute("CodEstatus", codigo), new XAttribute("Mensaje", codigo == "5000" ? "Solicitud Aceptada" : codigo == "300" ? "Usuario No Válido" : codigo == "301" ? "XML Mal Formado" : "No se encontró la información") };
        }

        static XElement Cuerpo(XElement contenido)
        {
            return new XElement(Soap + "Body", contenido);
        }
    }
}
