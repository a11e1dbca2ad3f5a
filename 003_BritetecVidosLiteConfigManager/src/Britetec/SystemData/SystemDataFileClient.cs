/*
 * Keeps an XML configuration document tied to one file on disk, stored AES-encrypted behind an
 * 8-byte header, and reloads it when that file changes from outside. Reads go through readCrypt,
 * which tries the AES format, then plain XML, then a stream passed through XorCryptoTransform, and
 * falls back to the .bak and .bak1 copies. Any format other than AES is queued for rewrite. Writes
 * run at once or after a one-second timer, under both the inherited lock and the shared
 * m_fileLock, and rotate the backups once after each verified read. The password and the most
 * recent instance are static, so every client in the process shares them.
 */
namespace Britetec.SystemData
{
    using DevComponents.Instrumentation;
    using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
    using Britetec.VidosLite.ConfigManager;
    using Britetec.VidosLite.ConfigManager.Logging;
    using Britetec.VidosLite.ConfigManager.SystemConfig;
    using Britetec.VidosLite.ConfigManager.Utility;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Timers;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Linq;


    using Britetec.VidosLite.ConfigManager.Annotations;
    using Britetec.VidosLite.ConfigManager.Dialogs;


    public class SystemDataFileClient : SystemDataXML, ISystemDataPriv, ISystemData, ISystemConfigExport, ISystemConfigEncrypt, ISystemConfigLocal
    {
        /// <summary>
        /// Shared by all instances; writeCrypt falls back to it when no password is passed, and
        /// readAes fills it from the stored app secret when it is empty.
        /// </summary>
        public static SecureString Password = new SecureString();

        #region User Password 
        public delegate bool PasswordDelegate(Func<SecureString, bool> check);
        /// <summary>
        /// Called with a check function (the Reader's ReadXml) so the handler can try passwords
        /// until one yields a document; readAes calls it only when a password is missing or the
        /// first try left the document empty.
        /// </summary>
        public static PasswordDelegate OnPasswordRequest;
        #endregion

        #region Properties 
        public override SCDBPermissions XmlPermissions => SCDBPermissions.ReadWrite;
        #endregion

        #region Variables 
        private string m_fileName;
        public static SystemDataFileClient theSystemDatabase;
        public bool IsEncrypted;
        private readonly byte[] cryptionKeys = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,};
        private static UTF8Encoding m_utf8 = new UTF8Encoding();
        // Config and SystemConfig each open a client of vdb.xml: a reload of one must not read the file while the other writes it.
        private static readonly object m_fileLock = new object();

        /// <summary>
        /// Fed to GetKey whenever the chosen password is empty, so files written without a password
        /// still get a key.
        /// </summary>
        private static SecureString staticPass = SecureStringTools.SecureString("STATIC_PASSWORD_PLACEHOLDER", true);

        private System.Timers.Timer m_timer = new System.Timers.Timer();
        /// <summary>
        /// Set by WriteAsync and on an IOException, cleared after a successful write; WriteSync and
        /// the timer write only while it is set, unless forced.
        /// </summary>
        private bool m_updateNeeded = true;

        private FileSystemWatcher m_watcherSdb;
        /// <summary>
        /// Write time recorded right after this client writes; OnSdbFileChanged compares against it
        /// to skip its own writes.
        /// </summary>
        private DateTime m_lastWriteTime;
        private bool m_timerElapsed;
        /// <summary>
        /// True only after a successful read; write rotates backups only while it is set, so a file
        /// that failed to read is never copied into .bak.
        /// </summary>
        private bool m_readVerified;
        private bool m_storePassword;
        #endregion

        internal bool IsPasswordProtected { get; private set; }

        #region constructor 
        /// <summary>
        /// Reload runs before the watcher exists, so the first read never triggers an
        /// external-change reload. If the watcher cannot be set up, the failure is swallowed and
        /// the file is simply not watched. The timer gets its handler and interval here but stays
        /// stopped until WriteAsync starts it.
        /// </summary>
        public SystemDataFileClient(string filename, ReaderWriterLockSlim syncObject, bool storePassword = false, Func<WriteConfigAction, ISystemDataPriv, bool> writeHandler = null) : base(syncObject)
        {
            m_storePassword = storePassword;
            m_fileName = filename;
            this.onWrite += writeHandler;
            Reload();
            theSystemDatabase = this;

            try
            {
                FileInfo fi = new FileInfo(filename);
                m_watcherSdb = new FileSystemWatcher();
                m_watcherSdb.Path = fi.DirectoryName;
                m_watcherSdb.NotifyFilter = NotifyFilters.LastWrite;
                m_watcherSdb.Filter = fi.Name;
                m_watcherSdb.Changed += new FileSystemEventHandler(this.OnSdbFileChanged);
                m_watcherSdb.EnableRaisingEvents = true;
            }
            catch { }

            m_timer.Elapsed += this.timer_Elapsed;
            m_timer.Interval = 1000; // 1 second
        }

        /// <summary>
        /// Builds a client with no file, watcher or loaded document.
        /// </summary>
        public SystemDataFileClient() : base(new ReaderWriterLockSlim())
        {
        }

        /// <summary>
        /// Takes the timer's lock before nulling it, so a write in progress (write also locks
        /// m_timer) finishes first. After m_timer is null, OnSdbFileChanged returns at once. The
        /// static instance is cleared only if it still points to this client.
        /// </summary>
        public override void Disconnect()
        {
            if (m_watcherSdb != null)
            {
                try
                {
                    m_watcherSdb.EnableRaisingEvents = false;
                    try { m_watcherSdb.Changed -= OnSdbFileChanged;}catch(Exception ex) { };
                    m_watcherSdb.Dispose();
                    m_watcherSdb = null;
                }
                catch (Exception e)
                {
                    m_watcherSdb = null;
                }
            }

            var timer = m_timer;

            if (timer != null)
            {
                lock (timer)
                {
                    timer.Stop();
                    timer.Elapsed -= this.timer_Elapsed;
                    m_timer = null;
                }
            }

            m_fileName = null;
            base.Disconnect();

            if (theSystemDatabase == this)
            {
                theSystemDatabase = null;
            }
        }
        #endregion

        /// <summary>
        /// Deferred write: System.Timers.Timer repeats until stopped, so write is retried every
        /// second until one write succeeds and stops it.
        /// </summary>
        internal override void WriteAsync()
        {
            m_updateNeeded = true;
            m_timer.Start();
        }

        /// <summary>
        /// With force, the document is written even if nothing changed since the last write.
        /// </summary>
        internal override void WriteSync(bool force)
        {
            if (force || m_updateNeeded)
            {
                write();
            }
        }

        /// <summary>
        /// Callers that reach this through WriteSync or the timer are serialised by the timer lock.
        /// In external devices mode it returns without writing and leaves m_updateNeeded as it was.
        /// </summary>
        private void write()
        {
            if (MainStartup.ExternalDevicesMode)
                return;

            lock (m_timer) // db m_fileName must not be written in background
            {
                this.m_timer.Stop();
                try
                {
                    Lock.EnterWriteLock();

                    // Backup rotation, e.g. vdb.xml: vdb.bak1 is deleted, vdb.bak becomes
                    // vdb.bak1, and vdb.xml is copied to vdb.bak. This keeps the last two verified
                    // versions. Failures here are logged and the write still goes ahead.
                    if (m_readVerified)
                    {
                        string backupName = Path.ChangeExtension(this.m_fileName, ".bak");
                        string backupName1 = Path.ChangeExtension(this.m_fileName, ".bak1");

                        try
                        {
                            if (File.Exists(backupName1))
                            {
                                File.Delete(backupName1);
                            }

                            if (File.Exists(backupName))
                            {
                                File.Move(backupName, backupName1);
                            }

                            File.Copy(m_fileName, backupName, true);
                        }
                        catch (Exception e)
                        {
                            CmLog.Log(LoggingType.Error, e.ToString());
                        }

                        m_readVerified = false;
                    }

                    writeCrypt(m_fileName);
                    // Recorded so the Changed event this write causes is seen as the client's own
                    // and not reloaded.
                    m_lastWriteTime = File.GetLastWriteTimeUtc(m_fileName);
                    m_updateNeeded = false;
                    this.m_timer.Stop();
                    sendEventWritten();
                }
                catch (IOException)
                {
                    m_updateNeeded = true;
                    this.m_timer.Start();
                }
                finally
                {
                    if (Lock.IsWriteLockHeld)
                    {
                        Lock.ExitWriteLock();
                    }
                }
            }
        }

        /// <summary>
        /// Compares references, not content: true only for the very document object this client
        /// holds.
        /// </summary>
        internal bool XmlRefEquals(XmlDocument doc)
        {
            return doc == XmlDocument;
        }


        #region --- read write methods ----
        /// <summary>
        /// Holds the exclusive lock for the whole read, because reading sets shared fields and may
        /// copy a backup over the file. Any exception is kept and rethrown only after the lock is
        /// released in finally.
        /// </summary>
        protected override XmlDocument ReadAsDocuemnt()
        {
            Exception excpt = null;
            try
            {
                Lock.EnterWriteLock();
                return ReadAsDocumentinternal();
            }
            catch (Exception e)
            {
               
                excpt = e;
            }
            finally
            {
                if (Lock.IsWriteLockHeld)
                {
                    Lock.ExitWriteLock();
                }
                if (excpt != null)
                    throw excpt;
            }
            



            return null;
        }
        /// <summary>
        /// Any failure of the main file, including a missing file (readAes opens it with
        /// FileMode.Open), falls back to .bak and then .bak1. The original exception is rethrown
        /// only when both fail.
        /// </summary>
        private XmlDocument ReadAsDocumentinternal()
        {
            XmlDocument doc = new XmlDocument();

            try
            {
                readCrypt(m_fileName, doc);
            }
            catch (Exception t)
            {
               if(TryLoadBackups(doc, out var fileName))
                {
                    CmLog.Log(LoggingType.Information, "SystemDataFileClient.Loaded backup: " + fileName);
                }
               else
                {
                    CmLog.Log(LoggingType.Error, "SystemDataFileClient.Reload: " + m_fileName + " " + t.Message);
                    throw t;
                }
            }

            return doc;
        }

        /// <summary>
        /// Copies the backup over the main file before reading it, so the main file is restored
        /// whenever the backup exists. Any exception, or a missing backup, yields false.
        /// </summary>
        private bool LoadBackup(string backup, XmlDocument doc)
        {
            try
            {
                if (File.Exists(backup))
                {
                        File.Copy(backup, this.m_fileName, true);
                        return readCrypt(backup, doc);
                }
            }
            catch
            {
            }
            return false;
        }

        private bool TryLoadBackups(XmlDocument doc, out string fileName)
        {
            fileName = Path.ChangeExtension(this.m_fileName, ".bak");
            if(LoadBackup(fileName, doc))
            {
                return true;
            }

             fileName = Path.ChangeExtension(this.m_fileName, ".bak1");
            return LoadBackup(fileName, doc);
        }

        /// <summary>
        /// Tries three formats in order: AES (readAes), plain XML, then the bytes decoded through
        /// XorCryptoTransform. The last two schedule a rewrite via WriteAsync, so the file is saved
        /// in the AES format on the next timer tick.
        /// </summary>
        public  bool readCrypt(string filePath, XmlDocument document)
        {
            if (document == null)
                document = new XmlDocument();

            Exception excpt = null;
            lock (m_fileLock)
            {
                if (readAes(filePath, document))
                {
                    m_readVerified = true;
                    this.IsEncrypted = true;
                    return true;
                }
                // readAes returned false (no XDAT header), so the legacy formats are tried; an AES
                // file with a wrong password throws instead and never reaches here.
                m_readVerified = false;
                #region legacy
                try
                {
                    // OpenOrCreate with broad sharing lets this read run while another process
                    // holds the file; a missing file becomes an empty one, which fails to parse
                    // below.
                    using (FileStream fs = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            fs.CopyTo(ms);
                            // directly try decode xml file
                            ms.Seek(0, SeekOrigin.Begin);
                            StreamReader sr;
                            XmlReader reader;

                            try
                            {
                                sr = new StreamReader(ms, Encoding.UTF8, true);
                                reader = System.Xml.XmlReader.Create(sr);

                                document.Load(reader);
                                m_readVerified = true;
                                this.IsEncrypted = false;
                            }
                            catch (Exception e)
                            {
                                excpt = e;
                            }

                            if (m_readVerified)
                            {
                                WriteAsync();
                                return true;
                            }

                            ms.Seek(0, SeekOrigin.Begin);

                            using (MemoryStream msOut = new MemoryStream())
                            {
                                using (CryptoStream cs = new CryptoStream(msOut, new XorCryptoTransform(null), CryptoStreamMode.Write))
                                {
                                    ms.CopyTo(cs);
                                    cs.FlushFinalBlock();



                                    msOut.Seek(0, SeekOrigin.Begin);

                                    try
                                    {
                                        sr = new StreamReader(msOut, Encoding.UTF8, true);
                                        reader = System.Xml.XmlReader.Create(sr);

                                        document.Load(reader);
                                        m_readVerified = true;
                                    }
                                    catch (Exception e)
                                    {
                                        excpt = e;
                                    }

                                    if (m_readVerified)
                                    {
                                        this.WriteAsync();
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    excpt = e;
                }
                #endregion
            }

            // Whatever failed above, the caller always sees an InvalidDataException.
            excpt = new InvalidDataException();

            // Builds a suffix from the current local time and milliseconds with every character
            // that is not a letter or digit (separators, spaces, colons) replaced by '_', so the
            // unreadable file is kept aside under a file-name-safe name before the exception is
            // thrown.
            var newName = new string((DateTime.Now.ToString() +
                                     "_" + DateTime.Now.Millisecond.ToString()).Select(c => Char.IsLetterOrDigit(c)? c : '_').ToArray());

            try
            {
                if (File.Exists(filePath))
                {
                    File.Copy(filePath, filePath + "_" + newName, true);
                }
            }
            catch { }

            throw excpt;
        }


       

        /// <summary>
        /// Header layout written by writeAes: bytes 0–4 "XDAT-", byte 5 'P' when a password was
        /// used or '-' otherwise, byte 6 '0', byte 7 zero. Only bytes 0–3 and 5 are checked. A file
        /// shorter than 8 bytes or with another prefix returns false, so readCrypt tries the legacy
        /// formats.
        /// </summary>
        private bool readAes(string path, XmlDocument document)
        {
            using (var fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var br = new BinaryReader(fs))
            {
                byte[] header = br.ReadBytes(8);
                if (header.Length < 8 || header[0] != 'X' || header[1] != 'D' || header[2] != 'A' || header[3] != 'T') return false;
                Reader reader = new Reader(document, path, br, this.m_storePassword);

                IsPasswordProtected = header[5] == 'P';
                // For a 'P' file with no password set yet, the secret from
                // AppPassword.DpapiUnprotect is tried first; only an empty result leads to
                // OnPasswordRequest.
                if (header[5] == 'P' && Password.Length == 0)
                {
                    SecureString appSecret = AppPassword.DpapiUnprotect();
                    if (appSecret.Length > 0) Password = appSecret;
                }

                if (header[5] == 'P' && Password.Length == 0)
                {
                    if (OnPasswordRequest != null)
                        OnPasswordRequest(reader.ReadXml);
                }
                else
                {
                    // Files without 'P' are read with an empty password, which GetKey maps to
                    // staticPass. A read that leaves the document empty gives the user a chance to
                    // enter a password.
                    reader.ReadXml(header[5] == 'P' ? Password : new SecureString());
                    if (document.ChildNodes.Count == 0 && OnPasswordRequest != null)
                        OnPasswordRequest(reader.ReadXml);
                }
                // An empty document after every attempt means no password worked; the IOException
                // sends ReadAsDocumentinternal to the backups.
                if (document.ChildNodes.Count == 0) throw new IOException(ConfigManagerMainWindow.InvalidPass);
                return true;
            }
        }
        #endregion

        #region --- Aes file handling ---
        /// <summary>
        /// The IV comes right after the 8-byte header (16 bytes for AES), and the UTF-8 text is
        /// encrypted into the rest of the stream. FileMode.Create truncates an existing file. The
        /// key copy is zeroed afterwards.
        /// </summary>
        public static void writeAes(string path, string data, SecureString password)
        {
            byte[] key = null;
            using (var fs = File.Open(path, FileMode.Create))
            using (var bw = new BinaryWriter(fs))
            using (var aes = new AesManaged())
            {
                aes.GenerateIV();
                key = GetKey(password);
                aes.Key = key;
                bw.Write(m_utf8.GetBytes("XDAT-"));
                bw.Write((byte)((password.Length > 0) ? 'P' : '-'));
                bw.Write((byte)'0');
                bw.Write((byte)0);
                bw.Write(aes.IV);
                using (var encryptor = aes.CreateEncryptor())
                using (var cryptoStream = new CryptoStream(bw.BaseStream, encryptor, CryptoStreamMode.Write))
                using (var encryptWriter = new StreamWriter(cryptoStream))
                {
                    encryptWriter.Write(data);
                }
                bw.Close();
            }

            if (key != null) Array.Clear(key, 0, key.Length);
            GcCollect();
        }
        #endregion


        /// <summary>
        /// Takes the exclusive lock so the document cannot change while it is serialised and
        /// written to the given file.
        /// </summary>
        internal void writeCryptLocked(string file, SecureString password)
        {
            this.Lock.EnterWriteLock();
            try
            {
                writeCrypt(file, password);
            }
            finally
            {
                this.Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The caller must hold the write lock. The Before and After events bracket the write, and
        /// the serialised XML is overwritten after it is written.
        /// </summary>
        private void writeCrypt([NotNull] string file, SecureString password = null)
        {
            this.onWriteEvent(WriteConfigAction.Before);
            
            string xmlOut = this.XmlDocument.OuterXml;

            writeCrypt(file, xmlOut, password);

            SecureStringTools.Overwrite(xmlOut);

            this.onWriteEvent(WriteConfigAction.After);
        }

        public void writeCrypt(string filePath, string textValue, SecureString password = null)
        {
            lock (m_fileLock)
            {
                this.IsEncrypted = true;
                // A null or empty password means the shared static Password, so an ordinary save
                // keeps the protection the file was loaded with.
                SecureString pass = (password == null || password.Length == 0) ? Password : password;
                IsPasswordProtected = pass.Length > 0;
                
                writeAes(filePath, textValue, pass);


            }
        }

        #region --- Utility methods ---

        /// <summary>
        /// Derives a 128-bit AES key from the first 16 bytes of SHA-1 over "+" followed by the
        /// password. For example, a 20-byte digest supplies bytes 0–15 to the key, and bytes 16–19
        /// are dropped. An empty password uses staticPass. The hash and the UTF-8 bytes are zeroed
        /// once the key is copied.
        /// </summary>
        internal static byte[] GetKey(SecureString password)
        {
            byte[] val = new byte[16];
            SecureStringTools.Use(password.Length == 0 ? staticPass : password, p =>
            {
                var pass = "+" + p;
                byte[] tmp = m_utf8.GetBytes(pass);
                byte[] hash = null;
                using (SHA1 provider = SHA1.Create())
                    hash = provider.ComputeHash(tmp);
                SecureStringTools.Overwrite(pass);
                Array.Copy(hash, val, val.Length);
                Array.Clear(hash, 0, hash.Length);
                Array.Clear(tmp, 0, tmp.Length);
            });
            return val;
        }

        /// <summary>
        /// The second collection frees objects whose finalizers ran during the wait.
        /// </summary>
        private static void GcCollect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
        #endregion

        #region --- Export certificates ---
        /// <summary>
        /// Writes the current document to another file with the given password; an empty or null
        /// password means Password, as in every writeCrypt.
        /// </summary>
        public void Export(string file, SecureString password)
        {
            Lock.EnterWriteLock();
            try
            {
                writeCrypt(file, password);
            }
            finally
            {
                Lock.ExitWriteLock();
            }
        }




        #endregion

        #region event and xml handling
        void OnSdbFileChanged(object source, FileSystemEventArgs e)
        {
            // The program's own writes are told by the file's write time, not by counting two events per
            // write: Mono raises one to several Changed events per write, and the count reloaded the file
            // in the middle of a write. The lock keeps writes and this reload apart.
            var timer = m_timer;
            if (timer == null)
                return;
            // Runs under the timer lock, so this reload cannot overlap a write.
            lock (timer)
            {
                if (File.GetLastWriteTimeUtc(e.FullPath) == m_lastWriteTime)
                    return;
                m_lastWriteTime = File.GetLastWriteTimeUtc(e.FullPath);
                this.Reload();
            }
            // Raised outside the lock, and only after a real external change has been reloaded.
            onChangedByExternal(e.Name);
        }

        /// <summary>
        /// Elapsed can fire on several thread-pool threads at once; the flag makes a tick that
        /// overlaps a running one return without writing.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (m_timerElapsed)
                return;

            m_timerElapsed = true;

            if (m_updateNeeded)
            {
                write();
            }

            m_timerElapsed = false;
        }

        #endregion
    }
}
