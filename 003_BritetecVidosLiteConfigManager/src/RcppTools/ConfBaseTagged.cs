/*
 * Splits a byte array into consecutive tagged items and keeps them in order. Each item starts with
 * a 2-byte length that counts itself and a 2-byte tag. Parsing stops at the first item Create
 * rejects, and Set appends to items already held.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;


namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class ConfBaseTagged
    {
        public List<ConfBaseTaggedItem> Items
        {
            get { return m_items; }
        }
        private List<ConfBaseTaggedItem> m_items = new List<ConfBaseTaggedItem>();

        public ConfBaseTagged ()
		{
		}

		public ConfBaseTagged (byte[] arr)
		{
			Set (arr);
		}

		#region Public Functions
		public void Set (byte[] arr)
		{
			if (arr == null)
			{
				return;
			}

            int start = 0;
            while (start < arr.Length)
            {
                ConfBaseTaggedItem item = ConfBaseTaggedItem.Create(arr, ref start);
                if (item == null)
                {
                    break;
                }

                m_items.Add(item);
            }
		}	// Set()
		#endregion
    }
}
