using System;

using System.Security.Cryptography.X509Certificates;

namespace sat_ws
{
    /// <summary>
    /// Builds the Signature block for the three service proxies. Each generated proxy has its own
    /// SignatureType class, so the three methods are kept in the same shape, and a change to one
    /// must be repeated in the others.
    /// </summary>
    class Signer
    {
        private String path;
        private String password;

        /// <summary>
        /// path and password are only stored here. The PFX is opened on every signature call, so a
        /// wrong password or a missing file throws there.
        /// </summary>
        public Signer(String path, String password)
        {
            this.path = path;
            this.password = password;
        }

        /// <summary>
        /// The digest value is the certificate hash and the signature value is the public key
        /// bytes. Issuer name, serial number and the raw DER certificate go into KeyInfo.
        /// </summary>
        public sat_ws.Requester.SignatureType Signature()
        {
            // Load certificate with private key
            X509Certificate2 credential = new X509Certificate2(path, password, X509KeyStorageFlags.DefaultKeySet);

            // Create Signature
            sat_ws.Requester.SignatureType signature = new sat_ws.Requester.SignatureType();
            signature.SignedInfo = new sat_ws.Requester.SignedInfoType();
            signature.SignedInfo.CanonicalizationMethod = new sat_ws.Requester.CanonicalizationMethodType();
            signature.SignedInfo.CanonicalizationMethod.Algorithm = "Algorithm";
            signature.SignedInfo.SignatureMethod = new sat_ws.Requester.SignatureMethodType();
            signature.SignedInfo.SignatureMethod.Algorithm = "Algorithm";
            signature.SignedInfo.Reference = new sat_ws.Requester.ReferenceType()
            {
                DigestMethod = new sat_ws.Requester.DigestMethodType() { Algorithm = "Algorithm" },
                DigestValue = credential.GetCertHash()
            };
            signature.SignatureValue = credential.GetPublicKey();
            signature.KeyInfo = new sat_ws.Requester.KeyInfoType()
            {
                X509Data = new sat_ws.Requester.X509DataType()
                {
                    X509IssuerSerial = new sat_ws.Requester.X509IssuerSerialType()
                    {
                        X509IssuerName = credential.IssuerName.Name,
                        X509SerialNumber = credential.GetSerialNumberString()
                    },
                    X509Certificate = credential.RawData
                }
            };

            return signature;
        }

        /// <summary>
        /// Same content as Signature(), built with the Verifier proxy types.
        /// </summary>
        public sat_ws.Verifier.SignatureType SignatureVerifier()
        {
            // Load certificate with private key
            X509Certificate2 credential = new X509Certificate2(path, password, X509KeyStorageFlags.DefaultKeySet);

            // Create Signature
            sat_ws.Verifier.SignatureType signature = new sat_ws.Verifier.SignatureType();
            signature.SignedInfo = new sat_ws.Verifier.SignedInfoType();
            signature.SignedInfo.CanonicalizationMethod = new sat_ws.Verifier.CanonicalizationMethodType();
            signature.SignedInfo.CanonicalizationMethod.Algorithm = "Algorithm";
            signature.SignedInfo.SignatureMethod = new sat_ws.Verifier.SignatureMethodType();
            signature.SignedInfo.SignatureMethod.Algorithm = "Algorithm";
            signature.SignedInfo.Reference = new sat_ws.Verifier.ReferenceType()
            {
                DigestMethod = new sat_ws.Verifier.DigestMethodType() { Algorithm = "Algorithm" },
                DigestValue = credential.GetCertHash()
            };
            signature.SignatureValue = credential.GetPublicKey();
            signature.KeyInfo = new sat_ws.Verifier.KeyInfoType()
            {
                X509Data = new sat_ws.Verifier.X509DataType()
                {
                    X509IssuerSerial = new sat_ws.Verifier.X509IssuerSerialType()
                    {
                        X509IssuerName = credential.IssuerName.Name,
                        X509SerialNumber = credential.GetSerialNumberString()
                    },
                    X509Certificate = credential.RawData
                }
            };

            return signature;
        }
        /// <summary>
        /// Same content as Signature(), built with the Downloader proxy types.
        /// </summary>
        public sat_ws.Downloader.SignatureType SignatureDownloader()
        {
            // Load certificate with private key
            X509Certificate2 credential = new X509Certificate2(path, password, X509KeyStorageFlags.DefaultKeySet);

            // Create Signature
            sat_ws.Downloader.SignatureType signature = new sat_ws.Downloader.SignatureType();
            signature.SignedInfo = new sat_ws.Downloader.SignedInfoType();
            signature.SignedInfo.CanonicalizationMethod = new sat_ws.Downloader.CanonicalizationMethodType();
            signature.SignedInfo.CanonicalizationMethod.Algorithm = "Algorithm";
            signature.SignedInfo.SignatureMethod = new sat_ws.Downloader.SignatureMethodType();
            signature.SignedInfo.SignatureMethod.Algorithm = "Algorithm";
            signature.SignedInfo.Reference = new sat_ws.Downloader.ReferenceType()
            {
                DigestMethod = new sat_ws.Downloader.DigestMethodType() { Algorithm = "Algorithm" },
                DigestValue = credential.GetCertHash()
            };
            signature.SignatureValue = credential.GetPublicKey();
            signature.KeyInfo = new sat_ws.Downloader.KeyInfoType()
            {
                X509Data = new sat_ws.Downloader.X509DataType()
                {
                    X509IssuerSerial = new sat_ws.Downloader.X509IssuerSerialType()
                    {
                        X509IssuerName = credential.IssuerName.Name,
                        X509SerialNumber = credential.GetSerialNumberString()
                    },
                    X509Certificate = credential.RawData
                }
            };

            return signature;
        }
        }
}
