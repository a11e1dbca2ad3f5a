/*
 * A dynamic-layout control that turns JPEG stream option data into value-map strings of the form
 * "key=label|key=label". GetValue chooses the format from structInfo.CID: resolution labels, image
 * sizes keyed by "width,height", maximum frame rates decoded from the data, or a fixed frame-rate
 * table. The class info is built once and registers the same factory for both the desktop and the
 * web control.
 */
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Attributes=Britetec.VidosLite.ConfigManager.DynLayout.Attributes;


namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.EncoderStreams
{
    public class DynJPEGOptions : DynStructControl
    {
        static string tr(string text)
        {
            // ! do not change this class name (related to tranlation resource file) !
            return Translator.Translate("DynJPEGOptions", text);
        }

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        /// <summary>
        /// The attributes argument is not consulted; every call yields a new, unconfigured control.
        /// </summary>
        static public IDynControl CreateDynControl(Attributes a)
        {
            return new DynJPEGOptions();
        }

        static ClassInfo m_classInfo = null;
        static public ClassInfo GetClassInfo()
        {
            if(m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("jpegStreamSetup");
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        /// <summary>
        /// Data shorter than 4 bytes gives false. An unrecognised CID returns true with an empty
        /// string. "allFrRates" does not read arr at all, but still needs at least 4 bytes.
        /// </summary>
        protected override bool GetValue(byte[] arr, StructInfo structInfo, int siStartOffset, ref string val)
        {
            if(arr == null || arr.Length < 4)
                 return false;

            ConfJpegStreamSetupOptionsVerbose jpegOptionsVerbose = null;
            StringBuilder tmp = new StringBuilder();

            string tmpResBest4Line = tr("Best possible");

            switch (structInfo.CID)
            {
                // Entries are keyed by option ID. Zero width or height shows the translated "Best
                // possible", a known resolution shows its name, and anything else shows e.g. "800
                // x 600".
                case "valuemapRes":
                    {
                        jpegOptionsVerbose = new ConfJpegStreamSetupOptionsVerbose(arr);
                        foreach (JPEGOptions o in jpegOptionsVerbose.JpegOptions)
                        {
                            if (tmp.Length > 0) tmp.Append('|');
                            tmp.Append(o.ID); tmp.Append("=");
                            if (o.Width == 0 || o.Height == 0) { tmp.Append(tmpResBest4Line); continue; }
                            string resName;
                            if (DynLayoutTools.GetVideoResolution(o.Width, o.Height, out resName))
                                tmp.Append(resName);
                            else
                            {
                                tmp.Append(o.Width);
                                tmp.Append(" x ");
                                tmp.Append(o.Height);
                            }
                        }
                        break;
                    }
                // The key is the size itself, so 1280 by 720 yields "1280,720=1280 x 720"; a zero
                // dimension yields "Max=Best possible".
                case "valuemapImgSize":
                    {
                        jpegOptionsVerbose = new ConfJpegStreamSetupOptionsVerbose(arr);
                        foreach (JPEGOptions o in jpegOptionsVerbose.JpegOptions)
                        {
                            if (tmp.Length > 0) tmp.Append('|');

                            if (o.Width == 0 || o.Height == 0)
                                tmp.Append("Max=" + tmpResBest4Line);
                            else
                            tmp.Append(string.Format("{0},{1}={0} x {1}", o.Width, o.Height));
                        }
                        break;
                    }
                // Rates are in thousandths of a frame per second. 25000 becomes "25000=25", and
                // 8333 becomes "8333=8.333", formatted with the current culture's decimal
                // separator.
                case "valuemapMaxFrRate":
                    {
                        var m = new ConfJpegStreamFrameRates(arr);
                        foreach (uint i in m.MaximumFrameRates)
                        {
                            if (tmp.Length > 0) tmp.Append('|');

                            if (i % 1000 == 0)
                                tmp.Append(string.Format("{0}={1}", i, i / 1000));
                            else
                                tmp.Append(string.Format("{0}={1:0.###}", i, (float)i / 1000));
                        }
                        break;
                    }
                case "allFrRates":
                    {
                        foreach (int i in frameRates)
                        {
                            if (tmp.Length > 0) tmp.Append('|');
                            // The integer-division label is the default and is replaced below when
                            // the rate is not a whole number, e.g. 12500 becomes "12500=12.5".
                            string s = string.Format("{0}={1}", i, i / 1000);
                            if (i % 1000 != 0)
                            { // FPS with comma 
                                decimal fps = (decimal)i;
                                fps /= 1000;
                                s = string.Format("{0}={1:0.###}", i, fps);
                            }
                            tmp.Append(s);
                        }
                        break;
                    }
            }
            val = tmp.ToString();
            return true;
        }

        /// <summary>
        /// Frame rates in thousandths of a frame per second, in ascending order; 4500 is 4.5 fps
        /// and 8333 is 8.333 fps.
        /// </summary>
        static int[] frameRates = new int[] { 1000, 2000, 3000, 4000, 4500, 5000, 6000, 8000, 8333, 9000, 10000, 12000, 12500, 15000, 20000, 25000, 30000, 50000, 60000 };
    }
}
