using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
namespace Britetec.VidosLite.ConfigManager.Collections
{
    /// <summary>
    /// Holds subcomponents in parse order plus a lookup by family ID; only the first entry seen for
    /// a family ID is indexed.
    /// </summary>
    public class BiComSubcomponentCollection
    {
        #region Variables and Members

        public List<BiComSubcomponent> Subcomponents
        {
            get { return m_biComSubcomponents; }
        }

        private List<BiComSubcomponent> m_biComSubcomponents = new List<BiComSubcomponent>();
        private Dictionary<int, BiComSubcomponent> m_biComSubcomponentsByFamID = new Dictionary<int, BiComSubcomponent>();
       
        #endregion Variables and Members

        public BiComSubcomponentCollection() { }
        /// <summary>Constructor; parses a byte array in the BiCom subcomponents format</summary>
        /// <param name="val">Array to parse</param>
        public BiComSubcomponentCollection(byte[] val) => Parse(val);
      
        /// <summary>
        /// Parse a byte array in the BiCom subcomponents format
        /// The byte array is divided into sections of 8 bytes as follows:
        /// --------------------------------------------------------------
        /// Bytes: 0-1   Subcomponent ID (not used)
        /// Bytes: 2-3   Subcomponent Family ID
        /// Bytes: 4-7   Subcomponent Version
        /// --------------------------------------------------------------
        /// </summary>
        /// <param name="val"></param>
        public void Parse(byte[] val)
        {
            // Both the list and the family lookup are cleared here.
            m_biComSubcomponents.Clear();
            m_biComSubcomponentsByFamID.Clear();

            // Null or empty input leaves the list empty.
            if (val == null || val.Length == 0)
                return;

            //Check for valid length
            if (val.Length % 8 != 0)
                return;

            int curSubID = 0;
            int curSubVersion = 0;
            // For example 24 bytes give 3 records at offsets 0, 8 and 16.
            int scCount = val.Length / 8;
            int off = 0;  //Offset in array

            for (int i = 0; i < scCount; i++)
            {
                // Bytes 0-1 are skipped; despite its name this variable holds the family ID.
                curSubID = ConvertArray.ToUInt16(val, off + 2);
                curSubVersion = ConvertArray.ToInt32(val, off + 4);

                // The record index becomes the ID and the string ID is left empty.
                var bsc = new BiComSubcomponent(i, "", curSubID, curSubVersion);
                m_biComSubcomponents.Add(bsc);

                //Make sure family ID is unique
                if (!m_biComSubcomponentsByFamID.ContainsKey(curSubID))
                {
                    m_biComSubcomponentsByFamID.Add(curSubID, bsc);
                }

                off += 8;
            }
        }

        /// <summary>
        /// Add a subcomponent item
        /// </summary>
        /// <param name="bsc"></param>
        public void Add(BiComSubcomponent bsc)
        {
            if (bsc == null)
                return;

            // Family ID 0 is not accepted through Add, though Parse does not filter it.
            if (bsc.FamilyID == 0)
                return;


            m_biComSubcomponents.Add(bsc);

            //Make sure family ID is unique
            if (!m_biComSubcomponentsByFamID.ContainsKey(bsc.FamilyID))
            {
                m_biComSubcomponentsByFamID.Add(bsc.FamilyID, bsc);
            }
        }

        /// <summary>
        /// Parse Sub-Component string and add it
        /// </summary>
        /// <param name="val"></param>
        public void AddBiComSubcomponent(string val) => Add(BiComSubcomponent.Parse(val));

        /// <summary>
        /// Return if subcomponent with family id is present in SOFTWARE_CONFIGURATION
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool ContainsFamilyID(int id) => m_biComSubcomponentsByFamID.ContainsKey(id);

        /// <summary>
        /// Return if ALL subcomponent family ids are present in SOFTWARE_CONFIGURATION
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool ContainsFamilyID_AND(int[] id)
        {
            // An empty ID array yields false, not the vacuous true.
            if (id.Length == 0)
                return false;

            // With nothing indexed, no family can match.
            if (m_biComSubcomponentsByFamID.Count == 0)
                return false;

            for (int i = 0; i < id.Length; i++)
            {
                if (!m_biComSubcomponentsByFamID.ContainsKey(id[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Return if ANY subcomponent family ids is present in SOFTWARE_CONFIGURATION
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool ContainsFamilyID_OR(int[] id)
        {
            // An empty ID array yields false.
            if (id.Length == 0)
                return false;

            if (m_biComSubcomponentsByFamID.Count == 0)
                return false;

            for (int i = 0; i < id.Length; i++)
            {
                if (m_biComSubcomponentsByFamID.ContainsKey(id[i]))
                    return true;
            }

            return false;

        }

        /// <summary>
        /// Return a valid GCA version
        /// </summary>
        /// <returns></returns>
        public BiComSubcomponent GetVcaComponent()
        {
            // This relies on position only: the seventh entry is returned whatever its family ID,
            // or null when fewer than seven exist.
            if (m_biComSubcomponents.Count >= 7)
                return m_biComSubcomponents[6];

            return null;
        }


        /// <summary>
        /// Return a subcomponent by family id
        /// </summary>
        /// <param name="familyId"></param>
        /// <returns></returns>
        public BiComSubcomponent GetComponent(int familyId)
        {
            if (m_biComSubcomponentsByFamID.TryGetValue(familyId, out var component))
                return component;

            return null;
        }

        /// <summary>
        /// Return SysCtrl Version
        /// </summary>
        /// <returns></returns>
        public int GetSysCtrlVersion()
        {
            // Returns 0 when empty; otherwise the version of the first entry, by position.
            if (m_biComSubcomponents.Count == 0)
                return 0;

            return m_biComSubcomponents[0].Version;
        }

    }
}
