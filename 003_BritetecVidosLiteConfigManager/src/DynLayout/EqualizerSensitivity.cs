using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
  public class EqualizerSensitivity : EqualizerBase
  {
    protected override int BaseLine { get { return Height - (int)(15 * Design.IxdalinStyle2018.Scale.WinScale); } }

    public EqualizerSensitivity()
    {
      this.BorderStyle = BorderStyle.None;
      this.Name = "EqualizerSensitivity";
      this.YAxisScaleMax = 100;
      this.YAxisScaleStep = 10;

      this.DefaultH = 200;
      this.Size = new Size((int)(DefaultW * Design.IxdalinStyle2018.Scale.WinScale), (int)(DefaultH * Design.IxdalinStyle2018.Scale.WinScale));
      this.DrawXAxis = true;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
    }
  }
}
