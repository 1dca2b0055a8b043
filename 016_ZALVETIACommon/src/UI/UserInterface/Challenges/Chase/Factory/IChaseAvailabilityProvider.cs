/*
 * Defines the chase kinds, each tagged with a Value attribute string, and the contract that
 * reports which chase is current or finished and whether one is ready or shows progress. Listeners
 * subscribe to ChasePrepared. ChaseSummaryReady is the only asynchronous check.
 */
using System;
using System.Threading.Tasks;
using Evtero.Ext;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase.Factory
{
    public enum ChaseType
    {
        [Value("none")]
        None,

        [Value("liberty")]
        Liberty,

        [Value("autumn")]
        Autumn,

        [Value("panther")]
        PinkPanther,

        [Value("valentinePanther")]
        ValentinePinkPanther,
        
        [Value("stPatrick")]
        StPatrick,
        
        [Value("aztecDig")]
        AztecDig
    }

    public interface IChaseAvailabilityProvider
    {
        event Action ChasePrepared;

        ChaseType GetCurrentChase();

        ChaseType GetFinishedChase();

        bool ChaseWithProgress();

        bool ShowInboxChallenge();

        bool ChaseReady();

        Task<bool> ChaseSummaryReady();
    }
}
