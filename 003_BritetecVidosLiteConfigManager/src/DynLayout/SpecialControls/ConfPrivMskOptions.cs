namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{

  using System;
  using Britetec.VidosLite.ConfigManager.RcppTools;


  /// <summary>Specifies the properties and supported operations of the privacy mask functionality.</summary>
  public class ConfPrivMskOptions : ConfBase
  {

    /// <summary>Specifies if Set-command or the current tag does support color masks.</summary>
    /// <value>Supported and not supported.</value>
    public bool ColorSupport
    {
      get
      {
        return this.GetBool(0);
      }
    }

    /// <summary>Specifies if Set-command does support rectangle privacy masks.</summary>
    /// <value>Supported and not supported.</value>
    public bool RectangleSupport
    {
      get
      {
        return this.GetBool(1);
      }
    }

    /// <summary>Specifies if Set-command does support polygon privacy masks.</summary>
    /// <value>Supported and not supported.</value>
    public bool PolygonSupport
    {
      get
      {
        return this.GetBool(2);
      }
    }

    /// <summary>Specifies the maximum number of individual vertices allowed per privacy mask.</summary>
    public int MaxNrOfVertices
    {
      get
      {
        // The vertex limit is one big-endian byte, so values run from 0 to 255.
        return this.GetInt(3, 1, Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte.ByteOrder.BigEndian);
      }
    }

    /// <summary>Specifies the maximum number of individual privacy masks supported.</summary>
    public byte MaxNrOfPrivMasks
    {
      get
      {
        return this.m_valArr[4];
      }
    }

    /// <summary>Specifies whether Set-command does only support legacy camera privacy mask codings.</summary>
    /// <value>Only legacy privacy mask commands are supported.</value>
    public bool OnlyLegacyCmdSupport
    {
      get
      {
        return this.m_valArr[5] != 0;
      }
    }

    /// <summary>The flag to indicate support or not support of the legacy BiCom privacy mask commands.</summary>
    public bool OnlyLegacyDomeCmdSupportViaBicom
    {
      get
      {
        return this.m_valArr[6] != 0;
      }
    }

    /// <summary>The flag to indicate support or not support of new dome privacy controls via RCP+ server privacy mask services.</summary>
    public bool RcpDomeSupport
    {
      get
      {
        return this.m_valArr[7] != 0;
      }
    }

    /// <summary>Specifies if Set-command or the current tag does support zoom-threshold.</summary>
    /// <value>Supported and not supported.</value>
    public bool RcpDomeZoomThresholdSupport
    {
      get
      {
        return this.m_valArr[8] != 0;
      }
    }

    /// <summary>The number of privacy mask lines.</summary>
    public byte NrPrivMskLines
    {
      get
      {
        return this.m_valArr[9];
      }
    }

    /// <summary>The flag to indicate support or not support  of new dome privacy mask enlargement.</summary>
    public bool DomePrivMaskEnlargementSupport
    {
      get
      {
        return this.m_valArr[10] != 0;
      }
    }

    /// <summary>The flag to indicate support or not support  of new dome privacy mask behind IVA objects.</summary>
    public bool IVABehindPrivMaskSupport
    {
      get
      {
        return this.m_valArr[11] != 0;
      }
    }

    /// <summary>The flag to indicate if the privacy mask automatic color mode is supported by the camera or not.</summary>
    public bool AutoColorSupport
    {
      get
      {
        // Byte 12 is a bit field: 1 auto, 2 off, 4 pixelized, 8 blur CPP14, 16 blur CPP13.
        return ((this.m_valArr[12] & 1) > 0);
      }
    }

    /// <summary>The flag to indicate if the off color value of privacy masks is supported by the camera or not.</summary>
    public bool PrivacyMaskOffColorSupport
    {
      get
      {
        return ((this.m_valArr[12] & 2) > 0);
      }
    }

    /// <summary>The flag to indicate if the pixelized color value of privacy masks is supported by the camera or not.</summary>
    public bool PixelizedColorSupport
    {
      get
      {
        return ((this.m_valArr[12] & 4) > 0);
      }
    }

    /// <summary>The flag to indicate if the blurred color value of privacy masks is supported by the camera or not.</summary>
    public bool BlurredCPP14
    {
      get
      {
        return ((this.m_valArr[12] & 8) > 0);
      }
    }

    /// <summary>The flag to indicate if the blurred color value of privacy masks is supported by the camera or not.</summary>
    public bool BlurredCPP13
    {
      get
      {
        return ((this.m_valArr[12] & 16) > 0);
      }
    }

    /// <summary>Initializes a new instance of the class with default contents (everything to bit zero).</summary>
    public ConfPrivMskOptions()
      : base()
    {
    }

    /// <summary>Initialize instance with the values from a given reference.</summary>
    /// <param name="arr">configuration of the privacy mask state.</param>
    public ConfPrivMskOptions(byte[] arr)
      : base(arr)
    {
    }
  }
}
