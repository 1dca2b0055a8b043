/*
 * Places mission tiles in rows of at most four, stacked in a vertical layout inside the holder,
 * and drives a looping animation that lights random tiles. InitializeMissions stores the items,
 * builds the layout and creates the looping action. RunMissionAnimation starts or stops that
 * action and switches the tooltip on or off. For this reason InitializeMissions and
 * SetMoreInfoTooltip both have to run before RunMissionAnimation is called with a non-null holder.
 * With a null holder, InitializeMissions and RunMissionAnimation do nothing.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Common.Model.Challenges;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Ext.Layouts.V3;
using Evtero.Scene.V3;
using Slots.Common;
using IEventAggregator = Slots.Common.IEventAggregator;

namespace ZALVETIA.Common.UserInterface.Challenges
{
	public class ChallengesMissionsGroup : IChallengesMissionsGroup
	{
		/// <summary>
		/// Row width, and also the item count from which the shorter animation delays apply.
		/// </summary>
		private const int MaxMissionsInRow = 4;
		
		protected readonly Game _game;
		
		private readonly IHierarchicContentManager _contentManagerl;
		
		private readonly Slots.Common.IEventAggregator _eventAggregator;

		private readonly IChallengesImageManager _challengesImageManager;
		
		private ContainerNode _missionsHolder;
		private ActionActivator _actionActivator;

		private MoreInfoTooltipBase _moreInfoTooltip;

		protected Slots.Common.IEventAggregator EventAggregator { get; }

		protected IChallengesImageManager ChallengesImageManager { get; }

		/// <summary>
		/// Items from each InitializeMissions call are appended, so later calls lay out the earlier
		/// items again.
		/// </summary>
		private readonly List<IChallengeMissionItem> _missionItemModels = new List<IChallengeMissionItem>();

		public ChallengesMissionsGroup(Slots.Common.IEventAggregator eventAggregator, IChallengesImageManager challengesImageManager, ContainerNode holder, 
			Game game)
		{
			EventAggregator = eventAggregator;
			ChallengesImageManager = challengesImageManager;
			_missionsHolder = holder;
			_game = game;
		}

		public void InitializeMissions(List<IChallengeMissionItem> missions)
		{
			// With no holder, the items are not even stored.
			if (_missionsHolder == null)
			{
				return;
			}

			foreach (var mission in missions)
			{
				_missionItemModels.Add(mission);
			}
			
			AddCreatedMissionToHolder();
			InitializeAnimation();
		}

		public void SetMoreInfoTooltip(MoreInfoTooltipBase tooltip)
		{
			_moreInfoTooltip = tooltip;
			_missionsHolder.AddChild(tooltip);
		}

		private void AddCreatedMissionToHolder()
		{
			var missionLayout = new LinearLayout(_game, LinearLayout.Direction.Vertical);
			var missionRow = new LinearLayout(_game);
			var index = 0;
			
			foreach (var model in _missionItemModels)
			{
				if (index < MaxMissionsInRow)
				{
					model.SetPosition(index);
				}
				else
				{
					// A full row is closed and a new one started. Example: six items get positions
					// 0, 1, 2, 3 in row one and 0, 1 in row two.
					index = 0;
					model.SetPosition(index);
					missionRow.Layout();
					missionLayout.Add(missionRow);
					missionRow = new LinearLayout(_game);
				}
				index++;
				missionRow.Add(model.Mission);
			}
			
			missionRow.Layout();
			missionLayout.Add(missionRow);
			
			missionLayout.Layout();
			_missionsHolder.AddChild(missionLayout);
		}

		private void InitializeAnimation()
		{
			_actionActivator = new ActionActivator(_game.FramePulse)
			{
				Action = new RepeatInterval(GetAnimation())
			};
		}

		private AbstractIntervalAction GetAnimation()
		{
			// Two independent delay-then-light sequences run side by side, so each cycle can light
			// two tiles.
			return new ParallelInterval(GetMissionAnimation(), GetMissionAnimation());
		}

		private AbstractIntervalAction GetMissionAnimation()
		{
			return new SequenceInterval(
				GetRandomDelay(),
				new FuncIntervalAction(delegate
					{
						// Needs at least one item, because Next(0, 0) returns 0 and indexing an
						// empty list throws.
						var index = _game.Random.Next(0, _missionItemModels.Count);
						_missionItemModels[index].StartAnimation();
					}
				));
		}

		private AbstractIntervalAction GetRandomDelay()
		{
			// With four or more items the delay is 200–999; with fewer it is 800–1199, since Next
			// excludes its upper bound.
			if (_missionItemModels.Count >= MaxMissionsInRow)
			{
				return new EmptyIntervalAction(_game.Random.Next(200, 1000));
			}

			return new EmptyIntervalAction(_game.Random.Next(800, 1200));
		}

		public void RunMissionAnimation(bool isActive)
		{
			if (_missionsHolder == null)
			{
				return;
			}

			_moreInfoTooltip.IsActive = isActive;
			if (isActive)
			{
				// The Started check keeps an already running animation from being started again.
				if (!_actionActivator.Started) _actionActivator.Start();
				return;
			}
			
			// Reached only when the group becomes inactive, which stops the animation.
			_actionActivator.Stop();
		}

		public virtual void Dispose()
		{
			// Removing the holder's children also removes the tooltip that SetMoreInfoTooltip
			// added there.
			_actionActivator?.Stop();
			foreach (var model in _missionItemModels)
			{
				model.Dispose();
			}
			_missionsHolder?.RemoveAllChildren();
		}
	}
}
