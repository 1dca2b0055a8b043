/*
 * A disposable bet selection popup contract: PostInitialize hands it the machine environment, pay
 * tables keyed by int, bet ids and an idle animation flag.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot125.Popups
{
    internal interface ISlot125BetSelectionPopup : IDisposable
    {
        void PostInitialize(MachineEnvironment machineEnvironment, Dictionary<int, List<List<int>>> payTables, IList<int> betIds, bool showIdleAnimation);

        GameComponent SceneObject { get; }
    }
}
