/*
 * Extends the top panel button item with disposal and never-null nodes for a messages bubble and
 * its bitmap text.
 */
using System;
using JetBrains.Annotations;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.TopPanel
{
    public interface ITopPanelMenuVipBoxButtonItem : ITopPanelMenuButtonItem, IDisposable
    {
        [NotNull]
        ControlNode MessagesBubble { get; }

        [NotNull]
        BitmapTextNode MessagesText { get; }
    }
}
