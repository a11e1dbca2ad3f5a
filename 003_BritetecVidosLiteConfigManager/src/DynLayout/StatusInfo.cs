/*
 * Describes a control's state for display: a category, a short message, optional details and an
 * icon. Static instances cover common cases; their texts are translated in the
 * "DisableConditionManager" context. Equality and hashing use the category and both texts but not
 * the icon. The hash sums the category and the hashes of the non-null texts. As a result,
 * instances that differ only in icon count as equal.
 */
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public class StatusInfo
	{
		/// <summary>
		/// These texts are translated once, when the type is first initialised.
		/// </summary>
		public static StatusInfo Protected = new StatusInfo(ControlStatus.Locked, null, tr("Authorization required."));
		public static StatusInfo Recording = new StatusInfo(ControlStatus.Locked, null, tr("Hard drive is recording. Stop recording to change this value."));
		public static StatusInfo MultipleDevices = new StatusInfo(ControlStatus.Multiple, tr("Multiselect"), tr("Changing this value is not supported for multiple device selection."));
		public static StatusInfo Multiple = new StatusInfo(ControlStatus.Warning, DynLayoutTools.MultipleTextTranslatedWithoutBrackets);
		public static StatusInfo InvalidNumDesc = new StatusInfo(ControlStatus.Disabled, null, tr("Not configurable."));
		private static string tr(string text)
		{
			return Translator.Translate("DisableConditionManager", text);
		}

		public ControlStatus Category { get;  private set; }
		public string Message { get; private set; }
		public string Details { get; private set; }
		public IconEnum Icon { get; private set; }

		public override bool Equals(object obj)
		{
			StatusInfo si = obj as StatusInfo;
			if (si == null) return false;
			// The icon is ignored, so two instances that differ only in icon are equal.
			return (si.Message == this.Message) && (si.Category == this.Category) && (si.Details == this.Details);
		}

		public override int GetHashCode()
		{
			// Null texts add nothing, which keeps equal instances at equal hashes.
			int hashCode = (int)Category;
			if (Message != null) hashCode += Message.GetHashCode();
			if (Details != null) hashCode += Details.GetHashCode();
			return hashCode;
		}

		public StatusInfo(ControlStatus type, string text, string details = null)
		{
			Message = text;
			Category = type;
			Details = details;
			// The icon comes from the category; the four-argument constructor sets it directly
			// instead.
			Icon = DisabledControlCover.GetIcon(type);
		}

		public StatusInfo(ControlStatus type, string text, string details, IconEnum icon)
		{
			Message = text;
			Category = type;
			Details = details;
			Icon = icon;
		}

		public override string ToString()
		{
			// The result can be null, for example for Protected, whose message is null.
			return Message;
		}
	}
}
