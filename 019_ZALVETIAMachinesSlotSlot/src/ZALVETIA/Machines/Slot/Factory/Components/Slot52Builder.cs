/*
 * Configures Slot52 on CommonComponentsBuilder and supplies its own response provider factory.
 * That factory registers three network-to-engine converters, with Slot52SpinResponseProvider
 * handling spins. The spin provider runs two adjacent-cell passes over each reel column, so a cell
 * holding 15 next to a long icon takes that icon's id. A pair of 15s at positions 1 and 2 under a
 * long icon at position 0 is masked as -15 during the passes and restored afterwards. The builder
 * also adds sticky and substitute wild components and reuses the Slot65 scatter game component.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ZALVETIA.Machines.Slot.Scatter;
using ZALVETIA.Machines.Slot.Slot.Slot52;
using ZALVETIA.Machines.Slot.Slot.Slot65;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for Slot52 game components
    /// </summary>
    public class Slot52Builder : CommonComponentsBuilder
    {
        #region GraphicsSlotParamsFactory

        /// <summary>
        /// Builds GraphicsSlotParams
        /// </summary>
        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Wild entries 13 and 14 also appear in LongIcons, and every entry uses 2, as does the
            // wild enumerator. LongIcons contains 15, which the spin provider's id list leaves
            // out.
            return new LongIconsSlotParams
            {
                SlotType = SlotType.Halves,
                SlotRows = 4,
                OffSet = 4,
                WildIcons = new List<IconDescr>
                {
                    new IconDescr(13, 2),
                    new IconDescr(14, 2)
                },
                WildEnumerator = new BaseWildEnumerator(2),
                LongIcons = new List<IconDescr>
                {
                    new IconDescr(3, 2),
                    new IconDescr(4, 2),
                    new IconDescr(5, 2),
                    new IconDescr(6, 2),
                    new IconDescr(7, 2),
                    new IconDescr(13, 2),
                    new IconDescr(14, 2),
                    new IconDescr(15, 2),
                    new IconDescr(16, 2),
                    new IconDescr(17, 2),
                    new IconDescr(18, 2),
                    new IconDescr(19, 2),
                    new IconDescr(25, 2)
                },
                SceneVersion = SceneVersion.V3
            };
        }

        /// <summary>
        /// Builds ResponseProviderFactory
        /// </summary>
        public override IProviderFactory BuildResponseProviderFactory()
        {
            return new Slot52ResponseProviderFactory();
        }

        #endregion

        /// <summary>
        /// Builds WildActivator
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
            // Keeps the base wild activator and adds a substitute wild component. It also adds a
            // sticky wild component built with 15, the same value the spin provider treats
            // specially.
            base.BuildWildActivatorComponent();
            _components.Add(new StickyWildComponent(15));
            _components.Add(new SubstituteWildComponent());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new BaseActionPlanBuilderComponent<Slot52ActionPlanBuilder>());
        }

        /// <summary>
        /// Builds ScatterGame component
        /// </summary>
        protected override void BuildScatterGameComponent()
        {
            // Reuses the Slot65 scatter component with ScatterType(true, 1) and false.
            _components.Add(new Slot65ScatterGameComponent(new ScatterType(true, 1), false));
        }

        /// <summary>
        /// Slot52's response provider
        /// </summary>
        public class Slot52ResponseProviderFactory : ProviderFactory
        {
            /// <summary>
            /// Register pairs a network response type with the engine type it converts to.
            /// StartGameResponse is fully qualified because both imported namespaces define that
            /// name.
            /// </summary>
            public Slot52ResponseProviderFactory()
            {
                Register<SpinGameResponse, SpinResponse>(new Slot52SpinResponseProvider());
                Register<Slots.Common.API.Model.Machine.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(new StartGameResponseProvider());
                Register<ScatterMiniGameMessage, ScatterResponse>(new ScatterGameResponseProvider());
            }
        }

        /// <summary>
        /// Slot52's spin response provider
        /// </summary>
        public class Slot52SpinResponseProvider : SpinResponseProvider
        {
            /// <summary>
            /// Ids that may be copied into a neighbouring 15 cell. The list is LongIcons without
            /// 15, so a 15 is never copied into another 15.
            /// </summary>
            private readonly List<int> _longIconsIds = new List<int>
            {
                3, 4, 5, 6, 7, 13, 14, 16, 17, 18, 19, 25
            };

            public override SpinResponse ConvertObject(SpinGameResponse obj)
            {
                // Runs the default conversion first; the loop then edits the resulting columns in
                // place. Each column must hold at least three entries, because positions 0 to 2
                // are read directly.
                var spinResponse = base.ConvertObject(obj);

                for (var i = 0; i < spinResponse.ViewReels.Count; i++)
                {
                    var column = spinResponse.ViewReels[i];

                    //When the wild activation sequence happens at last icon of IconEnumerator, reel does a hard roll in the view,
                    //instead do a soft roll in with the wilds considering the wild icon positions hided
                    if (column[1] == 15 && column[2] == 15 && _longIconsIds.Contains(column[0]))
                    {
                        // Example: [4, 15, 15, 7] becomes [4, -15, -15, 7]. Without this mask, the
                        // passes below would turn it into [4, 4, 7, 7].
                        column[1] = -15;
                        column[2] = -15;
                    }

                    // Forward pass: a 15 directly before a long icon takes that icon's id, so [15,
                    // 3, 9] becomes [3, 3, 9]. Each write changes only position j-1, so one pass
                    // extends a long icon by a single cell toward lower indexes; [15, 15, 3]
                    // becomes [15, 3, 3].
                    for (var j = 1; j < column.Count; j++)
                    {
                        if ((column[j - 1] == 15) && _longIconsIds.Contains(column[j]))
                            column[j - 1] = column[j];
                    }

                    // Backward pass, the mirror case: a 15 directly after a long icon takes its
                    // id. Because the loop runs from the end, this also extends by one cell per
                    // pass, so [4, 15, 15] becomes [4, 4, 15].
                    for (var j = column.Count - 2; j >= 0; j--)
                    {
                        if ((column[j + 1] == 15) && _longIconsIds.Contains(column[j]))
                            column[j + 1] = column[j];
                    }

                    //If the sequence is hided (-15) mirrored to the other's wild position (15), update the reel
                    if (column[1] == -15 && column[2] == -15)
                    {
                        // Restores the masked pair to 15, so [4, -15, -15, 7] ends as [4, 15, 15,
                        // 7]. A -15 pair already present in the response is turned into 15 as
                        // well.
                        column[1] = 15;
                        column[2] = 15;
                    }
                }

                return spinResponse;
            }
        }
    }
}
