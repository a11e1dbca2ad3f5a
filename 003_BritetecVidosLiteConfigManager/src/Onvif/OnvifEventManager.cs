/*
 * Keeps one event pull-point subscription open for its device while any topic is wanted, and
 * passes on matching notifications. The first Subscribe into an empty topic set sends
 * CreatePullPointSubscription. OnCreate stores the returned address and starts PullMessages. Each
 * successful OnPullMessages parses the batch, raises pullMessagesReceived and sends the next pull,
 * forming a loop of long polls. The loop ends when a pull fails, the monitor is suspended, the
 * manager is disposed, or the last topic is removed. m_subscribedTopics is both the topic filter
 * and the lock guarding it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class OnvifEventManager
    {
        private OnvifDevice m_device;
        /// <summary>
        /// Created once in OnCreate with the device credentials and reused for every pull; Dispose
        /// releases it.
        /// </summary>
        private AdvHttpClient m_httpClient;

        /// <summary>
        /// When set and suspended, PullMessages sends nothing, which halts the pull loop.
        /// </summary>
        public DevSysMonitorControl Monitor;
        public OnvifDevice Device
        {
            get { return m_device; }
        }
        #region EventManager

        #region Constructor
        public OnvifEventManager(OnvifDevice device)
        {
            m_device = device;
        }

        #endregion

        /// <summary>
        /// Address from the CreatePullPointSubscription reply, or null when no subscription exists.
        /// Pulls carry it as their tag so their replies can be matched against the current
        /// subscription.
        /// </summary>
        string m_subscriptionReference;
        /// <summary>
        /// Topics to let through: an entry ending in "//." matches by prefix, any other entry
        /// matches exactly.
        /// </summary>
        HashSet<string> m_subscribedTopics = new HashSet<string>();

        #region Events
        public delegate void PullMessagesReceivedEvent(OnvifEventManager sender, OEPullMessagesResponse response);

        public event PullMessagesReceivedEvent pullMessagesReceived;
        #endregion

        #region Disposed
        private bool m_disposed = false;

        public void Dispose()
        {
            // Subscribe, Unsubscribe and PullMessages check the flag and return early, which stops
            // the pull loop.
            m_disposed = true;
            m_httpClient?.Dispose();
            m_httpClient = null;
        }

        #endregion

        #region Subscribe
        public void Subscribe(string[] topics)
        {
            if (m_disposed)
                return;

            if (topics == null || topics.Length == 0)
                return;

            if (CmLog.Active.HasFlag(LoggingCategory.ONVIFEvents))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("OnvifEventManager: Subscribe");
                foreach (string s in topics)
                    sb.AppendLine(" " + s);

                Log(LoggingCategory.ONVIFEvents, sb.ToString());
            }

            lock (m_subscribedTopics)
            {
                // Only the change from no topics to some sends a create. The request is
                // asynchronous, so Subscribe calls made before its reply just add topics and don't
                // create a second subscription; the HashSet drops duplicate topics.
                if (m_subscribedTopics.Count == 0)
                    CreatePullPointSubscription();

                foreach (string s in topics)
                    m_subscribedTopics.Add(s);
            }
        }
        #endregion
        #region Unsubscribe
        public void Unsubscribe(string[] topics)
        {
            if (m_disposed)
                return;

            if (CmLog.Active.HasFlag(LoggingCategory.ONVIFEvents))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("OnvifEventManager: Unsubscribe");
                foreach (string s in topics)
                    sb.AppendLine(" " + s);

                Log(LoggingCategory.ONVIFEvents, sb.ToString());
            }

            lock (m_subscribedTopics)
            {
                foreach (string s in topics)
                    m_subscribedTopics.Remove(s);

                // Removing the last topic tears the subscription down; if no subscription exists,
                // Unsubscribe() returns without sending.
                if (m_subscribedTopics.Count == 0)
                    Unsubscribe();
            }
        }

        void OnUnsubscribe(string path, object val, ValueOptions vo)
        {
            if (m_disposed)
                return;

            // Only logs the outcome; the stored address was already cleared when the request went
            // out.
            Log(LoggingCategory.ONVIFEventsManager, string.Format("OnvifEventManager: OnUnsubscribe, successful={0}, addr={1}, error message={2}", !vo.Error, vo.sTag, vo.ErrorMessage));
        }

        void Unsubscribe()
        {
            if (string.IsNullOrEmpty(m_subscriptionReference))
                return;

            Log(LoggingCategory.ONVIFEventsManager, "OnvifEventManager: Send Unsubscribe");

            // The request goes to the subscription's own address: its path and query become the
            // URL path, and the full address fills the WS-Addressing To header.
            Uri uri = new Uri(m_subscriptionReference);

            ValueOptions valueOptions = new VOOnvif(DeviceManager.SynchronizingObject, new Resources.Devices.Device.ValueResponseEvent(OnUnsubscribe), m_subscriptionReference)
            {
                UrlPath = uri.PathAndQuery,
                EnvelopeHeaderAuxContent = $"<wsa:Action>http://docs.oasis-open.org/wsn/bw-2/SubscriptionManager/UnsubscribeRequest</wsa:Action><wsa:To>{m_subscriptionReference}</wsa:To>"
            };

            m_device.RequestAsync(new DeviceValueRequest("onvif:/Events/Unsubscribe", "", valueOptions));
            // Cleared right after sending, not on reply, so a pull reply still in flight no longer
            // matches its tag and ends the loop.
            m_subscriptionReference = null;
        }

        #endregion

        #region CreatePullPointSubscription
        void CreatePullPointSubscription()
        {
            if (m_disposed)
                return;

            Log(LoggingCategory.ONVIFEventsManager, "OnvifEventManager: Send CreatePullPointSubscription");

            // Sent without a body or tag; the reply arrives in OnCreate.
            m_device.RequestAsync(new DeviceValueRequest("onvif:/Events/CreatePullPointSubscription", "", new VOOnvif(DeviceManager.SynchronizingObject, new Resources.Devices.Device.ValueResponseEvent(OnCreate), null) { EnvelopeHeaderAuxContent = "<wsa:Action>http://www.onvif.org/ver10/events/wsdl/EventPortType/CreatePullPointSubscriptionRequest</wsa:Action>" }));
        }

        public void OnCreate(string path, object val, ValueOptions vo)
        {
            // Reset first so a failed or empty reply leaves no stale address; the PullMessages
            // call below then sends nothing.
            m_subscriptionReference = null;

            if (!vo.Error)
            {
                VOOnvif voOnvif = vo as VOOnvif;
                XmlNode response = voOnvif.Operation.Response;
                if (response != null)
                {
                    m_subscriptionReference = OnvifTools.GetValue(response.ChildNodes, "SubscriptionReference/Address");
                }
            }

            if (m_subscriptionReference == null)
                Log(LoggingCategory.ONVIFEventsManager, string.Format("OnvifEventManager: CreatePullPointSubscription, successful={0}, addr={1}", !vo.Error, m_subscriptionReference));

            // The client is made once and kept across later subscriptions.
            if (m_httpClient == null)
            {
                m_httpClient = new AdvHttpClient(new NetworkCredential(m_device.UsernameInfo.Username, m_device.UsernameInfo.Password), null, false);
            }
            PullMessages();
        }
        #endregion

        #region PullMessages
        void PullMessages()
        {
            if (m_disposed)
                return;

            if (string.IsNullOrEmpty(m_subscriptionReference))
                return;

            // Only OnCreate and OnPullMessages call this method, so once suspension halts the
            // loop, pulling resumes only after a new subscription is created.
            if (Monitor != null && Monitor.Suspend)
                return;

            Log(LoggingCategory.ONVIFEventsManager, "OnvifEventManager: Send PullMessages");

            Uri uri = new Uri(m_subscriptionReference);

            ValueOptions valueOptions = new VOOnvif(DeviceManager.SynchronizingObject, new Resources.Devices.Device.ValueResponseEvent(OnPullMessages), m_subscriptionReference)
            {
                HttpClient = m_httpClient,
                UrlPath = uri.PathAndQuery,
                EnvelopeHeaderAuxContent = $"<wsa:Action>http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessagesRequest</wsa:Action><wsa:To>{m_subscriptionReference}</wsa:To>"
            };
            // The device may hold the request for up to 60 seconds (PT60S) and returns at most 20
            // messages per reply.
            m_device.RequestAsync(new DeviceValueRequest("onvif:/Events/PullMessages", $"<tev:Timeout>PT60S</tev:Timeout><tev:MessageLimit>20</tev:MessageLimit>", valueOptions));
        }

        void ParsePullMessagesResponse(OnvifDevice.OnvifOperation onvifOperation)
        {
            XmlNode xmlNode = onvifOperation.Response;
            if (xmlNode == null)
                return;

            // Created lazily, so it stays null when no message matched and no event is raised.
            OEPullMessagesResponse response = null;
            foreach (XmlNode messageNode in xmlNode.ChildNodes)
            {
                if (messageNode.LocalName == "NotificationMessage")
                {
                    string topic = "";
                    XmlNode node = OnvifTools.GetNode(messageNode.ChildNodes, "Topic");
                    if (node != null)
                        topic = node.InnerText;

                    // Messages with no Topic element or empty topic text are skipped.
                    if (!string.IsNullOrEmpty(topic))
                    {
                        bool isSubscribed = false;

                        // Iterates the topic set under its lock.
                        lock (m_subscribedTopics)
                        foreach (string sTopic in m_subscribedTopics)
                        {
                            if (sTopic.EndsWith("//."))
                            {
                                string topicExcludeNamespaces = OnvifTools.GetPathExcludeNamespace(topic);
                                // The 3-character "//." suffix is cut off, and the result of
                                // OnvifTools.GetPathExcludeNamespace for the topic must start with
                                // the rest. For example, a stored
                                // "RuleEngine/CellMotionDetector//." matches when that result
                                // begins with "RuleEngine/CellMotionDetector".
                                isSubscribed = topicExcludeNamespaces.StartsWith(sTopic.Substring(0, sTopic.Length - 3));
                            }
                            else
                            {
                                // Other entries compare against the full topic text as received.
                                isSubscribed = topic == sTopic;
                            }
                            // The first match settles it, so a later non-matching entry can't
                            // reset the flag.
                            if (isSubscribed)
                                break;
                        }

                        if (isSubscribed)
                        {
                            if (response == null)
                                response = new OEPullMessagesResponse();

                            OENotificationMessage notificationMessage = new OENotificationMessage();
                            response.NotificationMessages.Add(notificationMessage);

                            notificationMessage.Topic = topic;

                            node = OnvifTools.GetNode(messageNode.ChildNodes, "Message/Message/Source");
                            if (node != null)
                                ParseSimpleAndElementItems(notificationMessage.Source, null, node.ChildNodes);

                            node = OnvifTools.GetNode(messageNode.ChildNodes, "Message/Message/Data");
                            if (node != null)
                                ParseSimpleAndElementItems(notificationMessage.Data.SimpleItems, notificationMessage.Data.ElementItems, node.ChildNodes);
                        }
                    }
                }
            }

            LogPullMessagesResponse(response);

            // Handlers run only when at least one message matched.
            if (response != null && pullMessagesReceived != null)
                pullMessagesReceived(this, response);
        }

        /// <summary>
        /// Adds a pair for every SimpleItem, even one without attributes; Name and Value are set
        /// only from non-empty attributes, otherwise the object's own defaults remain. ElementItems
        /// are kept as raw nodes, and only when a list is passed.
        /// </summary>
        private void ParseSimpleAndElementItems(List<StringPairObject> simpleItems, List<XmlNode> elementItems, XmlNodeList rootNode)
        {
            foreach (XmlNode xmlNode in rootNode)
            {
                if (xmlNode.LocalName == "SimpleItem")
                {
                    StringPairObject obj = new StringPairObject();
                    string attr = OnvifTools.GetAttribute(xmlNode, "Name");
                    if (!string.IsNullOrEmpty(attr))
                        obj.Name = attr;
                    attr = OnvifTools.GetAttribute(xmlNode, "Value");
                    if (!string.IsNullOrEmpty(attr))
                        obj.Value = attr;
                    simpleItems.Add(obj);
                }
                else if (xmlNode.LocalName == "ElementItem" && elementItems != null)
                {
                    elementItems.Add(xmlNode);
                }
            }
        }


        void Log(LoggingCategory category, string msg)
        {
            // Prefixes each message with the device's URL ID so logs from several devices can be
            // told apart.
            CmLog.Log(category, m_device.URL.ID + " " + msg);
        }

        void LogPullMessagesResponse(OEPullMessagesResponse response)
        {
            // The text is built only when the ONVIFEvents category is active.
            if (!CmLog.Active.HasFlag(LoggingCategory.ONVIFEvents))
                return;

            if (response == null)
                return;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("OnvifEventManager: Messages received:");
            foreach (OENotificationMessage nm in response.NotificationMessages)
            {
                sb.AppendLine("  topic: " + nm.Topic);
                sb.AppendLine("  Source:");

                foreach (StringPairObject pair in nm.Source)
                    sb.AppendLine($"    {pair.Name} = {pair.Value}");

                sb.AppendLine("  Data:");
                foreach (StringPairObject pair in nm.Data.SimpleItems)
                    sb.AppendLine($"    {pair.Name} = {pair.Value}");

                foreach (XmlNode node in nm.Data.ElementItems)
                    sb.AppendLine("    " + OnvifTools.GetAttribute(node, "Name") + " = ...");
            }
            Log(LoggingCategory.ONVIFEvents, sb.ToString());
        }
        #endregion



        #region Event
        public void OnPullMessages(string path, object val, ValueOptions vo)
        {
            Log(LoggingCategory.ONVIFEventsManager, string.Format("OnvifEventManager: PullMessages, successful={0}", !vo.Error));

            // A reply to a pull of a subscription that was dropped or replaced since ends that loop.
            if (vo.sTag != m_subscriptionReference)
                return;

            // A failed pull ends the subscription: Unsubscribe clears the address, so no further
            // pull is sent, and nothing here creates a new subscription.
            if (vo.Error)
            {
                Unsubscribe();
                return;
            }

            // The batch is handled before the next pull goes out, so handlers see the replies in
            // order.
            ParsePullMessagesResponse((vo as VOOnvif).Operation);
            PullMessages();
        }
        #endregion
        #endregion EventManager
    }

    /// <summary>
    /// Holds only the notifications whose topic matched a subscribed topic.
    /// </summary>
    public class OEPullMessagesResponse
    {
        public List<OENotificationMessage> NotificationMessages = new List<OENotificationMessage>();
    }
    #region Helper
    public class OENotificationMessage
    {
        public string Topic = "";
        public List<StringPairObject> Source = new List<StringPairObject>();
        /// <summary>
        /// Data holds both SimpleItems and raw ElementItems; Source holds only name/value pairs.
        /// </summary>
        public OENotificationMessageData Data = new OENotificationMessageData();
    }

    public class OENotificationMessageData
    {
        public List<StringPairObject> SimpleItems = new List<StringPairObject>();
        public List<XmlNode> ElementItems = new List<XmlNode>();
    }
    #endregion
}
