/*
 * Two plain carriers for the outcome of an operation: each has an error flag, a message and an
 * optional untyped result, one passed as event data and one returned from methods.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class CMEventArgs
    {
        public bool Error = false;
        public string ErrorMessage = "";
        public object Result;

        public CMEventArgs(bool error, string errorMessage)
        {
            Error = error;
            ErrorMessage = errorMessage;
        }
    }

    public class CMMethodReturnValue
    {
        public bool Error = false;
        public string ErrorMessage = "";
        public object Result;

        public CMMethodReturnValue()
        {
        }

        public CMMethodReturnValue(object result)
        {
            Result = result;
        }
        
        public CMMethodReturnValue(bool error)
        {         
            Error = error;
        }

        /// <summary>
        /// Result defaults to null, so a call with only a flag and a message leaves it empty.
        /// </summary>
        public CMMethodReturnValue(bool error, string errorMessage, object result = null)
        {  
            Error = error;
            ErrorMessage = errorMessage;
            Result = result;
        }
    }
}
