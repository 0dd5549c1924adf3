/*
 * Files new bulk download requests. GenerarSolicitud opens a client, attaches the token as a WRAP
 * Authorization header, and sends one request built by SolicitudEmisor or SolicitudReceptor. Each
 * request is signed through Signer using the PFX kept in this object. The constructor must receive
 * the PFX path, its password and a token before any request is sent.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web;

namespace sat_ws
{
    class Request
    {
        /// <summary>
        /// Path of the PFX file used to sign every request built here.
        /// </summary>
        private String path;
        private String password;
        private String token;
        /// <summary>
        /// The builder methods use their RFC parameters, not these two fields.
        /// </summary>
        private String RFCEmisor;
        private String RFCReceptor;
        public Request(String path,String password, String token, String RFCEmisor, String RFCReceptor)
        {
            this.path = path;
            this.password = password;
            this.token = token;

            this.RFCEmisor = RFCEmisor;
            this.RFCReceptor = RFCReceptor;
        }

        #region Genera la solicitudes de descarga tanto de los CFDI como Emisor así como Receptor

        /// <summary>
        /// The service response is returned as is, including a refusal with its status code; a
        /// failing call throws out of this method.
        /// </summary>
        public sat_ws.Requester.RespuestaSolicitudDescMasTercero GenerarSolicitud(int TipoSolicitud, string RFCEmisor, string RFCReceptor, DateTime FechaInicial , DateTime FechaFinal, String TipoDescarga)
        {
            
            sat_ws.Requester.SolicitaDescargaServiceClient servicio = new sat_ws.Requester.SolicitaDescargaServiceClient();
            sat_ws.Requester.RespuestaSolicitudDescMasTercero respuesta = null;

            using (OperationContextScope scope = new OperationContextScope(servicio.InnerChannel))
            {

                HttpRequestMessageProperty p = new HttpRequestMessageProperty();
                // The token is URL-decoded before it goes into the header, so any %-escapes in it
                // become plain characters again.
                p.Headers["Authorization"] = "WRAP access_token=\"" + HttpUtility.UrlDecode(token) + "\"";
                OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = p;

                // Type 0 builds the issuer-side request; any other value builds the receiver-side
                // one.
                if (TipoSolicitud == 0 ) {  respuesta = servicio.SolicitaDescarga(SolicitudEmisor( RFCEmisor , RFCReceptor, FechaInicial, FechaFinal, TipoDescarga)); }

                else {  respuesta = servicio.SolicitaDescarga(SolicitudReceptor(RFCEmisor, RFCReceptor, FechaInicial, FechaFinal, TipoDescarga)); }
            }
            servicio.Close();

            return respuesta;
        }

        private sat_ws.Requester.SolicitudDescargaMasivaTercero SolicitudEmisor(string RFCEmisor, string RFCReceptor, DateTime FechaInicial, DateTime FechaFinal, String TipoDescarga)
        {
            sat_ws.Requester.SolicitudDescargaMasivaTercero solicitud = new sat_ws.Requester.SolicitudDescargaMasivaTercero();
            solicitud.FechaInicial = FechaInicial;
            solicitud.FechaFinal = FechaFinal;
            // Issuer side: RFCEmisor filters by issuer, and RFCReceptor is sent as the requesting
            // RFC.
            solicitud.RfcEmisor = RFCEmisor;
            solicitud.RfcSolicitante = RFCReceptor;

            // Only the exact text "CFDI" asks for the invoices themselves. Any other value,
            // including empty, asks for metadata.
            if (TipoDescarga == "CFDI")
            {
                solicitud.TipoSolicitud = sat_ws.Requester.TipoDescargaMasivaTerceros.CFDI;
            }
            else
            {
                solicitud.TipoSolicitud = sat_ws.Requester.TipoDescargaMasivaTerceros.Metadata;
            }

            // The signature is computed last, after every field it must cover has been set.
            solicitud.Signature = new Signer(path, password).Signature(solicitud);
            return solicitud;
        }

        private sat_ws.Requester.SolicitudDescargaMasivaTercero SolicitudReceptor(string RFCEmisor, string RFCReceptor, DateTime FechaInicial, DateTime FechaFinal, String TipoDescarga)
        {
            sat_ws.Requester.SolicitudDescargaMasivaTercero solicitud = new sat_ws.Requester.SolicitudDescargaMasivaTercero();
            solicitud.FechaInicial = FechaInicial;
            solicitud.FechaFinal = FechaFinal;
            // Receiver side: the same RFC goes into RfcReceptor instead, so the service selects
            // documents received by it.
            solicitud.RfcReceptor = RFCEmisor;
            solicitud.RfcSolicitante = RFCReceptor;

            if (TipoDescarga == "CFDI")
            {
                solicitud.TipoSolicitud = sat_ws.Requester.TipoDescargaMasivaTerceros.CFDI;
            }
            else
            {
                solicitud.TipoSolicitud = sat_ws.Requester.TipoDescargaMasivaTerceros.Metadata;
            }

            solicitud.Signature = new Signer(path, password).Signature(solicitud);
            return solicitud;
        }

        #endregion
    }
}
