/*
 * Turns a certificate file and its password-protected PKCS#8 key into a PFX, and also writes a PEM
 * copy of the certificate; both files are named after the RFC and placed in the given folder. The
 * steps stop at the first failure, print the library's error text to the console and return a
 * message string rather than throwing.
 */
using Chilkat;
using System;


namespace sat_ws
{
    class GeneraPFX
    {
        public static string CreaPFX(string RutaCer, string RutaKey, string Contraseña, string RFC, string RutaCarpetaPFXAGenerar)
        {
            String RutaPEM = RutaCarpetaPFXAGenerar + "\\" + RFC + ".pem";

            String RutaPFX = RutaCarpetaPFXAGenerar + "\\" + RFC + ".pfx";

            Chilkat.Cert cert = new Chilkat.Cert();
            Chilkat.PrivateKey key = new Chilkat.PrivateKey();

            if (cert.LoadFromFile(RutaCer) != true)
            {
                Console.WriteLine(cert.LastErrorText);
                return "No se pudo cargar el certificado ingresado";
            }

            if (key.LoadPkcs8EncryptedFile(RutaKey, Contraseña) != true)
            {
                Console.WriteLine(key.LastErrorText);
                return "No se pudo cargar la llave ingresada";
            }

            cert.ExportCertPemFile(RutaPEM);


            if (cert.SetPrivateKey(key) != true)
            {
                Console.WriteLine(cert.LastErrorText);
                return "No se pudo generar el archivo .PEM";
            }

            // The password that decrypts the key also protects the PFX, and true asks for the
            // certificate chain to be included.
            if (cert.ExportToPfxFile(RutaPFX, Contraseña, true) != true)
            {
                Console.WriteLine(cert.LastErrorText);
                return "Error: No se pudo generar el archivo .PFX";
            }

            return "Exito: El archivo PFX se ha creado de forma exitosa en la carpeta definida, la contraseña es la misma definida en la llave de la FIEL, para iniciar la descarga cargue el PFX generado";
        }
    }
}
