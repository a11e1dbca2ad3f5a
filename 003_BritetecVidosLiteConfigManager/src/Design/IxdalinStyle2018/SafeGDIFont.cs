using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;


namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
	/// <summary>
	/// This class guarantees the disposure of a GDI font even in
	/// case of exceptions.
	/// For a good article about the technique implemented here see
	/// http://www.dotnet247.com/247reference/msgs/46/234443.aspx
	/// </summary>
	internal sealed class SafeGDIFont : MarshalByRefObject, IDisposable
	{
		// Because this class handles unmanaged resources we must dispose it
		// when not needed anymore.
		// Disposure pattern is implemented.
		
		
		// We store the font handle in an IntPtr instead of a SafeHandle
		// because SafeHandle is not serializable and your component
		// will not be serializable as well.
		private IntPtr handle;


		[DllImport("gdi32.dll", SetLastError=true, ExactSpelling=true, CharSet=CharSet.Auto)]
		internal static extern bool DeleteObject(HandleRef hObject);

		internal SafeGDIFont(Font font)
		{
			// ToHfont creates a new GDI handle owned by this object.
			handle = font.ToHfont();
		}

		
		internal IntPtr GdiFont
		{
			get
			{
				return handle;
			}
		}



		// Dispose pattern
		public void Dispose()
		{
			Dispose(true);
			// The handle is already released, so finalization would only cost a second GC pass.
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (this.handle != IntPtr.Zero)
			{
				// HandleRef keeps this object reachable until the native call returns, so the
				// finalizer cannot run and delete the handle mid-call.
				DeleteObject(new HandleRef(this, this.handle));
				// Zeroing the handle makes a second Dispose, or the finalizer after Dispose, skip
				// the delete.
				this.handle = IntPtr.Zero;
			}
		}
		~SafeGDIFont() 
		{
			Dispose(false);
		}
	}
}
