/*
 * Holds a device's capability flags, limits and storage types as plain public fields, with no
 * logic of its own.
 */
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
   public class OnvifDeviceInfo
   {
      public enum TLSEn
      {
         /// <summary>
         /// Each version is its own bit, so several can be OR-ed into one value; None is zero.
         /// </summary>
         None = 0x00, TLS10 = 0x01, TLS11 = 0x02, TLS12 = 0x04
      }

      /// <summary>
      /// Stays 255 unless set.
      /// </summary>
      public int MaximumNumberOfProfiles = 255;
      public bool DynDNS;
      public bool NTP;
      public bool ZeroConfiguration;
      public bool HttpFirmwareUpgrade;
      public bool HttpSystemBackup;
      public bool StorageConfiguration;
      public int MaxStorageConfigurations;
      public List<String> StorageTypesSupported;
      public TLSEn TLS;
      public bool BehindNAT;
      public bool IsEmulated;
   }
}
