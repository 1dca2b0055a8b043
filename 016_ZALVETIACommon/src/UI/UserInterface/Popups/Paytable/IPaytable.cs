/*
 * Paytable view that exposes an OnOpened event and its TransformModel.
 */
using System;
using Evtero.Models;

namespace ZALVETIA.Common.UI.UserInterface.Popups.Paytable
{
    public interface IPaytable
    {
        event Action OnOpened;

        TransformModel TransformModelPaytable { get; }
    }
}
