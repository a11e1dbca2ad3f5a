/*
 * Binds the generic group box to its web control, passing the creator that builds that control to
 * the base class.
 */
#region imports

using System;
using Britetec.VidosLite.ConfigManager.DynLayout;

#endregion imports

namespace Britetec.VidosLite.ConfigManager.DynLayout {
    public class WebDynGroupBox : DynGroupBoxBase<WebDynGroupBoxControl> {
        #region constructors

        public WebDynGroupBox(Func<IDynControl, WebDynGroupBoxControl> creator) : base(creator) { }

        #endregion constructors
    }
}
