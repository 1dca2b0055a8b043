/*
 * Customizes machine 41, a selectable video slot. It builds a Slot41 and a LoadingScreenV2, and
 * sets the scatter icon id to 3. After base.Create it swaps the scene's "scatter.placeholder" for
 * a fade object that starts hidden. Free spins won without a scatter skip the pick and open the
 * free-spin intro popup directly. Scatter processing creates a sound manager and starts the intro
 * and choose sounds, and the choose animation later swaps the choose sound for click and win
 * sounds.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.VideoSlot.VideoSlot;

using Evtero;
using Evtero.Components;
using Evtero.Ext.Scene;
using Evtero.Content;
using Evtero.Scene.V3;
using Evtero.Tools;

using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using Slots.Common.Utils;

using SceneObject = Evtero.Scene.V2.SceneObject;
using CSSlot = ZALVETIA.Machines.VideoSlot.VideoSlot.Slot;
using ZALVETIA.Machines.Slot.VideoSlot.VideoSlot;
using ContentSystem;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.VideoSlot;

namespace ZALVETIA.Machines.Slot.VideoSlot
{
  public class VideoSlot41 : SelectableVideoSlot
  {
    /// <summary>
    /// Sound names played through the scatter sound manager; CHOOSE keeps playing until
    /// OnChooseAnimationStarted stops it.
    /// </summary>
    private static class ScatterSounds
    {
      public const string INITIAL = "scatter_initial";
      public const string CHOOSE = "scatter_choose";
      public const string WIN = "scatter_win";
      public const string CLICK = "scatter_click";
    }

    public VideoSlot41(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory)
      : base(game, 41, gameService, userSettings, gameSession, dispatcher, uiFactory)
    {
    }

    protected override string GetScatterInfoText()
    {
      return "PICK A LANE";
    }

    public override void Create(SlotsGame game, IContentManager commonContentManager)
    {
      base.Create(game, commonContentManager);

      // Must follow base.Create, because the dim object is built from m_slot.Scene.
      m_scatterObj = CreateScatterDimObject();

      m_scatterObj.SetVisibility(false);
    }

    protected override CSSlot CreateSlot(SlotsGame game, IContentManager commonContentManager)
    {
      return new Slot41(game, commonContentManager, _dispatcher);
    }

    public override void CreateLoadingScreen()
    {
      var contentProvider = m_game.GetContentProvider(this.GetPackageName());
      m_loadingScreen = new LoadingScreenV2(m_game, contentProvider);
    }

    protected override int ScatterIconId
    {
      get { return 3; }
    }

    protected override void OnSelectScatterSlot(int selected)
    {
      // no scatter reveal animation
    }

    protected override void OnStartScatter(IScattterAction action)
    {
      // When free spins come without a scatter, no lane pick is shown. The popup key becomes
      // "freespins_add" if free spins are already running, otherwise "freespins".
      if (SpinResultHelper.IsFreeSpinsWithoutScatter(this, m_spinResult))
      {
        ShowFreeSpinIntroPopup(action, true, AreFreeSpinsRunning() ? "freespins_add" : "freespins");
      }
      else
      {
        base.OnStartScatter(action);
      }
    }

    protected override void OnStartScatterProcessing(IScattterAction action)
    {
      PackageInfo packageInfo = new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", "slot/sounds");
      // The manager is created again for each scatter round. If it comes back null, no scatter
      // sounds play here or in OnChooseAnimationStarted.
      m_scatterSoundManager = BaseSoundManager.Manager(m_game, StateType.FPL, packageInfo);

      if (m_scatterSoundManager != null)
      {
        m_scatterSoundManager.Play(ScatterSounds.INITIAL, false, false);
        m_scatterSoundManager.Play(ScatterSounds.CHOOSE, true, false);
      }

      base.OnStartScatterProcessing(action);
    }

    protected override void OnChooseAnimationStarted()
    {
      // play sound
      if (m_scatterSoundManager != null) 
      {
        // The looping choose sound is stopped first, so the click and win sounds are not heard
        // over it.
        m_scatterSoundManager.Stop(ScatterSounds.CHOOSE);
        m_scatterSoundManager.Play(ScatterSounds.CLICK, false, false);
        m_scatterSoundManager.Play(ScatterSounds.WIN, false, false);
      }
    }

    private SceneObject CreateScatterDimObject()
    {
      // The placeholder is used without a null check, so the scene must contain an object with
      // this id.
      var holder = m_slot.Scene.FindById<SceneObject>("scatter.placeholder");

      var dimObject = new FadeSceneObject(m_game, 0.5f);
      dimObject.Id = "loadingSprite.spr";
      // The placeholder's draw order is copied before it is deleted from its parent, so the dim
      // object draws at the layer the placeholder held.
      dimObject.DrawOrder = holder.DrawOrder;

      holder.Parent.AddChild(dimObject);
      holder.Parent.RemoveChild(holder, ComponentRemoveMode.DELETE);

      return dimObject;
    }
  }
}
