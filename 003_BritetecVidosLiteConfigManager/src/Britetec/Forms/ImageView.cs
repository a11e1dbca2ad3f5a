/*
 * Modal picker that lists image names from the appearance source, draws each row as its image
 * followed by its name, and exposes the chosen name. The list is owner-drawn with variable height:
 * MeasureItem sizes each row from its image and DrawItem paints it. Double-click or OK ends the
 * dialog with OK. The closing handler keeps the dialog open when OK is given without a selection.
 * Cancel clears the selection, so SelectedImage is null afterwards.
 */
namespace Britetec.Forms
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Britetec.VidosLite.ConfigManager.Icons;
    using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
    using Britetec.VidosLite.ConfigManager.LayoutManagement;

    public class ImageView : Form
    {
        private System.Windows.Forms.ListBox imageList;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button buttonOK;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button buttonCancel;

        private System.ComponentModel.Container components = null;

        public ImageView()
        {
            InitializeComponent();
            this.Icon = IconManager.CmIcon;
            this.BackColor = ColorScheme.DialogBackgroundColor;
            // Items are added after InitializeComponent, so the MeasureItem and DrawItem handlers
            // are already attached when rows appear.
            imageList.Items.AddRange(Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance.GetImageList());

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.imageList = new System.Windows.Forms.ListBox();
            this.buttonOK = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.buttonCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.SuspendLayout();

            // 
            // imageList
            // 
            this.imageList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.imageList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.imageList.HorizontalScrollbar = true;
            this.imageList.Location = new System.Drawing.Point(8, 8);
            this.imageList.Name = "imageList";
            this.imageList.Size = new System.Drawing.Size(392, 342);
            this.imageList.TabIndex = 0;
            this.imageList.DoubleClick += new System.EventHandler(this.imageList_DoubleClick);
            this.imageList.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.imageList_MeasureItem);
            this.imageList.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.imageList_DrawItem);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.Location = new System.Drawing.Point(232, 360);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(320, 360);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            // 
            // ImageView
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(408, 390);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.imageList);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImageView";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ImageView";
            this.BackColor = ColorScheme.DialogBackgroundColor;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ImageView_Closing);
            this.ResumeLayout(false);

        }



        private void ImageView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // OK with SelectedIndex -1 cancels the close, so the dialog stays open until a row is
            // chosen or Cancel is used.
            if (DialogResult == DialogResult.OK && imageList.SelectedIndex == -1)
            {
                e.Cancel = true;
            }
            if (DialogResult == DialogResult.Cancel)
            {
                // Clearing the selection on Cancel makes SelectedImage return null to the caller.
                imageList.SelectedIndex = -1;
            }
        }

        private void imageList_DoubleClick(object sender, System.EventArgs e)
        {
            // Setting DialogResult on a modal form starts closing it, which runs ImageView_Closing
            // with OK.
            DialogResult = DialogResult.OK;
        }

        private void imageList_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            string imagename = imageList.Items[e.Index].ToString();
            Image img = Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance.GetImage(imagename);

            e.DrawBackground();

            // Drawing starts one pixel inside the row bounds. When an image exists, the text
            // shifts right by the image width plus one pixel.
            int x = e.Bounds.X + 1,
                y = e.Bounds.Y + 1;

            if (img != null)
            {
                e.Graphics.DrawImage(img, x, y, img.Width, img.Height);
                x += img.Width + 1;
            }
            using (SolidBrush fontBrush = new SolidBrush(e.ForeColor))
            {
                e.Graphics.DrawString(imagename, e.Font, fontBrush, x, y);
            }
        }

        private void imageList_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            string imagename = imageList.Items[e.Index].ToString();
            Image img = Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance.GetImage(imagename);
            // Row height is the image height plus 2, which leaves room for the one-pixel offset
            // used in DrawItem.
            e.ItemHeight = img.Height + 2;
        }


        public string SelectedImage
        {
            // Returns null when nothing is selected, including after Cancel.
            get { return (string)imageList.SelectedItem; }
        }

    }
}
