using Evtero.Fsm;

namespace ZALVETIA.Common.UserInterface.Widgets.SwipeTable
{
    /// <summary>
    /// A state machine that follows the table's page: the page's index fills the event name's
    /// format ("page{0}" sends "page2" on the third page).
    /// </summary>
    public class PageNavigationBehavior : IScrollControlsBehavior
    {
        private readonly BaseState _stateMachine;
        private readonly string _eventFormat;

        public PageNavigationBehavior(BaseState stateMachine, string eventFormat)
        {
            _stateMachine = stateMachine;
            _eventFormat = eventFormat;
        }

        public void Attach(SwipeTable table)
        {
            table.CurrentIndexChanged += ShowPage;
            ShowPage(table.CurrentIndex);
        }

        private void ShowPage(int index)
        {
            _stateMachine.SendEvent(string.Format(System.Globalization.CultureInfo.InvariantCulture, _eventFormat, index));
        }
    }
}
