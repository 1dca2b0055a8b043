/*
 * Plays the scatter pay animation in two stages. Create loads the animation scene, records every
 * grid cell that holds the scatter id and places the scene over the first of those cells. It also
 * hooks OnFlyObjectReady to the init state of scatter_obj. OnFlyObjectReady moves that object
 * under a bridge for the footer's win holder and flies it there in a straight line. When the fly
 * state exits, it destroys the object and calls OnScatterEnded. _columns, _rows, Positions and
 * _flyingObjActivator come from the base ScatterPay.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using MinigameEngine.Infrastructure.Executor.CustomAction;
using Evtero;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Ext.Utils;
using Evtero.Ext.Actions.Move;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Machines;
using Slots.Common.Utils;
using System;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot86
{
    class Slot86ScatterPay : ScatterPay
    {
        public Slot86ScatterPay(MachineEnvironment env, FooterComponent footerComponent, Evtero.Game game, ScatterType scatterType) :
            base(env, footerComponent, game, scatterType)
        {
            
        }

        public override void Create(IReadOnlyList<List<int>> viewReels, int scatterId, IResourceFactory resourceFactory, string nameScene)
        {
            Scene = resourceFactory.Load<SceneObject>(_animObjectPath);
            Scene.GetStateMachine().Start();

            Positions = new List<Tuple<int, int>>();

            for (var i = 0; i < viewReels.Count; i++)
            {
                for (var j = 0; j < viewReels[i].Count; j++)
                {
                    // The outer index is recorded as the column and the inner index as the row.
                    // Positions[0] is therefore the first match when scanning column by column,
                    // lowest row index first.
                    if (viewReels[i][j] == scatterId)
                    {
                        _columns.Add(i);
                        _rows.Add(j);
                        Positions.Add(new Tuple<int, int>(i, j));
                    }
                }
            }
            
            Scene.FindById<SceneObject>("scatter_obj").StateMachine.FindStateById("init").Entering += OnFlyObjectReady;

            Scene.GetStateMachine().SendEvent(new ParamEvent<string>("wild0"));

            _scatterPayText = Scene.FindById<BitmapTextSceneObject>("scatter_txt");
            if (_scatterPayText != null)
                _scatterPayText.GetFormattedTextLine().Text = string.Empty;

            // The offset is symbol size times cell index. For example, with a symbol size of 200
            // by 150 and a first scatter at column 2, row 1, the scene sits at the icon layer's
            // position plus (400, 150). With no scatter found, the scene keeps its loaded
            // position.
            if(Positions.Count > 0)
                (Scene as SceneObject).TransformModel.Position = (_environment.IconRenderObject as SceneObject).TransformModel.Position +
                    new Vector2D(_environment.ReelConfig.SymbolSize.X * Positions[0].Item1, _environment.ReelConfig.SymbolSize.Y * Positions[0].Item2);
        }
              

        protected override void OnFlyObjectReady()
        {
            var scatterObject = Scene.FindById<SceneObject>("scatter_obj");
            var fly = scatterObject.StateMachine.FindStateById("fly");            

            scatterObject.Parent.RemoveChild(scatterObject, Evtero.Components.ComponentRemoveMode.RemoveOnly);       
            
            var targetWinHolder = (_footer as BaseFooterComponent).Footer.SlotFooter.WinHolder;
            var winHolderBridge = V3MigrationUtils.CreatePlaceholderBridge(targetWinHolder);
            winHolderBridge.AddChild(scatterObject);

            // Converts the object's current world position into the win holder's local space, so
            // after reparenting the flight starts from where the object already is.
            scatterObject.TransformModel.Position = targetWinHolder.CalculateWorldToLocal(scatterObject.TransformModel.WorldTransform.Position);

            // end is declared before it is assigned so the lambda can remove itself from
            // fly.Exited, which limits the cleanup to a single run.
            Action end = null;
            end = () =>
            {               
                fly.Exited -= end;               

                winHolderBridge.RemoveChild(scatterObject, Evtero.Components.ComponentRemoveMode.RemoveAndDestroy);

                OnScatterEnded();
            };

            fly.Exited += end;

            var flyAction = new MoveToPosition(scatterObject, winHolderBridge.TransformModel.Position) { DurationInMilliseconds = _flyingTextTime }
                .WithInterpolateFunction((Vector2D a, Vector2D b, float tc)
                    => a + (b - a) * (tc));

            // The fly event is posted when the movement begins, so the fly state, whose exit
            // triggers the cleanup above, is entered as the object starts to move.
            flyAction.Beginning += () =>
            {
                scatterObject.PostStateMachineEventAsync("fly");
            };

            _flyingObjActivator = new ActionActivator(_game.FramePulse, flyAction);
            _flyingObjActivator.Start();
        }
    }
}
