using System;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls.DeviceAccess
{
    /// <summary>
    /// Pairs a column name with a save id. The constructor stores both, then throws if the id is 0
    /// or above 32, so ids 1 to 32 pass. Negative ids are not rejected.
    /// </summary>
    public class DAColumnData
    {
        public string Name;
        public int SaveId;

        public DAColumnData(string name, int saveId)
        {
            Name = name;
            SaveId = saveId;

            // The fields are assigned before the checks, but a throw means the caller never gets
            // the object.
            if (SaveId == 0)
                throw new Exception("Invalid SaveID / GroupID");
            if (SaveId > 32)
                throw new Exception("Invalid SaveID / GroupID");
        }
    }
}
