using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Components.FirmwareUpload
{
    /// <summary>
    /// Interface für Objekte, die Updates ausführen.
    /// </summary>
    internal interface IFirmwareUpdateQueue
    {
        /// <summary>
        /// Adds items to end of execution queue.
        /// </summary>
        /// <param name="items">Items to add.</param>
        /// <param name="helper">Firmware helper object used to determine the actions</param>
        /// <param name="checkFirmwareCompatibility">Check for firmware incompatibility before updating the device.</param>
        void Add(IEnumerable<IFirmwareUpdate> items, FirmwareHelper helper, bool checkFirmwareCompatibility);

        /// <summary>
        /// Stops all updates not running.
        /// All pending updates are executed again when 'Add' is called.
        /// </summary>
        void Abort();

        /// <summary>
        /// Stops all updates. Prevents further uses of instance.
        /// </summary>
        void Shutdown();

        /// <summary>
        /// Gets all executed or running updates.
        /// </summary>
        /// <returns>Enumeration of updates</returns>
        IEnumerable<IFirmwareUpdate> GetUpdates();

        /// <summary>
        /// Determines if there are any updates running.
        /// </summary>
        /// <returns>True, if any updates are running.</returns>
        bool HasRunningUpdates();
    }
}
