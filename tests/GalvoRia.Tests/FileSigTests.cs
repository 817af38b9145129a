using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using GalvoRia.Archive.FileSigner;
using Xunit;

namespace GalvoRia.Tests
{
    /// <summary>
    /// Makes a self-signed signer certificate with openssl in a temporary folder.
    /// </summary>
    public class CertificateFixture : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "galvoria-sig-" + Guid.NewGuid().ToString("N"));
        public X509Certificate2 Signer, Other;
        public string SignerPem;

        public CertificateFixture()
        {
            Directory.CreateDirectory(Dir);
            Signer = Make("signer", out SignerPem);
            Other = Make("other", out _);
        }

        private X509Certificate2 Make(string name, out string pem)
        {
            string key = Path.Combine(Dir, name + ".key"), pfx = Path.Combine(Dir, name + ".pfx");
            pem = Path.Combine(Dir, name + ".pem");
            Run($"req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN={name} -keyout {key} -out {pem}");
            Run($"pkcs12 -export -inkey {key} -in {pem} -out {pfx} -passout pass:x -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            return new X509Certificate2(pfx, "x", X509KeyStorageFlags.Exportable);
        }

        private static void Run(string args)
        {
            var p = Process.Start(new ProcessStartInfo("openssl", args) { UseShellExecute = false, RedirectStandardError = true });
            p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }

    public class FileSigTests : IClassFixture<CertificateFixture>
    {
        private readonly CertificateFixture certs;
        private readonly string file;

        public FileSigTests(CertificateFixture certs)
        {
            this.certs = certs;
            file = Path.Combine(certs.Dir, Guid.NewGuid().ToString("N") + ".avi");
            File.WriteAllBytes(file, new byte[] { 0x52, 0x49, 0x46, 0x46, 1, 2, 3, 4, 5 });
        }

        [Fact]
        public void SignedFileVerifiesAgainstThePublicCertificate()
        {
            using (var sig = new FileSig(file, certs.Signer))
                sig.SignFileAndSaveSignatureWithoutStream(file + ".sig");

            Assert.True(FileSig.VerifyFileSign(file, new X509Certificate2(certs.SignerPem)));
        }

        [Fact]
        public void ChangedFileOrOtherCertificateFailsVerification()
        {
            byte[] data = File.ReadAllBytes(file);
            byte[] signature = FileSig.GetSignFile(file, certs.Signer);

            data[4] ^= 1;
            Assert.False(FileSig.VerifyFileSign(data, signature, certs.Signer));
            data[4] ^= 1;
            Assert.False(FileSig.VerifyFileSign(data, signature, certs.Other));
            Assert.True(FileSig.VerifyFileSign(data, signature, certs.Signer));
        }

        [Fact]
        public void StreamSignatureRewindsSoTheSameStreamVerifies()
        {
            using (var stream = File.Open(file, FileMode.Open))
            using (var sig = new FileSig(stream, certs.Signer))
            {
                sig.SignFileAndSaveSignature(file + ".sig");
                Assert.True(sig.IsVerifyFileSignature(file + ".sig"));
            }
        }

        [Fact]
        public void MalformedSignatureThrows()
        {
            Assert.ThrowsAny<CryptographicException>(() =>
                FileSig.VerifyFileSign(File.ReadAllBytes(file), new byte[] { 1, 2, 3 }, certs.Signer));
        }
    }
}
