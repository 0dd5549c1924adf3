/*
 * Keeps a log of bulk-download requests in an XML file beside the executable and drives their
 * follow-up. CrearXMLSolicitudes creates the file with an empty root element if it is missing, and
 * must run before the other methods, since each of them loads the file and fails without it.
 * AgregarSolicitudXML appends one Solicitud element per request, and ActualizarSolicitudXML writes
 * the emitter or receiver side's state back onto matching elements. BuscaSolicitudesNoDescargadas
 * reads those states to decide which sides to pass to Verification and DownloadPackage. The file
 * path is the only state the methods share.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Windows.Forms;
using System.Data;

namespace sat_ws
{
    class XMLSolicitudes
    {
        public static void CrearXMLSolicitudes()
        {
            // The same path is rebuilt in each method, so all of them read and write one shared
            // file.
            string RutaXMLSolicitudes = Application.StartupPath + "\\" + "XMLSolicitudes.xml";

            // An existing file is left as it is, so requests logged in earlier runs are kept.
            if (!File.Exists(RutaXMLSolicitudes))
            {
                XDocument xDocument = new XDocument(
                                        new XDeclaration("1.0", "utf-8", "yes"),
                                        new XElement("SolicitudesDescargaMasivaSATCFDI33"));

                xDocument.Save(RutaXMLSolicitudes);
            }
        }

        /// <summary>
        /// Every call appends a new element without checking for an existing one with the same IDs;
        /// if two elements share them, ActualizarSolicitudXML later updates both.
        /// </summary>
        public static void AgregarSolicitudXML(string Token, string IdSolicitudCFDIEmitidos, string IdSolicitudCFDIRecibidos, string RFCEmisor, string RFCReceptor, string FechaInicio, string FechaFin, string TipoDescarga)
        {
            string RutaXMLSolicitudes = Application.StartupPath + "\\" + "XMLSolicitudes.xml";

            XDocument xDocument = XDocument.Load(RutaXMLSolicitudes);

            // Every state, code and counter starts at "0", outside the pending set "1" to "3", so
            // BuscaSolicitudesNoDescargadas skips a new request until ActualizarSolicitudXML moves
            // a side into that set. FechaSolicitud is local time with milliseconds, and PackageID
            // holds the emitted-side ID.
            XElement Solicitud = new XElement("Solicitud", new XAttribute("TipoDescarga", TipoDescarga),
                                                           new XAttribute("EstadoDescargaEmisor", "0"), 
                                                           new XAttribute("EstadoDescargaReceptor", "0"),
                                                           new XAttribute("CodigoEstadoSolicitudEmisor", "0"),
                                                           new XAttribute("CodigoEstadoSolicitudReceptor", "0"),
                                                           new XAttribute("NumVerificacionesEjecutadasEmisor", "0"),
                                                           new XAttribute("NumVerificacionesEjecutadasReceptor", "0"),
                                                           new XAttribute("MensajeSATDescargaEmisor", ""),
                                                           new XAttribute("MensajeSATDescargaReceptor", ""),
                                                           new XAttribute("FechaSolicitud", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff")),
                                                           new XAttribute("FechaFin", FechaFin),
                                                           new XAttribute("FechaInicio", FechaInicio),
                                                           new XAttribute("RFCReceptor", RFCReceptor),
                                                           new XAttribute("RFCEmisor", RFCEmisor),
                                                           new XAttribute("IdSolicitudCFDIRecibidos", IdSolicitudCFDIRecibidos),
                                                           new XAttribute("IdSolicitudCFDIEmitidos", IdSolicitudCFDIEmitidos),
                                                           new XAttribute("PackageID", IdSolicitudCFDIEmitidos),
                                                           new XAttribute("Token", Token));

            xDocument.Element("SolicitudesDescargaMasivaSATCFDI33").Add(Solicitud);

            xDocument.Save(RutaXMLSolicitudes);

        }

        /// <summary>
        /// Changes only elements whose two IDs both match, and within them only the side named by
        /// RFCDescargaCFDIComo: "E" for the emitter attributes, "R" for the receiver ones. Any
        /// other value, or no matching element, changes nothing, though the file is still saved.
        /// </summary>
        public static void ActualizarSolicitudXML(string IdSolicitudCFDIEmitidos, string IdSolicitudCFDIRecibidos, string Estado, string MensajeSAT, string RFCDescargaCFDIComo, string CodigoEstadoSolicitud, bool ActualizarNumVerificaciones)
        {
            string RutaXMLSolicitudes = Application.StartupPath + "\\" + "XMLSolicitudes.xml";

            XDocument xDocument = XDocument.Load(RutaXMLSolicitudes);

            foreach (var element in xDocument.Elements("SolicitudesDescargaMasivaSATCFDI33").Elements("Solicitud").Select(c => c))
            {
                // Reading .Value assumes each element carries both ID attributes, as the ones
                // added by AgregarSolicitudXML do; a missing attribute would throw here.
                if (element.Attribute("IdSolicitudCFDIEmitidos").Value == IdSolicitudCFDIEmitidos && element.Attribute("IdSolicitudCFDIRecibidos").Value == IdSolicitudCFDIRecibidos)
                {
                    if (RFCDescargaCFDIComo == "E")
                    {
                        element.Attribute("EstadoDescargaEmisor").Value = Estado;                        
                        element.Attribute("MensajeSATDescargaEmisor").Value = MensajeSAT;
                        element.Attribute("CodigoEstadoSolicitudEmisor").Value = CodigoEstadoSolicitud;
                        if (ActualizarNumVerificaciones==true)
                        {
                            // The counter is stored as text, so it is parsed, incremented and
                            // written back: "2" becomes "3". A non-numeric value makes
                            // Convert.ToInt32 throw.
                            element.Attribute("NumVerificacionesEjecutadasEmisor").Value = Convert.ToString(Convert.ToInt32(element.Attribute("NumVerificacionesEjecutadasEmisor").Value) + 1);
                        }
                    }

                    if (RFCDescargaCFDIComo == "R")
                    {
                        element.Attribute("EstadoDescargaReceptor").Value = Estado;
                        element.Attribute("MensajeSATDescargaReceptor").Value = MensajeSAT;
                        element.Attribute("CodigoEstadoSolicitudReceptor").Value = CodigoEstadoSolicitud;
                        if (ActualizarNumVerificaciones == true)
                        {
                            element.Attribute("NumVerificacionesEjecutadasReceptor").Value = Convert.ToString(Convert.ToInt32(element.Attribute("NumVerificacionesEjecutadasReceptor").Value) + 1);
                        }
                    }
                }
            }
            xDocument.Save(RutaXMLSolicitudes);
        }

        /// <summary>
        /// Results come back through the out parameters: the number of pending requests, and how
        /// many verification responses on each side carried package IDs.
        /// </summary>
        public static Boolean BuscaSolicitudesNoDescargadas(string Token, string RutaPFX, string Contraseña, string RFCEmisor, string RFCReceptor, string RutaDescarga, out int NumSolicitudesPendientes, out string MensajeValidacion, out int NumPaquetesDescargadosEmitidos, out int NumPaquetesDescargadosRecibidos)
        {
            string RutaXMLSolicitudes = Application.StartupPath + "\\" + "XMLSolicitudes.xml";

            // States are read from this copy, loaded once at the start; anything written to the
            // file during the loop is not seen by it.
            XDocument xDocument = XDocument.Load(RutaXMLSolicitudes);


            NumSolicitudesPendientes = 0;
            MensajeValidacion = "";
            NumPaquetesDescargadosEmitidos = 0;
            NumPaquetesDescargadosRecibidos = 0;

          
            foreach (var element in xDocument.Elements("SolicitudesDescargaMasivaSATCFDI33").Elements("Solicitud").Select(c => c))
            {
                sat_ws.Verifier.RespuestaVerificaSolicitudDescMasTercero Respuesta = null;
                

                // Only a request with a side in state "1", "2" or "3" is still pending.
                if (new[] { "1", "2", "3" }.Contains(element.Attribute("EstadoDescargaEmisor").Value) || new[] { "1", "2", "3" }.Contains(element.Attribute("EstadoDescargaReceptor").Value))
                {
                    // A request counts once even when both sides are pending: emitter "2" with
                    // receiver "0" adds 1, and so does emitter "1" with receiver "3".
                    NumSolicitudesPendientes += 1;
                }

                string IdSolicitudCFDIEmitidos = element.Attribute("IdSolicitudCFDIEmitidos").Value;
                string IdSolicitudCFDIRecibidos = element.Attribute("IdSolicitudCFDIRecibidos").Value;
                                
                // Each side is handled on its own, so a request pending on both sides gets two
                // verifications, emitter first.
                if (element.Attribute("EstadoDescargaEmisor").Value == "1" || element.Attribute("EstadoDescargaEmisor").Value == "2" || element.Attribute("EstadoDescargaEmisor").Value == "3")
                {
                    if (IdSolicitudCFDIEmitidos != null)
                    {
                        Verification v = new Verification(IdSolicitudCFDIEmitidos, Token);
                        // The "E" argument marks the emitter side; the receiver block passes "R"
                        // with the same IDs and credentials.
                        Respuesta = v.MakeRequest(RutaPFX, Contraseña, RFCEmisor, IdSolicitudCFDIEmitidos, IdSolicitudCFDIRecibidos, "E");                        

                        // Only a non-null package list leads to a download, and the counter grows
                        // by one per such response, not by the number of packages in it.
                        if (Respuesta.IdsPaquetes != null)
                        {
                            NumPaquetesDescargadosEmitidos = NumPaquetesDescargadosEmitidos + 1;
                            DownloadPackage d = new DownloadPackage(Respuesta.IdsPaquetes, Token);
                            d.MakeRequest(RutaPFX, Contraseña, RFCEmisor, "E", IdSolicitudCFDIEmitidos, IdSolicitudCFDIRecibidos, RutaDescarga);
                        }
                    }
                }

                if (element.Attribute("EstadoDescargaReceptor").Value == "1" || element.Attribute("EstadoDescargaReceptor").Value == "2" || element.Attribute("EstadoDescargaReceptor").Value == "3")
                {
                    if (IdSolicitudCFDIRecibidos != null)
                    {
                        Verification v = new Verification(IdSolicitudCFDIRecibidos, Token);
                        Respuesta = v.MakeRequest(RutaPFX, Contraseña, RFCEmisor, IdSolicitudCFDIEmitidos, IdSolicitudCFDIRecibidos, "R");

                        // Same rule as the emitter side: one count per response with a non-null
                        // package list.
                        if (Respuesta.IdsPaquetes != null)
                        {
                            NumPaquetesDescargadosRecibidos = NumPaquetesDescargadosRecibidos + 1;
                            DownloadPackage d = new DownloadPackage(Respuesta.IdsPaquetes, Token);
                            d.MakeRequest(RutaPFX, Contraseña, RFCEmisor, "R", IdSolicitudCFDIEmitidos, IdSolicitudCFDIRecibidos, RutaDescarga);
                        }
                    }
                }
            }

            MensajeValidacion = "";
                        
            return true;
        }
    }
}
