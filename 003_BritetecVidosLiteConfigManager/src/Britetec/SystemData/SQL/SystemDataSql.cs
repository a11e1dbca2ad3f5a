using System.Windows.Forms;

namespace Britetec.SystemData.SQL
{
    /// <summary>
    /// The parts of the SQL system database that its connection factories use.
    /// </summary>
    internal class SystemDataSql
    {
        public enum ConnectionStatus
        {
            Failed,
            DatabaseDoesNotExist
        }

        public static string DatabaseDoesNotExist => Translator.Translate("SystemDataSql", "The database \"{0}\" does not exist.");

        /// <summary>
        /// Asks the user whether the missing database is to be created.
        /// </summary>
        public static bool AskCreateDB(string databaseName)
        {
            string text = string.Format(Translator.Translate("SystemDataSql", "The database \"{0}\" does not exist. Create it?"), databaseName);
            return MessageBox.Show(text, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
    }
}
