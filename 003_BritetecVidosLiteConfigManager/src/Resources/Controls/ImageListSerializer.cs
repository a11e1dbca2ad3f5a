/*
 * Serializable container pairing an integer hash with a jagged array of image bytes.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Resources.Controls
{
    [Serializable]
    public class ImageListSerializer
    {
        public int Hash;
        public byte[][] Images { get; set; }
    }
}
