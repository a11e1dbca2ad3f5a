/*
 * Exception for value map errors, with a parameterless constructor and one taking a message.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
   public class ValueMapItemException : ApplicationException
   {

      public ValueMapItemException()
      {
      }

      public ValueMapItemException(string message)
         : base(message)
      {
      }
   }
}
