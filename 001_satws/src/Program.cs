namespace sat_ws
{
    class Program
    {
        /// <summary>
        /// Creates the request log and the status log beside the executable, then runs the
        /// '#'-separated parameter string given as the only argument.
        /// </summary>
        static void Main(string[] args)
        {
            XMLSolicitudes.CrearXMLSolicitudes();
            XMLValidacionesCFDIanteSAT.CrearXMLValidacionesCFDI();

            string RutaDescarga, RutaPFX, Contraseña, RFCEmisor, FechaInicialCadena, FechaFinalCadena, TipoDescarga;
            ExecuteFunction.ValidaPeticion(args[0], out RutaDescarga, out RutaPFX, out Contraseña, out RFCEmisor, out FechaInicialCadena, out FechaFinalCadena, out TipoDescarga);
        }
    }
}
