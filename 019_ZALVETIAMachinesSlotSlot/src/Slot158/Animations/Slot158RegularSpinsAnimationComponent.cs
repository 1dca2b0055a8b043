using ZALVETIA.Machines.Slot.Slot.Slot119.Animations;
using ZALVETIA.Machines.Slot.MultiEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
namespace ZALVETIA.Machines.Slot.Slot.Slot158.Animations{internal class Slot158RegularSpinsAnimationComponent(ILandingAnimator[] landingAnimators) : Slot119RegularSpinAnimationComponent(landingAnimators){protected override AbstractIntervalAction CreateLineAnimation(SpinResponse response, ReelsEngine.IReelSoundModel soundModelFactory){return MultiEngineUtils.CreateAllEnginesParallelAction(_reelEngines, i =>new Slot158RegularSpinLineAction(_reelEngines[i], _responseHolder.SubViewReels[i], _responseHolder.SubWinLines[i], _slotParams.MultiLineModels[i],_linesRenderObjects[i], MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i]),"repeated", _multiWildsIndexes[i], _multiBonusIndexes[i], _multiScattersIndexes[i], soundModelFactory.GetWinSound()));}}}
