/*
 * Runs the secret-symbol reveal as a runner step of the stop sequence. Run puts the footer into
 * its busy-stop state and finds the positions whose icon id is at least SecretIconsEntry. It
 * rewrites those ids in the stop response's ViewReels through SecretToIcon, then starts the reveal
 * action with the awaiter. Load must run first, because it creates the activator from the scene
 * and the cancellation token and also loads the builder.
 */
using System.Collections.Generic;
using System.Threading;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot102
{
    internal class SecretSymbolAnimationComponent : SlotComponent, IRunnerComponent
    {
        private readonly SecretSymbolAnimationBuilder _animationBuilder;
        private readonly ISecretSymbolSlotParameters _secretParameters;
        private readonly FooterComponent _footerComponent;
        private LoadContext _loadContext;
        private RunnerActionActivator _actionActivator;
        
        public SecretSymbolAnimationComponent(SecretSymbolAnimationBuilder animationBuilder, ISecretSymbolSlotParameters secretParameters, FooterComponent footerComponent)
        {
            _animationBuilder = animationBuilder;
            _secretParameters = secretParameters;
            _footerComponent = footerComponent;
        }
        
        public override void Load(LoadContext context)
        {
            _loadContext = context;
            
            var token = _loadContext.CancellationTokenSource.Token;
            _actionActivator = new RunnerActionActivator(_loadContext.Scene, token);
            
            _animationBuilder.Load(context);
        }
        
        public void Run(Awaiter<bool> awaiter)
        {
            _footerComponent.Footer.ToBusyStop();
            var icons = SpinResult.FindIcons(x => x >= _secretParameters.SecretIconsEntry);
            // When no secret icons are found, Run returns without starting any action and leaves
            // the awaiter untouched.
            if (icons == null || icons.Count <= 0)
            {
                return;
            }
            var resp = GameStateMachine.Stop.CurrentResponse;
            List<List<int>> viewReels = resp.ViewReels;
            foreach (var icon in icons)
            {
                // Writes into the response's own ViewReels lists, so later readers of that
                // response see the real ids instead of the secret ones.
                viewReels[icon.Reel][icon.Line] = _secretParameters.SecretToIcon(viewReels[icon.Reel][icon.Line]);
            }

            var animAction = _animationBuilder.BuildAnimation(icons);
            _actionActivator.Start(animAction, awaiter);
        }
    }
}
