using System.Security;

namespace Britetec.VidosLite.ConfigManager.Utility
{
  /// <summary>
  /// Pairs a login name with a SecureString password. The constructor and setter keep the given
  /// instance, so disposing it elsewhere also clears this password.
  /// </summary>
  public class UsernameInfo
  {
    /// <summary>
    /// Initializes a new instance of the UsernameInfo class.
    /// </summary>
    public UsernameInfo()
    {

    }
    /// <summary>
    /// Initializes a new instance of the UsernameInfo class.
    /// </summary>
    public UsernameInfo(string userName, SecureString password)
    {
      m_userName = userName;
      m_password = password;
    }



    private string m_userName;
    /// <summary>
    /// Name of the user
    /// </summary>
    public string Username
    {
      get { return m_userName; }
      set { m_userName = value; }
    }

    private SecureString m_password;
    /// <summary>
    /// Password of the user
    /// </summary>
    public SecureString Password
    {
      get { return m_password; }
      set { m_password = value; }
    }

  }
}
