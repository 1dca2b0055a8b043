/*
 * Adapts machine 42 so its sounds follow the extra videos raised by Slot42. Create subscribes to
 * the slot's AdditionalVideoStarted and AdditionalVideoFinished events, and Destroy removes those
 * handlers. A started video stores a "_i_NN" sound name and plays it unless the game is paused.
 * Pause forwards the pause state to the stack video and stops or restarts that sound. A finished
 * video clears this state, runs any deferred free-spins ending and may play the line sound.
 * Win-line sounds and line-icon lookup skip the wild icons 2 and 3.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.VideoSlot.VideoSlot;
using ZALVETIA.Machines.VideoSlot.VideoSlot;

using Evtero;
using Evtero.Content;

using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.DeviceInfo;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Screen;

using System.Linq;
using System.Collections.Generic;
using System;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.VideoSlot;

using CSSlot = ZALVETIA.Machines.VideoSlot.VideoSlot.Slot;

namespace ZALVETIA.Machines.Slot.VideoSlot
{
  public class VideoSlot42 : VideoSlotPlugin
  {
    /// <summary>
    /// Icon ids treated as wild: skipped when choosing a line's icon and its win sound.
    /// </summary>
    private readonly int[] wildIconIds = new int[]
    {
      2,
      3
    };

    /// <summary>
    /// True between the started and finished video events; while true, OnFreeSpinsFinished is
    /// deferred.
    /// </summary>
    private bool additionalVideoIsPlaying;
    /// <summary>
    /// Streamed sound of the current video. It is empty when no video runs, so pausing and resuming
    /// then touch no sound.
    /// </summary>
    private string currentSoundName;
    /// <summary>
    /// Work deferred until the current extra video finishes; set only by OnFreeSpinsFinished.
    /// </summary>
    private Action afterAdditionalVideoAction;
    
    public VideoSlot42(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory)
      : base(game, 42, gameService, userSettings, gameSession, dispatcher, uiFactory)
    {
    }

    private Slot42 CurrentSlot
    {
      get { return (Slot42)m_slot; }
    }

    protected override void FixSlotPositionForIpad(CSSlot slot)
    {
      if (slot.Scene != null)
      {
        // Adds 46 to the scene's Y position and keeps its X.
        slot.Scene.TransformModel.Position = new Vector2D(slot.Scene.TransformModel.Position.X, slot.Scene.TransformModel.Position.Y + 46f);
      }
    }

    protected override CSSlot CreateSlot(SlotsGame game, IContentManager commonContentManager)
    {
      return new Slot42(game, commonContentManager, _dispatcher);
    }

    public override void Create(SlotsGame game, IContentManager commonContentManager)
    {
      base.Create(game, commonContentManager);

      CurrentSlot.AdditionalVideoStarted += this.OnAdditionalVideoStarted;
      CurrentSlot.AdditionalVideoFinished += this.OnAdditionalVideoFinished;
    }

    public override void Pause(bool pause)
    {
      base.Pause(pause);

      // IsPaused is passed instead of the argument, so the video follows the state base.Pause
      // settled on.
      if (CurrentSlot != null && CurrentSlot.StackVideo != null)
      {
        CurrentSlot.StackVideo.Pause(IsPaused);
      }

      OnAdditionalVideoPaused(IsPaused);
    }

    private void OnAdditionalVideoStarted(int iconId)
    {
      additionalVideoIsPlaying = true;
      // The id is padded to two digits, so icon 7 gives "_i_07".
      currentSoundName = string.Format("_i_{0:d2}", iconId);
      
      // The name is still stored, so resuming through OnAdditionalVideoPaused(false) starts the
      // sound.
      if (IsPaused)
      {
        return;
      }

      m_soundManager.PlayStreamedSound(currentSoundName, false);
    }

    private void OnAdditionalVideoPaused(bool pause)
    {
      if (string.IsNullOrEmpty(currentSoundName)) 
      {
        return;
      }

      if (pause)
      {
        m_soundManager.StopStreamedSound(currentSoundName);
      }
      else
      {
        m_soundManager.PlayStreamedSound(currentSoundName, false);
      }
    }
    
    private void OnAdditionalVideoFinished()
    {
      additionalVideoIsPlaying = false;
      currentSoundName = string.Empty;

      // State is cleared first, so a deferred OnFreeSpinsFinished sees no video playing and
      // completes.
      if (afterAdditionalVideoAction != null) 
      {
        afterAdditionalVideoAction();
      }

      if (CurrentSlot.PlayLinesSound)
      {
        // Calls the base method directly, since this class's override skips the line sound
        // whenever a stack video exists.
        base.OnLinesAnimationsStarted();
      }
    }

    protected override void OnFreeSpinsFinished()
    {
      if (additionalVideoIsPlaying) 
      {
        // Defers itself until the video ends; OnAdditionalVideoFinished then calls it again.
        afterAdditionalVideoAction = OnFreeSpinsFinished;
      }
      else 
      {
        // Clears the deferral so a later video's end does not finish free spins a second time.
        afterAdditionalVideoAction = null;
        CurrentSlot.PlayLinesSound = false;

        base.OnFreeSpinsFinished();
      }
    }
    protected override int FindIndexOfIcon(WinLineResult line, int winIconInTheRow)
    {
      // Line positions are flat indices, split into row and column by ReelsCount: with 5 reels,
      // point 7 is row 1, column 2. The first non-wild icon is returned. If every icon is wild,
      // the last one is returned, and an empty line returns winIconInTheRow.
      int icon = winIconInTheRow;

      foreach (var point in line.icons)
      {
        var col = point % CSSlot.ReelsCount;
        var row = point / CSSlot.ReelsCount;
        icon = m_spinResult.viewReels[row][col];

        if (!wildIconIds.Contains(icon))
        {
          return icon;
        }
      }

      return icon;
    }

    protected override void OnStartScatter(IScattterAction action)
    {
      // no scatter animation
      action.Finish();
    }

    protected override void OnWinLineAnimationStarted(int[] icons, List<int> resultWinLineIcons, List<List<int>> viewReels, bool isExpandingWild)
    {
      // example "_i_03"
      if (IsFreeSpinsOnly())
      {
        // No win-line sound plays during free-spins-only play.
        return;
      }

      // Icon 2 is used when every icon is wild. Otherwise Except drops the wilds and the first
      // icon left is chosen: icons {2, 5, 3} give 5, so "_i_05" plays.
      var soundIcon = 2;
      bool hasNonWildIcons = icons.Except(wildIconIds).Any();
      if (hasNonWildIcons)
      {
        soundIcon = icons.Except(wildIconIds).First();
      }

      m_soundManager.PlayStreamedSound(string.Format("_i_{0:00}", soundIcon), false);
    }

    protected override void OnLinesAnimationsStarted()
    {
      // sound played on video end
      if (CurrentSlot.StackVideo == null)
      {
        base.OnLinesAnimationsStarted();
      }
    }

    protected override void PlayStopPressedSound()
    {
      // dont play stub sound on F.Spins ending
    }

    public override void Destroy()
    {
      // Removes the handlers added in Create before base teardown.
      CurrentSlot.AdditionalVideoStarted -= this.OnAdditionalVideoStarted;
      CurrentSlot.AdditionalVideoFinished -= this.OnAdditionalVideoFinished;

      base.Destroy();
    }
    
    protected override void PlayFreeSpinsSound()
    {
      CreateAndPlayFreeSpinsSound();
    }
  }
}
