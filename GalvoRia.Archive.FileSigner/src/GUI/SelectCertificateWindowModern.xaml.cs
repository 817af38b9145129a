using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using GalvoRia.Archive.FileSigner;

namespace GalvoRia.UsersManagement.UserManClient
{
    /// <summary>
    /// Lets the user pick, from the personal store, a certificate with a private key to sign an
    /// exported archive file with.
    /// </summary>
    public partial class SelectCertificateWindowModern : Window
    {
        public X509Certificate2 SelectedCertificate { get; private set; }

        public SelectCertificateWindowModern()
        {
            InitializeComponent();
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            CertificatesList.ItemsSource = store.Certificates.Cast<X509Certificate2>()
                .Where(c => c.HasPrivateKey).Select(c => new CertItem(c)).ToList();
            store.Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var item = CertificatesList.SelectedItem as CertItem;
            if (item == null)
                return;
            SelectedCertificate = item.Cert;
            DialogResult = true;
        }
    }
}
