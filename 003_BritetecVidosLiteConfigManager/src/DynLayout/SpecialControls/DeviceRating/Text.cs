namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating
{
    /// <summary>
    /// Readable texts of the service states
    /// </summary>
    public class Text
    {
        /// <summary>
        /// Uses the "ServiceInfo" translation context, separate from the rating messages.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("ServiceInfo", text);
        }

        /// <summary>
        /// Returns translated description of the service status
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public static string FromStatus(ServiceStatusEnum status)
        {
            switch (status)
            {
                case ServiceStatusEnum.Unknown:
                    return tr("Unknown");
                case ServiceStatusEnum.On:
                    return tr("Active");
                case ServiceStatusEnum.Off:
                    return tr("Inactive");
                case ServiceStatusEnum.Multiple:
                    return tr("Multiple");
            }
            // Returned for status values not handled above.
            return string.Empty;
        }

        /// <summary>
        /// Returns translated yes/no text
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string ToYesNo(bool val)
        {
            if (val)
            {
                return tr("Yes");
            }
            return tr("No");
        }
    }
}
