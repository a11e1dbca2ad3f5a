/*
 * Tracks one named PC/SC reader and keeps a SmartCardStore for its card only while the reader's
 * state counts as online. A reader with a non-empty name subscribes to the Store singleton's
 * internal readerStatusChanged event. SetState handles each status event for that name: when the
 * state drops offline it disposes the card store, and when the state comes online it creates one
 * and raises CardInited. Key-list changes from the card store are forwarded through the reader's
 * own keyListChanged event. State and card are guarded by locking the reader instance, and Dispose
 * unhooks the reader from the singleton again.
 */
using System;
using PCSC;
using PCSC.Monitoring;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    public class SmartCardReader : IDisposable
    {
        private string m_name = String.Empty;
        /// <summary>
        /// Starts as Unavailable, so Online stays false until the first status event for this
        /// reader arrives.
        /// </summary>
        private SCRState m_state = SCRState.Unavailable;

        /// <summary>
        /// Set in SetState when the state turns online and cleared there when it turns offline.
        /// </summary>
        private SmartCardStore m_card = null;
        public SmartCardStore Card
        {
            get
            {
                return m_card;
            }
        }
        public string Name { get { return m_name; } }
        /// <summary>
        /// Needs both a card store and an online state, read under the same lock SetState takes, so
        /// a caller never sees one updated without the other.
        /// </summary>
        public bool Online
        {
            get
            {
                lock (this)
                {
                    return (m_card != null) && IsStateOnline;
                }
            }
        }

        private bool IsStateOnline
        {
            get
            {
                // A card counts as there if either Present or AtrMatch is set. For example,
                // AtrMatch alone gives true, while Present together with Exclusive gives false
                // through the check below.
                var result = ((m_state & SCRState.Present) == SCRState.Present) || ((m_state & SCRState.AtrMatch) == SCRState.AtrMatch);

                // Exclusive, Mute and Ignore each force the result to offline, whatever the
                // presence bits say.
                if ((m_state & SCRState.Exclusive) == SCRState.Exclusive)
                {
                    result = false;
                }
                if ((m_state & SCRState.Mute) == SCRState.Mute)
                {
                    result = false;
                }
                if ((m_state & SCRState.Ignore) == SCRState.Ignore)
                {
                    result = false;
                }

                return result;
            }
        }

        public event Action<SmartCardReader> CardInited;

        public SmartCardReader(string name)
        {
            m_name = name;
            // A null or empty name leaves the reader unsubscribed, so it never gets a state and
            // stays offline.
            if (!String.IsNullOrEmpty(name))
            {
                Store.Instance.readerStatusChanged += Instance_readerStatusChanged;
            }
        }

        private void Instance_readerStatusChanged(CardStatusEventArgs args)
        {
            // The event fires for every polled reader, so only updates carrying this reader's name
            // are applied.
            if (args != null && args.ReaderName == m_name)
            {
                SetState(args.State, SmartCardStore.GetATR(args.Atr));
            }
        }

        private void SetState(SCRState state, string cardATR = null)
        {
            lock (this)
            {
                // The state must be stored before IsStateOnline is read, because that property
                // reads m_state.
                m_state = state;
                var bNewOnline = IsStateOnline;

                if (!bNewOnline)
                {
                    if (m_card != null)
                    {
                        // The handler is unhooked before disposal so the old card store no longer
                        // feeds this reader's event.
                        m_card.keyListChanged -= m_card_keyListChanged;
                        m_card.Dispose();
                        m_card = null;
                    }
                }
                if (bNewOnline)
                {
                    // A repeated online state keeps the existing store, so CardInited fires once
                    // for each change from offline to online.
                    if (m_card == null)
                    {
                        m_card = new SmartCardStore(m_name, cardATR);
                        // Removing before adding keeps at most one subscription of this handler.
                        m_card.keyListChanged -= m_card_keyListChanged;
                        m_card.keyListChanged += m_card_keyListChanged;

                        if (CardInited != null)
                        {
                            // CardInited is raised while the reader lock is still held.
                            CardInited(this);
                        }
                    }
                }
            }
        }

        private void m_card_keyListChanged(Store.KeyLocation location, string target)
        {
            if (keyListChanged != null)
                keyListChanged(location, target);
        }

        public event Action<Store.KeyLocation, string> keyListChanged;

        public void Dispose()
        {
            if (Card != null)
            {
                Card.Dispose();
            }
            Store.Instance.readerStatusChanged -= Instance_readerStatusChanged;
        }
    }
}
