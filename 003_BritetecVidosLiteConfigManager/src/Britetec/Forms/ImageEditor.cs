/*
 * Property-grid editor that opens the ImageView dialog and returns the chosen image name. If the
 * dialog ends with anything other than OK, the incoming value is returned unchanged.
 */
namespace Britetec.Forms
{
    using System;
    using System.ComponentModel.Design;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Drawing.Design;


    /// <summary>
    /// Image editor for the Image property (string, entry from RES file)
    /// </summary>
    public class ImageEditor : UITypeEditor
    {

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            object retval = value;
            ImageView imageView = new ImageView();

            if (imageView.ShowDialog() == DialogResult.OK)
            {
                // Reached only on OK. ImageView refuses to close with OK while nothing is
                // selected, so a name is returned here.
                retval = imageView.SelectedImage;
            }
            return retval;
        }

        /// <summary>
        /// Modal makes the property grid show an ellipsis button, and that button calls EditValue.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }


}
