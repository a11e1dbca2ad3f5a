/*
 * Holds a user's name, a password kept as a SecureString and a numeric group. GetUsers builds a
 * list of these from the "user" child elements of an XML node, taking the name from an attribute
 * and the password and group from child elements, and logging a warning and carrying on when a
 * value cannot be read.
 */
using System;
using System.Collections;
using System.Security;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class SCUser
    {
        #region Fields
        private string m_name = "";
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        private SecureString m_securePass = new SecureString();
        /// <summary>
        /// Each read converts the secure string back to a plain string, so the clear text exists in
        /// memory for as long as the caller keeps it.
        /// </summary>
        public string Password => m_securePass.GetString();

        public SecureString SecurePassword
        {
            get
            {
                return m_securePass;
            }
            set
            {
                m_securePass = value;
            }
        }

        private int m_group = 0;
        public int Group
        {
            get
            {
                return m_group;
            }
            set
            {
                m_group = value;
            }
        }

        #endregion
        #region Constructor / Destructor
        public SCUser()
        {
        }

        public SCUser(string name, string password, int group)
        {
            m_name = name;
            // The plain password is turned into a SecureString through SecureStringTools.
            m_securePass = SecureStringTools.SecureString(password);
            m_group = group;
        }
        public SCUser(string name, SecureString password, int group)
        {
            m_name = name;
            // The given SecureString is stored by reference, so later changes to that object are
            // seen by this user.
            m_securePass = password;
            m_group = group;
        }

        #endregion
        #region Functions
        /// <summary>
        /// Returns an empty list for a null root; a user without password or group elements keeps
        /// the defaults of an empty password and group 0.
        /// </summary>
        public static ArrayList GetUsers(XmlNode root)
        {
            ArrayList users = new();

            if (root == null)
            {
                return users;
            }
            SCUser user = null;

            if (root.HasChildNodes)
            {
                for (int i = 0; i < root.ChildNodes.Count; i++)
                {
                    if (root.ChildNodes[i].Name == "user")
                    {
                        user = new SCUser();
                        try
                        {
                            // A missing name attribute makes GetNamedItem return null, so reading
                            // Value throws; that user is logged and skipped before it is added to
                            // the list.
                            user.Name = root.ChildNodes[i].Attributes.GetNamedItem("name").Value;
                        }
                        catch (Exception e)
                        {
                            // The user name is not clear!
                            // log it and continue with the next user.
                            CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Warning, "SCUser.GetUsers (user name): " + e.Message);
                            continue;
                        }
                        // The user is added before its child elements are read; the assignments
                        // below still reach the listed instance because it is the same object.
                        users.Add(user);

                        XmlNodeList userChildList = root.ChildNodes[i].ChildNodes;

                        foreach (XmlNode childUserNode in userChildList)
                        {
                            if(childUserNode != null)
                            {
                                if(childUserNode.Name == "password")
                                {
                                    // If several password elements are present, the last one wins.
                                    user.SecurePassword = SecureStringTools.SecureString(childUserNode.InnerText);
                                }
                                else if (childUserNode.Name == "group")
                                {
                                    try
                                    {
                                        // Non-numeric or out-of-range text (e.g. "abc") throws and
                                        // is logged, and the group keeps its previous value (0
                                        // unless set earlier), while "3" gives group 3.
                                        user.Group = Convert.ToInt32(childUserNode.InnerText);
                                    }
                                    catch (Exception e)
                                    {
                                        CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Warning, "SCUser.GetUsers (user group): " + e.Message);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return users;
        }
        #endregion
    }
}
