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
        public string LastErrorText = "";

        // A DER or PEM certificate.
        public bool LoadFromFile(string path)
        {
            return Intenta(() => certificado = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(path)) ?? throw new IOException("El archivo no contiene un certificado"));
        }

        public bool ExportCertPemFile(string path)
        {
            return Intenta(() => { using (StreamWriter sw = new StreamWriter(path)) new PemWriter(sw).WriteObject(certificado); });
        }

        // Refuses a key whose modulus is not the certificate's.
        public bool SetPrivateKey(PrivateKey key)
        {
            return Intenta(() => llave = ((RsaKeyParameters)key.Llave).Modulus.Equals(((RsaKeyParameters)certificado.GetPublicKey()).Modulus) ? key.Llave : throw new ArgumentException("La llave privada no corresponde al certificado"));
        }

        /// <summary>
        /// includeChain is ignored here, and the PFX only ever holds the certificate and its key
        /// under the alias FIEL; Chilkat, given includeChain, also adds the issuing certificates it
        /// can find.
        /// </summary>
        public bool ExportToPfxFile(string path, string password, bool includeChain)
        {
            return Intenta(() =>
            {
                Pkcs12Store pfx = new Pkcs12StoreBuilder().SetUseDerEncoding(true).Build();
                pfx.SetKeyEntry("FIEL", new AsymmetricKeyEntry(llave), new[] { new X509CertificateEntry(certificado) });
                using (FileStream fs = File.Create(path)) pfx.Save(fs, password.ToCharArray(), new SecureRandom());
            });
        }

        private bool Intenta(Action accion)
        {
            try { accion(); return true; }
            catch (Exception ex) { LastErrorText = ex.Message; return false; }
        }
    }

    public class PrivateKey
    {
        internal AsymmetricKeyParameter Llave;
        public string LastErrorText = "";

        // A DER PKCS#8 EncryptedPrivateKeyInfo; a wrong password fails here.
        public bool LoadPkcs8EncryptedFile(string path, string password)
        {
            try { Llave = PrivateKeyFactory.DecryptKey(password.ToCharArray(), File.ReadAllBytes(path)); return true; }
            catch (Exception ex) { LastErrorText = ex.Message; return false; }
        }
    }
}
