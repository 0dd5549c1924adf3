// Stand-in for the SAT's web services (authentication, request, verification, download and CFDI
// status query), which cannot be reached from here. Plain http on 127.0.0.1; the port comes from
// the first argument or from Puerto in its config. Its CFDIs are the sample CFDI 3.3 files in Datos.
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
using System.Xml;
using System.Xml.Linq;

namespace ServidorSAT
{
    class Solicitud
    {
        public string RfcEmisor, RfcReceptor, RfcSolicitante, TipoSolicitud;
        public DateTime FechaInicial, FechaFinal;
        public int Verificaciones;
    }

    class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Sat = "http://DescargaMasivaTerceros.sat.gob.mx";
        static readonly XNamespace Cfdi = "http://www.sat.gob.mx/cfd/3";
        static readonly XNamespace Tfd = "http://www.sat.gob.mx/TimbreFiscalDigital";
        const string Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        const string Dsig = "http://www.w3.org/2000/09/xmldsig#";

        static readonly Dictionary<string, DateTime> tokens = new Dictionary<string, DateTime>();
        static readonly Dictionary<string, Solicitud> solicitudes = new Dictionary<string, Solicitud>();

        static void Main(string[] args)
        {
            string puerto = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Puerto"];
            HttpListener servidor = new HttpListener();
            servidor.Prefixes.Add("http://127.0.0.1:" + puerto + "/");
            servidor.Start();
            Console.WriteLine("Servidor SAT de prueba en http://127.0.0.1:" + puerto + "/");
            while (true)
            {
                HttpListenerContext contexto = servidor.GetContext();
                try
                {
                    Atiende(contexto);
                }
                catch (Exception ex)
                {
                    Responde(contexto, Falla(ex.Message));
                }
            }
        }

        static void Atiende(HttpListenerContext contexto)
        {
            XmlDocument sobre = new XmlDocument { PreserveWhitespace = true };
            sobre.Load(contexto.Request.InputStream);
            string accion = contexto.Request.Headers["SOAPAction"] ?? "";
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + accion);

            if (accion.EndsWith("/Autentica\""))
            {
                Responde(contexto, Autentica(sobre));
                return;
            }
            if (accion.EndsWith("/Consulta\""))
            {
                Responde(contexto, Cuerpo(null, Consulta(sobre.GetElementsByTagName("expresionImpresa")[0].InnerText)));
                return;
            }

            XmlElement datos = (XmlElement)(sobre.GetElementsByTagName("solicitud")[0] ?? sobre.GetElementsByTagName("peticionDescarga")[0]);
            bool tokenValido = TokenValido(contexto.Request.Headers["Authorization"]);
            if (accion.EndsWith("/SolicitaDescarga\""))
            {
                XElement resultado = new XElement(Sat + "SolicitaDescargaResult", Estatus(tokenValido ? "5000" : "300"));
                if (tokenValido)
                {
                    string id = Guid.NewGuid().ToString().ToUpper();
                    solicitudes[id] = new Solicitud
                    {
                        RfcEmisor = datos.GetAttribute("RfcEmisor"),
                        RfcReceptor = datos.GetAttribute("RfcReceptor"),
                        RfcSolicitante = datos.GetAttribute("RfcSolicitante"),
                        TipoSolicitud = datos.GetAttribute("TipoSolicitud"),
                        FechaInicial = XmlConvert.ToDateTime(datos.GetAttribute("FechaInicial"), XmlDateTimeSerializationMode.Unspecified),
                        FechaFinal = XmlConvert.ToDateTime(datos.GetAttribute("FechaFinal"), XmlDateTimeSerializationMode.Unspecified)
                    };
                    resultado.Add(new XAttribute("IdSolicitud", id));
                }
                Responde(contexto, Cuerpo(null, new XElement(Sat + "SolicitaDescargaResponse", resultado)));
            }
            else if (accion.EndsWith("/VerificaSolicitudDescarga\""))
            {
                XElement resultado = new XElement(Sat + "VerificaSolicitudDescargaResult");
                if (tokenValido)
                {
                    Verifica(datos.GetAttribute("IdSolicitud"), resultado);
                }
                else
                {
                    resultado.Add(Estatus("300"));
                }
                Responde(contexto, Cuerpo(null, new XElement(Sat + "VerificaSolicitudDescargaResponse", resultado)));
            }
            else if (accion.EndsWith("/Descargar\""))
            {
                string idPaquete = datos.GetAttribute("IdPaquete");
                Solicitud solicitud;
                solicitudes.TryGetValue(idPaquete.Split('_')[0], out solicitud);
                string codigo = !tokenValido ? "300" : solicitud == null ? "5004" : "5000";
                byte[] paquete = codigo == "5000" ? Paquete(idPaquete, solicitud) : new byte[0];
                Responde(contexto, Cuerpo(new XElement(Sat + "respuesta", Estatus(codigo)),
                    new XElement(Sat + "RespuestaDescargaMasivaTercerosSalida", new XElement(Sat + "Paquete", Convert.ToBase64String(paquete)))));
            }
            else
            {
                Responde(contexto, Falla("Acción desconocida: " + accion));
            }
        }

        /// <summary>
        /// Checks the signature of the timestamp against the certificate sent with it, and the
        /// validity of both; the token lasts until the timestamp expires.
        /// </summary>
        static XElement Autentica(XmlDocument sobre)
        {
            XmlElement timestamp = (XmlElement)sobre.GetElementsByTagName("Timestamp", Wsu)[0];
            XmlElement signedInfo = (XmlElement)sobre.GetElementsByTagName("SignedInfo", Dsig)[0];
            X509Certificate2 certificado = new X509Certificate2(Convert.FromBase64String(sobre.GetElementsByTagName("BinarySecurityToken", "*")[0].InnerText));
            string digest = Convert.ToBase64String(SHA1.Create().ComputeHash(Canonico(timestamp)));
            byte[] firma = Convert.FromBase64String(sobre.GetElementsByTagName("SignatureValue", Dsig)[0].InnerText);
            DateTime expira = XmlConvert.ToDateTime(timestamp.GetElementsByTagName("Expires", Wsu)[0].InnerText, XmlDateTimeSerializationMode.Utc);

            if (digest != signedInfo.GetElementsByTagName("DigestValue", Dsig)[0].InnerText ||
                !certificado.GetRSAPublicKey().VerifyData(Canonico(signedInfo), firma, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1))
            {
                return Falla("La firma del mensaje no es válida");
            }
            if (DateTime.Now < certificado.NotBefore || DateTime.Now > certificado.NotAfter)
            {
                return Falla("El certificado no está vigente");
            }
            if (DateTime.UtcNow > expira)
            {
                return Falla("El mensaje ha expirado");
            }
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = expira;
            return Cuerpo(null, new XElement(XName.Get("AutenticaResponse", "http://DescargaMasivaTerceros.gob.mx"),
                new XElement(XName.Get("AutenticaResult", "http://DescargaMasivaTerceros.gob.mx"), token)));
        }

        static byte[] Canonico(XmlElement elemento)
        {
            XmlDocument documento = new XmlDocument { PreserveWhitespace = true };
            documento.LoadXml(elemento.OuterXml);
            XmlDsigExcC14NTransform c14n = new XmlDsigExcC14NTransform();
            c14n.LoadInput(documento);
            return ((MemoryStream)c14n.GetOutput(typeof(Stream))).ToArray();
        }

        static bool TokenValido(string autorizacion)
        {
            string token = (autorizacion ?? "").Replace("WRAP access_token=", "").Trim('"');
            DateTime expira;
            return tokens.TryGetValue(token, out expira) && DateTime.UtcNow <= expira;
        }

        /// <summary>
        /// State 2 the first time a request is asked about; then state 3 with its package, or state 5
        /// with 5004 when no CFDI matches it.
        /// </summary>
        static void Verifica(string id, XElement resultado)
        {
            Solicitud solicitud;
            if (!solicitudes.TryGetValue(id, out solicitud))
            {
                resultado.Add(Estatus("5000"), new XAttribute("EstadoSolicitud", "5"), new XAttribute("CodigoEstadoSolicitud", "5004"),
                    new XAttribute("NumeroCFDIs", "0"), new XAttribute("Mensaje", "No se encontró la solicitud"));
                return;
            }
            solicitud.Verificaciones++;
            int cfdis = Coincidentes(solicitud).Count();
            string estado = solicitud.Verificaciones == 1 ? "2" : cfdis > 0 ? "3" : "5";
            resultado.Add(new XAttribute("CodEstatus", "5000"), new XAttribute("EstadoSolicitud", estado),
                new XAttribute("CodigoEstadoSolicitud", estado == "5" ? "5004" : "5000"),
                new XAttribute("NumeroCFDIs", estado == "3" ? cfdis : 0),
                new XAttribute("Mensaje", estado == "2" ? "Solicitud en proceso" : estado == "3" ? "Solicitud Aceptada" : "No se encontró la información"));
            if (estado == "3")
            {
                resultado.Add(new XElement(Sat + "IdsPaquetes", id + "_01"));
            }
        }

        /// <summary>
        /// The sample CFDIs issued (a request for issued) or received (a request for received) by
        /// the request's RFC, dated within its range.
        /// </summary>
        static IEnumerable<XElement> Coincidentes(Solicitud solicitud)
        {
            return Muestras()
                .Where(c => solicitud.RfcEmisor != "" ? Rfc(c, "Emisor") == solicitud.RfcEmisor : Rfc(c, "Receptor") == solicitud.RfcReceptor)
                .Where(c => (DateTime)c.Attribute("Fecha") >= solicitud.FechaInicial && (DateTime)c.Attribute("Fecha") <= solicitud.FechaFinal);
        }

        /// <summary>
        /// A CFDI package holds one UUID.xml per invoice; a metadata package one .txt, a header line
        /// and one '~'-separated line per CFDI.
        /// </summary>
        static byte[] Paquete(string idPaquete, Solicitud solicitud)
        {
            MemoryStream zip = new MemoryStream();
            using (ZipArchive archivo = new ZipArchive(zip, ZipArchiveMode.Create))
            {
                if (solicitud.TipoSolicitud == "CFDI")
                {
                    foreach (XElement c in Coincidentes(solicitud))
                    {
                        using (Stream s = archivo.CreateEntry(Timbre(c, "UUID") + ".xml").Open()) c.Document.Save(s);
                    }
                }
                else
                {
                    StringBuilder txt = new StringBuilder("Uuid~RfcEmisor~NombreEmisor~RfcReceptor~NombreReceptor~RfcPac~FechaEmision~FechaCertificacionSat~Monto~EfectoComprobante~Estatus~FechaCancelacion\r\n");
                    foreach (XElement c in Coincidentes(solicitud))
                    {
                        txt.Append(string.Join("~", Timbre(c, "UUID"), Rfc(c, "Emisor"), (string)c.Element(Cfdi + "Emisor").Attribute("Nombre"), Rfc(c, "Receptor"),
                            (string)c.Element(Cfdi + "Receptor").Attribute("Nombre"), Timbre(c, "RfcProvCertif"), (string)c.Attribute("Fecha"), Timbre(c, "FechaTimbrado"),
                            (string)c.Attribute("Total"), (string)c.Attribute("TipoDeComprobante"), "1", "") + "\r\n");
                    }
                    using (StreamWriter s = new StreamWriter(archivo.CreateEntry(idPaquete + ".txt").Open())) s.Write(txt);
                }
            }
            return zip.ToArray();
        }

        /// <summary>
        /// Vigente for a sample CFDI with the same UUID, RFCs and total; No Encontrado otherwise.
        /// </summary>
        static XElement Consulta(string expresionImpresa)
        {
            Dictionary<string, string> datos = expresionImpresa.TrimStart('?').Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
            bool existe = Muestras()
                .Any(c => Timbre(c, "UUID").Equals(datos["id"], StringComparison.OrdinalIgnoreCase) && Rfc(c, "Emisor") == datos["re"] &&
                          Rfc(c, "Receptor") == datos["rr"] && (decimal)c.Attribute("Total") == XmlConvert.ToDecimal(datos["tt"]));
            XNamespace a = "http://schemas.datacontract.org/2004/07/Sat.Cfdi.Negocio.ConsultaCfdi.Servicio";
            XNamespace t = "http://tempuri.org/";
            return new XElement(t + "ConsultaResponse", new XElement(t + "ConsultaResult",
                new XElement(a + "CodigoEstatus", existe ? "S - Comprobante obtenido satisfactoriamente." : "N - 602: Comprobante no encontrado."),
                new XElement(a + "EsCancelable", existe ? "Cancelable sin aceptación" : ""),
                new XElement(a + "Estado", existe ? "Vigente" : "No Encontrado"),
                new XElement(a + "EstatusCancelacion", "")));
        }

        static IEnumerable<XElement> Muestras()
        {
            return Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Datos"), "*.xml").Select(f => XDocument.Load(f).Root);
        }

        static string Rfc(XElement comprobante, string nodo)
        {
            return (string)comprobante.Element(Cfdi + nodo).Attribute("Rfc");
        }

        static string Timbre(XElement comprobante, string atributo)
        {
            return (string)comprobante.Descendants(Tfd + "TimbreFiscalDigital").First().Attribute(atributo);
        }

        static object[] Estatus(string codigo)
        {
            return new object[] { new XAttribute("CodEstatus", codigo), new XAttribute("Mensaje",
                codigo == "5000" ? "Solicitud Aceptada" : codigo == "300" ? "Usuario No Válido" : "No se encontró la información") };
        }

        static XElement Cuerpo(XElement encabezado, XElement cuerpo)
        {
            return new XElement(Soap + "Envelope", encabezado == null ? null : new XElement(Soap + "Header", encabezado), new XElement(Soap + "Body", cuerpo));
        }

        static XElement Falla(string mensaje)
        {
            return Cuerpo(null, new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", mensaje)));
        }

        static void Responde(HttpListenerContext contexto, XElement sobre)
        {
            byte[] datos = Encoding.UTF8.GetBytes(sobre.ToString(SaveOptions.DisableFormatting));
            contexto.Response.StatusCode = sobre.Descendants(Soap + "Fault").Any() ? 500 : 200;
            contexto.Response.ContentType = "text/xml; charset=utf-8";
            contexto.Response.OutputStream.Write(datos, 0, datos.Length);
            contexto.Response.Close();
        }
    }
}
