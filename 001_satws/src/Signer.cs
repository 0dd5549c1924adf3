/*
 * Builds the XML digital signatures carried by the request, verification and download calls. Each
 * public method loads the PFX with its password and digests the exclusive-canonical form of the
 * unsigned message. It then places that digest in a SignedInfo, signs the canonical SignedInfo
 * with the certificate's RSA key, and attaches the certificate's issuer, serial number and raw
 * bytes. The three methods differ only in the generated service types they fill and in the root
 * element name used when canonicalizing the message.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Serialization;

namespace sat_ws
{
    class Signer
    {
        /// <summary>
        /// PFX path and password; the file is reopened on every signing call.
        /// </summary>
        private String path;
        private String password;

        public Signer(String path, String password)
        {
            this.path = path;
            this.password = password;
        }

        /// <summary>
        /// The digest value is the SHA1 of the request, without its Signature, and the signature
        /// value the RSA-SHA1 of the SignedInfo, both in exclusive c14n. Issuer name, serial
        /// number and the raw DER certificate go into KeyInfo.
        /// </summary>
        public sat_ws.Requester.SignatureType Signature(sat_ws.Requester.SolicitudDescargaMasivaTercero solicitud)
        {
            // Load certificate with private key
            X509Certificate2 credential = new X509Certificate2(path, password, X509KeyStorageFlags.DefaultKeySet);

            // Create Signature
            sat_ws.Requester.SignatureType signature = new sat_ws.Requester.SignatureType();
            signature.SignedInfo = new sat_ws.Requester.SignedInfoType();
            signature.SignedInfo.CanonicalizationMethod = new sat_ws.Requester.CanonicalizationMethodType();
            // Both algorithm fields must name the transform and hash actually used below, because
            // the receiver recomputes the values from them.
            signature.SignedInfo.CanonicalizationMethod.Algorithm = SignedXml.XmlDsigExcC14NTransformUrl;
            signature.SignedInfo.SignatureMethod = new sat_ws.Requester.SignatureMethodType();
            signature.SignedInfo.SignatureMethod.Algorithm = SignedXml.XmlDsigRSASHA1Url;
            // An empty URI refers to the whole enclosing message, which matches a digest taken
            // over the full request.
            signature.SignedInfo.Reference = new sat_ws.Requester.ReferenceType()
            {
                URI = "",
                DigestMethod = new sat_ws.Requester.DigestMethodType() { Algorithm = SignedXml.XmlDsigSHA1Url },
                DigestValue = SHA1.Create().ComputeHash(Canonico(solicitud, "solicitud", "http://DescargaMasivaTerceros.sat.gob.mx"))
            };
            // The SignedInfo must be complete, digest included, before this line. Changing it
            // afterwards would invalidate the signature, because its canonical bytes are what gets
            // signed.
            signature.SignatureValue = credential.GetRSAPrivateKey().SignData(Canonico(signature.SignedInfo, "SignedInfo", Xmldsig.Ns), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            // IssuerName.Name gives the issuer's distinguished name as a string, and
            // GetSerialNumberString gives the serial number in hexadecimal.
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
        /// Same steps as Signature, applied to a verification request; its digest covers it under
        /// the root name solicitud.
        /// </summary>
        public sat_ws.Verifier.SignatureType SignatureVerifier(sat_ws.Verifier.VerificaSolicitudDescargaMasivaTercero solicitud)
        {
            // Load certificate with private key
            X509Certificate2 credential = new X509Certificate2(path, password, X509KeyStorageFlags.DefaultKeySet);

            // Create Signature
            sat_ws.Verifier.SignatureType signature = new sat_ws.Verifier.SignatureType();
            signature.SignedInfo = new sat_ws.Verifier.SignedInfoType();
            signature.SignedInfo.CanonicalizationMethod = new sat_ws.Verifier.CanonicalizationMethodType();
            signature.SignedInfo.CanonicalizationMethod.Algorithm = SignedXml.XmlDsigExcC14NTransformUrl;
            signature.SignedInfo.SignatureMethod = new sat_ws.Verifier.SignatureMethodType();
            signature.SignedInfo.SignatureMethod.Algorithm = SignedXml.XmlDsigRSASHA1Url;
            signature.SignedInfo.Reference = new sat_ws.Verifier.ReferenceType()
            {
                URI = "",
                DigestMethod = new sat_ws.Verifier.DigestMethodType() { Algorithm = SignedXml.XmlDsigSHA1Url },
                DigestValue = SHA1.Create().ComputeHash(Canonico(solicitud, "solicitud", "http://DescargaMasivaTerceros.sat.gob.mx"))
            };
            // As above, this line must follow the complete Reference, because the signed bytes
            // come from the finished SignedInfo.
            signature.SignatureValue = credential.GetRSAPrivateKey().SignData(Canonico(signature.SignedInfo, "SignedInfo", Xmldsig.Ns), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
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
        /// Download variant: the request is canonicalized under the root name peticionDescarga,
        /// which must match the element name used in the download message.
        /// </summary>
        public sat_ws.Downloader.SignatureType SignatureDownloader(sat_ws.Downloader.PeticionDescargaMasivaTerceros peticionDescarga)
        {
            // Load certificate with private key
            X509Certificate2 credential = new X509Certificate2(path, password, X509KeyStorageFlags.DefaultKeySet);

            // Create Signature
            sat_ws.Downloader.SignatureType signature = new sat_ws.Downloader.SignatureType();
            signature.SignedInfo = new sat_ws.Downloader.SignedInfoType();
            signature.SignedInfo.CanonicalizationMethod = new sat_ws.Downloader.CanonicalizationMethodType();
            signature.SignedInfo.CanonicalizationMethod.Algorithm = SignedXml.XmlDsigExcC14NTransformUrl;
            signature.SignedInfo.SignatureMethod = new sat_ws.Downloader.SignatureMethodType();
            signature.SignedInfo.SignatureMethod.Algorithm = SignedXml.XmlDsigRSASHA1Url;
            signature.SignedInfo.Reference = new sat_ws.Downloader.ReferenceType()
            {
                URI = "",
                DigestMethod = new sat_ws.Downloader.DigestMethodType() { Algorithm = SignedXml.XmlDsigSHA1Url },
                DigestValue = SHA1.Create().ComputeHash(Canonico(peticionDescarga, "peticionDescarga", "http://DescargaMasivaTerceros.sat.gob.mx"))
            };
            // The digest from peticionDescarga is already inside SignedInfo when it is signed
            // here.
            signature.SignatureValue = credential.GetRSAPrivateKey().SignData(Canonico(signature.SignedInfo, "SignedInfo", Xmldsig.Ns), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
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

        /// <summary>
        /// Exclusive c14n of contenido serialized as the element nombre of the namespace ns, the
        /// way the message carries it.
        /// </summary>
        private static byte[] Canonico(object contenido, string nombre, string ns)
        {
            // The serializer writes into this document through a navigator writer. That writer
            // must be disposed before the transform reads the document.
            XmlDocument xml = new XmlDocument();
            using (XmlWriter w = xml.CreateNavigator().AppendChild())
            {
                // Because the root name and namespace are set explicitly, the bytes match the
                // element as it appears in the message rather than the type name. This is why
                // callers canonicalize before assigning Signature.
                new XmlSerializer(contenido.GetType(), new XmlRootAttribute(nombre) { Namespace = ns }).Serialize(w, contenido);
            }
            XmlDsigExcC14NTransform c14n = new XmlDsigExcC14NTransform();
            c14n.LoadInput(xml);
            // The cast relies on the transform returning its stream output as a MemoryStream.
            return ((MemoryStream)c14n.GetOutput(typeof(Stream))).ToArray();
        }
        }
}
