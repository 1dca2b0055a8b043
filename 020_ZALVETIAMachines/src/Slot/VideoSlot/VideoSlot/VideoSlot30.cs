using Evtero.Input;
using ZALVETIA.Machines.VideoSlot;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Evtero.Resource.Scene.V1;
using Evtero.Content;
using Slots.Common;
using Slots.Common.Plugin;
using Evtero.Scene.V1.Widgets;
using Evtero.Events;
using Slots.Common.DeviceInfo;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Sound;
using Evtero.Scene.V2;
using Evtero.Components;
using Evtero.Ext.Scene;
using Slots.Common.Utils;
using ZALVETIA.Machines.Shared;
using Slots.Common.Screen;
using Slots.Common.Network.ApiRequests;
using Evtero;
using Evtero.Scene.V1;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
  using Slot = ZALVETIA.Machines.VideoSlot.VideoSlot.Slot;
  /// <summary>
  /// Adds a selectable scatter bonus with its own music, plus wild-aware matching of the icon on
  /// win lines.
  /// </summary>
  public class VideoSlot30 : SelectableVideoSlot
  {
    private const int WildX1Id = 2;
    private const int WildX3Id = 3;

    public VideoSlot30(SlotsGame game,
                       IGameService gameService,
                       UserSettings userSettings,
                       GameSession gameSession,
                       IDispatcher dispatcher,
                       IUiControlFactory uiFactory) : base(game, 30, gameService, userSettings, gameSession, dispatcher, uiFactory, true)
    {
#if DEBUG
      // In debug builds the first spin requests this cheat unless it is changed before then.
      m_cheatOnNextSpin = ApiRequest.Cheat.Slot30_64FS;
#endif
    }

    protected override string GetScatterInfoText()
    {
      return "PICK A LIMBO";
    }

    /// <summary>
    /// Returns the id of the first icon on the line that is not one of the two wilds. Positions are
    /// row-major: with 5 reels, position 7 is row 1, column 2. A line made only of wilds falls back
    /// to winIconInTheRow.
    /// </summary>
    protected override int FindIndexOfIcon(WinLineResult line, int winIconInTheRow)
    {
      var reels = m_spinResult.viewReels;
      foreach (var winIconPos in line.icons)
      {
        int col = winIconPos % Slot.ReelsCount;
        int row = winIconPos / Slot.ReelsCount;
        int iconId = reels[row][col];
        if (iconId != WildX1Id && iconId != WildX3Id)
        {
          return iconId;
        }
      }

      return winIconInTheRow;
    }

    public override void Create(SlotsGame game, IContentManager commonContentManager)
    {
      base.Create(game, commonContentManager);
      // The dim object takes the placeholder's place and stays hidden until a scatter needs it.
      m_scatterObj = CreateScatterDimObject();
      Utils.SetVisibility(m_scatterObj, false);
    }

    protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
    {
      return new Slot30(game, commonContentManager, _dispatcher);
    }

    protected override int ScatterIconId
    {
      get { return 13; }
    }

    /// <summary>
    /// Scatter music is loaded from this game's package. If no manager is returned, the bonus runs
    /// silently.
    /// </summary>
    protected override void OnStartScatterProcessing(IScattterAction action)
    {
      PackageInfo package = new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", "slot/sounds");
      m_scatterSoundManager = BaseSoundManager.Manager(Game, StateType.Normal, package);
      if (m_scatterSoundManager != null)
      {
        m_scatterSoundManager.Play("bg_music", true, false);
      }

      base.OnStartScatterProcessing(action);
    }

    protected override void OnSelectScatterSlot(int selected)
    {
    }

    /// <summary>
    /// When the choose animation starts, the looping music is swapped for the one-shot scatter
    /// sound.
    /// </summary>
    protected override void OnChooseAnimationStarted()
    {
      if (m_scatterSoundManager != null)
      {
        m_scatterSoundManager.Stop("bg_music");
        m_scatterSoundManager.Play("scatter", false, false);
      }
    }

    protected override void OnStartScatter(IScattterAction action)
    {
      // Free spins without a scatter show an undimmed intro. It uses "freespins_add" when free
      // spins are already running.
      if (SpinResultHelper.IsFreeSpinsWithoutScatter(this, m_spinResult))
      {
        ShowFreeSpinIntroPopup(action, false, AreFreeSpinsRunning() ? "freespins_add" : "freespins");
      }
      else
      {
        base.OnStartScatter(action);
      }
    }

    /// <summary>
    /// The dim inherits the placeholder's parent and draw order so it renders in the same layer.
    /// The placeholder is then removed.
    /// </summary>
    private SceneObject CreateScatterDimObject()
    {
      var placeholderSceneObject = m_slot.Scene.FindById<SceneObject>("scatter.placeholder");

      var dim = new FadeSceneObject(Game, 0.5f)
      {
        Id = "loadingSprite.spr",
        DrawOrder = placeholderSceneObject.DrawOrder
      };

      placeholderSceneObject.Parent.AddChild(dim);
      placeholderSceneObject.Parent.RemoveChild(placeholderSceneObject);

      return dim;
    }
  }
}
