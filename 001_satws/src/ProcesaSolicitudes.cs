/*
 * Holds the two top-level flows of the download service. The first authenticates, files an
 * issuer-side and a receiver-side download request, stores their ids through XMLSolicitudes, and
 * immediately tries to verify and download each one. The second authenticates and hands stored
 * requests that are not yet downloaded to XMLSolicitudes for another attempt. Both get a fresh
 * token from Autentication using the PFX path and password, and pass that token to every service
 * call that follows. Failures detected here come back to the caller as text in an out message.
 */
using System;
using System.Data.SqlClient;

namespace sat_ws
{
    class ProcesaSolicitudes
    {        
        #region Generación de Solicitudes de CFDI
        /// <summary>
        /// MensajeError stays empty on success. RFCEmisor and RFCReceptor pass unchanged to
        /// Request, the request log and the verifiers.
        /// </summary>
        public static void GenerarSolicitudDescargaCFDI33(string RutaPFX, string Contraseña, string RutaDescarga, string RFCEmisor, string RFCReceptor, DateTime FechaInicial, DateTime FechaFinal,  String TipoDescarga, out string MensajeError)
        {
            Autentication authentication = new Autentication(RutaPFX, Contraseña);
            MensajeError = "";
            string token = authentication.AuthenticationToken();
            // A token starting with "Error - ", or no token, comes back as the error message.
            if (token == null || token.StartsWith("Error - "))
            {
                MensajeError = token ?? "No sepudo generar el token de autenticación";
                return;
            }
            if (token != null)
            {
                Console.WriteLine("Autentication token obtenido");
                // Request keeps the PFX path and password, so each request it builds is signed
                // separately.
                Request request = new Request(RutaPFX, Contraseña, token,RFCEmisor, RFCReceptor);

                sat_ws.Requester.RespuestaSolicitudDescMasTercero REsEmisor = new sat_ws.Requester.RespuestaSolicitudDescMasTercero();
                sat_ws.Requester.RespuestaSolicitudDescMasTercero RESReceptor = new sat_ws.Requester.RespuestaSolicitudDescMasTercero();

                // Type 0 asks for CFDI where RFCEmisor is the issuer, and type 1 for those where
                // it is the receiver. Both calls are made before either answer is checked.
                REsEmisor = request.GenerarSolicitud(0, RFCEmisor, RFCReceptor, FechaInicial, FechaFinal, TipoDescarga);
                RESReceptor = request.GenerarSolicitud(1, RFCEmisor, RFCReceptor, FechaInicial, FechaFinal, TipoDescarga);

                string IDSolicitudEmisor = "";
                string IDSolicitudReceptor = "";
                // A missing IdSolicitud returns at once with the service's status code and
                // message. Nothing is then written to the request log, even if the other side
                // succeeded.
                if (REsEmisor.IdSolicitud != null) {
                    IDSolicitudEmisor = REsEmisor.IdSolicitud;
                }
                else { MensajeError = "Ha ocurrido un error al generar la solicitud de descarga al SAT: "+ REsEmisor.CodEstatus +" - "+ REsEmisor.Mensaje; return; }

                if(RESReceptor.IdSolicitud != null)
                {
                    IDSolicitudReceptor = RESReceptor.IdSolicitud;
                }
                else { MensajeError = "Ha ocurrido un error al generar la solicitud de descarga al SAT: " + RESReceptor.CodEstatus + " - " + RESReceptor.Mensaje; return; }

                // Both ids go into one log entry, which is why later status updates take both ids
                // plus "E" or "R" to find their side. The dates are stored as text through
                // Convert.ToString, so they follow the current culture.
                XMLSolicitudes.AgregarSolicitudXML(token, IDSolicitudEmisor, IDSolicitudReceptor, RFCEmisor, RFCReceptor, Convert.ToString(FechaInicial),Convert.ToString(FechaFinal), TipoDescarga);

                sat_ws.Verifier.RespuestaVerificaSolicitudDescMasTercero respuestaVerificacion = null;
              

                if (IDSolicitudEmisor != null)
                {
                    // Verification runs right after the request is filed. A request the service
                    // has not finished yet has its state logged and returns no packages, so no
                    // download happens here.
                    Verification verificacionEmitidos = new Verification(IDSolicitudEmisor, token);
                    respuestaVerificacion = verificacionEmitidos.MakeRequest(RutaPFX, Contraseña, RFCEmisor, IDSolicitudEmisor, IDSolicitudReceptor, "E");
                    if (respuestaVerificacion.IdsPaquetes != null)
                    {
                        DownloadPackage downloaderEmitidos = new DownloadPackage(respuestaVerificacion.IdsPaquetes, token);
                        downloaderEmitidos.MakeRequest(RutaPFX, Contraseña, RFCEmisor, "E", IDSolicitudEmisor, IDSolicitudReceptor, RutaDescarga);
                    }
                }
                if (IDSolicitudReceptor != null)
                {
                    Verification verificacionRecibidos = new Verification(IDSolicitudReceptor, token);
                    respuestaVerificacion = verificacionRecibidos.MakeRequest(RutaPFX, Contraseña,RFCEmisor, IDSolicitudEmisor, IDSolicitudReceptor,"R");
                    if (respuestaVerificacion.IdsPaquetes != null)
                    {                    
                        DownloadPackage downloaderRecibidos = new DownloadPackage(respuestaVerificacion.IdsPaquetes, token);
                        downloaderRecibidos.MakeRequest(RutaPFX, Contraseña, RFCEmisor, "R", IDSolicitudEmisor, IDSolicitudReceptor, RutaDescarga);
                    }
                }

            }

            // Reached only on the success path; it waits for a line on standard input before
            // returning.
            Console.ReadLine();
        }



        //Descarga las Solicitudes
        public static bool DescargaCFDI33Solicitados(string RutaPFX, string Contraseña, string RutaDescarga, string RFCEmisor, string RFCReceptor,   DateTime FechaInicial, DateTime FechaFinal, out int NumSolicitudesPendientes , out string MensajeValidacion , out int NumPaquetesDescargadosEmitidos, out int NumPaquetesDescargadosRecibidos)
        {
            // The counts start at zero and stay there on every early return; only
            // BuscaSolicitudesNoDescargadas fills them.
            NumSolicitudesPendientes = 0;
            NumPaquetesDescargadosEmitidos = 0;
            NumPaquetesDescargadosRecibidos = 0;
            Autentication authentication = new Autentication(RutaPFX, Contraseña);
            string token = authentication.AuthenticationToken();
            // A token starting with "Error - " comes back as the validation message.
            if (token != null && token.StartsWith("Error - "))
            {
                MensajeValidacion = token;
                return false;
            }

            if (token != null)
            {
                Request request = new Request(RutaPFX, Contraseña, token, RFCEmisor, RFCReceptor);
                // The result, the counts and the message all come straight from the stored-request
                // search.
                return XMLSolicitudes.BuscaSolicitudesNoDescargadas(token, RutaPFX, Contraseña, RFCEmisor, RFCReceptor, RutaDescarga, out NumSolicitudesPendientes, out MensajeValidacion, out NumPaquetesDescargadosEmitidos, out NumPaquetesDescargadosRecibidos);
                
            }
            // When AuthenticationToken returns null, the fixed no-token message is returned
            // together with false.
            MensajeValidacion = "No sepudo generar el token de autenticación";
            return false;
        }
        #endregion
    }
}
