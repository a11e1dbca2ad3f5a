/*
 * Plain data holder pairing one volume group reference with a list of drive references.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp.SANtricity
{
    public class DiskPoolExpansionDescriptor
    {
        public string volumeGroupRef { get; set; }
        public List<string> driveRef { get; set; }
    }
}
