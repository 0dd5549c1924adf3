/*
 * Runs one job described by a single parameter string. It parses '#'-separated key=value pairs,
 * builds a PFX from the FIEL certificate and key through GeneraPFX, and then, depending on
 * TipoDeProceso, asks ProcesaSolicitudes to generate new download requests, to verify and download
 * pending ones, or both. Errors and summaries are appended as timestamped lines to log files in
 * the Directorio_Bitacora folder. Several paths end the whole process with Environment.Exit(0)
 * instead of returning, so a caller sees the return value only when no exit branch is taken.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace sat_ws
{
    class ExecuteFunction
    {
        /// <summary>
        /// Every out value starts empty and keeps that value when its key is missing from
        /// cadenaParametros. RutaPFX is filled only once the PFX has been built.
        /// </summary>
        public static bool ValidaPeticion(string cadenaParametros, out string RutaDescarga, out string RutaPFX, out string Contraseña, out string RFCEmisor,out string FechaInicialCadena, out string FechaFinalCadena,out string TipoDescarga)
        {
            string RutaFielCer = "";
            string RutaFielKey = "";
            RFCEmisor = "";
            RutaDescarga = "";
            Contraseña = "";
            string RutaBitacora = "";
            RutaPFX = "";
            FechaInicialCadena="";
            FechaFinalCadena ="";
            string RutaLogSistema = "";
            string RFCOriginal = "";

            string TipoDeProcesoExecute = "";
            DateTime FechaInicialSistema =new DateTime();
            DateTime FechaFinalSistema =new DateTime();
            TipoDescarga = "";
            string BitacoraPeticiones = "";

            // Example: "RFC_Contribuyente=ABC#TipoDeProceso=2" splits into two pairs. Unknown keys
            // are ignored, and a repeated key keeps its last value.
            string[] arrParametros = cadenaParametros.Split('#');
            foreach (string p in arrParametros)
            {
                // The value is only the text between the first and second '='. A piece with no '='
                // whose text matches a key throws when index 1 is read.
                string[] RutaParametro = p.Split('=');
                if (RutaParametro[0] == "RFC_Contribuyente")
                {
                    // RFCOriginal keeps the same value, and it is later passed as the requesting
                    // RFC alongside RFCEmisor.
                    RFCEmisor = RutaParametro[1]; RFCOriginal= RutaParametro[1];
                }
                if(RutaParametro[0] == "TipoDeProceso")
                {
                    TipoDeProcesoExecute=RutaParametro[1];
                }

                if (RutaParametro[0] == "FechaIni_Consulta")
                {
                    // Convert.ToDateTime parses with the current culture, so the date text must be
                    // in a format that culture accepts. A bad value throws out of this method.
                    FechaInicialCadena = RutaParametro[1] + " 00:00:00.000";
                    FechaInicialSistema =Convert.ToDateTime( FechaInicialCadena); 
                }
                if (RutaParametro[0] == "FechaFin_Consulta")
                {
                    // The end time 23:59:59.999 makes the range cover the whole final day.
                    FechaFinalCadena = RutaParametro[1] + " 23:59:59.999";
                    FechaFinalSistema = Convert.ToDateTime(FechaFinalCadena);
                }
                if (RutaParametro[0] == "Directorio_Entrega")
                {
                    RutaDescarga = RutaParametro[1];
                }
                if (RutaParametro[0] == "Directorio_Bitacora")
                {
                    RutaBitacora = RutaParametro[1];
                    // The log paths use RFCEmisor as it stands when this key is read.
                    // RFC_Contribuyente must therefore come earlier in the string, or the files
                    // are named ".log" and "-Peticiones.log" with no RFC.
                    RutaLogSistema = RutaParametro[1]+"\\"+ RFCEmisor + ".log";
                    BitacoraPeticiones = RutaParametro[1] + "\\" + RFCEmisor + "-Peticiones.log";
                }
                if (RutaParametro[0] == "RUTA_FIEL_CER")
                {
                    RutaFielCer = RutaParametro[1];
                }
                if (RutaParametro[0] == "RUTA_FIEL_KEY")
                {
                    RutaFielKey = RutaParametro[1];
                }
                if (RutaParametro[0] == "FIEL_PASSWORD")
                {
                    Contraseña = RutaParametro[1];
                }
                if (RutaParametro[0] == "TipoDescarga")
                {
                    TipoDescarga = RutaParametro[1];
                }
            }

            // Any result that does not start with "Exito:" counts as a failure and is written to
            // the system log.
            string respuestaGeneraPFX = GeneraPFX.CreaPFX(RutaFielCer, RutaFielKey, Contraseña, RFCEmisor, RutaBitacora);

            if (respuestaGeneraPFX.StartsWith("Exito:"))
            {
                // This path must match the place where CreaPFX writes the file for this RFC.
                RutaPFX = RutaBitacora + "\\" + RFCEmisor + ".PFX";

                //Generación de metadatos
                if (TipoDeProcesoExecute == "1" || TipoDeProcesoExecute == "2")
                {

                    // TipoDeProceso 1 only generates requests and then exits. TipoDeProceso 2
                    // generates and then continues into verification and download below.
                    string MensajeValidacion;
                    ProcesaSolicitudes.GenerarSolicitudDescargaCFDI33(RutaPFX, Contraseña, RutaDescarga, RFCEmisor, RFCOriginal, FechaInicialSistema, FechaFinalSistema, TipoDescarga, out MensajeValidacion);
                    if (MensajeValidacion.Length > 0)
                    {
                        StringBuilder SBBitacoraSistemaError = new StringBuilder();
                        // Log lines read yyyy-MM-dd:HH:mm:ss-RFC-message. AppendAllText creates a
                        // missing log file but not its folder.
                        SBBitacoraSistemaError.Append(DateTime.Now.ToString("yyyy-MM-dd:HH:mm:ss") + "-" + RFCEmisor + "-" + MensajeValidacion);
                        SBBitacoraSistemaError.AppendLine();
                        File.AppendAllText(RutaLogSistema, SBBitacoraSistemaError.ToString());
                        SBBitacoraSistemaError.Clear();
                        // For type 2, an error here is logged and the run still goes on to the
                        // verification step.
                        if (TipoDeProcesoExecute == "1")
                        {
                            Environment.Exit(0);
                        }
                    }
                    else
                    {
                        if (TipoDeProcesoExecute == "1")
                        {
                            Environment.Exit(0);
                        }
                    }
                
                }

                //Proceso de verificación y descarga de  metadatos
                if (TipoDeProcesoExecute == "0" || TipoDeProcesoExecute == "2")
                { 
                    // Type 0 only verifies and downloads requests that are already stored; type 2
                    // reaches this point after generation.
                    string strMensajeAdicicional = "";

                    int NumSolicitudesPendientes ;
                    string MensajeValidacion2;
                    int NumPaquetesDescargados;
                    int NumPaquetesDescargadosRecibidos;
                    bool Resultado2 = ProcesaSolicitudes.DescargaCFDI33Solicitados(RutaPFX, Contraseña, RutaDescarga, RFCEmisor, RFCOriginal, FechaInicialSistema, FechaFinalSistema, out NumSolicitudesPendientes, out MensajeValidacion2,out NumPaquetesDescargados,out NumPaquetesDescargadosRecibidos);
                    if (MensajeValidacion2.Length > 0)
                    {
                        StringBuilder SBBitacoraSistemaError = new StringBuilder();
                        SBBitacoraSistemaError.Append(DateTime.Now.ToString("yyyy-MM-dd:HH:mm:ss") + "-" + RFCEmisor + "-" + MensajeValidacion2);
                        SBBitacoraSistemaError.AppendLine();
                        File.AppendAllText(RutaLogSistema, SBBitacoraSistemaError.ToString());
                        SBBitacoraSistemaError.Clear();
                        // Any validation message ends the process right after it is logged.
                        Environment.Exit(0);
                    }
                    else
                    {
                        // A false result with an empty message takes no exit branch and falls
                        // through to return true.
                        if (Resultado2)
                        {
                            strMensajeAdicicional = "El proceso de verificación y descarga de CFDI ha finalizado, " +
                                    "se identificarón un total de  "+ NumSolicitudesPendientes + " solicitudes que se encontraban pendientes de nueva verificación ante el SAT para su descarga,"+ 
                                    " de los cuales se descargaron "+ NumPaquetesDescargados + " paquetes como RFC Emisor y "+ NumPaquetesDescargadosRecibidos + " paquetes como RFC Receptor, "+
                                    "si existen paquetes pendientes aun de descarga y no se ha sobrepasado las 48 horas de la generación de la solicitud original, la causa mas probable es que el SAT aun no procesa dicha información para su descarga o no existen CFDI en ese rango de fecha para su descarga";

                            StringBuilder SBBitacoraPeticiones = new StringBuilder();
                            SBBitacoraPeticiones.Append(DateTime.Now.ToString("yyyy-MM-dd:HH:mm:ss") + "-" + RFCEmisor + "-" + strMensajeAdicicional);
                            SBBitacoraPeticiones.AppendLine();
                            // The summary goes to the requests log, not the system log, before the
                            // process exits.
                            File.AppendAllText(BitacoraPeticiones, SBBitacoraPeticiones.ToString());
                            SBBitacoraPeticiones.Clear();

                            Environment.Exit(0);

                        }
                    }
                }


            }
            else
            {
                // Without a PFX, neither step runs; the CreaPFX message is logged and the method
                // returns true.
                StringBuilder SBBitacoraSistemaError = new StringBuilder();
                SBBitacoraSistemaError.Append(DateTime.Now.ToString("yyyy-MM-dd:HH:mm:ss") + "-" + RFCEmisor + "-" + respuestaGeneraPFX);
                SBBitacoraSistemaError.AppendLine();
                File.AppendAllText(RutaLogSistema, SBBitacoraSistemaError.ToString());
                SBBitacoraSistemaError.Clear();
            }

            return true;
        }
    }
}
