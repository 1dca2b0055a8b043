/*
 * Animates a segmented progress bar made of three groups of nodes found by name pattern.
 * UpdateProgressAsync stores the progress count and builds one state-machine action per node,
 * running all of them in parallel through the frame pulse, and the same count applies to every
 * group. The container itself receives show, dimmed, hide and sized show events, and
 * ResetProgressSize sends every node back to default.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using Slots.Common.Helpers;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Features.WildProgressByBet
{
    public class Slot376SpinProgressUiControl: ISlot376SpinProgressUiControl
    {
      private int _progress;
      private const int Capacity = 3;
      private readonly ControlNode _container;
      private readonly IFramePulse _framePulse;
      private readonly Dictionary<int, IList<ControlNode>> _items = new(Capacity);

      public Slot376SpinProgressUiControl(ControlNode container, IFramePulse framePulse)
      {
          _container = container;
          _framePulse = framePulse;
          for (var index = 0; index < Capacity; ++index)
          {
              // The group index is built into the pattern, giving "item_1_{0}" for group 1.
              _items[index] = container.FindAllByPattern("item_"+index+"_{0}").Cast<ControlNode>().ToList();
          }
      }

      public Task UpdateProgressAsync(int progress, bool isBetChanged, CancellationToken cancellationToken)
      {
          var abstractIntervalActions = new List<AbstractIntervalAction>();
          _progress = progress;

          foreach (var nodesList in _items.Values)
          {
              UpdateProgressInternal(nodesList, isBetChanged, abstractIntervalActions);
          }

          return _framePulse.StartActionAsync(new ParallelInterval(abstractIntervalActions), cancellationToken);
      }

      public void SetEnabled(bool isEnabled) => _container.PostStateMachineEvent(isEnabled ? "show" : "dimmed");

      public Task ChangeProgressBarSize(int size, CancellationToken token)
      {
          // The event name carries the size, so size 2 posts "show_2", and the task completes when
          // that state event finishes.
          return _framePulse.StartActionAsync(_container.PostStateMachineEventAndWait("show_"+size, 0), token)
                   .WithCancellation(token);
      }

      public void ResetProgressSize()
      {
          foreach (var node in _items.Values.SelectMany(nodesList => nodesList))
          {
              node.PostStateMachineEvent("default");
          }
      }

      private void UpdateProgressInternal(IList<ControlNode> nodesList, bool isBetChanged,
          List<AbstractIntervalAction> abstractIntervalActions)
      {
          for (var index = 0; index < nodesList.Count; ++index)
          {
              // Nodes below the progress count are filled, using static after a bet change and win
              // otherwise, and the rest go to default. For example, with progress 2 and four
              // nodes, nodes 0 and 1 fill and nodes 2 and 3 go to default.
              var action = nodesList[index].PostStateMachineEventAndWait(index< _progress ?
                  isBetChanged ? "static" : "win" : "default");
              abstractIntervalActions.Add(action);
          }
      }
      
      public void HideProgressBar()
      {
	  _container.PostStateMachineEvent("hide");	   
      }
    }
}
