using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.VdnAppearance
{

	/// <summary>
	/// Static appearance settings shared by every window: fixed colors, one cached font, and images
	/// and cursors read from embedded resources.
	/// </summary>
	public class Appearance
	{
		#region Enumerator
            public enum ApplicationType
            {
                /// <summary>
                /// ConfigManagerViewer.exe
                /// </summary>
                Viewer,

                /// <summary>
                /// ConfigManagerArchivePlayer.exe
                /// </summary>
                ArchivePlayer,

                /// <summary>
                /// ConfigManagerMonitorWall.exe
                /// </summary>
                MonitorWall,

                /// <summary>
                /// ConfigManagerPlayer.exe
                /// </summary>
                Player,

                /// <summary>
                /// Any other
                /// </summary>
                unknown
            }


		#endregion Enumerator


		#region Variables

        // Holds which application this Appearance.* is being used for...
            private static ApplicationType s_applicationType   = ApplicationType.unknown;

        // Resource names
            private static Hashtable images = new Hashtable();
            /// <summary>
            /// Resource names are the prefix plus the name passed in; for images the name must
            /// already carry the file suffix, because GetImage does not append it.
            /// </summary>
            private const string prefix = "Britetec.VidosLite.ConfigManager.VDN_Files.Appearance.Bitmaps.";
            private const string suffix = ".png";
            private const string prefixCur = "Britetec.VidosLite.ConfigManager.VDN_Files.Appearance.Cursors.";
            private const string suffixCur = ".CUR";

            /// <summary>
            /// Resolved once when the class is first used; setting ResourceAssembly afterwards
            /// affects only images not yet cached.
            /// </summary>
            private static Assembly resourceAssembly = Assembly.GetAssembly(typeof(ConfigManagerMainWindow));
        
        // Default font
            private static Font defaultFont = null;
		
		#endregion
		
		#region Properties

            // This stores which application the Appearance.* is being used for, so we catch future modifications if user edits...
            public static ApplicationType ApplicationTypeValue
            {
                get
                {
                    return s_applicationType;
                }
                set
                {
                    s_applicationType = value;
                }
            }

            /// <summary>
            /// Get assembly, which contains appearance bitmap resources.
            /// If not set, GetAssembly(typeof(ConfigManagerMainWindow)) is returned.
            /// </summary>
            public static Assembly ResourceAssembly
            {
                get { return resourceAssembly; }
                set { resourceAssembly = value; }
            }

            /// <summary> 
            /// Standard background color
            /// </summary>
            public static Color BackColor 
            { 
                // Colors are built anew on each call; Color is a value type, so callers cannot
                // change the shared value.
                get { return Color.FromArgb(70,78,91); } 
            }

            /// <summary> 
            /// Color for marked items
            /// </summary>
            public static Color SelectColor 
            { 
                get { return Color.FromArgb( 0, 255, 0 ); }
            }

            /// <summary> 
            /// Standard background color for text controls
            /// </summary>
            public static Color TextBackColor 
            { 
                get { return Color.FromArgb(106,112,124); } 
            }

            public static Color TextEditBackColor 
            { 
                get { return Color.FromArgb(165,187,208); } 
            }

            /// <summary> 
            /// Color for edges with light color
            /// </summary>
            public static Color LightEdgeColor 
            { 
                get { return Color.FromArgb(161,177,181); } 
            }

            /// <summary> 
            /// Color for edges with dark color
            /// </summary>
            public static Color DarkEdgeColor 
            { 
                get { return Color.FromArgb(32,41,51); } 
            }

            /// <summary> 
            /// Default font
            /// </summary>
            public static Font DefaultFont
            {
                get 
                {
                    // Created lazily and then shared; callers must not dispose it, or every later
                    // user gets a disposed font.
                    if (defaultFont == null)
                        defaultFont = new Font("Microsoft Sans Serif", 12.2f, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
                    return defaultFont;
                }
            }
            
		#endregion

		#region Methodes
            public static Image GetImage(string n)
            {
                // look if image is already loaded
                if (images.Contains(n)) {
                    return (Image)images[n];
                }

                //load image
                try	{
                    Assembly a = ResourceAssembly;
                    Stream stream = a.GetManifestResourceStream(prefix+n);

                    // A missing resource gives null and is not cached, so each call for it queries
                    // the assembly again.
                    if (stream == null) {	
                        return null;
                    }

                    Image image = Image.FromStream(stream);
                        // The stream is not closed because GDI+ needs the source stream for the
                        // whole life of an Image read from it.
                        images.Add(n, image);
                    return image;
                }
                catch {
                    return null;
                }

            }
		
            /// <summary>
            /// Get arraylist with image names in assembly
            /// </summary>
            /// <returns>ImageList</returns>
            public static object[] GetImageList()
            {
                // These locals hide the class constants of the same names; only the length of the
                // prefix is used to cut each name.
                const string prefix = "Britetec.VidosLite.ConfigManager.VDN_Files.Appearance.Bitmaps.";
                const string suffix = ".png";
                Assembly a = ResourceAssembly;
                string[] s = a.GetManifestResourceNames();

                ArrayList l = new ArrayList();
                int pl = prefix.Length;
                foreach(string n in s)
                {
                    // Names are filtered by suffix alone, so a png outside the bitmap folder has
                    // an unrelated part of its name cut off.
                    if (n.EndsWith(suffix))
                        l.Add(n.Substring(pl));
                }
                return l.ToArray();
            }

            /// <summary>
            /// Get imagelist with only one image
            /// </summary>
            /// <param name="n">Resourcename of Image</param>
            public static ImageList GetImageList(string n)
            {
                // GetImage may return null, in which case the next line throws.
                Image image = GetImage(n);
                ImageList list = new ImageList();
                // Treats the image as a horizontal strip of square frames with the image height as
                // side; a 64x16 strip gives four 16x16 images.
                list.ImageSize = new Size(image.Height, image.Height);
                list.Images.AddStrip(image);
                return list;
            }

            /// <summary>
            /// Get mouse cursor
            /// </summary>
            /// <param name="n">cursorname</param>
            public static Cursor GetCursor(string n)
            {
                try
                {
                    Assembly a = ResourceAssembly;
                    // A missing cursor resource makes the Cursor constructor throw, which the
                    // catch turns into null.
                    return new Cursor(a.GetManifestResourceStream(prefixCur + n));
                }
                catch
                {
                    return null;
                }
            }

		#endregion
	}
}
