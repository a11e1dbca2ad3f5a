/*
 * Modal form that collects the type, subject fields, validity dates and key choice for a new
 * certificate; callers read its public controls after it closes with OK.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Onvif.Dialogs
{
    public partial class CreateCertificateDialog : System.Windows.Forms.Form
    {
        public CreateCertificateDialog()
        {
            //
            // Required for Windows Forms Designer support
            //
            InitializeComponent();
            BackColor = ColorScheme.DialogBackgroundColor;

            // Preselects the first of the two type entries loaded from resources.
            Type.SelectedIndex = 0;

            // Escape triggers Cancel and Enter triggers OK, and each closes the modal dialog with
            // that result.
            CancelButton = Cancel;
            Cancel.DialogResult = DialogResult.Cancel;
            AcceptButton = OK;
            OK.DialogResult = DialogResult.OK;
        }


        private void Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
