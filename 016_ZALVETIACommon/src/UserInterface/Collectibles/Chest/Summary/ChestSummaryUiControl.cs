/*
 * Summary page that fills up to six fixed slots with collected cards. InitializeComponents finds
 * the layout node and, under each of the six slot nodes, its holder, rating, badge, name and coins
 * nodes. OnInitialize then stores one factory per slot that wraps those nodes in a SummaryItem.
 * SetSummaryState picks a layout by card count, builds items for the first slots, fills each from
 * its card and starts image loads for non-coin cards, returning one task for all loads. The
 * generated section sends named events to the nodes' state machines.
 */
using System.Threading.Tasks;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Images;
using Slots.Common.Models;
using Slots.Common.Scene;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.Model.Collectibles.Models;
using System.Collections.Generic;
using System;

namespace ZALVETIA.Common.UserInterface.Collectibles.Chest.Summary
{
	/// <summary>
	/// Ties the control to its scene resource; every id looked up in InitializeComponents must
	/// exist in that object.
	/// </summary>
	[SceneResource("Collectibles/ChestPopup/summaryPage.object")]
	public class ChestSummaryUiControl : ScrollItemUiControl, IDataView<object>
	{
		/// <summary>
		/// Entry i builds the item for slot i; with six entries, GetSummaryItems can serve at most
		/// six cards, and a seventh index would throw ArgumentOutOfRangeException.
		/// </summary>
		private List<Func<SummaryItem>> _getSummaryItemsFuncs;

		/// <summary>
		/// Root of the summary layout: its state machine receives the layout event, and every slot
		/// node is looked up beneath it.
		/// </summary>
		protected ControlNode _summaryPages;
		/// <summary>
		/// Slot nodes; the digit in each field name is the slot index, and the fields sharing a
		/// digit make up one SummaryItem.
		/// </summary>
		protected ControlNode _item0;
		protected ControlNode _item1;
		protected ControlNode _item2;
		protected ControlNode _item3;
		protected ControlNode _item4;
		protected ControlNode _item5;
		/// <summary>
		/// Containers that receive each card's image through LoadImageAsync.
		/// </summary>
		protected ContainerNode _item0itemHolder;
		protected ContainerNode _item1itemHolder;
		protected ContainerNode _item2itemHolder;
		protected ContainerNode _item3itemHolder;
		protected ContainerNode _item4itemHolder;
		protected ContainerNode _item5itemHolder;
		protected ControlNode _item0ratingStatesSummary;
		protected ControlNode _item1ratingStatesSummary;
		protected ControlNode _item2ratingStatesSummary;
		protected ControlNode _item3ratingStatesSummary;
		protected ControlNode _item4ratingStatesSummary;
		protected ControlNode _item5ratingStatesSummary;
		protected ControlNode _item0newBadge;
		protected ControlNode _item1newBadge;
		protected ControlNode _item2newBadge;
		protected ControlNode _item3newBadge;
		protected ControlNode _item4newBadge;
		protected ControlNode _item5newBadge;
		/// <summary>
		/// Text nodes handed to each SummaryItem along with the slot's other nodes.
		/// </summary>
		protected MultilineBitmapTextNode _item0itemName;
		protected MultilineBitmapTextNode _item1itemName;
		protected MultilineBitmapTextNode _item2itemName;
		protected MultilineBitmapTextNode _item3itemName;
		protected MultilineBitmapTextNode _item4itemName;
		protected MultilineBitmapTextNode _item5itemName;
		protected MultilineBitmapTextNode _item0coinsText;
		protected MultilineBitmapTextNode _item1coinsText;
		protected MultilineBitmapTextNode _item2coinsText;
		protected MultilineBitmapTextNode _item3coinsText;
		protected MultilineBitmapTextNode _item4coinsText;
		protected MultilineBitmapTextNode _item5coinsText;

		/// <summary>
		/// Items for the cards now shown, in card order; SetSummaryState replaces it each time, and
		/// Dispose empties it.
		/// </summary>
		private List<SummaryItem> _summaryItemsList = new List<SummaryItem>();

		public ChestSummaryUiControl(ContainerNode node) : base(node)
		{
		}

		/// <summary>
		/// The binding's model is ignored; content arrives only through SetSummaryState.
		/// </summary>
		public void SetData(object model)
		{
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();

			// The lambdas read the fields when invoked, not when created, so they pick up whatever
			// InitializeComponents stored, and each call yields a new SummaryItem over the same
			// nodes.
			_getSummaryItemsFuncs = new List<Func<SummaryItem>>
			{
				() => new SummaryItem(_item0, _item0newBadge, _item0ratingStatesSummary, _item0itemHolder, _item0itemName, _item0coinsText),
				() => new SummaryItem(_item1, _item1newBadge, _item1ratingStatesSummary, _item1itemHolder, _item1itemName, _item1coinsText),
				() => new SummaryItem(_item2, _item2newBadge, _item2ratingStatesSummary, _item2itemHolder, _item2itemName, _item2coinsText),
				() => new SummaryItem(_item3, _item3newBadge, _item3ratingStatesSummary, _item3itemHolder, _item3itemName, _item3coinsText),
				() => new SummaryItem(_item4, _item4newBadge, _item4ratingStatesSummary, _item4itemHolder, _item4itemName, _item4coinsText),
				() => new SummaryItem(_item5, _item5newBadge, _item5ratingStatesSummary, _item5itemHolder, _item5itemName, _item5coinsText)
			};
		}

		/// <summary>
		/// Expects between zero and six cards. Example: three cards, one of them coins, send the
		/// threeItems layout event, build items for slots 0 to 2, fill all three and start two
		/// image loads. Zero cards send the six-item layout event, build nothing and return a task
		/// that is already complete.
		/// </summary>
		public Task SetSummaryState(IList<CollectedCardInfo> collectedCards, LoadImageHelper loadImageHelper, ImagePathProvider imagePathProvider)
		{
			var collectedCardCount = collectedCards.Count;

			SetSummaryItemCount(collectedCardCount);
			// Rebuilds items for exactly the first collectedCardCount slots, so the loop below can
			// index both lists with the same i.
			InitSummaryItems(collectedCardCount);

			var tasks = new List<Task>();

			for (var i = 0; i < collectedCardCount; i++)
			{
				var summaryItem = _summaryItemsList[i];
				// Cards and items share index i, so card order is slot order.
				var collectedCard = collectedCards[i];
				// Every card, coins included, is written into its slot; only the image load below
				// depends on the card type.
				summaryItem.SetSummaryInfo(collectedCard);

				// Coin cards get no image load, so they add no task to the result.
				if (collectedCard.CardType != CardType.Coins)
				{
					// The card's ImageUrl is turned into a full path by the provider before
					// loading.
					var itemPath = imagePathProvider.GetFullImagePath(collectedCard.ImageUrl);

					// Load item sprites from path
					var task = loadImageHelper.LoadImageAsync(summaryItem.SummaryItemHolder, itemPath);
					// Collected so the caller can await every load together.
					tasks.Add(task);
				}
			}

			// WhenAll over an empty list completes at once; if any load faults, the combined task
			// faults too once all have finished.
			return Task.WhenAll(tasks);
		}

		/// <summary>
		/// Turns the card count into one layout event on the summaryPages node.
		/// </summary>
		private void SetSummaryItemCount(int cardSetCount)
		{
			switch (cardSetCount)
			{
				case 1:
					SummaryPages_OneItem();
					break;

				case 2:
					SummaryPages_TwoItems();
					break;

				case 3:
					SummaryPages_ThreeItems();
					break;

				case 4:
					SummaryPages_FourItems();
					break;

				case 5:
					SummaryPages_FiveItems();
					break;
				// Covers 6 and every count outside 1 to 5: for example, 0 and 9 both send
				// sixItems.
				default:
					SummaryPages_SixItems();
					break;
			}
		}

		private void InitSummaryItems(int cardCount)
		{
			// The old list is emptied before the fresh one from GetSummaryItems replaces it.
			_summaryItemsList.Clear();
			_summaryItemsList = GetSummaryItems(cardCount);
		}

		/// <summary>
		/// Invokes the first itemsCount slot factories in order; 0 gives an empty list, more than
		/// six throws.
		/// </summary>
		private List<SummaryItem> GetSummaryItems(int itemsCount)
		{
			var summaryItems = new List<SummaryItem>();

			for (var i = 0; i < itemsCount; i++)
			{
				summaryItems.Add(_getSummaryItemsFuncs[i].Invoke());
			}
			return summaryItems;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Drops the item references before the base disposal runs; this method disposes
				// none of the nodes.
				_summaryItemsList.Clear();
			}

			base.Dispose(disposing);
		}

		// AUTO-GENERATED CODE. DO NOT CHANGE!!! =======================================================================

		public void SummaryPages_OneItem()
		{
			// Each generated method sends one fixed event name, matching a States constant, to one
			// node's state machine; the six SummaryPages methods are what SetSummaryItemCount
			// calls.
			this._summaryPages.StateMachine.SendEvent("oneItem");
		}
		public void SummaryPages_TwoItems()
		{
			this._summaryPages.StateMachine.SendEvent("twoItems");
		}
		public void SummaryPages_ThreeItems()
		{
			this._summaryPages.StateMachine.SendEvent("threeItems");
		}
		public void SummaryPages_FourItems()
		{
			this._summaryPages.StateMachine.SendEvent("fourItems");
		}
		public void SummaryPages_FiveItems()
		{
			this._summaryPages.StateMachine.SendEvent("fiveItems");
		}
		public void SummaryPages_SixItems()
		{
			// The six-slot layout, also the fallback for counts outside 1 to 5.
			this._summaryPages.StateMachine.SendEvent("sixItems");
		}
		/// <summary>
		/// Slot 0 node events: item and coins go to the slot node itself.
		/// </summary>
		public void Item0_Item()
		{
			this._item0.StateMachine.SendEvent("item");
		}
		public void Item0_Coins()
		{
			this._item0.StateMachine.SendEvent("coins");
		}
		/// <summary>
		/// Rating node of slot 0 accepts hideStar and 1star through 5stars, one method per event.
		/// </summary>
		public void Item0ratingStatesSummary_HideStar()
		{
			this._item0ratingStatesSummary.StateMachine.SendEvent("hideStar");
		}
		public void Item0ratingStatesSummary_1star()
		{
			this._item0ratingStatesSummary.StateMachine.SendEvent("1star");
		}
		public void Item0ratingStatesSummary_2stars()
		{
			this._item0ratingStatesSummary.StateMachine.SendEvent("2stars");
		}
		public void Item0ratingStatesSummary_3stars()
		{
			this._item0ratingStatesSummary.StateMachine.SendEvent("3stars");
		}
		public void Item0ratingStatesSummary_4stars()
		{
			this._item0ratingStatesSummary.StateMachine.SendEvent("4stars");
		}
		public void Item0ratingStatesSummary_5stars()
		{
			this._item0ratingStatesSummary.StateMachine.SendEvent("5stars");
		}
		/// <summary>
		/// Badge node of slot 0 accepts hideBadge and showBadge.
		/// </summary>
		public void Item0newBadge_HideBadge()
		{
			this._item0newBadge.StateMachine.SendEvent("hideBadge");
		}
		public void Item0newBadge_ShowBadge()
		{
			this._item0newBadge.StateMachine.SendEvent("showBadge");
		}
		/// <summary>
		/// Slots 1 to 5 repeat the slot 0 methods, each on its own nodes.
		/// </summary>
		public void Item1_Item()
		{
			this._item1.StateMachine.SendEvent("item");
		}
		public void Item1_Coins()
		{
			this._item1.StateMachine.SendEvent("coins");
		}
		public void Item1ratingStatesSummary_HideStar()
		{
			this._item1ratingStatesSummary.StateMachine.SendEvent("hideStar");
		}
		public void Item1ratingStatesSummary_1star()
		{
			this._item1ratingStatesSummary.StateMachine.SendEvent("1star");
		}
		public void Item1ratingStatesSummary_2stars()
		{
			this._item1ratingStatesSummary.StateMachine.SendEvent("2stars");
		}
		public void Item1ratingStatesSummary_3stars()
		{
			this._item1ratingStatesSummary.StateMachine.SendEvent("3stars");
		}
		public void Item1ratingStatesSummary_4stars()
		{
			this._item1ratingStatesSummary.StateMachine.SendEvent("4stars");
		}
		public void Item1ratingStatesSummary_5stars()
		{
			this._item1ratingStatesSummary.StateMachine.SendEvent("5stars");
		}
		public void Item1newBadge_HideBadge()
		{
			this._item1newBadge.StateMachine.SendEvent("hideBadge");
		}
		public void Item1newBadge_ShowBadge()
		{
			this._item1newBadge.StateMachine.SendEvent("showBadge");
		}
		public void Item2_Item()
		{
			this._item2.StateMachine.SendEvent("item");
		}
		public void Item2_Coins()
		{
			this._item2.StateMachine.SendEvent("coins");
		}
		public void Item2ratingStatesSummary_HideStar()
		{
			this._item2ratingStatesSummary.StateMachine.SendEvent("hideStar");
		}
		public void Item2ratingStatesSummary_1star()
		{
			this._item2ratingStatesSummary.StateMachine.SendEvent("1star");
		}
		public void Item2ratingStatesSummary_2stars()
		{
			this._item2ratingStatesSummary.StateMachine.SendEvent("2stars");
		}
		public void Item2ratingStatesSummary_3stars()
		{
			this._item2ratingStatesSummary.StateMachine.SendEvent("3stars");
		}
		public void Item2ratingStatesSummary_4stars()
		{
			this._item2ratingStatesSummary.StateMachine.SendEvent("4stars");
		}
		public void Item2ratingStatesSummary_5stars()
		{
			this._item2ratingStatesSummary.StateMachine.SendEvent("5stars");
		}
		public void Item2newBadge_HideBadge()
		{
			this._item2newBadge.StateMachine.SendEvent("hideBadge");
		}
		public void Item2newBadge_ShowBadge()
		{
			this._item2newBadge.StateMachine.SendEvent("showBadge");
		}
		public void Item3_Item()
		{
			this._item3.StateMachine.SendEvent("item");
		}
		public void Item3_Coins()
		{
			this._item3.StateMachine.SendEvent("coins");
		}
		public void Item3ratingStatesSummary_HideStar()
		{
			this._item3ratingStatesSummary.StateMachine.SendEvent("hideStar");
		}
		public void Item3ratingStatesSummary_1star()
		{
			this._item3ratingStatesSummary.StateMachine.SendEvent("1star");
		}
		public void Item3ratingStatesSummary_2stars()
		{
			this._item3ratingStatesSummary.StateMachine.SendEvent("2stars");
		}
		public void Item3ratingStatesSummary_3stars()
		{
			this._item3ratingStatesSummary.StateMachine.SendEvent("3stars");
		}
		public void Item3ratingStatesSummary_4stars()
		{
			this._item3ratingStatesSummary.StateMachine.SendEvent("4stars");
		}
		public void Item3ratingStatesSummary_5stars()
		{
			this._item3ratingStatesSummary.StateMachine.SendEvent("5stars");
		}
		public void Item3newBadge_HideBadge()
		{
			this._item3newBadge.StateMachine.SendEvent("hideBadge");
		}
		public void Item3newBadge_ShowBadge()
		{
			this._item3newBadge.StateMachine.SendEvent("showBadge");
		}
		public void Item4_Item()
		{
			this._item4.StateMachine.SendEvent("item");
		}
		public void Item4_Coins()
		{
			this._item4.StateMachine.SendEvent("coins");
		}
		public void Item4ratingStatesSummary_HideStar()
		{
			this._item4ratingStatesSummary.StateMachine.SendEvent("hideStar");
		}
		public void Item4ratingStatesSummary_1star()
		{
			this._item4ratingStatesSummary.StateMachine.SendEvent("1star");
		}
		public void Item4ratingStatesSummary_2stars()
		{
			this._item4ratingStatesSummary.StateMachine.SendEvent("2stars");
		}
		public void Item4ratingStatesSummary_3stars()
		{
			this._item4ratingStatesSummary.StateMachine.SendEvent("3stars");
		}
		public void Item4ratingStatesSummary_4stars()
		{
			this._item4ratingStatesSummary.StateMachine.SendEvent("4stars");
		}
		public void Item4ratingStatesSummary_5stars()
		{
			this._item4ratingStatesSummary.StateMachine.SendEvent("5stars");
		}
		public void Item4newBadge_HideBadge()
		{
			this._item4newBadge.StateMachine.SendEvent("hideBadge");
		}
		public void Item4newBadge_ShowBadge()
		{
			this._item4newBadge.StateMachine.SendEvent("showBadge");
		}
		public void Item5_Item()
		{
			this._item5.StateMachine.SendEvent("item");
		}
		public void Item5_Coins()
		{
			this._item5.StateMachine.SendEvent("coins");
		}
		public void Item5ratingStatesSummary_HideStar()
		{
			this._item5ratingStatesSummary.StateMachine.SendEvent("hideStar");
		}
		public void Item5ratingStatesSummary_1star()
		{
			this._item5ratingStatesSummary.StateMachine.SendEvent("1star");
		}
		public void Item5ratingStatesSummary_2stars()
		{
			this._item5ratingStatesSummary.StateMachine.SendEvent("2stars");
		}
		public void Item5ratingStatesSummary_3stars()
		{
			this._item5ratingStatesSummary.StateMachine.SendEvent("3stars");
		}
		public void Item5ratingStatesSummary_4stars()
		{
			this._item5ratingStatesSummary.StateMachine.SendEvent("4stars");
		}
		public void Item5ratingStatesSummary_5stars()
		{
			this._item5ratingStatesSummary.StateMachine.SendEvent("5stars");
		}
		public void Item5newBadge_HideBadge()
		{
			this._item5newBadge.StateMachine.SendEvent("hideBadge");
		}
		public void Item5newBadge_ShowBadge()
		{
			this._item5newBadge.StateMachine.SendEvent("showBadge");
		}
		/// <summary>
		/// Lookups are scoped: slot nodes are searched under summaryPages and their parts under
		/// each slot node, so the same id resolves to a different node per slot. summaryPages must
		/// be found first because every other lookup starts from it.
		/// </summary>
		protected override void InitializeComponents()
		{
			// The only lookup made on the scene object root.
			this._summaryPages = this._sceneObject.FindById<ControlNode>("summaryPages");
			this._item0 = this._summaryPages.FindById<ControlNode>("Item0");
			this._item1 = this._summaryPages.FindById<ControlNode>("Item1");
			this._item2 = this._summaryPages.FindById<ControlNode>("Item2");
			this._item3 = this._summaryPages.FindById<ControlNode>("Item3");
			this._item4 = this._summaryPages.FindById<ControlNode>("Item4");
			this._item5 = this._summaryPages.FindById<ControlNode>("Item5");
			// Identical ids such as itemHolder are told apart only by the parent slot node
			// searched.
			this._item0itemHolder = this._item0.FindById<ContainerNode>("itemHolder");
			this._item1itemHolder = this._item1.FindById<ContainerNode>("itemHolder");
			this._item2itemHolder = this._item2.FindById<ContainerNode>("itemHolder");
			this._item3itemHolder = this._item3.FindById<ContainerNode>("itemHolder");
			this._item4itemHolder = this._item4.FindById<ContainerNode>("itemHolder");
			this._item5itemHolder = this._item5.FindById<ContainerNode>("itemHolder");
			this._item0ratingStatesSummary = this._item0.FindById<ControlNode>("ratingStatesSummary");
			this._item1ratingStatesSummary = this._item1.FindById<ControlNode>("ratingStatesSummary");
			this._item2ratingStatesSummary = this._item2.FindById<ControlNode>("ratingStatesSummary");
			this._item3ratingStatesSummary = this._item3.FindById<ControlNode>("ratingStatesSummary");
			this._item4ratingStatesSummary = this._item4.FindById<ControlNode>("ratingStatesSummary");
			this._item5ratingStatesSummary = this._item5.FindById<ControlNode>("ratingStatesSummary");
			this._item0newBadge = this._item0.FindById<ControlNode>("newBadge");
			this._item1newBadge = this._item1.FindById<ControlNode>("newBadge");
			this._item2newBadge = this._item2.FindById<ControlNode>("newBadge");
			this._item3newBadge = this._item3.FindById<ControlNode>("newBadge");
			this._item4newBadge = this._item4.FindById<ControlNode>("newBadge");
			this._item5newBadge = this._item5.FindById<ControlNode>("newBadge");
			this._item0itemName = this._item0.FindById<MultilineBitmapTextNode>("itemName");
			this._item1itemName = this._item1.FindById<MultilineBitmapTextNode>("itemName");
			this._item2itemName = this._item2.FindById<MultilineBitmapTextNode>("itemName");
			this._item3itemName = this._item3.FindById<MultilineBitmapTextNode>("itemName");
			this._item4itemName = this._item4.FindById<MultilineBitmapTextNode>("itemName");
			this._item5itemName = this._item5.FindById<MultilineBitmapTextNode>("itemName");
			this._item0coinsText = this._item0.FindById<MultilineBitmapTextNode>("coinsText");
			this._item1coinsText = this._item1.FindById<MultilineBitmapTextNode>("coinsText");
			this._item2coinsText = this._item2.FindById<MultilineBitmapTextNode>("coinsText");
			this._item3coinsText = this._item3.FindById<MultilineBitmapTextNode>("coinsText");
			this._item4coinsText = this._item4.FindById<MultilineBitmapTextNode>("coinsText");
			this._item5coinsText = this._item5.FindById<MultilineBitmapTextNode>("coinsText");
			// The base call comes after every field has been assigned.
			base.InitializeComponents();
		}
		/// <summary>
		/// Event names as constants, identical to the strings the generated methods send.
		/// </summary>
		public static class States
		{
			public const string OneItem = "oneItem";
			public const string TwoItems = "twoItems";
			public const string ThreeItems = "threeItems";
			public const string FourItems = "fourItems";
			public const string FiveItems = "fiveItems";
			public const string SixItems = "sixItems";
			public const string Item = "item";
			public const string Coins = "coins";
			public const string HideStar = "hideStar";
			/// <summary>
			/// The N prefix is there because a C# identifier cannot begin with a digit.
			/// </summary>
			public const string N1star = "1star";
			public const string N2stars = "2stars";
			public const string N3stars = "3stars";
			public const string N4stars = "4stars";
			public const string N5stars = "5stars";
			public const string HideBadge = "hideBadge";
			public const string ShowBadge = "showBadge";
		}
	}
}
