/*
 * Extracts chosen entries from zip archives and packs a folder into a zip. descomprime writes
 * every entry whose name ends with the given extension into a target folder, skips entries that
 * would land outside it, and renames the archive once something has been extracted. comprime zips
 * a whole folder into CFDI.zip. Both report failure as false instead of throwing.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace sat_ws
{
    class Zip
    {
        /// <summary>
        /// Returns true even when no entry matched; any exception, such as an unreadable archive,
        /// returns false.
        /// </summary>
        public static bool descomprime(string rutaArchivoADescomprimir, string rutaArchivoDescomprimido , string extension)
        {
            try
            {

                string fullZipToPath = Path.GetFullPath(rutaArchivoADescomprimir);
                if (!fullZipToPath.EndsWith(".zip"))
                    fullZipToPath = fullZipToPath + Path.DirectorySeparatorChar;
                if (!Directory.Exists(rutaArchivoDescomprimido))
                {
                    Directory.CreateDirectory(rutaArchivoDescomprimido);
                }
                bool existe = false;
                string carpetaDestino = Path.GetFullPath(rutaArchivoDescomprimido);
                // The trailing separator makes the prefix check below compare whole folder names,
                // so a sibling folder such as out2 does not pass as out.
                if (!carpetaDestino.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    carpetaDestino = carpetaDestino + Path.DirectorySeparatorChar;

                using (ZipArchive archivo = ZipFile.OpenRead(rutaArchivoADescomprimir))
                {
                    foreach (ZipArchiveEntry file in archivo.Entries)
                    {
                        // The match is on the end of the entry name and ignores case, so both
                        // "xml" and ".xml" select a.XML.
                        if (file.FullName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                        {
                            // Example: an entry named ..\x.xml resolves to the parent of the
                            // target folder, fails the prefix test and is skipped.
                            string rutaDestino = Path.GetFullPath(rutaArchivoDescomprimido + "\\" + file.FullName);
                            if (!rutaDestino.StartsWith(carpetaDestino, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            // An existing file of the same name is overwritten. An entry inside a
                            // subfolder needs that subfolder to exist, otherwise extraction throws
                            // and the method returns false.
                            file.ExtractToFile(rutaDestino, true);
                            existe = true;
                        }
                    }
                }
                if (existe)
                {
                    // Example: a.zip becomes a.zip.descomprimidoXML. If that name already exists,
                    // the move throws and the method returns false.
                    File.Move(rutaArchivoADescomprimir, Path.ChangeExtension(rutaArchivoADescomprimir, ".zip.descomprimidoXML"));
                }
                return true;

            }
            catch (Exception) { return false; }
        }

        public static bool comprime(string rutaCarpetaAComprimir, string rutaCarpetaComprimido)
        {
            try
            {
                if (!Directory.Exists(rutaCarpetaComprimido))
                {
                    Directory.CreateDirectory(rutaCarpetaComprimido);
                }
                // CreateFromDirectory throws when CFDI.zip already exists in the target folder,
                // and this method then returns false.
                ZipFile.CreateFromDirectory(rutaCarpetaAComprimir, rutaCarpetaComprimido + "\\CFDI.zip");
                return true;
            }
            catch (Exception) { return false; }
        }

    }
}
