// Stand-in for the vendor's repository server client library (LFSO110Lib): signing key pairs loaded from
// the current user's certificate store, and document signatures made with them.
namespace LFSO110Lib
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;

    [ProgId("LFSO110.SigningKeyPairFactory")]
    public class LFSigningKeyPairFactoryClass
    {
        /// <summary>
        /// method "LFLoadKeyFromStore" with name/value pairs "Thumbprint", "StoreName" (default MY) and
        /// "StoreLocation" (default CurrentUser). The certificate must have its private key.
        /// </summary>
        public LFSigningKeyPair GetSigningKeyPair(string method, object parameters)
        {
            if (method != "LFLoadKeyFromStore")
                throw LfError.Cr(LfError.InvalidOperation, "Unknown key pair source: " + method);
            object[] list = ((IEnumerable)parameters).Cast<object>().ToArray();
            var args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < list.Length; i += 2)
                args[list[i].ToString()] = Convert.ToString(list[i + 1]);

            string thumbprint, storeName, location;
            args.TryGetValue("Thumbprint", out thumbprint);
            if (!args.TryGetValue("StoreName", out storeName))
                storeName = "MY";
            args.TryGetValue("StoreLocation", out location);

            var store = new X509Store(storeName, LfAcl.Same(location, "LocalMachine") ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2 cert = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint ?? string.Empty, false)
                    .Cast<X509Certificate2>().FirstOrDefault(c => c.HasPrivateKey);
                if (cert == null)
                    throw LfError.Cr(LfError.KeyPairNotFound, "No certificate with a private key has the thumbprint " + thumbprint);
                return new LFSigningKeyPairClass(cert);
            }
            finally
            {
                store.Close();
            }
        }
    }

    public class LFSigningKeyPairClass : LFSigningKeyPair
    {
        internal readonly X509Certificate2 Certificate;

        internal LFSigningKeyPairClass(X509Certificate2 certificate) { Certificate = certificate; }

        public string KeyFormat
        {
            get
            {
                switch (Certificate.PublicKey.Oid.Value)
                {
                    case "1.2.840.113549.1.1.1": return "RSA";
                    case "1.2.840.10040.4.1": return "DSA";
                    case "1.2.840.10045.2.1": return "ECDSA";
                    default: return Certificate.PublicKey.Oid.FriendlyName;
                }
            }
        }

        internal byte[] Sign(byte[] data, string signatureType)
        {
            if (signatureType == "RSA-SHA1" && KeyFormat == "RSA")
                return Certificate.GetRSAPrivateKey().SignData(data, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            if (signatureType == "DSA-SHA1" && KeyFormat == "DSA")
                return Certificate.GetDSAPrivateKey().SignData(data, HashAlgorithmName.SHA1);
            throw LfError.Cr(LfError.InvalidOperation, "Signature type " + signatureType + " does not fit a " + KeyFormat + " key.");
        }
    }

    public partial class LFDocumentClass
    {
        public object GetSignatures()
        {
            LfNode node = Live;
            lock (LfStore.Sync)
                return new LFDocumentSignatureCollectionClass(this, node.Signatures.ToList());
        }

        /// <summary>Signs the document's pages and field values with the key pair's private key.</summary>
        public void SignDocument(string signatureType, LFSigningKeyPair keyPair, object certificates, byte[] image, string imageMimeType, string reason, object extra)
        {
            LFSigningKeyPairClass key = keyPair as LFSigningKeyPairClass;
            if (key == null)
                throw new ArgumentNullException("keyPair");
            LfNode node = Writable();
            byte[] value = key.Sign(SignedContent(node), signatureType);
            lock (LfStore.Sync)
            {
                node.Signatures.Add(new LfSignature
                {
                    Thumbprint = key.Certificate.Thumbprint, Type = signatureType, Value = value,
                    Image = image, ImageMimeType = imageMimeType, Reason = reason
                });
            }
        }

        private static byte[] SignedContent(LfNode node)
        {
            lock (LfStore.Sync)
            {
                using (var stream = new MemoryStream())
                using (var writer = new BinaryWriter(stream, Encoding.UTF8))
                {
                    writer.Write(node.Id);
                    writer.Write(node.Name);
                    foreach (LfPage page in node.Pages)
                    {
                        writer.Write(page.Image ?? new byte[0]);
                        writer.Write(page.Text ?? string.Empty);
                    }
                    foreach (var value in node.Values.OrderBy(p => p.Key))
                        writer.Write(value.Key + "=" + string.Join("\u001F", value.Value.Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture))));
                    writer.Flush();
                    return stream.ToArray();
                }
            }
        }
    }

    public class LFDocumentSignatureCollectionClass : LFDocumentSignatureCollection
    {
        private readonly LFDocumentClass doc;
        private readonly List<LfSignature> signatures;

        internal LFDocumentSignatureCollectionClass(LFDocumentClass doc, List<LfSignature> signatures)
        {
            this.doc = doc;
            this.signatures = signatures;
        }

        public int Count { get { return signatures.Count; } }

        public object this[int index]
        {
            get
            {
                if (index < 1 || index > signatures.Count)
                    throw LfError.Cr(LfError.OutOfRange, "Signature index out of range: " + index);
                return new LFDocumentSignatureClass(doc, signatures[index - 1]);
            }
        }
    }

    public class LFDocumentSignatureClass : LFDocumentSignature
    {
        private readonly LFDocumentClass doc;
        private readonly LfSignature signature;

        internal LFDocumentSignatureClass(LFDocumentClass doc, LfSignature signature)
        {
            this.doc = doc;
            this.signature = signature;
        }

        public string SigningCertificateThumbprint { get { return signature.Thumbprint; } }

        /// <summary>Removes the signature from the document.</summary>
        public void Delete(bool b)
        {
            LfNode node = doc.Writable();
            lock (LfStore.Sync)
                node.Signatures.Remove(signature);
        }
    }
}
