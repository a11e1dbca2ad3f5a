/*
 * A TextBox for typing IPv4 addresses. Keystrokes are limited to digits and dots, up to 15
 * characters. The IP property parses the text on each read, and both IsValid overloads pass the
 * text to NetUtil.IsValidIpAddress.
 */
using System;
using System.Windows.Forms;
using System.Net;
using Britetec.VidosLite.ConfigManager.Net;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class IPBox : TextBox
    {
        public virtual IPAddress IP
        {
            get
            {
                IPAddress ip = new IPAddress(0);
                try
                {
                    ip = IPAddress.Parse(Text);
                }
                catch (Exception)
                {
                    ip = new IPAddress(0);
                }
                return ip;
            }
            set
            {
                Text = value.ToString();
            }
        }

        public IPBox()
        {
            KeyPress += new KeyPressEventHandler(this_KeyPress);
            Text = @"0.0.0.0";
        }

        public bool IsValid()
        {
            return NetUtil.IsValidIpAddress(Text, false, false);
        }

        public bool IsValid(bool disallowMulticast, bool disallowLinkLocal)
        {
            return NetUtil.IsValidIpAddress(Text, disallowMulticast, disallowLinkLocal);
        }

        /// <summary>
        /// Setting e.Handled to true discards the key, so only keys that end with allow still true
        /// reach the box.
        /// </summary>
        protected void this_KeyPress(object sender, KeyPressEventArgs e)
        {
            bool allow = false;

            switch (e.KeyChar)
            {
                case '.':
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9': allow = true; break;
            }

            // 15 is the length of the longest dotted IPv4 text, 255.255.255.255. With a selection,
            // the typed key replaces it, so the limit is not applied.
            if (Text.Length >= 15 && String.IsNullOrEmpty(SelectedText))
            {
                allow = false;
            }

            // Runs after the length check so copy, backspace and paste still work in a full box;
            // every other key, including other control characters, stays blocked.
            switch(e.KeyChar)
            {
                case (char)3: allow = true; break;    // Ctrl+C
                case (char)8: allow = true; break;    // Backspace
                case (char)22: allow = true; break;    // Ctrl+V  
            }
            e.Handled = allow ? false : true;
        }
    }
}
