using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    /// <summary>
    /// A point of the dance board: its pivot (where a character stands), its tile and the tile's upgraded form (the
    /// tile's name with the name convention's upgrade suffix), shown in its place while the point is upgraded. The tile
    /// in view plays the highlight and the win.
    /// </summary>
    public class DanceBoardPointController : IDanceBoardPointController
    {
        // The tile's states (invented: no file names them).
        private const string HighlightOnEvent = "highlight_on";
        private const string HighlightOffEvent = "highlight_off";
        private const string WinEvent = "win";

        private readonly ControlNode _tile;
        private readonly ControlNode _upgradedTile;
        private bool _isUpgraded;

        public DanceBoardPointController(int index, AbstractNode pivot, ControlNode tile, ControlNode upgradedTile, DanceBoardFeatureType featureType)
        {
            Index = index;
            Pivot = pivot;
            FeatureType = featureType;
            _tile = tile;
            _upgradedTile = upgradedTile;
            IsUpgraded = false;
        }

        public int Index { get; }

        public bool IsEnabled { get; set; } = true;

        public bool IsUpgraded
        {
            get { return _isUpgraded; }
            set
            {
                _isUpgraded = value;
                if (_upgradedTile == null)
                {
                    return;
                }

                _upgradedTile.Visible = value;
                _tile.Visible = !value;
            }
        }

        public AbstractNode Pivot { get; }

        public DanceBoardFeatureType FeatureType { get; }

        private ControlNode TileInView => _isUpgraded && _upgradedTile != null ? _upgradedTile : _tile;

        public AbstractIntervalAction GetHighlightAction(bool value)
        {
            return TileInView.PostStateMachineEventAndWait(value ? HighlightOnEvent : HighlightOffEvent);
        }

        public AbstractIntervalAction GetWinAction()
        {
            return TileInView.PostStateMachineEventAndWait(WinEvent);
        }
    }
}
