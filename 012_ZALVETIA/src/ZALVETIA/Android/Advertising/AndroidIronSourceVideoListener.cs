/*
 * Turns IronSource rewarded video callbacks into C# events raised through the dispatcher on the
 * game thread. Each forwarding handler first checks for subscribers and skips dispatch when there
 * are none. The opened, closed, availability and show-failed callbacks forward; started, ended,
 * rewarded and clicked do nothing.
 */
using System;
using ZALVETIA.Common.Advertising.Abstract;
using Com.Ironsource.Mediationsdk.Logger;
using Com.Ironsource.Mediationsdk.Model;
using Com.Ironsource.Mediationsdk.Sdk;
using Slots.Common;
using Slots.Common.Screen;

namespace ZALVETIA.Android.Advertising
{
  public class AndroidIronSourceVideoListener : Java.Lang.Object, IIronSourceVideoListener, IRewardedVideoListener
  {
    #region Events

    public event Action RewardedVideoAdClosed;
    
    public event Action<string> RewardedVideoAdShowFailed;
    
    public event Action RewardedVideoAdOpened;
    
    public event Action<bool> RewardedVideoAvailabilityChanged;
    
    #endregion

    private readonly IDispatcher _dispatcher;

    public AndroidIronSourceVideoListener(IDispatcher dispatcher)
    {
      _dispatcher = dispatcher;
    }

    #region IIronSourceVideoListener

    public void OnRewardedVideoAdOpened()
    {
      if (RewardedVideoAdOpened != null)
      {
        // The delegate passed is the event's value at this moment, so a handler added or removed
        // before the queued call runs does not change who is called.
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

    public void OnRewardedVideoAvailabilityChanged(bool available)
    {
      if (RewardedVideoAvailabilityChanged != null)
      {
        _dispatcher.ToGameThreadAsync(() =>
        {
          // Unlike the opened and closed handlers, the event is read again when the action runs,
          // so subscribers that left in the meantime are not called.
          RewardedVideoAvailabilityChanged?.Invoke(available);
        });
      }
    }

    public void OnRewardedVideoAdShowFailed(IronSourceError error)
    {
      if (RewardedVideoAdShowFailed != null)
      {
        _dispatcher.ToGameThreadAsync(() =>
        {
          // ErrorMessage is read inside the lambda, on the game thread, and only that string
          // reaches subscribers.
          RewardedVideoAdShowFailed?.Invoke(error.ErrorMessage);
        });
      }
    }

    #endregion

    #region IRewardedVideoListener
    
    /// <summary>
    /// These empty handlers complete IRewardedVideoListener, the interface the manager hands to the
    /// SDK as its listener.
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
