/*
 * Carries the CID of the control that a generated method runs for, together with its parent's
 * absolute CID. For a group, both values are the group's own absolute CID. For any other control,
 * the CID is its ControlID and the parent CID comes from its parent control.
 */
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public class ExecParams
    {
        private string m_cid = "";
        public string CID { get { return m_cid; } }    
        internal string m_parentCID;

        public ExecParams()
        {
        }
        public ExecParams(IDynControl dc)
        {
            if (dc is IDynControlGroup) 
                m_cid = m_parentCID= dc.Info.AbsoluteCID;
            else
            {
                m_cid = dc.Info.ControlID;
                m_parentCID = dc.ParentControl.Info.AbsoluteCID;
            }
        }
        public ExecParams(string parentCID, string cid)
        {
            m_cid = cid;
            m_parentCID = parentCID;
        }
        public ExecParams(ExecParams execParams)
        {
            m_cid = execParams.CID;
            m_parentCID = execParams.m_parentCID;
        }
    }
}
