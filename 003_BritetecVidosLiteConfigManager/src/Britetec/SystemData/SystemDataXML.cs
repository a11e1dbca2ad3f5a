/*
 * Abstract base for a system database kept as an XmlDocument guarded by a ReaderWriterLockSlim
 * supplied by the caller. Subclasses supply the read and write drivers. Reads run under the read
 * lock and changes under the write lock. After a change, onDatabaseChanged starts WriteAsync and
 * raises DatabaseChanged outside the lock. Handlers on onWrite can veto a write, and the static
 * GetElement, SetElement and RemoveElement work on any document without locking.
 */
using System;
using System.Threading;
using System.Xml;
using System.Xml.XPath;

using Britetec.RcpPlus;

using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.SystemData
{
	public abstract class SystemDataXML : ISystemConfigLocal, ISystemDataPriv, ISystemData
	{
		public enum WriteConfigAction {
			Before,
			After
		}

		/// <summary>
		/// Replaced by Reload and set to null by Disconnect; accessed under Lock.
		/// </summary>
		internal XmlDocument XmlDocument;
		internal ReaderWriterLockSlim Lock;

		public event DBChangedByExternalEvent ExternalDatabaseChanged;
		public event DatabaseChangedEvent DatabaseChanged;
		public event Func<WriteConfigAction, ISystemDataPriv, bool> onWrite;
		public event Action onWritten;

		public SystemDataXML(ReaderWriterLockSlim syncObject) {
			Lock = syncObject;
		}

		protected void onChangedByExternal(string changedby) {
			ExternalDatabaseChanged?.Invoke(changedby);
		}
		/// <summary>
		/// Subclasses call this with Before and After around writes. With several onWrite handlers,
		/// only the last handler's return value counts, and false throws an IOException.
		/// </summary>
		protected void onWriteEvent(WriteConfigAction action) {
			var success = true;
			if (onWrite != null)
				success = onWrite(action, this);
			if (!success)
				throw new System.IO.IOException(new System.InvalidOperationException().Message);
		}
		protected void sendEventWritten() {
			onWritten?.Invoke();
		}

        #region driver
        protected abstract XmlDocument ReadAsDocuemnt();
        internal abstract void WriteAsync();
        internal abstract void WriteSync(bool force);
        public abstract SCDBPermissions XmlPermissions { get; }
        #endregion

        /// <summary>
        /// The lock is released in either path only if it is still held, so the exception path and
        /// the finally block never exit it twice.
        /// </summary>
        public void Reload()
		{
			try
			{
				Lock.EnterWriteLock();
				XmlDocument = ReadAsDocuemnt();
			}
			catch (Exception)
			{
				if (Lock.IsWriteLockHeld)
					Lock.ExitWriteLock();
				throw;
			}
			finally
			{
				if (Lock.IsWriteLockHeld)
					Lock.ExitWriteLock();
			}
		}

		public virtual void Disconnect()
		{
			Lock.EnterWriteLock();
			try
			{
				XmlDocument = null;
			}
			finally
			{
				Lock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Starts a write of the whole document before notifying listeners; both happen outside the
		/// lock.
		/// </summary>
		protected void onDatabaseChanged(string path, string value) {
			WriteAsync();
			DatabaseChanged?.Invoke(path, value);
		}

		/// <summary>
		/// Elements with path
		/// </summary>
		/// <param name="path"></param>
		/// <returns>the element with the path path or an empty string if no element exists at path</returns>
		public static string GetElement(XmlDocument document, string path, ref bool ok)
		{
			string returnValue = string.Empty;
			// A disconnected document, or one with no root, gives ok false and an empty string
			// instead of throwing.
			if (document == null || document.DocumentElement == null)
			{
				ok = false;
				return returnValue;
			}
			// The first match is used even when several nodes match.
			XmlNode xd_temp = document.DocumentElement.SelectSingleNode(path);
			if (xd_temp == null)
			{
				ok = false;
				return "";
			}
			ok = true;
			returnValue = xd_temp.InnerXml;
			return returnValue;
		}

		public string GetElement(string path, ref bool ok)
		{
			Lock.EnterReadLock();
			string returnValue = string.Empty;
			try
			{
				returnValue = GetElement(XmlDocument, path, ref ok);
			}
			finally
			{
				Lock.ExitReadLock();
			}
			return returnValue;
		}

		public XmlElement GetElementAsNode(String path)
		{
			Lock.EnterReadLock();
			XmlElement element = null;
			try
			{
				element = XmlDocument.DocumentElement?.SelectSingleNode(path) as XmlElement;
			}
			finally
			{
				Lock.ExitReadLock();
			}
			return element;
		}

		/// <summary>
		/// Removes every match without locking; the caller must hold the write lock.
		/// </summary>
		public static void RemoveElement(XmlDocument document, string path)
		{
			XmlNodeList nodes = document.DocumentElement.SelectNodes(path);
			foreach (XmlNode node in nodes)
			{
				node.ParentNode.RemoveChild(node);
			}
		}

		public virtual bool RemoveElement(string path)
		{
			Lock.EnterWriteLock();
			try
			{
				RemoveElement(XmlDocument, path);
			}
			finally
			{
				Lock.ExitWriteLock();
			}
			onDatabaseChanged(path, null);
			return true;
		}
		public bool RemoveElement(string path, object oTag)
		{
			return RemoveElement(path);
		}

		/// <summary>
		/// Returns true if the string holds no '&' or if the first '&' is followed
		/// by a ';' within the next five characters.
		/// </summary>
		private static bool xcheck(string s)
		{
			int i = s.IndexOf('&');
			if (i < 0)
			{
				return true;
			}
			int sc = s.IndexOf(';', i);
			return (sc > 0 && sc < (i + 6));
		}

		public static bool SetElement(XmlDocument document, string path, string value, out XmlNode node) {
			node = null;
			if (CmLog.Active.HasFlag(LoggingCategory.ContentDatabase))
				CmLog.Log(LoggingCategory.Database, $"SystemDataFileClient.SetElement: Path=\"{path}\", value=\"{value}\"");
			var nodesCounted = 0;
			XmlNodeList nodes = null;
			// A query that throws is treated as zero matches, so the path is created instead.
			try {
				nodes = document.DocumentElement.SelectNodes(path);
				nodesCounted = nodes.Count;
			}
			catch (Exception)
            {
			}
			if (0 == nodesCounted)
			{
				node = document.CreatePath(path);
			}
			else if (nodesCounted > 1)
			{
				// Extra matches after the first are removed, leaving one node to update.
				for (int idx = 1; idx < nodesCounted; idx++)
				{
					node = nodes.Item(idx);
					// only to remove leftovers automatically
					node?.ParentNode.RemoveChild(node);
				}
				node = nodes.Item(0);
			}
			else
			{
				node = nodes.Item(0);
			}
			// An unchanged value returns false. The caller still saves and notifies after the
			// call.
			if (node.InnerXml == value)
			{
				return false; // Prevent sending changes that are not really changes.
			}
			if (node.InnerXml != value)
			{
				node.InnerXml = value;
			}
			// A value that wraps itself in the node's own tag is unwrapped. For example, for node
			// <cam> and value "<cam x='1'/>", the inner cam element replaces the outer one, so x
			// ends up on the node in the tree.
			if (node.ChildNodes.Count == 1 && node.Name == node.FirstChild.Name) {
				var node2 = node.FirstChild;
				node.RemoveChild(node2);
				node.ParentNode.ReplaceChild(node2, node);
				node = node2;
			}

			return true;
		}

		public bool SetElement(string path, string value)
		{
			var success = false;
			Lock.EnterWriteLock();
			try
			{
				success = SetElement(XmlDocument, path, value, out var node);
			}
			finally
			{
				Lock.ExitWriteLock();
			}
			onDatabaseChanged(path, value);
			return success;
		}
		public bool SetElement(string path, string value, object oTag)
		{
			return SetElement(path, value);
		}
	}
}
