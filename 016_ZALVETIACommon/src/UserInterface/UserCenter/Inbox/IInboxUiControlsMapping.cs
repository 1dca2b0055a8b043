using System;
using Evtero.MVC;

namespace ZALVETIA.Common.UserInterface.UserCenter.Inbox
{
    /// <summary>
    /// Which list item control shows an inbox entity of a given type, and how one is made.
    /// </summary>
    public interface IInboxUiControlsMapping
    {
        /// <summary>
        /// The control type for an entity type, or null when no control shows it.
        /// </summary>
        Type GetUiControlType(Type entityType);

        IScrollItem CreateUiControl(Type uiControlType);
    }
}
