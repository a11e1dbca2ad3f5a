/*
 * Lets the user change the master password held by the system-data client, and can keep a
 * DPAPI-protected copy of it in the current user's registry. ShowDialog gives the stored password
 * to PasswordDialog. On OK it stores the new password, flushes the root system configuration, and
 * writes or clears the protected registry value according to the Remember box. It then removes a
 * password node from the app config and flushes again. DpapiProtect and DpapiUnprotect use the
 * same registry value and salt name, so either one can read what the other has written.
 */
using System.Security.Cryptography;

using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.SystemConfig;


namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class AppPassword
    {
        static private string tr(string text)
        {
            return Translator.Translate("AppPassword", text);
        }

        static public void ShowDialog()
        {
            PasswordDialog dialog = new PasswordDialog();
            dialog.Text = tr("Master Password");
            // The dialog asks for the current password only when this stored value is non-empty.
            dialog.OldPassword = Britetec.SystemData.SystemDataFileClient.Password;
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // The dialog returns a plain string, so it is wrapped into a SecureString before
                // it replaces the client's password.
                Britetec.SystemData.SystemDataFileClient.Password = SecureStringTools.SecureString(dialog.Password);
                // reload Password for SingleSystemConfigRootFolder
                if (SystemConfigCollection.RootSystemConfig != null)
                {
                    SystemConfigCollection.RootSystemConfig.Flush();
                }

                if (dialog.Remember)
                    DpapiProtect(Britetec.SystemData.SystemDataFileClient.Password);
                else
                    DpapitRemove();

                // remove any potentially created configuration entry
                Config.RemoveNode(Config.ConfigFile.AppConfig, "/config/ConfigManager/Access/Password");
                Config.Flush(Config.ConfigFile.AppConfig, true);

                if (SystemConfigCollection.RootSystemConfig != null)
                {
                    SystemConfigCollection.RootSystemConfig.Flush(true);
                }
                
            }
            // Reached on both the OK and the cancel path, after the dialog's values have been
            // read.
            dialog.Dispose();
        }

        static public void DpapiProtect(System.Security.SecureString password)
        {
            // The protected text is built and written inside the callback that receives the
            // password's plain value.
            SecureStringTools.Use(password, s => 
            {
                // CurrentUser scope means only the same Windows account can decrypt this value,
                // and DpapiUnprotect must fetch the salt under the same name.
                string value = Cryptography.DpapiProtect(s, Cryptography.GetSalt("DPAPIMP"), System.Security.Cryptography.DataProtectionScope.CurrentUser);
                RegistryAccess.SetValue(@"winreg:HKEY_CURRENT_USER\Software\ExampleVendor\ConfigurationManager\DPAPIMP", value);
            });
        }

        static public void DpapitRemove()
        {
            // The value is blanked rather than deleted; DpapiUnprotect reads a blank value as no
            // remembered password.
            RegistryAccess.SetValue(@"winreg:HKEY_CURRENT_USER\Software\ExampleVendor\ConfigurationManager\DPAPIMP", "");
        }

        static public System.Security.SecureString DpapiUnprotect()
        {
            string value = RegistryAccess.GetValue(@"winreg:HKEY_CURRENT_USER\Software\ExampleVendor\ConfigurationManager\DPAPIMP", "");
            // A missing value also arrives as "" through the default, so both cases yield an empty
            // SecureString.
            if (string.IsNullOrEmpty(value))
            {
                return new System.Security.SecureString();
            }
            else
            {
                return SecureStringTools.SecureString(Cryptography.DpapiUnprotect(value, Cryptography.GetSalt("DPAPIMP"), System.Security.Cryptography.DataProtectionScope.CurrentUser));
            }
        }
    }
}
