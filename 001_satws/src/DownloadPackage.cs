/*
 * Downloads the packages that a verified request produced. For each package id it sends a signed
 * download request over one authorized channel, writes a returned package as a zip into the
 * delivery folder, and records the outcome in the request log through XMLSolicitudes. The
 * constructor fixes the package ids and the token. MakeRequest then uses Request to build and sign
 * each call and ProcessFile to write each stream. A non-success status on one package does not
 * stop the remaining packages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows.Forms;

namespace sat_ws
{
    class DownloadPackage
    {
        /// <summary>
        /// Package ids taken from the verification response; each one becomes one download call.
        /// </summary>
        private String[] packages;
        /// <summary>
        /// Access token, sent unchanged in the Authorization header of every download call.
        /// </summary>
        private String token;

        public DownloadPackage(String[] packages, String token)
        {
            this.packages = packages;
            this.token = token;
        }

        #region Descargar Facturas de la solicitud.
        /// <summary>
        /// The path parameters pass straight to ProcessFile. IdSolicitudCFDIEmitidos and
        /// IdSolicitudCFDIRecibidos, together with RFCDescargaComo ("E" or "R"), pick which side of
        /// the logged request each status update touches.
        /// </summary>
        public sat_ws.Downloader.RespuestaDescargaMasivaTercerosSalida MakeRequest( string RutaPFX, string Contraseña, string RFCEmisor, String RFCDescargaComo, String IdSolicitudCFDIEmitidos, string IdSolicitudCFDIRecibidos, String RutaDescaga )
        {
            sat_ws.Downloader.DescargaMasivaTercerosServiceClient servicio = new sat_ws.Downloader.DescargaMasivaTercerosServiceClient();
            sat_ws.Downloader.RespuestaDescargaMasivaTercerosSalida response = null;
            // The scope makes this channel's context current, so the header property set below
            // travels with every Descargar call made inside it, including each pass of the loop.
            using (OperationContextScope scope = new OperationContextScope(servicio.InnerChannel))
            {

                HttpRequestMessageProperty p = new HttpRequestMessageProperty();
                // Example: a token value abc yields the header WRAP access_token="abc".
                p.Headers["Authorization"] = "WRAP access_token=\"" + token + "\"";
                OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = p;

                foreach (string packageId in packages)
                {
                    System.IO.Stream retorno = null;
                    // Each package gets a freshly signed request. The package bytes come back
                    // through the out stream, not through the return value.
                    sat_ws.Downloader.RespuestaDescargaMasivaTerceros DescargaMetadataResultado = servicio.Descargar(this.Request(packageId, RutaPFX, Contraseña, RFCEmisor), out retorno );

                    // Only status code 5000 leads to writing the file. Any other code logs state 3
                    // with the service message and code, and the loop moves on to the next
                    // package.
                    if (DescargaMetadataResultado.CodEstatus == "5000")
                    {
                        ProcessFile(retorno, RutaDescaga, RFCEmisor, RFCDescargaComo , IdSolicitudCFDIEmitidos, IdSolicitudCFDIRecibidos);
                    }
                    else
                    {
                        XMLSolicitudes.ActualizarSolicitudXML(IdSolicitudCFDIEmitidos, IdSolicitudCFDIRecibidos, "3", "Momento Descarga ==> " + DescargaMetadataResultado.Mensaje,RFCDescargaComo, DescargaMetadataResultado.CodEstatus, false);
                    }
                }
            }
            servicio.Close();

            return response;
        }

        private sat_ws.Downloader.PeticionDescargaMasivaTerceros Request(string packageId,  string RutaPFX, string Contraseña, string RFCEmisor)
        {
            // The signer reloads the PFX from RutaPFX with Contraseña for every package.
            Signer sig = new Signer(RutaPFX, Contraseña);

            sat_ws.Downloader.PeticionDescargaMasivaTerceros peticion = new sat_ws.Downloader.PeticionDescargaMasivaTerceros()
            {
                IdPaquete = packageId,
                RfcSolicitante = RFCEmisor
            };
            // Signing must come after IdPaquete and RfcSolicitante are set, because the digest
            // covers the serialized request.
            peticion.Signature = sig.SignatureDownloader(peticion);
            return peticion;
        }

        private void ProcessFile(System.IO.Stream package,   String RutaDescarga, string RFCEmisor, string RFCDescargaCFDIComo, string IdSolicitudCFDIEmitidos, string IdSolicitudCFDIRecibidos)
        {
            try
            {
                string archivo = "";
                string ArchivoTemporal = "";
                // Next(0, 1000000) gives a number from 0 through 999999, which goes into both file
                // names. If two downloads for the same RFC and side draw the same number, the
                // later file overwrites the earlier one.
                string NumeroAleatorio = new Random().Next(0, 1000000).ToString();

                // When RFCDescargaCFDIComo is neither "E" nor "R", both paths stay empty.
                // File.Create then throws, and the catch's state "8" matches no side.
                if (RFCDescargaCFDIComo == "E") { archivo = RutaDescarga + "\\" + RFCEmisor + "-ComoEmisor-"+NumeroAleatorio + ".zip"; }
                // Example: RFCEmisor ABC, number 42 and side "R" give RutaDescarga followed by
                // \ABC-ComoReceptor-42.zip.
                if (RFCDescargaCFDIComo == "R") { archivo = RutaDescarga + "\\" + RFCEmisor + "-ComoReceptor-"+ NumeroAleatorio + ".zip"; }

                string RutaOrigen = Application.StartupPath;
                // The temporary folder sits under the executable's startup folder, so that
                // location must be writable.
                String CarpetaTemporalContenedora = RutaOrigen + "\\ContenedorInternoCFDI";//Carpeta temporal donde se copia el zip descargado

                if (RFCDescargaCFDIComo == "E") { ArchivoTemporal = CarpetaTemporalContenedora + "\\" + RFCEmisor + "-ComoEmisor-" + NumeroAleatorio + ".zip"; }
                if (RFCDescargaCFDIComo == "R") { ArchivoTemporal = CarpetaTemporalContenedora + "\\" + RFCEmisor + "-ComoReceptor-" + NumeroAleatorio + ".zip"; }

                if (!Directory.Exists(CarpetaTemporalContenedora))
                {
                    Directory.CreateDirectory(CarpetaTemporalContenedora);
                }
                // File.Create truncates any existing file of the same name. The package stream is
                // copied from its current position to its end.
                using (FileStream file = System.IO.File.Create(ArchivoTemporal))
                {
                    package.CopyTo(file);
                }
                
                // The delivery copy overwrites a file of the same name, and the temporary copy is
                // left in place.
                File.Copy(ArchivoTemporal, archivo, true);

                // State 7 is written only after both the temporary file and the delivery copy
                // exist.
                XMLSolicitudes.ActualizarSolicitudXML(IdSolicitudCFDIEmitidos, IdSolicitudCFDIRecibidos, "7", "Descarga exitosa",RFCDescargaCFDIComo, "",false);
            }
            catch (Exception ex)
            {
                XMLSolicitudes.ActualizarSolicitudXML(IdSolicitudCFDIEmitidos, IdSolicitudCFDIRecibidos, "8", "Error al realizar la descarga local",RFCDescargaCFDIComo,"", false);
            }
        }

        #endregion
    }
}
