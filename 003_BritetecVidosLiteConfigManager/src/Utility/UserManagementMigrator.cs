/*
 * Holds translated text asking whether existing user management data should be imported into the
 * client; tr looks strings up in Translator under this class's context.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec;


namespace Britetec.VidosLite.ConfigManager.Utility
{
  class UserManagementMigrator
  {
    private string tr(string text)
    {
      return Translator.Translate("UserManagementMigrator", text);
    }

    public UserManagementMigrator()
    {
      string msgText = tr("Would you like to import the existing user management data into Video Client?");
      string msgTitle = tr("User Management Migration");
    }

  }
}
