/*
 * Both classes put a browser control into a settings page. They navigate whenever the value is set
 * or a "url" attribute arrives, so whichever comes last decides the page. Navigate accepts only
 * absolute URIs; relative, empty or malformed text is ignored and the current page stays.
 */
using System;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Shows a web page inside a settings page: the address is the control's value or its "url"
    /// attribute. DynWebBrowser uses the system browser control, DynWebView2 the Edge WebView2
    /// runtime (registered only where that runtime is installed).
    /// </summary>
    public class DynWebBrowser : DynControl<WebBrowser>
    {
        private static ClassInfo s_classInfo;

        public DynWebBrowser()
        {
            // Suppressing script errors keeps pages from opening error dialogs.
            m_control = new WebBrowser { ScriptErrorsSuppressed = true, Width = 600, Height = 400 };
        }

        public static ClassInfo GetClassInfo()
        {
            // Created once and shared; there is no web-layout factory.
            return s_classInfo ?? (s_classInfo = new ClassInfo("webbrowser", a => new DynWebBrowser(), null));
        }

        public override ClassInfo ClassInfo => GetClassInfo();

        public override string ValueString
        {
            get { return base.ValueString; }
            set
            {
                base.ValueString = value;
                Navigate(value);
                SetState(ControlState.Loaded);
            }
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key == "url")
            {
                Navigate(val);
            }
        }

        private void Navigate(string url)
        {
            // A relative path such as "page.html" fails here and does nothing.
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                ((WebBrowser)m_control).Navigate(uri);
            }
        }
    }

    public class DynWebView2 : DynControl<Microsoft.Web.WebView2.WinForms.WebView2>
    {
        private static ClassInfo s_classInfo;

        public DynWebView2()
        {
            m_control = new Microsoft.Web.WebView2.WinForms.WebView2 { Width = 600, Height = 400 };
        }

        /// <summary>
        /// Built on first access and shared by all instances.
        /// </summary>
        public override ClassInfo ClassInfo => s_classInfo ?? (s_classInfo = new ClassInfo("webview2", a => new DynWebView2(), null));

        public override string ValueString
        {
            get { return base.ValueString; }
            set
            {
                base.ValueString = value;
                Navigate(value);
                SetState(ControlState.Loaded);
            }
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key == "url")
            {
                Navigate(val);
            }
        }

        private void Navigate(string url)
        {
            // Assigning Source starts navigation and, on first use, initializes the control with
            // the default WebView2 environment.
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                ((Microsoft.Web.WebView2.WinForms.WebView2)m_control).Source = uri;
            }
        }
    }
}
