/*
 * Wraps an X.509 certificate to expose its subject name, issuer name, serial number and validity
 * dates as display strings, alongside a per-item icon.
 */
using System.Security.Cryptography.X509Certificates;
using GalvoRia.Archive.FileSigner.GUI;

namespace GalvoRia.Archive.FileSigner
{
    public class CertItem
    {
        public X509Certificate2 Cert { get; private set; }
        private CertificateIcon icon = new CertificateIcon();
        public CertItem(X509Certificate2 cert)
        {
            Cert = cert;
        }

        private const string CNString = "CN=";

        public string CN => Cert.GetNameInfo(X509NameType.SimpleName, false);

        public string SN => Cert.SerialNumber;

        /// <summary>
        /// Passing true asks for the issuer's simple name instead of the subject's, which CN reads
        /// with false.
        /// </summary>
        public string Issuer => Cert.GetNameInfo(X509NameType.SimpleName, true);
        
        public string NotBefore => Cert.NotBefore.ToString("G");

        public string NotAfter => Cert.NotAfter.ToString("G");

        public CertificateIcon Icon => icon;
    }
}
