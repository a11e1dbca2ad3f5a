/*
 * Keeps a light flag and an IR light flag per preset in two byte arrays of the size given at
 * construction. Set copies both flags for one index from a raw preset record. SetLights and
 * SetIrLights store a boolean as 1 or 0. The getters return -1 for an index outside the arrays.
 */
namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    public class BiComValPrepositionPresetInfo
    {
        public byte[] Lights { get; }
        public byte[] IrLights { get; }
        public BiComValPrepositionPresetInfo(int count)
        {
            Lights = new byte[count];
            IrLights = new byte[count];
            for (int i = 0; i < Lights.Length; i++)
            {
                Lights[i] = 0;
                IrLights[i] = 0;
            }
        }
        public int GetLights(int index)
        {
            if (index < 0 || index >= Lights.Length)
            {
                return -1;
            }
            return Lights[index];
        }
        public int GetIrLights(int index)
        {
            if (index < 0 || index >= IrLights.Length)
            {
                return -1;
            }
            return IrLights[index];
        }
        public void Set(byte[] arr, int index)
        {
            // The record needs at least 51 bytes, because the light flag is at offset 50. The IR
            // flag at offset 53 is copied only when at least 54 bytes are present; otherwise the
            // old IR value stays.
            if (arr == null || arr.Length < (51) || index < 0)
            {
                return;
            }
            if (Lights == null || index >= Lights.Length)
            {
                return;
            }
            this.Lights[index] = arr[50];
            if (arr.Length >= (54))
            {
                if (IrLights == null || index >= IrLights.Length)
                {
                    return;
                }
                this.IrLights[index] = arr[53];
            }
        }
        public void SetLights(int index, bool status)
        {
            if (Lights == null || index < 0 || index >= Lights.Length)
            {
                return;
            }
            // True is stored as 1 and false as 0, so GetLights then returns 1 or 0 for this index.
            Lights[index] = (byte)(status ? 1 : 0);
        }
        public void SetIrLights(int index, bool status)
        {
            if (IrLights == null || index < 0 || index >= IrLights.Length)
            {
                return;
            }
            IrLights[index] = (byte)(status ? 1 : 0);
        }
    }
}
