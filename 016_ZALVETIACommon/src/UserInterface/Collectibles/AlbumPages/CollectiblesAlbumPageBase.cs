using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Screen;
using ZALVETIA.Common.Model.Collectibles.Models;

namespace ZALVETIA.Common.UserInterface.Collectibles.AlbumPages
{
	/// <summary>
	/// One page of the collectibles album: its groups (sets) each with a button, a collected-count
	/// label, a completed indicator and a counter of new cards. The pages fill the lists below in
	/// group order before this base initializes; index i of every list belongs to the same group.
	/// </summary>
	public abstract class CollectiblesAlbumPageBase : UiControl
	{
		/// <summary>
		/// Event names of the group nodes' state machines, the same on every page.
		/// </summary>
		public static class GroupStates
		{
			public const string NotCompleted = "notCompleted";
			public const string Completed = "completed";
			public const string HideCounter = "hideCounter";
			public const string ShowCounter = "showCounter";
			public const string ShowCounterWithCompletion = "showCounterWithCompletion";
		}

		protected readonly List<MultilineBitmapTextNode> GroupCollectedStateLabels = new List<MultilineBitmapTextNode>();
		protected readonly List<ButtonNode> GroupButtons = new List<ButtonNode>();
		protected readonly List<AbstractNode> CompleteGroupIndicatorList = new List<AbstractNode>();
		protected readonly List<AbstractNode> GroupNewIndicatorList = new List<AbstractNode>();
		protected readonly List<BitmapTextNode> GroupNewIndicatorLabelList = new List<BitmapTextNode>();

		private IList<CollectedGroupInfo> _groups = new List<CollectedGroupInfo>();

		/// <summary>
		/// Raised with the set id of the group whose button was clicked.
		/// </summary>
		public event Action<int> GroupClicked;

		/// <summary>
		/// The page's nodes are looked up as it is built: the pages fill the group lists from them
		/// before this base initializes.
		/// </summary>
		protected CollectiblesAlbumPageBase(AbstractNode node) : base(node)
		{
			InitializeComponentsOnce();
		}

		/// <summary>
		/// The page of the album's extension (the sets added after the first album).
		/// </summary>
		protected virtual bool IsExtensionPage => false;

		public abstract Task ItemsShow(bool isEntrancePage = false);

		public abstract Task ItemsHideAsync();

		protected override void OnInitialize()
		{
			base.OnInitialize();
			for (int i = 0; i < GroupButtons.Count; i++)
			{
				int index = i;
				GroupButtons[i].Clicked += () =>
				{
					if (index < _groups.Count)
					{
						GroupClicked?.Invoke(_groups[index].SetId);
					}
				};
			}
		}

		/// <summary>
		/// Shows the page's groups, in the page's group order: each label shows the group's
		/// collected cards of its total, a collected group shows its completed indicator, and the
		/// counter shows the group's new cards (with the completion when the group is collected).
		/// </summary>
		public void SetGroupsInfo(IList<CollectedGroupInfo> groups, IList<CollectedCardInfo> collectedCards)
		{
			_groups = groups;
			for (int i = 0; i < groups.Count && i < GroupButtons.Count; i++)
			{
				CollectedGroupInfo group = groups[i];
				List<CollectedCardInfo> cards = collectedCards.Where(c => c.SetId == group.SetId).ToList();
				int collectedCount = cards.Select(c => c.CardId).Distinct().Count();
				int newCount = cards.Count(c => c.IsNew);

				GroupCollectedStateLabels[i].TextRenderer.Text = $"{collectedCount}/{group.TotalCardCount}";
				CompleteGroupIndicatorList[i].PostStateMachineEvent(group.IsGroupCollected ? GroupStates.Completed : GroupStates.NotCompleted);
				GroupNewIndicatorLabelList[i].TextRenderer.Text = newCount.ToString();
				GroupNewIndicatorList[i].PostStateMachineEvent(newCount == 0
					? GroupStates.HideCounter
					: group.IsGroupCollected ? GroupStates.ShowCounterWithCompletion : GroupStates.ShowCounter);
			}
		}
	}
}
