using System;
using ZALVETIA.Common.Advertising.Abstract;
using Com.Lorvodor.Mediationsdk.Logger;
using Com.Lorvodor.Mediationsdk.Model;
using Com.Lorvodor.Mediationsdk.Sdk;
using Slots.Common;
using Slots.Common.Screen;

namespace ZALVETIA.Android.Advertising
{
  /// <summary>
  /// Bridges the ad mediation service's rewarded video callbacks onto the game thread as C# events.
  /// </summary>
  public class AndroidLorvoDorVideoListener : Java.Lang.Object, ILorvoDorVideoListener, IRewardedVideoListener
  {
    #region Events

    public event Action RewardedVideoAdClosed;
    
    public event Action<string> RewardedVideoAdShowFailed;
    
    public event Action RewardedVideoAdOpened;
    
    public event Action<bool> RewardedVideoAvailabilityChanged;
    
    #endregion

    private readonly IDispatcher _dispatcher;

    public AndroidLorvoDorVideoListener(IDispatcher dispatcher)
    {
      _dispatcher = dispatcher;
    }

    #region ILorvoDorVideoListener

    /// <summary>
    /// The callbacks arrive from the ad service, and handlers are marshalled to the game thread
    /// asynchronously, so subscribers may run after this method returns.
    /// </summary>
    public void OnRewardedVideoAdOpened()
    {
      if (RewardedVideoAdOpened != null)
      {
        _dispatcher.ToGameThreadAsync(RewardedVideoAdOpened);
      }
    }

    public void OnRewardedVideoAdClosed()
    {
      if (RewardedVideoAdClosed != null)
      {
        _dispatcher.ToGameThreadAsync(RewardedVideoAdClosed);
      }
    }

    /// <summary>
    /// The availability flag is captured in the closure so the queued call sees the value from this
    /// callback.
    /// </summary>
    public void OnRewardedVideoAvailabilityChanged(bool available)
    {
      if (RewardedVideoAvailabilityChanged != null)
      {
        _dispatcher.ToGameThreadAsync(() =>
        {
          RewardedVideoAvailabilityChanged?.Invoke(available);
        });
      }
    }

    /// <summary>
    /// Only the error message text reaches subscribers; the error object is not passed on.
    /// </summary>
    public void OnRewardedVideoAdShowFailed(LorvoDorError error)
    {
      if (RewardedVideoAdShowFailed != null)
      {
        _dispatcher.ToGameThreadAsync(() =>
        {
          RewardedVideoAdShowFailed?.Invoke(error.ErrorMessage);
        });
      }
    }

    #endregion

    #region IRewardedVideoListener
    
    /// <summary>
    /// These callbacks are required by the interface but not forwarded to the game.
    /// </summary>
    public void OnRewardedVideoAdStarted()
    {
    }

    public void OnRewardedVideoAdEnded()
    {
    }

    public void OnRewardedVideoAdRewarded(Placement placement)
    {
    }

    public void OnRewardedVideoAdClicked(Placement placement)
    {
    }
    #endregion
  }
}
