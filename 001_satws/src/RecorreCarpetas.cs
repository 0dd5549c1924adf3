using System;
using System.Linq;
using System.IO;
using sat_ws;
using System.Windows.Forms;

namespace sat_ws
{
    /// <summary>
    /// Recursive walkers over a folder tree. CarpetaOrigen is only passed down to the recursive
    /// calls.
    /// </summary>
    class RecorreCarpetas
    {
        /// <summary>
        /// Every .zip in RutaOrigen and its subfolders is unpacked into the single folder
        /// CarpetaDestino.
        /// </summary>
        public static void DescomprimeZipEncontrados(System.IO.DirectoryInfo RutaOrigen, string CarpetaOrigen,String CarpetaDestino, string extension)
        {
            FileInfo[] archivo = null;
            try
            {
                // GetFiles returns an empty array for an empty folder. The array is null only
                // after one of the two caught exceptions, and then the subfolders are not visited
                // either.
                archivo = RutaOrigen.GetFiles("*.zip");
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch(System.IO.DirectoryNotFoundException)
            {
            }
            if (archivo != null)
            {
                for (int i = 0; i < Enumerable.Count(archivo); i++)
                {
                    // The result is ignored. An archive that fails keeps its .zip name and is
                    // tried again on the next scan.
                    Zip.descomprime(RutaOrigen.FullName + "\\" + archivo[i].Name, CarpetaDestino, extension);
                }
                // GetDirectories is outside the try, so an access error here propagates to the
                // caller.
                foreach (System.IO.DirectoryInfo directorio in RutaOrigen.GetDirectories())
                {
                    DescomprimeZipEncontrados(directorio,  CarpetaOrigen, CarpetaDestino, extension);
                }
            }
        }

        /// <summary>
        /// Loads each .txt file and renames it to ".txt.procesado" so a rerun does not load it
        /// twice.
        /// </summary>
        public static void CargaMetadatosAXML(System.IO.DirectoryInfo RutaOrigen, string CarpetaOrigen)
        {
            System.IO.FileInfo[] archivo = null;
            try
            {
                archivo = RutaOrigen.GetFiles("*.txt");//txt
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch(System.IO.DirectoryNotFoundException)
            {
            }
            //archivo es null pues el arreglo ningun archivo posiblemente porque la carpeta esta vacia o no contiene archivos xml
            //si es asi se salta toda esta rutina y se sigue con el resto de directorios
            if (archivo != null)
            {
                for (int i = 0; i < Enumerable.Count(archivo); i++)
                {
                    String Archivo = RutaOrigen.FullName + "\\" + archivo[i].Name;
                    CargaMetadatos.AgregaTxtAXML(Archivo);
                    // The rename runs only after loading returns. A file whose load throws keeps
                    // its name and stops the walk.
                    File.Move(Archivo, Path.ChangeExtension( Archivo,".txt.procesado"));
                }
                foreach (System.IO.DirectoryInfo directorio in RutaOrigen.GetDirectories())
                {
                    CargaMetadatosAXML(directorio, CarpetaOrigen);
                }
            }
        }

        /// <summary>
        /// Same pattern as the .txt walk, for .xml files renamed to ".xml.procesado".
        /// </summary>
        public static void CargaCFDIXMLaXML(System.IO.DirectoryInfo RutaOrigen, string CarpetaOrigen)
        {
            System.IO.FileInfo[] archivo = null;
            try
            {
                archivo = RutaOrigen.GetFiles("*.xml");
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (System.IO.DirectoryNotFoundException)
            {
            }
            //archivo es null pues el arreglo ningun archivo posiblemente porque la carpeta esta vacia o no contiene archivos xml
            //si es asi se salta toda esta rutina y se sigue con el resto de directorios
            if (archivo != null)
            {
                for (int i = 0; i < Enumerable.Count(archivo); i++)
                {
                    String Archivo = RutaOrigen.FullName + "\\" + archivo[i].Name;
                    CargaCFDIXML.AgregaCFDIXMLAXML(Archivo);
                    File.Move(Archivo, Path.ChangeExtension(Archivo, ".xml.procesado"));
                }
                foreach (System.IO.DirectoryInfo directorio in RutaOrigen.GetDirectories())
                {
                    CargaCFDIXMLaXML(directorio, CarpetaOrigen);
                }
            }
        }

        /// <summary>
        /// Checks each .xml file with the status service. Files are not renamed, so every run
        /// checks them all again.
        /// </summary>
        public static void CargaCFDIXMLparaValidacionAnteWSSAT(System.IO.DirectoryInfo RutaOrigen, string CarpetaOrigen)
        {
            System.IO.FileInfo[] archivo = null;
            try
            {
                archivo = RutaOrigen.GetFiles("*.xml");
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (System.IO.DirectoryNotFoundException)
            {
            }
            //archivo es null pues el arreglo ningun archivo posiblemente porque la carpeta esta vacia o no contiene archivos xml
            //si es asi se salta toda esta rutina y se sigue con el resto de directorios
            string estatus;
            string codigoEstatus;
            string esCancelable;

            if (archivo != null)
            {
                for (int i = 0; i < Enumerable.Count(archivo); i++)
                {
                    // The out values are recorded only when ValidaEstatus returns true.
                    if (ValidaEstatusSATCFDI.ValidaEstatus(RutaOrigen.FullName + "\\" + archivo[i].Name, out estatus, out codigoEstatus, out esCancelable))
                    { XMLValidacionesCFDIanteSAT.AgregarEstatusCFDI(estatus,codigoEstatus, esCancelable); }
                }
                foreach (System.IO.DirectoryInfo directorio in RutaOrigen.GetDirectories())
                {
                    CargaCFDIXMLparaValidacionAnteWSSAT(directorio, CarpetaOrigen);
                }
            }
        }
    }
}
