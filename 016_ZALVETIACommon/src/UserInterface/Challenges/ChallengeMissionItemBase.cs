/*
 * Shows one challenge mission tile. PostInitialize must run before InitializeData, because
 * InitializeData uses the image manager and load helper stored there. InitializeData writes the
 * name and prize, hooks the info button and loads the mission icon. An unfinished mission then
 * gets animated progress and, when linked to a machine, an open-machine button; a finished one
 * gets its shortened target value and the completed state. Clicking info sends a tooltip event
 * carrying a copied icon, the filled-in description and a position based on the tile's column from
 * SetPosition.
 */
using System;
using System.Threading;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Event;
using ZALVETIA.Common.Model.Utils;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.API.Model.Challenges;
using Slots.Common.CoinsFormating;
using Slots.Common.Events;
using Slots.Common.Images;
using Slots.Common.Screen;
using Slots.Common.Utils;
using Evtero.Utils;

namespace ZALVETIA.Common.UserInterface.Challenges
{
	public abstract class ChallengeMissionItemBase : UiControl, IChallengeMissionItem
	{
		/// <summary>
		/// Token in a mission description that is replaced by the machine name.
		/// </summary>
		private const string DescriptionMachineName = "{name}";
		
		protected Slots.Common.IEventAggregator EventAggregator { get; set; }
		
		protected IChallengesImageManager ChallengesImageManager { get; set; }

		protected IChallengesCoinsFormatStrategyFactory CoinsFormatStrategyFactory { get; set; }

		protected ChallengeType Type { get; private set; }

		private LoadImageHelper LoadImageHelper { get; set; }
		
		private CancellationTokenSource _tokenSourceLoadImage = new CancellationTokenSource();
		/// <summary>
		/// Tiles in column 2 or later place their tooltip further right; see
		/// GetMoreInfoTooltipPosition.
		/// </summary>
		private const int MiddleIndex = 2;
		private readonly ZALVETIA.Common.Model.Utils.Animator _progressAnimator;
		/// <summary>
		/// Light animation states, one of which StartAnimation picks at random.
		/// </summary>
		private readonly string[] _lightStateNames = {
			"horizontal_up_right",
			"vertical_left_down",
			"horizontal_down_right",
			"horizontal_up_left",
			"horizontal_down_left",
			"vertical_left_up",
			"vertical_right_down",
			"vertical_right_up"
		};
		/// <summary>
		/// Column of this tile within its row, set by the group and used only for tooltip
		/// placement.
		/// </summary>
		public int _positionX;
		private ChallengeMission _missionInfo;

		protected ChallengeMissionItemBase(AbstractNode rootNode, Slots.Common.IEventAggregator eventAggregator) : base(rootNode)
		{
			EventAggregator = eventAggregator;
			_progressAnimator = new Model.Utils.Animator();
		}
		
		public abstract BitmapTextNode Reward { get; }
		
		public abstract MultilineBitmapTextNode Description { get; }
		
		public abstract ButtonNode InfoButton { get; }

		public abstract AbstractNode Mission { get; }

		public abstract ContainerNode EventScorePlaceholder { get; }
		
		public abstract ContainerNode PlaceholderIcon { get; }

		public abstract ProgressBarNode ProgressBar { get; }

		public abstract BitmapTextNode ProgressNumber { get; }

		protected abstract Size SceneSize { get; }

		public void PostInitialize(IChallengesImageManager challengesImageManager, 
			IChallengesCoinsFormatStrategyFactory coinsFormatStrategyFactory)
		{
			ChallengesImageManager = challengesImageManager;
			CoinsFormatStrategyFactory = coinsFormatStrategyFactory;
			// Unlike the popup, this dereferences the image manager directly, so it must not be
			// null here.
			LoadImageHelper = ChallengesImageManager.GetLoadImageHelper();
			LoadImageHelper.Tag = nameof(ChallengeMissionItemBase);
		}

		public void InitializeData(ChallengeMission missionInfo, ChallengeType type, bool challengeIsComplete = false)
		{
			Type = type;
			_missionInfo = missionInfo;

			SetDescription(_missionInfo.Name);
			SetPrize(_missionInfo.LegacyPoint, _missionInfo.Coins);
			// Dispose removes this handler again.
			InfoButton.Clicked += OnInfoBtnClicked;

			// Cancels an icon load from a previous InitializeData before starting a new one.
			_tokenSourceLoadImage.Cancel();
			_tokenSourceLoadImage = new CancellationTokenSource();
			if (!string.IsNullOrEmpty(_missionInfo.ImageUrl))
			{
				LoadImageHelper.LoadImageAsync(PlaceholderIcon, ChallengesImageManager.GetFullImagePath(_missionInfo.ImageUrl), false, _tokenSourceLoadImage.Token);
			}

			if (!_missionInfo.IsCompleted)
			{
				SetProgress(_missionInfo.Progress, _missionInfo.Value);
				SetMissionTypeState();
				// The open-machine button appears only while the whole challenge is still running
				// and the mission names a machine (GameSubTypeId not zero).
				if (!challengeIsComplete && _missionInfo.GameSubTypeId != default(int))
				{
					ShowButtonOpenMachine();
				}
			}
			else
			{
				// Formats the target value with the number formats ChallengesHelper chooses for
				// that value, rounding away from zero.
				var value = _missionInfo.Value.ToShortenedString(4, ChallengesHelper.GetNumberFormat(_missionInfo.Value), ChallengesHelper.GetNumberStringFormat(_missionInfo.Value), 
					Slots.Common.Utils.TypeExtensions.RoundingMode.AwayFromZero);
				SetCompletedProgressText(value);
				MissionCompleteState();
			}
		}

		public void StartAnimation()
		{
			// Random.Next excludes its upper bound, so the index always falls within the eight
			// state names.
			var index = Game.Random.Next(0, _lightStateNames.Length);
			StartAnimation(_lightStateNames[index]);
		}

		public void SetPosition(int positionX)
		{
			_positionX = positionX;
		}

		protected abstract void StartAnimation(string stateName);

		protected abstract void SetPrize(double lp, double coins);

		protected virtual void SetMissionTypeState()
		{
		}

		protected abstract void MissionCompleteState();

		protected override void OnInitialize()
		{
			// Limits the reward text to the scene size.
			Reward.BoundingRect = new Evtero.Rectangle(SceneSize);
		}

		protected void TryOpenMachine()
		{
			// Completed missions and missions without a machine never send the open event.
			if (_missionInfo.IsCompleted || _missionInfo.GameSubTypeId == default(int))
			{
				return;
			}
			
			EventAggregator.SendMessage(new OpenMachineEvent(_missionInfo.GameSubTypeId, true));
		}

		private void OnInfoBtnClicked()
		{
			SpriteNode iconReference = null;
			// Copies the loaded icon sprite for the tooltip, only when PlaceholderIcon has at
			// least one child.
			if (PlaceholderIcon.Children.Count > 0 && PlaceholderIcon.Children[0] is SpriteNode iconNode)
			{
				// Builds a separate node with the same sprite name, so the tooltip gets its own
				// node while the original stays under PlaceholderIcon.
				iconReference = new SpriteNode(iconNode.Game, iconNode.ContentManager) {SpriteName = iconNode.SpriteName};
			}

			// Completion for the tooltip comes from comparing progress with the target, not from
			// IsCompleted.
			var isCompleted = _missionInfo.Progress >= _missionInfo.Value;
			EventAggregator.SendMessage(new ChallengeMoreInfoTooltipShowEvent(_missionInfo.Name.ToUpper(), GetMissionDescription(), iconReference, 
				GetMoreInfoTooltipPosition(), isCompleted));
		}

		private string GetMissionDescription()
		{
			var description = _missionInfo.Description;
			if (description.Contains(DescriptionMachineName) 
				&& _missionInfo.GameSubTypeId != default(int) 
				&& !string.IsNullOrEmpty(_missionInfo.GameSubTypeName))
			{
				// The machine name is substituted only when it is present and the mission has a
				// machine id.
				description = description.Replace(DescriptionMachineName, _missionInfo.GameSubTypeName);	
			}
			else
			{
				// Otherwise the token is wrapped in another pair of braces, "{{name}}", which
				// string.Format below reads as an escaped literal and prints as "{name}" instead
				// of throwing a FormatException.
				description = description.Replace(DescriptionMachineName, "{" + DescriptionMachineName + "}");
			}
			
			// The {0} slot of the description receives the target value as a comma-separated
			// string.
			description = string.Format(description, _missionInfo.Value.ToCommaSeparatedString());
			return description;
		}

		private Vector2D GetMoreInfoTooltipPosition()
		{
			// Example: with a tile width of 200, columns 0 and 1 give x = 200, and columns 2 and 3
			// give x = 200 + 400 = 600.
			var x = Mission.BoundingRect.Size().Width;
			if (_positionX >= MiddleIndex)
			{
				x += Mission.BoundingRect.Size().Width * 2;
			}

			return new Vector2D(x, Mission.BoundingRect.Size().Height);
		}

		private void SetDescription(string description)
		{
			Description.TextRenderer.Text = description.ToUpper();
		}

		private void SetProgress(double progress, double maxValue)
		{
			ProgressNumber.TextRenderer.Text = ChallengesHelper.GetProgressText(progress, maxValue);
			
			// With zero progress the bar range is not set and nothing is animated.
			if (!progress.IsDoubleEquals(default(double)))
			{
				ProgressBar.Numeric.Min = 0.0f;
				ProgressBar.Numeric.Max = (float) maxValue;
				
				// Animates the bar from its minimum of 0 to the current progress over a duration
				// of 2000.
				_progressAnimator.LinearInterpolation(2000, ProgressBar.Numeric.Min, (float) progress, 
					delegate(float f)
					{
						ProgressBar.Numeric.Value = f;
					}, null);
			}
		}

		protected virtual void ShowButtonOpenMachine()
		{
		}

		protected virtual void SetCompletedProgressText(string value)
		{
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The icon load is cancelled before its children are removed and its helper
				// disposed.
				_tokenSourceLoadImage.Cancel();
				InfoButton.Clicked -= OnInfoBtnClicked;
				PlaceholderIcon.RemoveAllChildren();
				LoadImageHelper.Dispose();
				_progressAnimator.Dispose();
			}
			
			base.Dispose(disposing);
		}
	}
}
