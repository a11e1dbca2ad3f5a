using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls;

/// <summary>
/// Special textbox, that hides passwords and only shows '*'.
/// </summary>
public class PasswordTextBox : TextBox
{
    /// <summary>
    /// Holds the real password while the box only shows m_defaultStars; cleared on the first click
    /// into the box.
    /// </summary>
    private string m_password = "";

    const string charsDenied = "@:";

    /* static number of stars */
    private readonly string m_defaultStars = "*****";

    /* backup value, for reset */
    private Color m_textBackColor = System.Drawing.Color.White;

    /// <summary>
    /// constructor
    /// </summary>
    public PasswordTextBox()
    {
        m_textBackColor = BackColor;

        MouseClick += MyTextBox_MouseClick;
        TextChanged += new System.EventHandler(MyTextBox_TextChanged);
    }

    /// <summary>
    /// see Text value, synchronized with real value
    /// </summary>
    public string Value
    {
        get
        {
            // If the text still equals the star placeholder, the user has not typed anything, so
            // the stored password is returned. A typed password of exactly "*****" is therefore
            // indistinguishable and returns the stored value.
            if (Text == m_defaultStars)
            {
                return m_password;
            }
            else
            {
                return Text;
            }
        }
        set
        {
            m_password = value;
            // An empty password shows an empty box rather than stars, so Value stays "" on read.
            if (m_password.Length > 0)
            {
                Text = m_defaultStars;
            }
            else
            {
                Text = "";
            }
        }
    }

    /// <summary>
    /// check the password for allowed characters
    /// </summary>
    /// <returns></returns>
    public bool IsValid()
    {
        // Checks Text, not Value, so while the stars are shown only the placeholder is validated.
        return PasswordValid(Text);
    }

    bool PasswordValid(string value)
    {
        string str = value;
        foreach (char key in str)
        {
            if (CharDenied(key)) return false;
        }
        return true;
    }

    bool CharDenied(char key)
    {
        // A character is denied if the XML value check rejects it or it is one of "@:".
        return !XmlStringValueController.KeyPassed(key) || charsDenied.Contains(key);
    }

    /// <summary>
    /// a click into the textbox clears the stored password
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MyTextBox_MouseClick(object sender, MouseEventArgs e)
    {
        // Only clears while the star placeholder is shown, so clicking into typed text keeps it;
        // after a clear, Value returns whatever is typed next.
        if (Text == m_defaultStars)
        {
            /* reset on first click */
            Text = "";
            m_password = "";
        }
    }

    private void MyTextBox_TextChanged(object sender, System.EventArgs e)
    {
        // Runs on every change, including the Value setter, so the background always reflects the
        // current text.
        if (PasswordValid(Text))
        {
            BackColor = m_textBackColor;
        }
        else
        {
            BackColor = IxdalinColors.IxdalinBrandColor;
        }
    }
}
