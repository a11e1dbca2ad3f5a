/*
 * Keeps one modeless object browser window. The first Load creates and shows it, and later calls
 * point the open window at the new object. When the window closes, the handler detaches itself,
 * disposes it and clears the static reference, so the next Load creates a new window.
 */
using System;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Dialogs;

public class ObjectBrowserDialogLoader
{
  static ObjectBrowserDialog m_objectBrowserDialogInstance = null;

  public static void Load(object o)
  {
    if (o == null)
      return;

    if (m_objectBrowserDialogInstance == null)
    {
      m_objectBrowserDialogInstance = new ObjectBrowserDialog(o);
      m_objectBrowserDialogInstance.FormClosed += new FormClosedEventHandler(ObjectBrowserDialogClosed);
      m_objectBrowserDialogInstance.Show();
    }
    else
      m_objectBrowserDialogInstance.Object = o;

    m_objectBrowserDialogInstance.Focus();

  }

  static void ObjectBrowserDialogClosed(object sender, FormClosedEventArgs e)
  {
    ObjectBrowserDialog d = (ObjectBrowserDialog)sender;
    // Ignores close events from any window other than the current instance.
    if (d == null || d != m_objectBrowserDialogInstance)
      return;

    m_objectBrowserDialogInstance.FormClosed -= new FormClosedEventHandler(ObjectBrowserDialogClosed);
    m_objectBrowserDialogInstance.Dispose();
    m_objectBrowserDialogInstance = null;
  }

}
