/*
 * Drives one ship on a strike board: it shows the ship's health as a progress bar and a repair
 * countdown, and plays hit, sink and bomb-throw animations taken from the enter actions of its
 * scene state machines. Callers run PostInitialize after initialization to load a ShipInfo. Then
 * DoShot or DoStrikeShot plays a shot, and when that animation ends the damage is subtracted from
 * the bar and the repair timer may start. The countdown comes from a CountdownWrapper made by the
 * injected factory; FreezeActive drops it and keeps the remaining time, and FreezeEnd builds a new
 * one from that time. Taps, long taps and named animation events reach listeners through the
 * public events.
 */
using System;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Renderers;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using ZALVETIA.Common.UI.Model.ColumbusStrike;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.Timer;
using Slots.Common.Utils;
using ZALVETIA.Common.UserInterface.Challenges;
using Evtero.Ext.Utils;

namespace ZALVETIA.Common.UI.UserInterface.ColumbusStrike
{
    [DynamicSceneResource("ColumbusStrike/Boards/{small}Ship.object", SceneAspect.HighOrMedium)]
    [NotUniquePerMoment(MAX_DYNAMIC_INSTANCES)]
    public class ColumbusStrikeShipUiControl : UiControl
    {
        /// <summary>
        /// Passed to the NotUniquePerMoment attribute above; no other code here reads it.
        /// </summary>
        const int MAX_DYNAMIC_INSTANCES = 40;

        public static class States
        {
            public const string Off = "off";
            public const string On = "on";
            public const string Idle = "idle";
            public const string Hit = "hit";
            public const string HitOut = "hit_out";
            public const string Death = "death";
            public const string DeathWithBenefit = "death_with_benefit";
            public const string Empty = "empty";
            public const string Dim = "dim";
            public const string Hide = "hide";
            public const string Show = "show";
            public const string Direction0 = "direction0";
            public const string Direction1 = "direction1";
            public const string Direction2 = "direction2";
            public const string Freezed = "freezed";
            public const string Up = "up";
            public const string Default = "default";
            public const string Squeeze = "squeeze";
            public const string Throw = "throw";
        }

        public event Action<int> OnShipClicked;
        public event Action<Vector2D, int> OnLongTapShipClicked;
        public event Action<BombStrikeShotInfo> OnShipSinked;
        public event Action<bool> ShipHitting;
        public event Action<int> ShipSanking;
        public event Action<ColumbusStrikeShipUiControl> ShotCompleted;
        /// <summary>
        /// Called once in the constructor and again by FreezeEnd, because FreezeActive disposes and
        /// drops the current countdown.
        /// </summary>
        readonly Func<CountdownWrapper> _funcCountdownWrapper;
        /// <summary>
        /// Null only while the ship is frozen, which is also how FreezeActive spots a repeated
        /// freeze.
        /// </summary>
        CountdownWrapper _countdownWrapper;
        ShipInfo _shipInfo;
        /// <summary>
        /// These hold enter actions of scene states, fetched once in OnInitialize and reused by
        /// every shot, so a shot runs those animations directly instead of sending state events.
        /// </summary>
        AbstractIntervalAction _hitAction;
        AbstractIntervalAction _hitOutAction;
        AbstractIntervalAction _deathAction;
        AbstractIntervalAction _deathWithRewardAction;
        AbstractIntervalAction _throwBombAction;
        /// <summary>
        /// The one running shot animation; each shot replaces it and DisposeActionActivator stops
        /// it.
        /// </summary>
        ActionActivator _actionActivator;

        /// <summary>
        /// Amount taken off the progress bar once the shot animation ends; set by DoShot or
        /// DoStrikeShot.
        /// </summary>
        int _damageValue;
        /// <summary>
        /// Blocks long taps and is passed on through ShipHitting; each shot sets it.
        /// </summary>
        bool _isShipSinking;
        bool _showTimerAllTime;
        bool _shipFreezed;
        /// <summary>
        /// Countdown time saved by FreezeActive and replayed by FreezeEnd.
        /// </summary>
        TimeSpan _timeLeft;
        /// <summary>
        /// Last result given to DoShot; read by the coin squeeze and the rewarded sink event.
        /// DoStrikeShot leaves it as it was.
        /// </summary>
        BombStrikeShotInfo _shotInfo;

        public ContainerNode StartFlyPoint => _flyItemStartHolder;

        public int ShipId => _shipInfo.Id;

        /// <summary>
        /// True while the bar is below its maximum, e.g. 7 of 10 after a hit.
        /// </summary>
        public bool IsDemaged => _shipProgress.Numeric.Value < _shipProgress.Numeric.Max;

        public ColumbusStrikeShipUiControl(AbstractNode rootNode, Func<CountdownWrapper> funcCountdownWrapper)
            : base(rootNode)
        {
            _funcCountdownWrapper = funcCountdownWrapper;
            // Created at once so InitilalizeHealth can start a countdown during PostInitialize.
            _countdownWrapper = _funcCountdownWrapper();
        }

        #region UiControl

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Hooking Done on the two death actions below makes OnShipSinked fire when the death
            // animation finishes, not when the shot starts.
            _hitAction =_ship.StateMachine.FindStateById("hit").EnterAction;
            _hitOutAction = _ship.StateMachine.FindStateById("hit_out").EnterAction;
            _deathAction = _ship.StateMachine.FindStateById("death").EnterAction;
            _deathWithRewardAction = _ship.StateMachine.FindStateById("death_with_benefit").EnterAction;
            _throwBombAction = _bomb.StateMachine.FindStateById("throw").EnterAction;

            // The rewarded death belongs to DoShot and reports its shot info; the plain death
            // belongs to DoStrikeShot and reports a new shot info carrying only the ship id.
            _deathWithRewardAction.Done += ShipSinkedWithReward;
            _deathAction.Done += SinkShip;

            _shipBtn.TouchEvent += (o, e) =>
            {
                // Unless the ship is sinking, a long touch reports the world position of the
                // fly-item start point with the ship id, then cancels that touch.
                e.FilterEvent<LongTouchEvent>(() => 
                {
                    if (_isShipSinking)
                        return;

                    // World params are recomputed first so the reported position reflects the
                    // current transform.
                    _flyItemStartHolder.TransformModel.CalculateWorldParams();
                    OnLongTapShipClicked?.Invoke(_flyItemStartHolder.TransformModel.WorldTransform.Position, ShipId);
                    o.SendEvent(new CancelTouchEvent(e.Touch));
                });
            };

            _shipBtn.Clicked += () => OnShipClicked?.Invoke(_shipInfo.Id);

            // Forwards named animation events from the scene; the bomb's hit moment carries
            // whether this shot sinks the ship.
            _bomb.EventFilters.Add(new EventFilterByEventName("shipHitting", () => ShipHitting?.Invoke(_isShipSinking)));
            _ship.EventFilters.Add(new EventFilterByEventName("shipSank", () => ShipSanking?.Invoke(_shipInfo.Id)));
            _ship.EventFilters.Add(new EventFilterByEventName("coinsSqueezeAnim", ShowSqueezeAnimation));
        }

        /// <summary>
        /// Must run after initialization, since it writes the progress bar and timer nodes. A
        /// direction other than the three handled ones sends no direction event.
        /// </summary>
        public void PostInitialize(ShipInfo info, ShipDirection shipDirection, bool showTimersAllTime)
        {
            _showTimerAllTime = showTimersAllTime;
            _shipInfo = info;
            InitilalizeHealth();

            switch (shipDirection)
            {
                case ShipDirection.RightDown:
                    ShipDirection_Direction0();
                    break;
                case ShipDirection.Right:
                    ShipDirection_Direction1();
                    break;
                case ShipDirection.RightUp:
                    ShipDirection_Direction2();
                    break;
            }

            // Shows the full repair time; for a ship loaded damaged, the countdown started in
            // InitilalizeHealth replaces this text when its text callback runs.
            SetTimeText(ChallengesHelper.GetTimeTexts(_shipInfo.TimeToRepair, false));
            if(_showTimerAllTime)
            {
                ShipTimer_Show();
            }
        }

        public void DisableClickOnShip() => _shipBtn.Disabled = true;

        public void EnableClickOnShip() => _shipBtn.Disabled = false;

        public void DoStrikeShot(int health)
        {
            // Damage equals the whole current value, so the bar ends at 0 and CreateShotAction
            // always gets isDefeated true. With strikeShot true the plain death plays, and
            // completion gets null, so no repair timer starts.
            _damageValue = (int)_shipProgress.Numeric.Value;

            _isShipSinking = true;

            DisposeActionActivator();

            _actionActivator = new ActionActivator(Game.FramePulse);
            _actionActivator.Ended += () => ShotActionCompleted(null);
            _actionActivator.Action = CreateShotAction((int)_shipProgress.Numeric.Value == _damageValue, true);
            _actionActivator.Start();
        }

        public void DoShot(BombStrikeShotInfo shotInfo)
        {
            // Damage is the drop to the reported health: with the bar at 5 and shotInfo.Health 3
            // it is 2 and the ship only takes a hit; with Health 0 it is 5, equal to the bar, so
            // the rewarded death plays. The sinking flag comes from IsDefeated, not from this
            // comparison.
            _damageValue = (int)_shipProgress.Numeric.Value - shotInfo.Health;
            _isShipSinking = shotInfo.IsDefeated;
            _shotInfo = shotInfo;

            // Any shot still animating is stopped and dropped before the new one starts.
            DisposeActionActivator();

            _actionActivator = new ActionActivator(Game.FramePulse);
            _actionActivator.Ended += () => ShotActionCompleted(shotInfo);
            _actionActivator.Action = CreateShotAction((int)_shipProgress.Numeric.Value == _damageValue, false);
            _actionActivator.Start();
        }

        public void FreezeActive()
        {
            // Returns at once when already frozen, because the wrapper is null then.
            if (_countdownWrapper == null)
                return;

            // The remaining time is read before the wrapper is disposed.
            _timeLeft = _countdownWrapper.TimeLeft;

            ShipTimer_Freezed();
            _countdownWrapper.Dispose();
            _countdownWrapper = null;

            _shipFreezed = true;
        }

        public void FreezeEnd()
        {
            // Relies on the time saved by FreezeActive. The flag is cleared first because
            // StartTimer does nothing while frozen.
            _shipFreezed = false;
            _countdownWrapper = _funcCountdownWrapper();
            ShowTimer(DateTime.UtcNow + _timeLeft);
        }
        #endregion

        void ShowSqueezeAnimation()
        {
            // Plays only for a DoShot result with a nonzero coin reward.
            if(_shotInfo != null && _shotInfo.ShotCoinsReward != 0)
            {
                CoinsSqueeze_Squeeze();
            }
        }

        /// <summary>
        /// Builds hit followed by either a death or a hit-out animation, run in parallel with the
        /// bomb throw.
        /// </summary>
        ParallelInterval CreateShotAction(bool isDefeated, bool strikeShot = false)
        {
            var actions = new System.Collections.Generic.List<AbstractIntervalAction>();

            actions.Add(new SequenceInterval(_hitAction, isDefeated ? GetDeathAction(strikeShot) : _hitOutAction));
            actions.Add(_throwBombAction);

            return new ParallelInterval(actions);
        }

        AbstractIntervalAction GetDeathAction(bool strikeShot)
        {
            // DoShot passes false and gets the rewarded death; DoStrikeShot passes true and gets
            // the plain one.
            if (!strikeShot)
                return _deathWithRewardAction;

            return _deathAction;
        }

        void ShotActionCompleted(BombStrikeShotInfo shotInfo)
        {
            DisposeActionActivator();
            // Reads the bar before the damage is subtracted below, so a timer starts only when
            // this hit is the first damage from full health: max 10, value 10 and Health 7 give
            // damage 3, a new countdown and a bar of 7. A ship already damaged keeps its running
            // countdown.
            if (shotInfo != null && !shotInfo.IsDefeated && _shipProgress.Numeric.Value == _shipProgress.Numeric.Max)
            {
                ShowTimer(DateTime.UtcNow + shotInfo.TimeToRepair);
            }
            // Listeners are told before the bar drops, so they still see the pre-shot value.
            ShotCompleted?.Invoke(this);
            _shipProgress.Numeric.Value -= _damageValue;
        }

        void ShipSinkedWithReward()
        {            
            OnShipSinked?.Invoke(_shotInfo);
        }

        void SinkShip()
        {            
            OnShipSinked?.Invoke(new BombStrikeShotInfo() { TargetId = _shipInfo.Id });
        }

        void InitilalizeHealth()
        {
            _shipProgress.Numeric.Max = _shipInfo.TotalHealth;
            _shipProgress.Numeric.Min = 0;
            _shipProgress.Numeric.Value = _shipInfo.Health;

            // A ship that loads damaged starts its countdown from TimeLeft straight away.
            if (_shipInfo.Health != _shipInfo.TotalHealth)
            {
                ShowTimer(DateTime.UtcNow + _shipInfo.TimeLeft);
            }
        }

        void ShowTimer(DateTime dateTime)
        {
            ShipTimer_Show();
            StartTimer(dateTime);
        }

        #region Timer

        void StartTimer(DateTime remainingTime)
        {
            // While frozen nothing starts; FreezeEnd comes back here later.
            if (_shipFreezed)
                return;

            // The first callback formats each remaining time into the text; RefreshShip is passed
            // as the last callback.
            _countdownWrapper.Initialize(t => SetTimeText(ChallengesHelper.GetTimeTexts(t, false)), remainingTime, RefreshShip);
        }

        void RefreshShip()
        {
            // Either resets the text to the full repair time or hides the timer, then restores
            // full health on the bar.
            if(_showTimerAllTime)
            {
                SetTimeText(ChallengesHelper.GetTimeTexts(_shipInfo.TimeToRepair, false));
            }
            else
            {
                ShipTimer_Hide();
            }
            _shipProgress.Numeric.Max = _shipInfo.TotalHealth;
            _shipProgress.Numeric.Min = 0;
            _shipProgress.Numeric.Value = _shipInfo.TotalHealth;
        }

        void SetTimeText(System.Collections.Generic.IList<string> timeTexts)
        {
            // Needs at least four entries: index 1 is shown with h, 2 with m and 3 with s. With
            // "00", "05", "30" at 1 to 3 the text reads 05m 30s; with "02", "15", "00" it reads
            // 02h 15m.
            if (timeTexts[1] == "00")
            {
                _minutesTxt.TextLineRenderer.Text = timeTexts[2] + "m";
                _secondsTxt.TextLineRenderer.Text = timeTexts[3] + "s";
            }
            else
            {
                _minutesTxt.TextLineRenderer.Text = timeTexts[1] + "h";
                _secondsTxt.TextLineRenderer.Text = timeTexts[2] + "m";
            }
        }
        #endregion

        void DisposeActionActivator()
        {
            if (_actionActivator == null)
                return;

            _actionActivator.Stop();
            _actionActivator = null;
        }

        protected override void Dispose(bool disposing)
        {
            // Stops any shot animation and disposes the countdown when there is one; it is null
            // while frozen.
            if (disposing)
            {
                DisposeActionActivator();

                _countdownWrapper?.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Autogenerated

        protected ControlNode _walkthroughMode;
        protected ControlNode _ship;
        protected ControlNode _bomb;
        protected ControlNode _waterRings;
        protected ControlNode _shipDirection;
        protected ControlNode _highlighting;
        protected ControlNode _shipTimer;
        protected ButtonNode _shipBtn;
        protected ControlNode _crashShip;
        protected ControlNode _coinsSqueeze;
        protected ControlNode _flyItemStartHolder;
        protected ProgressBarNode _shipProgress; 
        protected BitmapTextNode _secondsTxt; 
        protected BitmapTextNode _minutesTxt;
        protected ContainerNode _ice; 

        public void WalkthroughMode_Off()
        {
            _walkthroughMode.StateMachine.SendEvent("off");
        }

        public void WalkthroughMode_On()
        {
            _walkthroughMode.StateMachine.SendEvent("on");
        }

        public void Ship_Idle()
        {
            _ship.StateMachine.SendEvent("idle");
        }

        public void Ship_Hit()
        {
            _ship.StateMachine.SendEvent("hit");
        }

        public void Ship_HitOut()
        {
            _ship.StateMachine.SendEvent("hit_out");
        }

        public void Ship_Death()
        {
            _ship.StateMachine.SendEvent("death");
        }

        public void Ship_DeathWithBenefit()
        {
            _ship.StateMachine.SendEvent("death_with_benefit");
        }

        public void Ship_Empty()
        {
            _ship.StateMachine.SendEvent("empty");
        }

        public void Ship_Dim()
        {
            _ship.StateMachine.SendEvent("dim");
        }

        public void WaterRings_Hide()
        {
            _waterRings.StateMachine.SendEvent("hide");
        }

        public void WaterRings_Show()
        {
            _waterRings.StateMachine.SendEvent("show");
        }

        public void ShipDirection_Direction0()
        {
            _shipDirection.StateMachine.SendEvent("direction0");
        }

        public void ShipDirection_Direction1()
        {
            _shipDirection.StateMachine.SendEvent("direction1");
        }

        public void ShipDirection_Direction2()
        {
            _shipDirection.StateMachine.SendEvent("direction2");
        }

        public void Highlighting_Hide()
        {
            _highlighting.StateMachine.SendEvent("hide");
        }

        public void Highlighting_Show()
        {
            _highlighting.StateMachine.SendEvent("show");
        }

        public void ShipTimer_Hide()
        {
            _shipTimer.StateMachine.SendEvent("hide");
        }

        public void ShipTimer_Show()
        {
            _shipTimer.StateMachine.SendEvent("show");
        }

        public void ShipTimer_Freezed()
        {
            _shipTimer.StateMachine.SendEvent("freezed");
        }

        public void ShipBtn_Up()
        {
            _shipBtn.StateMachine.SendEvent("up");
        }

        public void CrashShip_Hide()
        {
            _crashShip.StateMachine.SendEvent("hide");
        }

        public void CrashShip_Show()
        {
            _crashShip.StateMachine.SendEvent("show");
        }

        public void CoinsSqueeze_Default()
        {
            _coinsSqueeze.StateMachine.SendEvent("default");
        }

        public void CoinsSqueeze_Squeeze()
        {
            _coinsSqueeze.StateMachine.SendEvent("squeeze");
        }

        public void Bomb_Default()
        {
            _bomb.StateMachine.SendEvent("default");
        }

        public void Bomb_Throw()
        {
            _bomb.StateMachine.SendEvent("throw");
        }

        protected override void InitializeComponents()
        {
            // Ordered so _ship and _shipTimer are found before the nodes nested under them.
            _walkthroughMode = _sceneObject.FindById<ControlNode>("walkthroughMode");
            _ship = _sceneObject.FindById<ControlNode>("ship");
            _bomb = _sceneObject.FindById<ControlNode>("bomb");
            _waterRings = _ship.FindById<ControlNode>("waterRings");
            _shipDirection = _ship.FindById<ControlNode>("shipDirection");
            _highlighting = _ship.FindById<ControlNode>("highlighting");
            _shipTimer = _ship.FindById<ControlNode>("shipTimer");
            _shipBtn = _ship.FindById<ButtonNode>("shipBtn");
            _crashShip = _ship.FindById<ControlNode>("crashShip");
            _coinsSqueeze = _ship.FindById<ControlNode>("coinsSqueeze");
            _flyItemStartHolder = _ship.FindById<ControlNode>("flyItemStartHolder");
            _shipProgress = _shipTimer.FindById<ProgressBarNode>("shipProgress");
            _secondsTxt = _shipTimer.FindById<BitmapTextNode>("secondsTxt");
            _minutesTxt = _shipTimer.FindById<BitmapTextNode>("minutesTxt");
            _ice = _shipTimer.FindById<ContainerNode>("ice");

            base.InitializeComponents();
        }

        #endregion
    }
}
