/*
 * Bundles a version number with sequences of devices, cameras, folders and tags.
 */
using System.Collections.Generic;
using DevComponents.DotNetBar;

namespace Britetec.SystemData.SQL.DAO
{
    class LastVersion
    {
        public int last_version { get; set; }
        public IEnumerable<Device> Devices;
        public IEnumerable<Camera> Cameras;
        public IEnumerable<Folder> Folders;
        public IEnumerable<Tag> Tags;
    }
}
