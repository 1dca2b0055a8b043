/*
 * Plays the default win-line action on the frame pulse, and the step finishes when that action
 * does.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions.Lines;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Workers
{
    public class Slot417WinLinesWorker : IWorker
    {
        private readonly WinLineActionFactory _winLineFactory;
        private readonly IFramePulse _framePulse;

        public Slot417WinLinesWorker(
            IFramePulse framePulse,
            WinLineActionFactory winLineFactory)
        {
            _framePulse = framePulse;
            _winLineFactory = winLineFactory;
        }
        
        public Task DoWorkAsync(CancellationToken token)
        {
            // The token is passed both to the action start and to WithCancellation, so cancelling
            // ends the await even if the action keeps running.
            return _framePulse.StartActionAsync(_winLineFactory.Create(WinLineActionType.Default), token)
                .WithCancellation(token);
        }
    }
}
