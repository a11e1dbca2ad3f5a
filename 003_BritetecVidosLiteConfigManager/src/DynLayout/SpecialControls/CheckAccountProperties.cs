/*
 * Holds an operation paired with an account settings type, both set once through the constructor
 * and kept as public fields.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CheckAccountProperties
    {
        public OperationEn Operation;
        public ConfAccountSettingsTypeEn Type;

        public CheckAccountProperties(OperationEn operation, ConfAccountSettingsTypeEn type)
        {
            Operation = operation;
            Type = type;
        }
    }
}
