using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.BiComTools;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Ein DeviceValue ist ein \"superset\" eines [RcppValue] und eines
    /// [BiComValue]. Grund dafür ist, dass die meiste Logik agnostisch gegenüber
    /// den beiden tiefergehenden Protokollen ist - und den Wert
    /// Baustein entsprechend für die richtige Klasse erweitert werden kann.
    /// </summary>
    public class DeviceValue
    {
        public enum ProtocolEnum
        {
            RcpPlus,
            BiCom
        };

        /// <summary>
        /// Set only in a constructor and never changed afterwards, so the value side chosen at
        /// construction holds for the object's life.
        /// </summary>
        private ProtocolEnum m_protocol;

        /// <summary>
        /// Which Protocol hosts this value? Will define which concrete
        /// member field is set - and which one does not exist for this
        /// particular DeviceValue.
        /// </summary>
        public ProtocolEnum Protocol
        {
            get => m_protocol;
        }

        /// <summary>
        /// Concrete Value for RCP+. Existing only if {Protocol} is
        /// ProtocolEnum.RcpPlus.
        /// </summary>
        public RcpPlusValue RcppValue
        {
            get => m_rcppValue;
        }
        /// <summary>
        /// Null whenever the BiCom constructor was used; check Protocol before reading it.
        /// </summary>
        private RcpPlusValue m_rcppValue;

        /// <summary>
        /// Concrete Value for BiCom. Existing only if {Protocol} is
        /// ProtocolEnum.BiCom.
        /// </summary>
        public BiComValue BiComValue
        {
            get => m_biComValue;
        }
        /// <summary>
        /// Null whenever the RCP+ constructor was used; check Protocol before reading it.
        /// </summary>
        private BiComValue m_biComValue;

        /// <summary>
        /// The numerical description for this value.
        /// </summary>
        public ushort NumDescr
        {
            get => m_numDescr;
        }
        private ushort m_numDescr;

        /// <summary>
        /// The constructor for the DeviceValue encapsulating a RCP+ value.
        /// As the RCP+ description-offline-database knows more about the
        /// numerical value than we ever could, the numerical
        /// description is set here.
        /// </summary>
        /// <param name="protocol">The protocol hosting this value.</param>
        /// <param name="rcppValue">Control class for the RCP value.</param>
        /// <param name="numDescr">Numerical value passed from the caller's
        /// protocol descriptor</param>
        public DeviceValue(ProtocolEnum protocol, RcpPlusValue rcppValue, ushort numDescr)
        {
            // The protocol is not checked against the value type, so a caller must pass RcpPlus
            // here for Protocol to match the field that is set.
            m_protocol = protocol;
            m_rcppValue = rcppValue;
            m_numDescr = numDescr;
        }


        /// <summary>
        /// The constructor for the DeviceValue encapsulating a BiCom value.
        /// </summary>
        /// <param name="protocol">The protocol hosting this value.</param>
        /// <param name="biComValue">Control class for the BiCom value.</param>
        public DeviceValue(ProtocolEnum protocol, BiComValue biComValue)
        {
            // Protocol is taken from the caller as given; nothing here checks that it is BiCom, so
            // a mismatch leaves Protocol naming a value that was never set.
            m_protocol = protocol;
            // RcppValue stays null and NumDescr stays 0 on this path, so a 0 here cannot tell "no
            // descriptor" apart from a real descriptor of 0.
            m_biComValue = biComValue;
        }
    }
}
