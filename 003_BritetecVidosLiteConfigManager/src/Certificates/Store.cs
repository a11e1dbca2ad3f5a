/*
 * Keeps a reference-counted singleton that owns a PC/SC context and caches key stores by location
 * and target: smart-card readers, key files and software stores. The first Open establishes the
 * context and starts a one-second timer. On each tick the timer lists the system's readers,
 * creates or removes SmartCardReader objects for readers that appeared or vanished, and queries
 * the status of known readers. For each changed state it raises the internal readerStatusChanged
 * event, which the readers use to build or drop their card stores. storeListChanged signals a
 * change in the reader set or a reader state, keyListChanged relays key-list changes from every
 * cached store, and the Close that brings the count to zero tears everything down and resets the
 * singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Threading;
using PCSC;
using PCSC.Monitoring;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    public class Store : IDisposable
    {
        public event Action storeListChanged;
        public event Action<KeyLocation, string> keyListChanged;
        /// <summary>
        /// Raised from UpdateStates on the timer thread with the reader name, the filtered state
        /// and the ATR; each SmartCardReader with a non-empty name listens to it.
        /// </summary>
        internal event Action<CardStatusEventArgs> readerStatusChanged;

        /// <summary>
        /// Non-null only from the first Open until the Close that ends use; the tick handler treats
        /// a null timer as stopped.
        /// </summary>
        private System.Timers.Timer m_timer;
        /// <summary>
        /// Swapped with Interlocked.Exchange, so whichever call swaps a context out is the one that
        /// cancels and disposes it; UpdateStates and GetReaders copy it to a local before use.
        /// </summary>
        private ISCardContext _context;

        private static Store s_instance = null;
        /// <summary>
        /// Created lazily on first access. Close and Dispose set it back to null, so a later access
        /// returns a new, unopened Store with empty caches.
        /// </summary>
        public static Store Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new Store();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Fallback result of GetStore and GetStores when no real store applies, for example a
        /// reader without a card or a location GetStore does not handle.
        /// </summary>
        public static DummyKeyStore DummyStore = new DummyKeyStore();

        /// <summary>
        /// Readers keyed by PC/SC name; InitReaders, RemoveReaders, GetStore and GetStores lock on
        /// this dictionary.
        /// </summary>
        private Dictionary<string, SmartCardReader> m_readers = new Dictionary<string, SmartCardReader>();
        /// <summary>
        /// File stores keyed by target; stores created for signing are never put here.
        /// </summary>
        private Dictionary<string, FileKeyStore> m_files = new Dictionary<string, FileKeyStore>();
        private Dictionary<string, SoftwareKeyStore> m_softwareStores = new Dictionary<string, SoftwareKeyStore>();

        // GetStore adds to this map under m_readers while a poll tick reads and writes it under
        // its own lock, so it is a concurrent map.
        private System.Collections.Concurrent.ConcurrentDictionary<string, SCRState> _lastReaderStates = new System.Collections.Concurrent.ConcurrentDictionary<string, SCRState>();

        /// <summary>
        /// Counts Open calls not yet matched by Close. Only the step up from zero starts polling,
        /// and only the step down to zero, or Close(true), tears it down.
        /// </summary>
        private int m_usageCount;

        private Store()
        {
        }

        public void Open()
        {
            // If establishing the context throws, the exception is swallowed and no timer starts,
            // but the count is still incremented.
            if (m_usageCount == 0)
            {
                try
                {
                    var newContext = ContextFactory.Instance.Establish(SCardScope.User);

                    // A context left from an earlier Open is cancelled and disposed only after the
                    // new one is in place.
                    var oldContext = System.Threading.Interlocked.Exchange(ref _context, newContext);
                    if (oldContext != null)
                    {
                        oldContext.Cancel();
                        oldContext.Dispose();
                    }

                    m_timer = new System.Timers.Timer();
                    m_timer.Elapsed -= m_timer_Elapsed;
                    m_timer.Elapsed += m_timer_Elapsed;
                    // Polls once per second.
                    m_timer.Interval = 1000;
                    m_timer.Start();
                }
                catch (Exception)
                {
                }
            }
            ++m_usageCount;
        }

        public void Close(bool all = false)
        {
            try
            {
                // The count is decremented even when all is true. Example: after two Open calls,
                // the first Close leaves the count at 1 and polling continues; the second brings
                // it to 0 and tears down.
                if ((--m_usageCount == 0) || all)
                {
                    if (m_timer != null)
                    {
                        m_timer.Stop();
                        m_timer.Elapsed -= m_timer_Elapsed;
                        // With the field null, a tick that starts afterwards returns at its null
                        // check without doing any work.
                        m_timer = null;

                        var oldContext = System.Threading.Interlocked.Exchange(ref _context, null);
                        if (oldContext != null)
                        {
                            oldContext.Cancel();
                            oldContext.Dispose();
                        }
                    }
                    // Disposing a reader also disposes its card store and unhooks it from
                    // readerStatusChanged.
                    foreach (var o in m_readers)
                    {
                        o.Value.Dispose();
                    }
                    foreach (var o in m_files)
                    {
                        o.Value.Dispose();
                    }
                    foreach (var o in m_softwareStores)
                    {
                        o.Value.Dispose();
                    }
                    m_files.Clear();
                    m_softwareStores.Clear();
                    m_readers.Clear();
                    // The next Instance access creates a new Store, and its count starts at zero.
                    s_instance = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Disposes and forgets every cached reader, file and software store but keeps polling
        /// running. The last-states map is cleared too, so the poll adds the present readers
        /// again.
        /// </summary>
        public void Flush()
        {
            foreach (var o in m_readers)
            {
                o.Value.Dispose();
            }
            foreach (var o in m_files)
            {
                o.Value.Dispose();
            }
            foreach (var o in m_softwareStores)
            {
                o.Value.Dispose();
            }
            m_files.Clear();
            m_softwareStores.Clear();
            m_readers.Clear();
            // Clearing under the tick's lock keeps the map from being emptied halfway through a
            // poll.
            lock (this)
            {
                _lastReaderStates.Clear();
            }
        }

        /// <summary>
        /// Called by a tick with names that just appeared. Each name gets an Unaware entry and a
        /// new SmartCardReader that replaces any cached one under that name. Because Unaware
        /// differs from any real state, UpdateStates reports the reader's first state as a change,
        /// and that makes the reader build its card store.
        /// </summary>
        private void InitReaders(string[] readers, bool sendEvent = true)
        {
            lock (m_readers)
            {
                foreach (var o in readers)
                {
                    ((IDictionary<string, SCRState>)_lastReaderStates).Add(o, SCRState.Unaware);

                    var r = new SmartCardReader(o);
                    AttachEventHandlers(r);
                    // The state map's Add throws on a name already present; the tick passes only
                    // names missing from that map.
                    if (m_readers.ContainsKey(o))
                    {
                        m_readers[o] = r;
                    }
                    else
                    {
                        m_readers.Add(o, r);
                    }
                }
                // The tick passes sendEvent false and raises storeListChanged once itself after
                // both removal and addition.
                if (sendEvent && (readers.Count() > 0))
                {
                    if (storeListChanged != null)
                        storeListChanged();
                }
            }
        }

        /// <summary>
        /// For each vanished name, the cached reader is unhooked and disposed, and its state entry
        /// is dropped so that a reader which reappears is handled as new.
        /// </summary>
        private void RemoveReaders(string[] readers, bool sendEvent = true)
        {
            lock (m_readers)
            {
                foreach (var o in readers)
                {
                    SmartCardReader r = null;
                    if ((m_readers.TryGetValue(o, out r))&&(r!=null))
                    {
                        RemoveEventHandlers(r);
                        r.Dispose();
                        m_readers.Remove(o);
                    }

                    var readerState = SCRState.Unaware;
                    if (_lastReaderStates.TryGetValue(o, out readerState))
                    {
                        _lastReaderStates.TryRemove(o, out readerState);
                    }
                }
                if (sendEvent && (readers.Count() > 0))
                {
                    if (storeListChanged != null)
                        storeListChanged();
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. The timer is disabled while a tick runs so ticks never
        /// overlap, and re-enabled at the end, even if the work throws.
        /// </summary>
        private void m_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (this)
            {
                var timer = m_timer;
                // A tick that fires after Close has nulled the timer returns without work.
                if (timer == null || !timer.Enabled)
                    return;

                timer.Enabled = false;
                try
                {

                var updated = false;

                var removed = new List<string>();
                var added = new List<string>();

                var readers = GetReaders();
                foreach (var o in readers)
                {
                    // Added means listed by the context now but with no state entry yet.
                    if (!_lastReaderStates.ContainsKey(o))
                    {
                        added.Add(o);
                    }
                }
                foreach (var o in _lastReaderStates.Keys)
                {
                    // Empty names are skipped.
                    if (string.IsNullOrEmpty(o))
                        continue;

                    // Removed means the entry has a real last state and the context no longer
                    // lists the name. An entry still Unaware is kept even when its reader is
                    // absent, so a name registered through GetStore before it is plugged in
                    // survives until it shows up.
                    if ((_lastReaderStates[o] != SCRState.Unaware)
                        && (!readers.Contains(o)))
                    {
                        removed.Add(o);
                    }
                }
                if (removed.Any() || added.Any())
                {
                    RemoveReaders(removed.ToArray(), false);
                    InitReaders(added.ToArray(), false);
                    updated = true;
                }

                // States are polled even when the reader set did not change. Readers added above
                // start as Unaware, so their first state is reported in this same tick.
                updated |= UpdateStates();

                if (updated && storeListChanged != null)
                {
                    storeListChanged();
                }

                }
                finally
                {
                    timer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Queries only names that are both tracked and listed by the context, so entries
        /// registered ahead of time for absent readers are not sent to GetReaderStatus. Returns
        /// true if any reader's filtered state differs from the stored one.
        /// </summary>
        private bool UpdateStates()
        {
            var context = _context;
            var updated = false;

            if ((context != null)&&context.IsValid())
            {
                if (_lastReaderStates.Keys.Count > 0)
                {
                    var existing = GetReaders();
                    var status = context.GetReaderStatus(
                                _lastReaderStates.Keys
                                .Where(r => existing.Contains(r))                            
                                .ToArray()
                            );

                    foreach (var o in status)
                    {
                        SCRState currentState;
                        if (!_lastReaderStates.TryGetValue(o.ReaderName, out currentState))
                            continue;

                        var newState = o.EventState;

                        // Changed, Unpowered and InUse are masked off so they alone never count as
                        // a change; for example, a new Present|InUse against a stored Present
                        // raises no event.
                        newState &= ~SCRState.Changed;

                        newState &= ~SCRState.Unpowered;

                        newState &= ~SCRState.InUse;

                        if (currentState != newState)
                        {
                            _lastReaderStates[o.ReaderName] = newState;
                            // Raised inside the tick's lock; subscribed readers create or dispose
                            // their card stores synchronously here.
                            readerStatusChanged?.Invoke(new CardStatusEventArgs(o.ReaderName, newState, o.Atr));
                            updated = true;
                        }
                    }
                }
            }

            return updated;
        }

        private string[] GetReaders()
        {
            var context = _context;
            if ((context != null)&&context.IsValid())
            {
                return context.GetReaders();
            }

            // Without a valid context the result is an empty array rather than null.
            return Enumerable.Empty<string>().ToArray();
        }

        /// <summary>
        /// For SmartCard the target is ignored and every cached reader that currently has a card
        /// store is returned; other locations delegate to GetStore. DummyStore is added only when
        /// the list would otherwise be empty.
        /// </summary>
        public IEnumerable<KeyStore> GetStores(KeyLocation location, string target, bool signing = false)
        {
            var result = new List<KeyStore>();

            if (location == KeyLocation.SmartCard)
            {
                lock (m_readers)
                {
                    foreach (var o in m_readers)
                    {
                        if (o.Value.Card != null)
                        {
                            result.Add(o.Value.Card);
                        }
                    }
                }
            }
            else
            {
                result.Add(GetStore(location, target, signing));
            }

            if (result.Count == 0)
            {
                result.Add(DummyStore);
            }

            return result;

        }

        public KeyStore GetStore(KeyLocation location, string target, bool signing = false, string customPasswordMessage = null)
        {
            // Stays DummyStore for a location no branch handles, such as Off, TPM or Unknown.
            KeyStore result = DummyStore;

            lock (m_readers)
            {
                if (location == KeyLocation.File)
                {
                    FileKeyStore s = null;
                    // A signing request always builds a new FileKeyStore and leaves the cache
                    // untouched; otherwise the cached store for the target is reused, or a new one
                    // is created and cached.
                    if (signing || (!m_files.TryGetValue(target, out s)))
                    {
                        s = new FileKeyStore(target, signing, customPasswordMessage);
                        if (!signing)
                        {
                            if (m_files.ContainsKey(target))
                            {
                                m_files[target] = s;
                            }
                            else
                            {
                                m_files.Add(target, s);
                            }
                        }
                    }
                    if (s != null)
                    {
                        result = s;
                        // Removing before adding keeps exactly one OnKeyListChanged subscription
                        // however often the store is fetched.
                        s.keyListChanged -= OnKeyListChanged;
                        s.keyListChanged += OnKeyListChanged;
                    }
                }

                if (location == KeyLocation.SmartCard)
                {
                    SmartCardReader scr = null;

                    // An unknown reader name gets a new reader and, if the name is non-empty, an
                    // Unaware entry, so the next tick polls it when the context lists it and
                    // reports its first state.
                    if (!m_readers.TryGetValue(target, out scr))
                    {
                        scr = new SmartCardReader(target);
                        AttachEventHandlers(scr);

                        if (!String.IsNullOrEmpty(target))
                        {
                            _lastReaderStates[target] = SCRState.Unaware;
                        }

                        // Only non-signing requests cache the reader. A signing reader is not
                        // cached, but it keeps its state entry and its status subscription.
                        if (!signing)
                        {
                            m_readers.Add(target, scr);
                        }
                        else
                        {
                            // The signing path waits up to 2000 ms for a tick to give this reader
                            // a card. On timeout the result is ignored, Card is still null, and
                            // DummyStore is returned.
                            var sem = new SemaphoreSlim(0, 1);
                            Action<SmartCardReader> cardInited = null;
                            cardInited = (SmartCardReader scr2) =>
                            {
                                // The handler unhooks itself on its first call, so it releases the
                                // semaphore only once.
                                scr.CardInited -= cardInited;
                                sem.Release();
                            };
                            scr.CardInited += cardInited;
                            sem.Wait(2000);
                        }
                    }

                    if (scr.Card != null)
                    {
                        result = scr.Card;
                    }
                }
                if (location == KeyLocation.SoftKeyStore)
                {
                    SoftwareKeyStore s = null;
                    // Software stores are cached for every request, including signing ones.
                    if (!m_softwareStores.TryGetValue(target, out s))
                    {
                        s = new SoftwareKeyStore(target, true);
                        m_softwareStores.Add(target, s);
                    }
                    if (s != null)
                    {
                        result = s;
                        s.keyListChanged -= OnKeyListChanged;
                        s.keyListChanged += OnKeyListChanged;
                    }
                }

                if (location == KeyLocation.Cache)
                {
                    result = CacheKeyStore.Instance;
                    result.keyListChanged -= OnKeyListChanged; // remove to not add more than once
                    result.keyListChanged += OnKeyListChanged;
                }
            }
            return result;
        }

        private void AttachEventHandlers(SmartCardReader reader)
        {
            // Removing first means a reader forwards to OnKeyListChanged only once, even when
            // attached twice.
            RemoveEventHandlers(reader);
            reader.keyListChanged += OnKeyListChanged;
        }

        private void RemoveEventHandlers(SmartCardReader reader)
        {
            reader.keyListChanged -= OnKeyListChanged;
        }

        /// <summary>
        /// Single relay that passes key-list changes from cached reader, file, software and cache
        /// stores to the public keyListChanged event.
        /// </summary>
        private void OnKeyListChanged(KeyLocation location, string target)
        {
            if (keyListChanged != null)
                keyListChanged(location, target);
        }

        public bool IsReaderOnline(string name)
        {
            var result = false;
            SmartCardReader scr;
            // Only cached readers are checked, so a name never fetched, or fetched only for
            // signing, reports offline.
            if (m_readers.TryGetValue(name, out scr))
            {
                result = scr.Online;
            }
            return result;
        }

        /// <summary>
        /// Only File and SmartCard have listed targets; any other location yields an empty list.
        /// </summary>
        public List<string> GetTargets(KeyLocation location)
        {
            var result = new List<string>();

            if (location == KeyLocation.File)
            {
                result.AddRange(m_files.Keys);
            }
            if (location == KeyLocation.SmartCard)
            {
                result.AddRange(m_readers.Keys);
            }

            return result;
        }

        public void Dispose()
        {
            // Tears everything down whatever the number of outstanding Open calls.
            Close(true);
            s_instance = null;
        }

        /// <summary>
        /// GetStore handles SmartCard, File, SoftKeyStore and Cache; every other member gets
        /// DummyStore.
        /// </summary>
        public enum KeyLocation
        {
            Unknown = -1,
            Off = 0,
            SmartCard = 1,
            File = 3,
            SoftKeyStore = 4,
            Cache = 5,
            TPM = 6,
            LocalMachineSoftKeyStore = 7,
        }
    }
}
