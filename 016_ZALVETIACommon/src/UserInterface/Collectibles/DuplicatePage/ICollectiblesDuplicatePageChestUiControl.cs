/*
 * Declares the contract for one chest entry on the duplicate collectibles page: it takes a chest
 * option, raises a click event with a container node, and is enabled or disabled.
 */
using System;
using JetBrains.Annotations;
using Evtero.Scene.V3;
using Slots.Common.API.Model.Collectibles;

namespace ZALVETIA.Common.UserInterface.Collectibles.DuplicatePage
{
    public interface ICollectiblesDuplicatePageChestUiControl
    {
        event Action<ChestInfoOption, ContainerNode> ChestClicked;

        /// <summary>
        /// JetBrains NotNull marks the option as expected never null for static analysis only;
        /// nothing here checks it at runtime.
        /// </summary>
        void InitializeData([NotNull] ChestInfoOption chestOption); 

        void Enable();

        void Disable();
    }
}
