using Slots.Common;
using Slots.Common.DeviceInfo;
using ZALVETIA.Common.Factory;
using ZALVETIA.Common.Stages;

namespace ZALVETIA.Common.Managers
{
    /// <summary>
    /// The time that must pass between two screens that pushes open.
    /// </summary>
    public class PushCoolDown
    {
    }

    /// <summary>
    /// Opens the screens that the pushes the player opened ask for, over the stage in front.
    /// </summary>
    public class PushController
    {
        private readonly UserSettings _userSettings;
        private readonly IStageManager _stageManager;
        private readonly ScreenFactory _screenFactory;
        private readonly IEventAggregator _eventAggregator;
        private readonly PushCoolDown _pushCoolDown;

        public PushController(UserSettings userSettings, IStageManager stageManager, ScreenFactory screenFactory,
            IEventAggregator eventAggregator, PushCoolDown pushCoolDown)
        {
            _userSettings = userSettings;
            _stageManager = stageManager;
            _screenFactory = screenFactory;
            _eventAggregator = eventAggregator;
            _pushCoolDown = pushCoolDown;
        }
    }
}
