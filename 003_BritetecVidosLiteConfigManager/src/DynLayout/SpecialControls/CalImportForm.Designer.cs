using System;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    partial class CalImportForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private static string s_import = CalImportForm.tr("Import");
        private static string s_cancel = CalImportForm.tr("Cancel");
        private static string s_calSource = CalImportForm.tr("Calendar source:");
        private static string s_browse = CalImportForm.tr("Browse...");
        private static string s_from = CalImportForm.tr("From date:");
        private static string s_to = CalImportForm.tr("To date:");
        private static string s_title = CalImportForm.tr("Import iCalendar...");
        private static string s_fs = CalImportForm.tr("Local file system");
        private static string s_url = CalImportForm.tr("Custom URL");
        private static string s_canceled = CalImportForm.tr("Operations canceled.");

        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_import;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_browse;
        private System.Windows.Forms.ComboBox m_mozillaSource;
        public static int s_lastSelectedIndex = -1;
        private System.Windows.Forms.TextBox m_filePath;
        private System.Windows.Forms.Label m_status;
        private System.Windows.Forms.DateTimePicker m_fromDate;
        private System.Windows.Forms.DateTimePicker m_dateTo;
        private System.Windows.Forms.Label m_dateFrom;
        private System.Windows.Forms.Label m_dateToLabel;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Panel m_buttonsPanel;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_cancel;
        private System.Windows.Forms.Panel m_localFilePanel;
        private System.Windows.Forms.Panel m_dateRangePanel;
        private System.Windows.Forms.Panel m_mozillaSourcePanel;
        private System.Windows.Forms.Panel m_importSourcePanel;
        private System.Windows.Forms.ComboBox m_importSource;
        private System.Windows.Forms.Panel m_urlPanel;
        private System.Windows.Forms.TextBox m_url;
        private System.Windows.Forms.Panel m_statusPanel;
        private System.Windows.Forms.Label m_location;
        private System.Windows.Forms.ErrorProvider m_errorProvider;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_import = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_browse = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_mozillaSource = new System.Windows.Forms.ComboBox();
            this.m_filePath = new System.Windows.Forms.TextBox();
            this.m_status = new System.Windows.Forms.Label();
            this.m_fromDate = new System.Windows.Forms.DateTimePicker();
            this.m_dateTo = new System.Windows.Forms.DateTimePicker();
            this.m_dateFrom = new System.Windows.Forms.Label();
            this.m_dateToLabel = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.m_importSourcePanel = new System.Windows.Forms.Panel();
            this.m_location = new System.Windows.Forms.Label();
            this.m_importSource = new System.Windows.Forms.ComboBox();
            this.m_mozillaSourcePanel = new System.Windows.Forms.Panel();
            this.m_urlPanel = new System.Windows.Forms.Panel();
            this.m_url = new System.Windows.Forms.TextBox();
            this.m_localFilePanel = new System.Windows.Forms.Panel();
            this.m_dateRangePanel = new System.Windows.Forms.Panel();
            this.m_statusPanel = new System.Windows.Forms.Panel();
            this.m_buttonsPanel = new System.Windows.Forms.Panel();
            this.m_cancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.flowLayoutPanel1.SuspendLayout();
            this.m_importSourcePanel.SuspendLayout();
            this.m_mozillaSourcePanel.SuspendLayout();
            this.m_urlPanel.SuspendLayout();
            this.m_localFilePanel.SuspendLayout();
            this.m_dateRangePanel.SuspendLayout();
            this.m_statusPanel.SuspendLayout();
            this.m_buttonsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // m_import
            // 
            this.m_import.Location = new System.Drawing.Point(3, 3);
            this.m_import.Name = "m_import";
            this.m_import.Size = new System.Drawing.Size(120, 23);
            this.m_import.TabIndex = 11;
            this.m_import.Text = "import";
            this.m_import.UseVisualStyleBackColor = true;
            // 
            // m_browse
            // 
            this.m_browse.Location = new System.Drawing.Point(256, 3);
            this.m_browse.Name = "m_browse";
            this.m_browse.Size = new System.Drawing.Size(121, 23);
            this.m_browse.TabIndex = 8;
            this.m_browse.UseVisualStyleBackColor = true;
            // 
            // m_mozillaSource
            // 
            this.m_mozillaSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_mozillaSource.FormattingEnabled = true;
            this.m_mozillaSource.Location = new System.Drawing.Point(3, 3);
            this.m_mozillaSource.Name = "m_mozillaSource";
            this.m_mozillaSource.Size = new System.Drawing.Size(374, 21);
            this.m_mozillaSource.TabIndex = 6;
            // 
            // m_filePath
            // 
            this.m_filePath.Enabled = false;
            this.m_filePath.Location = new System.Drawing.Point(3, 3);
            this.m_filePath.Name = "m_filePath";
            this.m_filePath.Size = new System.Drawing.Size(247, 20);
            this.m_filePath.TabIndex = 7;
            // 
            // m_status
            // 
            this.m_status.AutoSize = true;
            this.m_status.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_status.Location = new System.Drawing.Point(0, 0);
            this.m_status.MaximumSize = new System.Drawing.Size(352, 100);
            this.m_status.Name = "m_status";
            this.m_status.Size = new System.Drawing.Size(35, 13);
            this.m_status.TabIndex = 14;
            this.m_status.Text = "status";
            // 
            // m_fromDate
            // 
            this.m_fromDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.m_fromDate.Location = new System.Drawing.Point(3, 20);
            this.m_fromDate.MaxDate = new System.DateTime(2050, 12, 31, 0, 0, 0, 0);
            this.m_fromDate.MinDate = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
            this.m_fromDate.Name = "m_fromDate";
            this.m_fromDate.Size = new System.Drawing.Size(150, 20);
            this.m_fromDate.TabIndex = 15;
            // 
            // m_dateTo
            // 
            this.m_dateTo.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.m_dateTo.Location = new System.Drawing.Point(160, 20);
            this.m_dateTo.MaxDate = new System.DateTime(2050, 12, 31, 0, 0, 0, 0);
            this.m_dateTo.MinDate = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
            this.m_dateTo.Name = "m_dateTo";
            this.m_dateTo.Size = new System.Drawing.Size(150, 20);
            this.m_dateTo.TabIndex = 16;
            // 
            // m_dateFrom
            // 
            this.m_dateFrom.AutoSize = true;
            this.m_dateFrom.Location = new System.Drawing.Point(3, 3);
            this.m_dateFrom.Name = "m_dateFrom";
            this.m_dateFrom.Size = new System.Drawing.Size(27, 13);
            this.m_dateFrom.TabIndex = 17;
            this.m_dateFrom.Text = "from";
            // 
            // m_dateToLabel
            // 
            this.m_dateToLabel.AutoSize = true;
            this.m_dateToLabel.Location = new System.Drawing.Point(160, 3);
            this.m_dateToLabel.Name = "m_dateToLabel";
            this.m_dateToLabel.Size = new System.Drawing.Size(16, 13);
            this.m_dateToLabel.TabIndex = 18;
            this.m_dateToLabel.Text = "to";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.m_importSourcePanel);
            this.flowLayoutPanel1.Controls.Add(this.m_mozillaSourcePanel);
            this.flowLayoutPanel1.Controls.Add(this.m_urlPanel);
            this.flowLayoutPanel1.Controls.Add(this.m_localFilePanel);
            this.flowLayoutPanel1.Controls.Add(this.m_dateRangePanel);
            this.flowLayoutPanel1.Controls.Add(this.m_statusPanel);
            this.flowLayoutPanel1.Controls.Add(this.m_buttonsPanel);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(7, 2);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(3, 3, 12, 3);
            this.flowLayoutPanel1.MaximumSize = new System.Drawing.Size(380, 800);
            this.flowLayoutPanel1.MinimumSize = new System.Drawing.Size(380, 52);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(380, 278);
            this.flowLayoutPanel1.TabIndex = 19;
            // 
            // m_importSourcePanel
            // 
            this.m_importSourcePanel.Controls.Add(this.m_location);
            this.m_importSourcePanel.Controls.Add(this.m_importSource);
            this.m_importSourcePanel.Location = new System.Drawing.Point(3, 3);
            this.m_importSourcePanel.Name = "m_importSourcePanel";
            this.m_importSourcePanel.Size = new System.Drawing.Size(380, 45);
            this.m_importSourcePanel.TabIndex = 24;
            // 
            // m_location
            // 
            this.m_location.AutoSize = true;
            this.m_location.Location = new System.Drawing.Point(3, 1);
            this.m_location.Name = "m_location";
            this.m_location.Size = new System.Drawing.Size(51, 13);
            this.m_location.TabIndex = 18;
            this.m_location.Text = "Location:";
            // 
            // m_importSource
            // 
            this.m_importSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_importSource.FormattingEnabled = true;
            this.m_importSource.Location = new System.Drawing.Point(3, 20);
            this.m_importSource.Name = "m_importSource";
            this.m_importSource.Size = new System.Drawing.Size(374, 21);
            this.m_importSource.TabIndex = 6;
            // 
            // m_mozillaSourcePanel
            // 
            this.m_mozillaSourcePanel.Controls.Add(this.m_mozillaSource);
            this.m_mozillaSourcePanel.Location = new System.Drawing.Point(3, 54);
            this.m_mozillaSourcePanel.Name = "m_mozillaSourcePanel";
            this.m_mozillaSourcePanel.Size = new System.Drawing.Size(380, 29);
            this.m_mozillaSourcePanel.TabIndex = 23;
            // 
            // m_urlPanel
            // 
            this.m_urlPanel.Controls.Add(this.m_url);
            this.m_urlPanel.Location = new System.Drawing.Point(3, 89);
            this.m_urlPanel.Name = "m_urlPanel";
            this.m_urlPanel.Size = new System.Drawing.Size(380, 29);
            this.m_urlPanel.TabIndex = 25;
            // 
            // m_url
            // 
            this.m_url.Location = new System.Drawing.Point(3, 3);
            this.m_url.Name = "m_url";
            this.m_url.Size = new System.Drawing.Size(359, 20);
            this.m_url.TabIndex = 7;
            // 
            // m_localFilePanel
            // 
            this.m_localFilePanel.Controls.Add(this.m_filePath);
            this.m_localFilePanel.Controls.Add(this.m_browse);
            this.m_localFilePanel.Location = new System.Drawing.Point(3, 124);
            this.m_localFilePanel.Name = "m_localFilePanel";
            this.m_localFilePanel.Size = new System.Drawing.Size(380, 29);
            this.m_localFilePanel.TabIndex = 21;
            // 
            // m_dateRangePanel
            // 
            this.m_dateRangePanel.Controls.Add(this.m_fromDate);
            this.m_dateRangePanel.Controls.Add(this.m_dateTo);
            this.m_dateRangePanel.Controls.Add(this.m_dateFrom);
            this.m_dateRangePanel.Controls.Add(this.m_dateToLabel);
            this.m_dateRangePanel.Location = new System.Drawing.Point(3, 159);
            this.m_dateRangePanel.Name = "m_dateRangePanel";
            this.m_dateRangePanel.Size = new System.Drawing.Size(380, 46);
            this.m_dateRangePanel.TabIndex = 22;
            // 
            // m_statusPanel
            // 
            this.m_statusPanel.Controls.Add(this.m_status);
            this.m_statusPanel.Location = new System.Drawing.Point(3, 211);
            this.m_statusPanel.Name = "m_statusPanel";
            this.m_statusPanel.Size = new System.Drawing.Size(380, 29);
            this.m_statusPanel.TabIndex = 26;
            this.m_statusPanel.Visible = false;
            // 
            // m_buttonsPanel
            // 
            this.m_buttonsPanel.Controls.Add(this.m_cancel);
            this.m_buttonsPanel.Controls.Add(this.m_import);
            this.m_buttonsPanel.Location = new System.Drawing.Point(3, 246);
            this.m_buttonsPanel.Name = "m_buttonsPanel";
            this.m_buttonsPanel.Size = new System.Drawing.Size(380, 29);
            this.m_buttonsPanel.TabIndex = 20;
            // 
            // m_cancel
            // 
            this.m_cancel.Location = new System.Drawing.Point(126, 3);
            this.m_cancel.Name = "m_cancel";
            this.m_cancel.Size = new System.Drawing.Size(120, 23);
            this.m_cancel.TabIndex = 12;
            this.m_cancel.Text = "cancel";
            this.m_cancel.UseVisualStyleBackColor = true;
            // 
            // m_errorProvider
            // 
            this.m_errorProvider.ContainerControl = this;
            // 
            // CalImportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(401, 293);
            this.Controls.Add(this.flowLayoutPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(352, 214);
            this.Name = "CalImportForm";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.flowLayoutPanel1.ResumeLayout(false);
            this.m_importSourcePanel.ResumeLayout(false);
            this.m_importSourcePanel.PerformLayout();
            this.m_mozillaSourcePanel.ResumeLayout(false);
            this.m_urlPanel.ResumeLayout(false);
            this.m_urlPanel.PerformLayout();
            this.m_localFilePanel.ResumeLayout(false);
            this.m_localFilePanel.PerformLayout();
            this.m_dateRangePanel.ResumeLayout(false);
            this.m_dateRangePanel.PerformLayout();
            this.m_statusPanel.ResumeLayout(false);
            this.m_statusPanel.PerformLayout();
            this.m_buttonsPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private class HolidayEntry
        {
            public string m_name;
            public string m_url;

            public string Name { get { return m_name; } }
            public string Url { get { return m_url; } }

            public HolidayEntry(string name, string url)
            {
                m_name = name;
                m_url = url;
            }

            public override string ToString()
            {
                return m_url;
            }
        }

        static System.Collections.Generic.List<HolidayEntry> s_urls = new System.Collections.Generic.List<HolidayEntry>()
        {
            new HolidayEntry("AlgeriaHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/AlgeriaHolidays.ics"),
            new HolidayEntry("ArgentinaHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/ArgentinaHolidays.ics"),
            new HolidayEntry("AustraliaHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/AustraliaHolidays.ics"),
            new HolidayEntry("AustrianHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/AustrianHolidays.ics"),
            new HolidayEntry("BasqueHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/BasqueHolidays.ics"),
            new HolidayEntry("BelgianHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/BelgianHolidays.ics"),
            new HolidayEntry("BelgianDutchHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/BelgianDutchHolidays.ics"),
            new HolidayEntry("BelgianFrenchHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/BelgianFrenchHolidays.ics"),
            new HolidayEntry("BoliviaHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/BoliviaHolidays.ics"),
            new HolidayEntry("BrazilHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/BrazilHolidays.ics"),
            new HolidayEntry("BulgarianHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/BulgarianHolidays.ics"),
            new HolidayEntry("CanadaHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/CanadaHolidays.ics"),
            new HolidayEntry("CanadaQuebecHoliday.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/CanadaQuebecHolidays.ics"),
            new HolidayEntry("ChileHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/ChileHolidays.ics"),
            new HolidayEntry("ChinaHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/ChinaHolidays.ics"),
            new HolidayEntry("ChinaPublicHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/ChinaPublicHolidays.ics"),
            new HolidayEntry("ColombianHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/ColombianHolidays.ics"),
            new HolidayEntry("CostaRicaHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/CostaRicaHolidays.ics"),
            new HolidayEntry("CroatiaHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/CroatiaHolidays.ics"),
            new HolidayEntry("CzechHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/CzechHolidays.ics"),
            new HolidayEntry("DanishHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/DanishHolidays.ics"),
            new HolidayEntry("DominicanRepublicSpanish.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/DominicanRepublicSpanish.ics"),
            new HolidayEntry("EnglishHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/EnglishHolidays.ics"),
            new HolidayEntry("EstoniaHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/EstoniaHolidays.ics"),
            new HolidayEntry("FinlandHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/FinlandHolidays.ics"),
            new HolidayEntry("FinlandHolidaysSwedish.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/FinlandHolidaysSwedish.ics"),
            new HolidayEntry("FlandersHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/FlandersHolidays.ics"),
            new HolidayEntry("FrenchHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/FrenchHolidays.ics"),
            new HolidayEntry("FrisianHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/FrisianHolidays.ics"),
            new HolidayEntry("GermanHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/GermanHolidays.ics"),
            new HolidayEntry("GuyanaHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/GuyanaHolidays.ics"),
            new HolidayEntry("HaitiHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/HaitiHolidays.ics"),
            new HolidayEntry("HongKongHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/HongKongHolidays.ics"),
            new HolidayEntry("HungarianHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/HungarianHolidays.ics"),
            new HolidayEntry("IcelandHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/IcelandHolidays.ics"),
            new HolidayEntry("IndiaHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/IndiaHolidays.ics"),
            new HolidayEntry("IndonesianHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/IndonesianHolidays.ics"),
            new HolidayEntry("IndonesianHolidaysEnglish.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/IndonesianHolidaysEnglish.ics"),
            new HolidayEntry("IranHolidays_English.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/IranHolidays_English.ics"),
            new HolidayEntry("IranHolidays_Persian.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/IranHolidays_Persian.ics"),
            new HolidayEntry("IrelandHolidays2014-2021.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/IrelandHolidays2014-2021.ics"),
            new HolidayEntry("ItalianHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/ItalianHolidays.ics"),
            new HolidayEntry("JapanHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/JapanHolidays.ics"),
            new HolidayEntry("KenyaHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/KenyaHolidays.ics"),
            new HolidayEntry("LatviaHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/LatviaHolidays.ics"),
            new HolidayEntry("LithuanianHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/LithuanianHolidays.ics"),
            new HolidayEntry("LuxembourgHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/LuxembourgHolidays.ics"),
            new HolidayEntry("MoroccoHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/MoroccoHolidays.ics"),
            new HolidayEntry("DutchHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/DutchHolidays.ics"),
            new HolidayEntry("DutchHolidaysEnglish.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/DutchHolidaysEnglish.ics"),
            new HolidayEntry("NewZealandHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/NewZealandHolidays.ics"),
            new HolidayEntry("NorwegianHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/NorwegianHolidays.ics"),
            new HolidayEntry("PakistanHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/PakistanHolidays.ics"),
            new HolidayEntry("PeruHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/PeruHolidays.ics"),
            new HolidayEntry("PhilippinesHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/PhilippinesHolidays.ics"),
            new HolidayEntry("PolishHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/PolishHolidays.ics"),
            new HolidayEntry("PortugalHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/PortugalHolidays.ics"),
            new HolidayEntry("QueenslandHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/QueenslandHolidays.ics"),
            new HolidayEntry("RomaniaHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/RomaniaHolidays.ics"),
            new HolidayEntry("RussiaHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/RussiaHolidays.ics"),
            new HolidayEntry("SingaporeHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/SingaporeHolidays.ics"),
            new HolidayEntry("SlovakHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/SlovakHolidays.ics"),
            new HolidayEntry("SlovenianHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/SlovenianHolidays.ics"),
            new HolidayEntry("SouthAfricaHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/SouthAfricaHolidays.ics"),
            new HolidayEntry("SouthKoreaHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/SouthKoreaHolidays.ics"),
            new HolidayEntry("SpanishHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/SpanishHolidays.ics"),
            new HolidayEntry("SriLankaHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/SriLankaHolidays.ics"),
            new HolidayEntry("SwedishHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/SwedishHolidays.ics"),
            new HolidayEntry("SwissHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/SwissHolidays.ics"),
            new HolidayEntry("TaiwanHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/TaiwanHolidays.ics"),
            new HolidayEntry("ThaiHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/ThaiHolidays.ics"),
            new HolidayEntry("TurkeyHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/TurkeyHolidays.ics"),
            new HolidayEntry("UKHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/UKHolidays.ics"),
            new HolidayEntry("USHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/USHolidays.ics"),
            new HolidayEntry("UkraineHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/UkraineHolidays.ics"),
            new HolidayEntry("UruguayHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/UruguayHolidays.ics"),
            new HolidayEntry("VietnamHolidays.ics", @"https://mozorg.cdn.mozilla.net/media/caldata/VietnamHolidays.ics")
        };

        #endregion
    }
}
