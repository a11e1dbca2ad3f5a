/*
 * Holds a TPTestEn test together with a TimeSpan; both are set by the constructor and stay
 * writable afterwards.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Components.Testing
{
    class RuntimeItem
    {
        public TPTestEn Test { get; set; }
        public TimeSpan TimeSpan { get; set; }

        public RuntimeItem(TPTestEn test, TimeSpan timeSpan)
        {
            this.Test = test;
            this.TimeSpan = timeSpan;
        }
    }
}
