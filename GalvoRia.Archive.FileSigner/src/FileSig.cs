/*
 * Creates and checks detached CMS/PKCS#7 signatures over whole files with a single X.509
 * certificate. An instance pairs a file path or open stream with a certificate object or
 * certificate file, then signs to, or verifies against, a separate signature file. The
 * stream-based methods rewind the stream afterwards, so one instance can sign and verify in turn.
 * Static helpers do the same work on paths or byte arrays. Every verification path ends in the
 * byte-array VerifyFileSign, which checks the signature and then requires any embedded signer
 * certificate to match the given one byte for byte.
 */
using System;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace GalvoRia.Archive.FileSigner
{
    public class FileSig : IDisposable
    {
        /// <summary>
        /// Set only by the stream constructors, including the path-and-certificate-file one, which
        /// opens it itself; released in Dispose.
        /// </summary>
        private FileStream _fileStream;
        private string _fileName;
        private X509Certificate2 _cert;

        public FileSig(string filePath, X509Certificate2 cert)
        {
            _fileName = filePath;
            _cert = cert;
        }

        public FileSig(FileStream fileStream, X509Certificate2 cert)
        {
            _fileStream = fileStream;
            _cert = cert;
        }

        public FileSig(FileStream fileStream, string certificateFilePath)
        {
            _fileStream = fileStream;
            byte[] certificateBytes = File.ReadAllBytes(certificateFilePath);
            _cert = new X509Certificate2();
            _cert.Import(certificateBytes);
        }

        /// <summary>
        /// Opens the file with FileMode.Open, so a missing file throws; the stream opened here
        /// belongs to this instance and is closed in Dispose.
        /// </summary>
        public FileSig(string filePath, string certificateFilePath) : this(File.Open(filePath, FileMode.Open), certificateFilePath)
        {
        }

        /// <summary>
        /// Reads the stream from its current position for Length bytes, so it should start at the
        /// beginning; it is rewound afterwards for reuse.
        /// </summary>
        public void SignFileAndSaveSignature(string savingSignatureFilePath)
        {
            var signature = GetSignFile(_fileStream, _cert);
            File.WriteAllBytes(savingSignatureFilePath, signature);
            _fileStream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Reads the file again from the path stored by the path-and-certificate-object
        /// constructor, without touching any stream.
        /// </summary>
        public void SignFileAndSaveSignatureWithoutStream(string savingSignatureFilePath)
        {
            var signature = GetSignFile(_fileName, _cert);
            File.WriteAllBytes(savingSignatureFilePath, signature);
        }

        public bool IsVerifyFileSignature(string signatureFilePath)
        {
            var fileData = new BinaryReader(_fileStream).ReadBytes((int)_fileStream.Length);
            // Rewinds so the same stream can be read again, for example by a later signing.
            _fileStream.Seek(0, SeekOrigin.Begin);
            return (VerifyFileSign(fileData,
                File.ReadAllBytes(signatureFilePath), _cert));
        }

        public static byte[] GetSignFile(string filePath, X509Certificate2 cert)
        {
            var contentInfo = new ContentInfo(File.ReadAllBytes(filePath));
            // True makes the signature detached: the encoded result holds the signature but not
            // the file contents, so verifying needs the original bytes.
            var signedCms = new SignedCms(contentInfo, true);
            var signer = new CmsSigner(cert);
            // The second argument true selects silent mode, so no certificate-selection prompt is
            // shown.
            signedCms.ComputeSignature(signer, true);
            return signedCms.Encode();
        }

        public static byte[] GetSignFile(FileStream fileStream, X509Certificate2 cert)
        {
            var contentInfo = new ContentInfo(new BinaryReader(fileStream).ReadBytes((int)fileStream.Length));
            var signedCms = new SignedCms(contentInfo, true);
            var signer = new CmsSigner(cert);
            signedCms.ComputeSignature(signer, true);
            return signedCms.Encode();
        }

        public static byte[] GetSignData(byte[] data, X509Certificate2 cert)
        {
            var contentInfo = new ContentInfo(data);
            var signedCms = new SignedCms(contentInfo, true);
            var signer = new CmsSigner(cert);
            signedCms.ComputeSignature(signer, true);
            return signedCms.Encode();
        }

        public static bool VerifyFileSign(byte[] fileData, byte[] signature, X509Certificate2 cert)
        {
            var signedCms = new SignedCms(new ContentInfo(fileData), true);
            signedCms.Decode(signature);
            try
            {
                // verifySignatureOnly true checks the signature values without building or
                // validating a certificate chain; any exception from the check becomes false.
                signedCms.CheckSignature(new X509Certificate2Collection(cert), true);
            }
            catch
            {
                return false;
            }
            if (signedCms.SignerInfos.Count == 0)
                return false;
            // A valid signature alone is not enough: each signer carrying a certificate must be
            // exactly the expected one; signers without a certificate are not compared here.
            foreach (SignerInfo signerInfo in signedCms.SignerInfos)
            {
                if (signerInfo.Certificate != null && !IsSameCertificate(signerInfo.Certificate, cert))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Compares the DER encodings; for example, encodings of 1200 and 1201 bytes return false
        /// at once, otherwise the first differing byte ends the loop.
        /// </summary>
        private static bool IsSameCertificate(X509Certificate2 first, X509Certificate2 second)
        {
            byte[] a = first.RawData;
            byte[] b = second.RawData;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }

        public static bool VerifyFileSign(byte[] fileData, byte[] signature, string certificateFilePath)
        {
            var certificateBytes = File.ReadAllBytes(certificateFilePath);
            var cert = new X509Certificate2();
            cert.Import(certificateBytes);
            return VerifyFileSign(fileData, signature, cert);
        }

        /// <summary>
        /// The signature is expected beside the file with .sig appended, so data.bin is checked
        /// against data.bin.sig.
        /// </summary>
        public static bool VerifyFileSign(string filePath, string certificateFilePath)
        {
            var fileData = File.ReadAllBytes(filePath);
            var signature = File.ReadAllBytes(filePath + ".sig");
            return (VerifyFileSign(fileData, signature, certificateFilePath));
        }

        public static bool VerifyFileSign(string filePath, X509Certificate2 cert)
        {
            var fileData = File.ReadAllBytes(filePath);
            var signature = File.ReadAllBytes(filePath + ".sig");
            return (VerifyFileSign(fileData, signature, cert));
        }

        public static bool VerifyFileSign(string filePath, string signatureFilePath, string certificateFilePath)
        {
            var fileData = File.ReadAllBytes(filePath);
            var signature = File.ReadAllBytes(signatureFilePath);
            return (VerifyFileSign(fileData, signature, certificateFilePath));
        }

        public static bool VerifyFileSign(string filePath, string signatureFilePath, X509Certificate2 cert)
        {
            var fileData = File.ReadAllBytes(filePath);
            var signature = File.ReadAllBytes(signatureFilePath);
            return (VerifyFileSign(fileData, signature, cert));
        }

        /// <summary>
        /// Closes whichever stream this instance holds, including one passed in by the caller.
        /// </summary>
        public void Dispose()
        {
            if (_fileStream != null)
                _fileStream.Dispose();
        }
    }
}
