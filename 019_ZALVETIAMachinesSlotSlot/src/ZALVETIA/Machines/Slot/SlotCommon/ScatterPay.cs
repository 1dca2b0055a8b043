/*
 * Loads the scatter pay scene, records every cell in the view that shows the scatter icon, finds
 * the win text object and places the scene over the first scatter found.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The scatter pay's game of most machines: its scene loaded by name and placed over the first scatter
    /// of the view, its win written in the scene's "scatter_txt".
    /// </summary>
    public class ScatterPay : ScatterPayProcessorBase
    {
        public ScatterPay(MachineEnvironment env, FooterComponent footerComponent, Game game, ScatterType scatterType)
            : base(env, footerComponent, game, scatterType)
        {
        }

        public override void Create(IReadOnlyList<List<int>> viewReels, int scatterId, IResourceFactory resourceFactory, string nameScene)
        {
            // A null scene name falls back to _animObjectPath.
            Scene = resourceFactory.Load<SceneObject>(nameScene ?? _animObjectPath);
            Positions = new List<Tuple<int, int>>();
            // The view is indexed reel first, so Positions[0] is the top scatter on the leftmost
            // reel holding one: scatters at (1,2) and (3,0) give Positions[0] = (1,2).
            for (var reel = 0; reel < viewReels.Count; reel++)
            {
                for (var row = 0; row < viewReels[reel].Count; row++)
                {
                    if (viewReels[reel][row] == scatterId)
                    {
                        _columns.Add(reel);
                        _rows.Add(row);
                        Positions.Add(new Tuple<int, int>(reel, row));
                    }
                }
            }

            _scatterPayText = Scene.FindById<BitmapTextSceneObject>("scatter_txt");
            // With no scatter, or a scene or icon layer that is not a SceneObject, the scene keeps
            // its loaded position.
            if (Positions.Count > 0 && Scene is SceneObject scene && _environment.IconRenderObject is SceneObject icons)
            {
                // The offset is the symbol size times reel and row: 200x150 symbols at (1,2) put
                // it at (200,300) from the icon layer.
                scene.TransformModel.Position = icons.TransformModel.Position + new Vector2D(
                    _environment.ReelConfig.SymbolSize.X * Positions[0].Item1, _environment.ReelConfig.SymbolSize.Y * Positions[0].Item2);
            }
        }
    }
}
