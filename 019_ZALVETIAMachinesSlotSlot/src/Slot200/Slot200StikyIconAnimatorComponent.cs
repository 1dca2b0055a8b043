/*
 * Manages icons drawn over the reels during a feature. One layer holds dimmed copies of the shown
 * symbols; another holds tall icon 12 at its origin, with icon 16 copies placed relative to it.
 * The component also writes icon ids straight into reel engine entities through the drawable
 * index. It switches a fixed set of icon templates between the "fs" and "reel" states. Initialize
 * must run first, and StickTallWitch creates the layer that StickWild and HideTallWitchAsync use,
 * so it must run before them.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.MultiEngine;
    using Evtero;
    using Evtero.Components;
    using Evtero.Ext;
    using ReelsEngine;
    using ReelsEngine.BaseGame;
    using ReelsEngine.Components;
    using ReelsEngine.ReelsSceneObjects;
    using ReelsEngine.V2ToV3Migration;

    public class Slot200StikyIconAnimatorComponent : SlotComponent, IStikyIconAnimator
    {
        private const string IconsDimmedState = "fs";
        private const string IconsNormalState = "reel";

        private GameComponent _dimmedIconsHolder;

        private IconsNode _stickyDimmedIconsScene;

        private GameComponent _wildsIconHolder;

        private IconsNode _stickyWildsIconsScene;

        private GameComponent _tallIcon;

        private GameComponent _wildIcon;

        private Evtero.Entities.Index _drawIndex;

        private MultiEngineMachineEnvironment _multiEnvironment;

        public override void Initialize()
        {
            base.Initialize();
            this._wildsIconHolder = this.MachineEnvironment.SlotScene.FindById("anim_12_3x1");
            // The component index passed to entity.Set below to write the icon id an entity draws.
            this._drawIndex = ((GameEnvironment)this.MachineEnvironment).ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            this._multiEnvironment = (MultiEngineMachineEnvironment)this.MachineEnvironment;
            this._stickyDimmedIconsScene = new IconsNode(((GameEnvironment)this.MachineEnvironment).Game);
            // The dimmed layer is made once here and reused; StickDimmedIcons fills it and
            // ClearStyckIcons empties it.
            this._stickyDimmedIconsScene.DrawOrder = 2;
            this._dimmedIconsHolder = this.MachineEnvironment.SlotScene.FindById("dimmed_holder_1");
            this._dimmedIconsHolder.AddChild(this._stickyDimmedIconsScene);
        }

        public override void Deinitialize()
        {
            base.Deinitialize();
            // The icon list is emptied before the layer is deinitialized.
            this._stickyDimmedIconsScene.DrawableIcons.Clear();
            this._stickyDimmedIconsScene.Deinitialize();
        }

        public void StickWild(int reelIndex, int lineIndex)
        {
            // A single wild icon instance is made per tall-icon cycle, and each StickWild call
            // only adds another position for it.
            if (this._wildIcon == null)
            {
                this._wildIcon = ((GameEnvironment)this.MachineEnvironment).ReelEngine.IconModel.Icon(16, true);
                this._wildIcon.GetChildren()[0].PostStateMachineEvent("idle");
            }

            // Positions are relative to the tall icon's holder, so reel 2 maps to x = 0; reelIndex
            // 3 and lineIndex 1 give one symbol width and one symbol height. Entries go to the
            // front of the list, ahead of the tall icon.
            this._stickyWildsIconsScene.DrawableIcons.Insert(0, new IconsInfo { Icon = this._wildIcon, Id = 16, Position = this.PositionOnReels(reelIndex - 2, lineIndex) });
        }

        public void ClearStyckIcons()
        {
            this._stickyDimmedIconsScene.DrawableIcons.Clear();
            // For each respin engine, force-stopped entities 0 to 4 are set to icon id 20.
            foreach (var engIndex in Slot200Constants.RespinsEngines)
            {
                var reelEng = this._multiEnvironment.MultiReelEngines.ReelEngines[engIndex];
                for (int i = 0; i < 5; i++)
                {
                    reelEng.GetForceStopedEntity(i).Set(this._drawIndex, 20);
                }
            }
        }

        public void SetMainEngineIcons(List<List<int>> originalReels, bool isRecovery)
        {
            var mainEng = ((GameEnvironment)this.MachineEnvironment).ReelEngine;
            for (int i = 0; i < originalReels.Count; i++)
            {
                for (int j = 0; j < originalReels[i].Count; j++)
                {
                    var entity = mainEng.GetStopedEntity(i, j);
                    // Reel 2 keeps what the engine shows unless recovering, when every cell on it
                    // is set to 2; the other reels get the saved ids back.
                    if (i != 2)
                    {
                        entity.Set(this._drawIndex, originalReels[i][j]);
                    }
                    else if (isRecovery)
                    {
                        entity.Set(this._drawIndex, 2);
                    }
                }
            }
        }

        public void StickDimmedIcons(List<List<int>> viewReels)
        {
            for (int i = 0; i < viewReels.Count; i++)
            {
                for (int j = 0; j < viewReels[i].Count; j++)
                {
                    // Cells holding 2 get no dimmed copy. Repeated calls keep adding entries until
                    // ClearStyckIcons empties the layer.
                    if (viewReels[i][j] != 2)
                    {
                        var iconId = viewReels[i][j];
                        var icon = ((GameEnvironment)this.MachineEnvironment).ReelEngine.IconModel.Icon(iconId);
                        this._stickyDimmedIconsScene.DrawableIcons.Add(new IconsInfo { Icon = icon, Id = iconId, Position = this.PositionOnReels(i, j) });
                    }
                }
            }
        }

        public void StickTallWitch()
        {
            // A fresh layer is created on each call and replaces the reference that StickWild and
            // HideTallWitchAsync use.
            this._stickyWildsIconsScene = new IconsNode(((GameEnvironment)this.MachineEnvironment).Game);
            this._wildsIconHolder.AddChild(this._stickyWildsIconsScene);
            this._tallIcon = ((GameEnvironment)this.MachineEnvironment).ReelEngine.IconModel.Icon(12, true);
            this._stickyWildsIconsScene.DrawableIcons.Add(new IconsInfo
            {
                Icon = this._tallIcon,
                Id = 12,
                Position = new Vector2D(0, 0)
            });
            this._tallIcon.GetChildren()[0].PostStateMachineEvent("idle");
        }

        public async Task HideTallWitchAsync()
        {
            // StickTallWitch must have run, since this touches _tallIcon; _wildIcon stays null
            // where no wild was stuck.
            this._wildIcon?.GetChildren()[0].PostStateMachineEvent("anim");
            // The three states are awaited in order before the layer is emptied and both icon
            // references are cleared, so the next StickTallWitch starts from nothing.
            GameComponent realTallICon = this._tallIcon.GetChildren()[0];
            await realTallICon.PostStateMachineEventAsync("anim");
            await realTallICon.PostStateMachineEventAsync("static");
            await realTallICon.PostStateMachineEventAsync("default");
            this._stickyWildsIconsScene.DrawableIcons.Clear();
            this._tallIcon = null;
            this._wildIcon = null;
        }

        public void DimIcons()
        {
            this.SetIconsToState(IconsDimmedState);
        }

        public void UnDimIcons()
        {
            this.SetIconsToState(IconsNormalState);
        }

        /// <summary>
        /// Icon templates switched by DimIcons and UnDimIcons; 2 and 12 are not among them.
        /// </summary>
        private int[] IconIdsToDim { get; } = { 3, 4, 5, 6, 7, 8, 9, 10, 11, 13 };

        private void SetIconsToState(string state)
        {
            // Each state goes to the first child of the icon model's icon for that id.
            foreach (var iconId in this.IconIdsToDim)
            {
                ((GameEnvironment)this.MachineEnvironment).IconModel.Icon(iconId).GetChildren()[0].PostStateMachineEvent(state);
            }
        }

        private Vector2D PositionOnReels(int reelIndex, int lineIndex)
        {
            return new Vector2D(((GameEnvironment)this.MachineEnvironment).ReelEngine.ReelConfig.SymbolSize.X * reelIndex, ((GameEnvironment)this.MachineEnvironment).ReelEngine.ReelConfig.SymbolSize.Y * lineIndex);
        }
    }
}
