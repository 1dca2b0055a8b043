/*
 * Plays the extended-grid trail rays for the wild icons of the current spin, then the shared trail
 * sound. Its ids carry an extended prefix, so they match a separate set of scene nodes. At
 * construction it fetches the respin and respin-upgrade conditions and maps each ray id to a node
 * that is searched only when first used. PlayTrailAnimations takes the new sticky icons during
 * respins, or else the wilds on the view reels. It posts play to one side or both for each wild
 * from the current or previous respin mode, then plays the sound once if any wild was listed.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot367.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using ReelsEngine.V2ToV3Migration;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Utils.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Features.Trails
{
    public class Slot414ExtendedTrailProcessor : ISlot414TrailProcessor
    {
        /// <summary>
        /// Reel then row, e.g. reel 3 and row 1 give left_ray_extended_3_1. The keys and the
        /// lookups share these formats, so they must change together.
        /// </summary>
        private const string RightRay = "right_ray_extended_{0}_{1}";
        private const string LeftRay = "left_ray_extended_{0}_{1}";
        private const string TrailSoundId = "trail_sound";
        
        private readonly ISlotSceneProvider _slotScene;
        private readonly Slot414MainConfig _mainConfig;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IResponseProvider<Slot367MaasSpinModel> _maasResponseProvider;
        private readonly IResponseProvider<Slot367MaasStartGameModel> _maasStartGameResponseProvider;
        private readonly ISlot367StickyIconProvider _stickyIconProvider;
        /// <summary>
        /// Replaced as a whole by InitializeTrails. A cached null means that ray is skipped from
        /// then on without another scene search.
        /// </summary>
        private Dictionary<string, Lazy<ControlNode>> _trails;
        
        /// <summary>
        /// Searched in the sound scene only on the first call that finds wilds.
        /// </summary>
        private readonly Lazy<SoundPlayerNode> _anticipationSound;
        private readonly IResponseCondition<SpinResponse> _reSpinCondition;
        private readonly ICondition _isReSpinUpgrade;
        
        public bool IsExtendedGrid { get; }

        public Slot414ExtendedTrailProcessor(
            bool isExtendedGrid,
            ISlotSceneProvider slotScene,
            Slot414MainConfig mainConfig,
            IResponseProvider<SpinResponse> responseProvider,
            IResponseProvider<Slot367MaasSpinModel> maasResponseProvider,
            IResponseProvider<Slot367MaasStartGameModel> maasStartGameResponseProvider,
            ISlot367StickyIconProvider stickyIconProvider,
            IConditionProvider conditionProvider)
        {
            IsExtendedGrid = isExtendedGrid;
            _reSpinCondition = conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsReSpins");
            // The lambda uses the slotScene argument directly, as the field is not yet assigned at
            // this point.
            _anticipationSound = new Lazy<SoundPlayerNode>(() => slotScene.SoundScene.FindById<ControlNode>(TrailSoundId).GetSound());
            _isReSpinUpgrade = conditionProvider.GetCondition<ICondition>(Slot367ConditionConstants.IsRespinUpgrade);
            
            _slotScene = slotScene;
            _mainConfig = mainConfig;
            
            _responseProvider = responseProvider;
            _maasResponseProvider = maasResponseProvider;
            _maasStartGameResponseProvider = maasStartGameResponseProvider;
            _stickyIconProvider = stickyIconProvider;
            
            // Must follow the field assignments: the config is read now and _slotScene is read
            // later by the node factories.
            InitializeTrails();            
        }
        
        /// <summary>
        /// A second call starts an empty map, so all nodes are searched again. A reel repeated in
        /// WildCollectionReels makes Dictionary.Add throw on the duplicate key.
        /// </summary>
        public void InitializeTrails()
        {
            _trails = new Dictionary<string, Lazy<ControlNode>>();
            
            // Rows run from 0 up to the reel's height in ReelsHeight; wilds at reels or rows outside this set get
            // no ray.
            foreach (var reel in _mainConfig.ExtendedConfig.WildCollectionReels)
            {
                for (int i = 0; i < _mainConfig.ExtendedConfig.ReelsHeight[reel]; i++)
                {
                    var lefRayId = string.Format(LeftRay, reel, i);
                    var rightRayId = string.Format(RightRay, reel, i);
                
                    // Each closure holds the id from its own iteration, so every Lazy looks up a
                    // distinct node.
                    _trails.Add(lefRayId, new Lazy<ControlNode>(() =>
                    {
                        return _slotScene.SlotScene.FindById<ControlNode>(lefRayId);
                    }));
                
                    _trails.Add(rightRayId, new Lazy<ControlNode>(() =>
                    {
                        return _slotScene.SlotScene.FindById<ControlNode>(rightRayId);
                    }));
                }
            }
        }

        /// <summary>
        /// Per wild: RightLion respins play only the left ray and LeftLion respins only the right
        /// ray. During a respin upgrade the earlier mode chooses the same way, and a non-lion
        /// earlier mode plays nothing. Base spins, and respins in any other mode without an
        /// upgrade, play both rays.
        /// </summary>
        public void PlayTrailAnimations()
        {
            var wildIcons = GetWilIcons();
            // Fetched unconditionally, though only the respin branches use it.
            var reSpinMode = _maasResponseProvider.Current.RespinMode;
            var isReSpin = _reSpinCondition.IsSatisfied(_responseProvider.Current, _responseProvider.Previous);
            
            foreach (var index in wildIcons)
            {
                if (isReSpin && reSpinMode == Slot367RespinMode.RightLion)
                {
                    GetTrailAction(string.Format(LeftRay, index.Reel, index.Line));
                }
                else if (isReSpin && reSpinMode == Slot367RespinMode.LeftLion)
                {
                    GetTrailAction(string.Format(RightRay, index.Reel, index.Line));
                }
                else if (isReSpin && _isReSpinUpgrade.IsSatisfied())
                {
                    // Stays None when neither an earlier spin model nor a start-game model exists,
                    // so no ray is posted for this wild.
                    var oldReSpinMode = Slot367RespinMode.None;
                    // The start-game model is checked only when there is no previous spin model.
                    if (_maasResponseProvider.Previous != null)
                    {
                        oldReSpinMode = _maasResponseProvider.Previous.RespinMode;
                    }
                    else if (_maasStartGameResponseProvider.Current != null)
                    {
                        oldReSpinMode = _maasStartGameResponseProvider.Current.RespinMode;
                    }
                    
                    if (oldReSpinMode == Slot367RespinMode.RightLion)
                    {
                        GetTrailAction(string.Format(LeftRay, index.Reel, index.Line));
                    }
                    else if (oldReSpinMode == Slot367RespinMode.LeftLion)
                    {
                        GetTrailAction(string.Format(RightRay, index.Reel, index.Line));
                    }
                }
                else
                {
                    GetTrailAction(string.Format(LeftRay, index.Reel, index.Line));
                    GetTrailAction(string.Format(RightRay, index.Reel, index.Line));
                }
            }

            // One sound per call for a non-empty wild list, whether or not any ray was actually
            // found.
            if (!wildIcons.IsNullOrEmpty())
            {
                _anticipationSound.Value.Play();
            }
        }
        
        /// <summary>
        /// Evaluates the respin condition exactly as PlayTrailAnimations does, keeping the icon
        /// source and the side choice consistent.
        /// </summary>
        private IList<IconIndex> GetWilIcons()
        {
            if (_reSpinCondition.IsSatisfied(_responseProvider.Current, _responseProvider.Previous))
            {
                return _stickyIconProvider.GetNewStickyIconsIndexes();
            }
            
            return _responseProvider.Current.ViewReels.Find(_mainConfig.Icons.WildIcons);
        }
        
        /// <summary>
        /// Missing ids and unresolved nodes are skipped without error. A found node receives the
        /// "play" state-machine event.
        /// </summary>
        private void GetTrailAction(string id)
        {
            if (_trails.TryGetValue(id, out var trail) && trail.Value != null)                
            {
                trail.Value.PostStateMachineEvent("play");    
            }
        }
    }
}
