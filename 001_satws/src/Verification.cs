/*
 * Checks the state of one filed download request. MakeRequest opens a client, attaches the token
 * as a WRAP Authorization header, and sends a request built and signed by Request. It writes the
 * returned state and message to the request log through XMLSolicitudes. The response goes back to
 * the caller, whose IdsPaquetes lists the packages once they are ready.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web;

namespace sat_ws
{
    class Verification
    {
        /// <summary>
        /// Id of the filed request being checked, set once in the constructor.
        /// </summary>
        private String id;
        private String token;

        public Verification(String idRequest, String token)
        {
            this.id = idRequest;
            this.token = token;
        }

        #region Realiza la verificación de la solicitud
       
        /// <summary>
        /// Returns null when the service call itself throws, because every exception is caught
        /// here. RFCDescargaCFDIComo ("E" or "R") picks which side of the logged request to update.
        /// </summary>
        public sat_ws.Verifier.RespuestaVerificaSolicitudDescMasTercero MakeRequest(string RutaPFX, string Contraseña, string RFCEmisor,string IdSolicitudCFDIEmitidos, string IdSolicitudCFDIRecibidos, String RFCDescargaCFDIComo)
        {
            sat_ws.Verifier.VerificaSolicitudDescargaServiceClient servicio = new sat_ws.Verifier.VerificaSolicitudDescargaServiceClient();
            sat_ws.Verifier.RespuestaVerificaSolicitudDescMasTercero response = null;
            using (OperationContextScope scope = new OperationContextScope(servicio.InnerChannel))
            {

                HttpRequestMessageProperty p = new HttpRequestMessageProperty();
                // The token is placed into the header as is, with no URL decoding.
                p.Headers["Authorization"] = "WRAP access_token=\"" + token + "\"";
                OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = p;
                try
                {                
                    response = servicio.VerificaSolicitudDescarga(this.Request( RutaPFX, Contraseña, RFCEmisor));

                    int Estado = response.EstadoSolicitud;

                    // Between this check and the next one, every state of zero or more is logged
                    // with its message and code; only a negative state logs nothing.
                    if (Estado > 3 || response.EstadoSolicitud == 0)
                    {
                        ///Error En La Validación
                        XMLSolicitudes.ActualizarSolicitudXML(IdSolicitudCFDIEmitidos, IdSolicitudCFDIRecibidos, Estado.ToString(),
                            response.Mensaje,RFCDescargaCFDIComo, response.CodigoEstadoSolicitud, true);

                    }
                    // States 1 to 3 get the same update as the branch above.
                    if (Estado == 1 || Estado == 2 || Estado == 3)
                    {
                        ///Sigue Pendiente La Validación, En Lo General
                        XMLSolicitudes.ActualizarSolicitudXML(IdSolicitudCFDIEmitidos, IdSolicitudCFDIRecibidos, Estado.ToString(),
                            response.Mensaje, RFCDescargaCFDIComo, response.CodigoEstadoSolicitud, true);
                    }

                }
                catch (Exception ex)
                {
                    
                }
            }
            // A failed call can leave the channel faulted, and only Abort releases it then.
            if (servicio.State == CommunicationState.Faulted) { servicio.Abort(); } else { servicio.Close(); }
            return response;
        }
       
        private sat_ws.Verifier.VerificaSolicitudDescargaMasivaTercero Request(string RutaPFX, string Contraseña, string RFCEmisor)
        {
            // The requester RFC is the caller's RFCEmisor; signing happens only after both fields
            // are set.
            sat_ws.Verifier.VerificaSolicitudDescargaMasivaTercero solicitud = new sat_ws.Verifier.VerificaSolicitudDescargaMasivaTercero()
            {
                IdSolicitud = id,
                RfcSolicitante = RFCEmisor
            };
            solicitud.Signature = new Signer(RutaPFX, Contraseña).SignatureVerifier(solicitud);
            return solicitud;

        }
        #endregion
    }
}
