// Stand-in for the Chilkat library (not served here): only the members GeneraPFX calls, over BouncyCastle.
using System;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Chilkat
{
    public class Cert
    {
        private X509Certificate certificado;
        private AsymmetricKeyParameter llave;

        public string LastErrorText { get; private set; } = "";

        /// <summary>
        /// Loads a DER or PEM certificate.
        /// </summary>
        public bool LoadFromFile(string path)
        {
            try
            {
                certificado = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(path));
                if (certificado == null) { LastErrorText = "El archivo no contiene un certificado: " + path; }
                return certificado != null;
            }
            catch (Exception ex) { LastErrorText = ex.Message; return false; }
        }

        public bool ExportCertPemFile(string path)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(path)) { new PemWriter(sw).WriteObject(certificado); }
                return true;
            }
            catch (Exception ex) { LastErrorText = ex.Message; return false; }
        }

        /// <summary>
        /// Refuses a key whose modulus is not the certificate's.
        /// </summary>
        public bool SetPrivateKey(PrivateKey key)
        {
            RsaPrivateCrtKeyParameters privada = key.Llave as RsaPrivateCrtKeyParameters;
            RsaKeyParameters publica = certificado.GetPublicKey() as RsaKeyParameters;
            if (privada == null || publica == null || !privada.Modulus.Equals(publica.Modulus))
            {
                LastErrorText = "La llave privada no corresponde al certificado";
                return false;
            }
            llave = key.Llave;
            return true;
        }

        public bool ExportToPfxFile(string path, string password, bool includeChain)
        {
            try
            {
                Pkcs12Store pfx = new Pkcs12StoreBuilder().SetUseDerEncoding(true).Build();
                pfx.SetKeyEntry("FIEL", new AsymmetricKeyEntry(llave), new[] { new X509CertificateEntry(certificado) });
                using (FileStream fs = File.Create(path)) { pfx.Save(fs, password.ToCharArray(), new SecureRandom()); }
                return true;
            }
            catch (Exception ex) { LastErrorText = ex.Message; return false; }
        }
    }

    public class PrivateKey
    {
        internal AsymmetricKeyParameter Llave;

        public string LastErrorText { get; private set; } = "";

        /// <summary>
        /// Decrypts a DER PKCS#8 EncryptedPrivateKeyInfo; a wrong password fails here.
        /// </summary>
        public bool LoadPkcs8EncryptedFile(string path, string password)
        {
            try
            {
                Llave = PrivateKeyFactory.DecryptKey(password.ToCharArray(), File.ReadAllBytes(path));
                return true;
            }
            catch (Exception ex) { LastErrorText = ex.Message; return false; }
        }
    }
}
