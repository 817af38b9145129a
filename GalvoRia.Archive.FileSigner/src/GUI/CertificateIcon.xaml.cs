using System.Windows.Controls;

namespace GalvoRia.Archive.FileSigner.GUI
{
    /// <summary>
    /// Small picture shown beside each certificate in the selection list.
    /// </summary>
    public partial class CertificateIcon : UserControl
    {
        public CertificateIcon()
        {
            InitializeComponent();
        }
    }
}
