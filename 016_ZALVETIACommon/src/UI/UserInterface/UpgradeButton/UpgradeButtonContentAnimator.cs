/*
 * Drives a row of upgrade-package visuals through per-index callbacks for the default, animating
 * and won states. Index i refers to the same package in each action list and in the node list.
 * SetAnimState and SetAnimStateAsync first reset every package to default, then mark all earlier
 * packages as won, then highlight package i. SetState only adds won states, without a reset.
 */
using Evtero.Scene.V3;
using Evtero.Ext;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.UpgradeButton
{
    public class UpgradeButtonContentAnimator
    {
        private readonly List<ControlNode> _packageNodes;
        private readonly List<Action> _defaultStates;
        private readonly List<Action> _animStates;
        private readonly List<Action> _winStates;
        private readonly string _animStateId;

        public UpgradeButtonContentAnimator(List<ControlNode> packageNodes,
            List<Action> defaultStates,
            List<Action> animStates,
            List<Action> winStates, string animStateId)
        {
            _packageNodes = packageNodes;
            _defaultStates = defaultStates;
            _animStates = animStates;
            _winStates = winStates;
            _animStateId = animStateId;
        }

        public void SetDefaultState(int state)
        {
            _defaultStates[state].Invoke();
        }

        /// <summary>
        /// Example: state 2 runs all default actions, then win actions 0 and 1, then anim action 2
        /// if the anim list has at least three entries. A negative state leaves every package at
        /// default.
        /// </summary>
        public void SetAnimState(int state)
        {
            _defaultStates.ForEach(x =>x());

            if (state < 0)
            {
                return;
            }

            for (var i = 0; i < state; i++)
            {
                SetWinState(i);
            }

            if (_animStates.Count > state)
            {
                _animStates[state].Invoke();
            }
        }

        /// <summary>
        /// The highlight here comes from awaiting PostStateMachineEventAsync with the anim state id
        /// on the package node, not from the anim action list. There is no count check, so state
        /// must be a valid index into the node list.
        /// </summary>
        public async Task SetAnimStateAsync(int state)
        {
            _defaultStates.ForEach(x => x());

            if (state < 0)
            {
                return;
            }

            for (var i = 0; i < state; i++)
            {
                SetWinState(i);
            }

            await _packageNodes[state].PostStateMachineEventAsync(_animStateId);
        }

        /// <summary>
        /// Marks packages 0 through state inclusive as won; for example, state 1 runs win actions 0
        /// and 1.
        /// </summary>
        public void SetState(int state)
        { 
            for (var i = 0; i <= state; i++)
            {
                SetWinState(i);
            }
        }

        /// <summary>
        /// Indices past the end of the win list are ignored.
        /// </summary>
        private void SetWinState(int state)
        {
            if (_winStates.Count > state)
            {
                _winStates[state].Invoke();
            }
        }
    }
}
