/*
 * A debugging window that sends GET or POST requests to a URL typed by the user through an
 * AdvHttpClient built from the user and password fields, and shows the outcome in the read-only
 * response box. One shared window is reached through Instance; ShowDbgDialog shows it, and either
 * CloseDbgDialog or a user close clears the shared reference. The client is rebuilt lazily before
 * each request, and only when the credential fields changed since the last build, as tracked by
 * m_credentialsSet. Results arrive through the OnResponse callback, which ignores responses that
 * are not yet complete.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Net;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
  public partial class HttpClientTestTool : Form
  {
    #region Properties
    /////////////////////////////////////////////////////////////////////////////////
    //
    // Properties
    //
    /////////////////////////////////////////////////////////////////////////////////

    public static HttpClientTestTool Instance
    {
      // Creates the window on first access; after m_instance has been set back to null by either
      // close path, the next access builds a fresh window.
      get { return m_instance ?? (m_instance = new HttpClientTestTool()); }
    } // Instance

    private static HttpClientTestTool m_instance;

    #endregion

    #region Methods
    /////////////////////////////////////////////////////////////////////////////////
    //
    // Methods
    //
    /////////////////////////////////////////////////////////////////////////////////

    public static void ShowDbgDialog()
    {
      Instance.Show();
      Instance.Focus();
    } // ShowDbgDialog

    public static void CloseDbgDialog()
    {
      if (m_closeDialogRunning)
        return; // avoid recursive calls from this handler's Dispose or Close methods.

      if (m_instance == null)
        return;

      // Set before Close so that the FormClosed handler, which Close raises, returns early instead
      // of clearing m_instance itself while this method is still using it.
      m_closeDialogRunning = true;

      m_instance.Close();
      m_instance.Dispose();
      m_instance = null;

      m_closeDialogRunning = false;
    } // CloseDbgDialog

    #endregion

    #region Attributes
    private AdvHttpClient m_httpClient;
    private bool m_credentialsSet;
    private static bool m_closeDialogRunning;

    #endregion

    #region Implementation

    /////////////////////////////////////////////////////////////////////////////////
    //
    // Implementation
    //
    /////////////////////////////////////////////////////////////////////////////////

    public HttpClientTestTool()
    {
      InitializeComponent();
      BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;
    } // HttpClientTestTool

    private void HttpClientCreate()
    {
      // The flag is cleared by the user and password TextChanged handlers, so two GET clicks
      // without edits in between reuse one client.
      if (m_credentialsSet)
        return; // already set

      m_credentialsSet = true;
      // The previous client, if any, is disposed before the reference is replaced with one built
      // from the current credentials.
      HttpClientDispose();
      m_httpClient = new AdvHttpClient(new NetworkCredential(m_textBoxUser.Text, m_textBoxPassword.Text), null, false);
    } // HttpClientCreate

    private void HttpClientDispose()
    {
      if (m_httpClient == null)
        return;

      m_httpClient.Dispose();
      m_httpClient = null;
    } // HttpClientDispose

    /// <summary>
    /// OnResponse - Callback function that writes the response into the output textbox
    /// </summary>
    /// <param name="r">Response object with code, message and other variables</param>
    protected virtual void OnResponse(AdvHttpClientResponse r)
    {
      // A non-null response that is not yet completed is ignored, so the box is only cleared once
      // a final result arrives; a null response clears the box and writes nothing.
      if (r != null && !r.Completed)
        return;

      m_richTextBoxResponse.Clear();

      if (r == null)
        return;

      // Any error message goes on its own line, ahead of whatever string content the response
      // carries.
      if (r.Error)
        m_richTextBoxResponse.AppendText(r.ErrorMessage + "\n");

      if (!string.IsNullOrEmpty(r.StringContent))
        m_richTextBoxResponse.AppendText(r.StringContent);
    } // OnResponse

    #endregion

    #region Event Handlers
    /////////////////////////////////////////////////////////////////////////////////
    //
    // Event Handlers
    //
    /////////////////////////////////////////////////////////////////////////////////

    private void HttpClientTestTool_FormClosed(object sender, FormClosedEventArgs e)
    {
      if (m_closeDialogRunning)
        return; // avoid recursive calls from this handler from Dispose and Close methods.

      // A user close drops the shared reference so that Instance creates a new window next time.
      m_instance = null;
      
      HttpClientDispose();
    } // HttpClientTestTool_FormClosed

    #endregion

    private void m_textBoxUser_TextChanged(object sender, EventArgs e)
    {
      m_credentialsSet = false; // force to recreate client, when new data is entered. 
    } // m_textBoxUser_TextChanged

    private void m_textBoxPassword_TextChanged(object sender, EventArgs e)
    {
      m_credentialsSet = false; // force to recreate client, when new data is entered. 
    } // m_textBoxPassword_TextChanged

    private void m_textBoxUrl_TextChanged(object sender, EventArgs e)
    {
      // Both request buttons stay disabled while the URL box is empty, which matches their
      // disabled starting state in the designer.
      m_buttonGet.Enabled = 
      m_buttonPost.Enabled = !string.IsNullOrEmpty(m_textBoxUrl.Text);
    } // m_textBoxUrl_TextChanged

    private void m_buttonClearUrl_Click(object sender, EventArgs e)
    {
      m_textBoxUrl.Text = "";
      m_textBoxUrl.Focus();
    } // m_buttonClearUrl_Click

    private void m_buttonGet_Click(object sender, EventArgs e)
    {
      HttpClientCreate(); // check that http client is created.
       if (m_textBoxHeaderItems.Text.Length > 0)
       {
         // Header text is read as whitespace-separated pairs: each CRLF becomes a space, then the
         // text is split on single spaces. For example, "Accept: text/plain\r\nX-Id 5" gives four
         // items and two headers. Two adjacent spaces yield an empty item, which shifts the
         // pairing, and an odd count stops the request.
         var b = m_textBoxHeaderItems.Text.Replace("\r\n", " ").Split(" ".ToCharArray());
         var n = b.Length;
         if (n == 0 || (n % 2) != 0)
         {
           m_richTextBoxResponse.Text = "Invalid header parameters count.";
           return;
         }

         for (var i = 0; i < n; i += 2)
         {
           // Trimming spaces and colons turns "Accept:" into "Accept". An empty name or value
           // skips only that pair and writes a message, and the request is still sent.
           var header = b[i].Trim(" :".ToCharArray());
           if (header.Length == 0)
           {
             m_richTextBoxResponse.Text = "header parameters is empty";
             continue;
           }

           var value = b[i + 1].Trim(" ".ToCharArray());
           if (value.Length == 0)
           {
             m_richTextBoxResponse.Text = "header parameters is empty";
             continue;
           }
           m_httpClient.Headers.Add(header, value);
         }
       }
       m_httpClient.GetAsync(m_textBoxUrl.Text, OnResponse);
    } // m_buttonGet_Click

    private void m_buttonPost_Click(object sender, EventArgs e)
    {
      HttpClientCreate(); // check that http client is created.
      // The body is the POST content encoded as UTF-8 with the media type from its box; header
      // items are not applied here.
      m_httpClient.SendAsync(m_textBoxUrl.Text, new StringContent(m_textBoxPost.Text, Encoding.UTF8, m_textBoxMediaType.Text), OnResponse);
    } // m_buttonPost_Click

    private void m_buttonClearOutput_Click(object sender, EventArgs e)
    {
      m_richTextBoxResponse.Clear();
    }
  }
}
