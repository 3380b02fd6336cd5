using System.Collections.Generic;

namespace TordaVan.EffectControls
{
    /// <summary>
    /// Effect controls inside EffectControl; propertyNames tells which SDK properties a control
    /// shows, so a changed property refreshes only its control.
    /// </summary>
    public interface IUsrCtrlProperty
    {
        List<string> propertyNames { get; }
        void RefreshAllControls();
    }
}
