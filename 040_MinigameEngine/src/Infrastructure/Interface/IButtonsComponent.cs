/*
 * Adds to the round component a named touch source that raises OnTouch with SelectionEventArgs and
 * exposes its SendValue.
 */
using System;
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Infrastructure.Interface
{
    public interface IButtonsComponent : IRoundComponent
    {
        string Name { get; }
        event EventHandler<SelectionEventArgs> OnTouch;
        SendType SendValue { get; }
        SelectionInfo GetSelectionInfo();
    }
}
