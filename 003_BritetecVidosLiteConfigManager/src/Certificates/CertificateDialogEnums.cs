/*
 * Names the certificate dialog's controls, its close-or-generate outcome, and the kind of
 * certificate task it handles.
 */
namespace Britetec.VidosLite.ConfigManager.Certificates;

public enum CertificateDialogControlEn
{
    ButtonCancel,
    StatusLabel
}

public enum CertificateDialogStatusEn
{
    Close,
    Generate
}

public enum CertificateDialogTypeEn
{
    Certificate,
    SigningRequest,
    SCEP,
    UsageEdit
}
