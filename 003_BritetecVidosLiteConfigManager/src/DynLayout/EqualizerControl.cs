/*
 * Converts a 40-byte audio alarm configuration block to and from per-band trigger levels,
 * sensitivities and an alarm flag. It also lays out a user control that stacks a trigger
 * equalizer, a translated caption and a sensitivity equalizer. Nothing in this file copies values
 * between the parsed arrays of ConfAuprocConfig and the two equalizer controls.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Label = System.Windows.Forms.Label;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class ConfAuprocConfig
    {
        public bool AlarmOn = false;
        /// <summary>
        /// Both arrays have fourteen entries, and ParseConfig and CreateConfig both assume exactly
        /// this length.
        /// </summary>
        public byte[] TriggerLevels = new byte[14];
        public byte[] Sensitivities = new byte[14];
        
        public ConfAuprocConfig(byte[] config)
        {
            ParseConfig(config);
        }

        /// <summary>
        /// Reads trigger levels from bytes 4 to 17, sensitivities from bytes 20 to 33 and the alarm
        /// flag from bit 0x80 of byte 37. The config array must therefore hold at least 38 bytes,
        /// or indexing throws.
        /// </summary>
        public void ParseConfig(byte[] config)
        {
            for (int i = 0; i < 14; i++)
                TriggerLevels[i] = 0;

            for (int i = 0; i < 14; i++)
            {
                if ((config[i + 4] & 0xFF) != 0)
                    TriggerLevels[i] = config[i + 4];
                else
                    TriggerLevels[i] = 0;
                Sensitivities[i] = config[i + 20];
            }
            AlarmOn = ((config[37] & 0x80) != 0);
        }

        public byte[] CreateConfig()
        {
            // Every byte not written below stays zero, so the other bits of byte 37 are not
            // carried over when a parsed block is rebuilt.
            byte[] config = new byte[40];
            for (int i = 0; i < 14; i++)
            {
                config[i + 4] = TriggerLevels[i];
                config[i + 20] = Sensitivities[i];
            }
            if (AlarmOn)
                config[37] = 0x80;
            return config;
        }
    }

    public class GuiControl : UserControl
    {
        private EqualizerTrigger m_equalizerTrigger;
        private EqualizerSensitivity m_equalizerSensitivity;
        private Label m_labelSensitivity;

        public EqualizerTrigger EqualizerTrigger { get { return m_equalizerTrigger; } }
        public EqualizerSensitivity EqualizerSensitivity { get { return m_equalizerSensitivity; } }

        public static string tr(string text)
        {
            return Translator.Translate("AudioAlarm", text);
        }

        public GuiControl()
        {
            m_equalizerTrigger = new EqualizerTrigger();
            m_equalizerTrigger.Location = new System.Drawing.Point(0, 0);
            this.Controls.Add(m_equalizerTrigger);

            m_labelSensitivity = new Label();
            m_labelSensitivity.AutoSize = true;
            m_labelSensitivity.Text = tr("Sensitivity");
            // Offsets are scaled by WinScale: at a scale of 1.5 the caption sits 15 pixels below
            // the trigger control.
            m_labelSensitivity.Location = new System.Drawing.Point(10, m_equalizerTrigger.Bottom + (int)(10 * Design.IxdalinStyle2018.Scale.WinScale)); 
            this.Controls.Add(m_labelSensitivity);

            m_equalizerSensitivity = new EqualizerSensitivity();
            m_equalizerSensitivity.Location = new System.Drawing.Point(0, m_labelSensitivity.Bottom + (int)(5 * Design.IxdalinStyle2018.Scale.WinScale));
            this.Controls.Add(m_equalizerSensitivity);

            // The control's size is derived from the children after they are placed, so these
            // lines must follow all the Location assignments.
            this.Width = m_equalizerTrigger.Width + (int)(5 * Design.IxdalinStyle2018.Scale.WinScale);
            this.Height = m_equalizerSensitivity.Bottom + (int)(5 * Design.IxdalinStyle2018.Scale.WinScale);
        }
    }
    
    public class EqualizerItem
    {
        public byte Value { get; set; }
        public bool Multiple { get; set; }
    }
}
