/*
 * Loads PNG icons embedded as manifest resources in this class's assembly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Ixdalin.StoreManagerUI
{
	internal class Res
	{
		private static ResourceManager s_rm;

		private static Assembly s_assembly;

		internal static Bitmap GetBitmap(string name)
		{
			// A name such as x maps to resource Britetec.VidosLite.ConfigManager.Icons.x.png.
			string name2 = string.Format("Britetec.VidosLite.ConfigManager.Icons.{0}.png", name);
			Stream manifestResourceStream = s_assembly.GetManifestResourceStream(name2);
			return (Bitmap)Activator.CreateInstance(typeof(Bitmap), manifestResourceStream);
		}

		static Res()
		{
			s_assembly = typeof(Res).Assembly;
			s_rm = new ResourceManager("Britetec.VidosLite.ConfigManager.Icons", s_assembly);
		}
	}
}
