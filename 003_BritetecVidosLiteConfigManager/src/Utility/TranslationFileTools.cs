using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Utility
{
  public class TranslationFileTools
  {
    /// <summary>
    /// Checks a translation file (.ts) as the Translator reads it and shows what it found.
    /// </summary>
    public static void Verify() 
    {
      using (var dialog = new OpenFileDialog { Filter = "Translation files (*.ts)|*.ts", Title = "Verify translation file" })
      {
        if (dialog.ShowDialog() == DialogResult.OK)
          new TextViewer(VerifyFile(dialog.FileName), 4, false, false) { Text = "Verify " + dialog.FileName }.Show();
      }
    }

    /// <summary>
    /// Compares an old and a new translation file chosen in the TranslationFileChooser.
    /// </summary>
    public static void Diff() 
    {
      using (var chooser = new TranslationFileChooser())
      {
        if (chooser.ShowDialog() == DialogResult.OK)
          new TextViewer(DiffFiles(chooser.OldFile, chooser.NewFile), 4, false, false) { Text = "Diff " + chooser.OldFile + " / " + chooser.NewFile }.Show();
      }
    }

    /// <summary>
    /// Messages without a translation and sources that stand twice in one context (the Translator
    /// keeps the first of them).
    /// </summary>
    public static string VerifyFile(string file)
    {
      var sb = new StringBuilder();
      int count = 0;
      foreach (var context in Read(file, sb))
      {
        foreach (var message in context.Value)
        {
          count++;
          if (string.IsNullOrEmpty(message.Value))
            sb.AppendLine($"{context.Key}: missing translation: \"{message.Key}\"");
        }
      }
      sb.AppendLine($"{count} messages checked.");
      return sb.ToString();
    }

    /// <summary>
    /// Messages added, removed or translated otherwise in the new file, by context and source.
    /// </summary>
    public static string DiffFiles(string oldFile, string newFile)
    {
      var sb = new StringBuilder();
      var oldTs = Read(oldFile, sb);
      var newTs = Read(newFile, sb);
      foreach (string context in oldTs.Keys.Union(newTs.Keys))
      {
        oldTs.TryGetValue(context, out var oldMessages);
        newTs.TryGetValue(context, out var newMessages);
        oldMessages = oldMessages ?? new Dictionary<string, string>();
        newMessages = newMessages ?? new Dictionary<string, string>();
        foreach (var message in newMessages.Where(m => !oldMessages.ContainsKey(m.Key)))
          sb.AppendLine($"{context}: added: \"{message.Key}\" = \"{message.Value}\"");
        foreach (var message in oldMessages.Where(m => !newMessages.ContainsKey(m.Key)))
          sb.AppendLine($"{context}: removed: \"{message.Key}\"");
        foreach (var message in newMessages.Where(m => oldMessages.TryGetValue(m.Key, out var old) && old != m.Value))
          sb.AppendLine($"{context}: changed: \"{message.Key}\": \"{oldMessages[message.Key]}\" -> \"{message.Value}\"");
      }
      return sb.Length > 0 ? sb.ToString() : "No differences.";
    }

    /// <summary>
    /// The contexts of a .ts file with their messages (source, translation), read as
    /// Translator.Init reads them: a context's name first, then its messages.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> Read(string file, StringBuilder errors)
    {
      var contexts = new Dictionary<string, Dictionary<string, string>>();
      var document = new XmlDocument { XmlResolver = null };
      try
      {
        document.Load(file);
      }
      catch (XmlException e)
      {
        errors.AppendLine($"{file}: {e.Message}");
        return contexts;
      }
      foreach (XmlNode context in document.DocumentElement.ChildNodes)
      {
        Dictionary<string, string> messages = null;
        string name = "";
        foreach (XmlNode node in context.ChildNodes)
        {
          if (node.Name == "name")
          {
            name = node.InnerText;
            if (!contexts.TryGetValue(name, out messages))
              contexts.Add(name, messages = new Dictionary<string, string>());
          }
          else if (node.Name == "message" && messages != null)
          {
            string source = node["source"]?.InnerText ?? "";
            if (messages.ContainsKey(source))
              errors.AppendLine($"{file}: {name}: duplicate source: \"{source}\"");
            else
              messages.Add(source, node["translation"]?.InnerText ?? "");
          }
        }
      }
      return contexts;
    }
  }
}
