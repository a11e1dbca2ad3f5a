/*
 * Lets setup code report output lines, per-step status and per-step percentages to optional
 * listeners. The consumer assigns each delegate field, and each On method invokes its delegate
 * only when one is set, so raising an event with no listener does nothing.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public class SetupCallbacks
    {
        public delegate void OutputCallbackHandler(string line);
        public OutputCallbackHandler outputhandler = null;
        public void OnOutputCallbackHandler(string line)
        {
            if (outputhandler != null)
                outputhandler(line);
        }

        public delegate void ProgressCallbackHandler(int wStep, int status);
        public ProgressCallbackHandler progresshandler = null;
        public void OnProgressCallbackHandler(int wStep, int status)
        {
            if (progresshandler != null)
                progresshandler(wStep, status);
        }

        public delegate void StepProgressCallbackHandler(int wStep, int percentage);
        public StepProgressCallbackHandler stepprogresshandler = null;
        public void OnStepProgressCallbackHandler(int wStep, int percentage)
        {
            if (stepprogresshandler != null)
                stepprogresshandler(wStep, percentage);
        }
    }
}
