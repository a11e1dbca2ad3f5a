/*
 * Plain data holders for an ONVIF PTZ node and its presets, read by OnvifPtzController. The node's
 * continuous velocity ranges give the controller its pan, tilt and zoom maxima. Each preset pairs
 * the device token used in requests with a display name.
 */
using Britetec.VidosLite.ConfigManager.Collections;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class OnvifPtzNode
    {
        public string Token = "";
        public int MaximumNumberOfPresets = 0;
        public bool HomeSupported = false;
        /// <summary>
        /// XRange holds the pan limits and YRange the tilt limits; the controller reads only their
        /// Max, as the 100% speed.
        /// </summary>
        public ContinuousPanTiltVelocitySpace ContinuousPanTiltVelocitySpace = new ContinuousPanTiltVelocitySpace();
        public ContinuousZoomVelocitySpace ContinuousZoomVelocitySpace = new ContinuousZoomVelocitySpace();

        public OnvifPtzNode(string token)
        {
            Token = token;
        }
    }

    public class ContinuousPanTiltVelocitySpace
    {
        public Britetec.VidosLite.ConfigManager.Collections.RangeString XRange = new Britetec.VidosLite.ConfigManager.Collections.RangeString();
        public Britetec.VidosLite.ConfigManager.Collections.RangeString YRange = new Britetec.VidosLite.ConfigManager.Collections.RangeString();
    }

    public class ContinuousZoomVelocitySpace
    {
        public Britetec.VidosLite.ConfigManager.Collections.RangeString XRange = new Britetec.VidosLite.ConfigManager.Collections.RangeString();
    }

    public class OnvifPtzPreset
    {
        /// <summary>
        /// Token addresses the preset in requests; the controller shows an empty Name as "Preset
        /// n".
        /// </summary>
        public string Token = "";
        public string Name = "";

        public OnvifPtzPreset(string token)
        {
            Token = token;
        }
    }
}
