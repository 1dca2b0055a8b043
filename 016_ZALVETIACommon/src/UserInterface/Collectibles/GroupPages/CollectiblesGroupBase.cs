/*
 * Abstract control that binds user card models to scene card slots by position, loads images for
 * collected cards, and drives the state machines for each card and its star rating. A subclass
 * fills CardSceneItemModels and supplies every state event name. InitializeAsync must run before
 * SetItemsNewIndication or SetItemsSlideStates, because both read the card list it stores. A click
 * on a card or on its stars button raises CardClicked with that card's model, inside a scope taken
 * from _lockActivate. The image helper is created in the constructor and disposed with the
 * control.
 */
using Core;
using ZALVETIA.Common.Model.Collectibles.Models;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Helpers;
using Slots.Common.Images;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UserInterface.Collectibles.GroupPages
{
	public abstract class CollectiblesGroupBase : UiControl
	{
		public event Action<GroupCardModel> CardClicked;

	    /// <summary>
	    /// OnCardClicked holds the scope returned by this lock while it invokes the CardClicked
	    /// handlers.
	    /// </summary>
	    private readonly LockWithCancellation _lockActivate = new LockWithCancellation();
        private readonly ImagePathProvider _imagePathProvider;
        private readonly LoadImageHelper _loadImageHelper;
	    /// <summary>
	    /// Set by InitializeAsync and null before that. Entry i pairs with CardSceneItemModels[i].
	    /// </summary>
	    private IList<GroupCardModel> _userCards;

        /// <summary>
        /// Filled by the subclass. It needs at least as many entries as the user card list, or the
        /// indexing in InitializeAsync and the Set methods throws.
        /// </summary>
        protected IList<CardSceneItemModel> CardSceneItemModels;
        
        /// <summary>
        /// Card holder event names: collected, collected with animation (posted for new cards) and
        /// not collected.
        /// </summary>
        protected abstract string StatesCollected { get; }
        protected abstract string StatesCollectedAnim { get; }
        protected abstract string StatesNotCollected { get; }
        
        /// <summary>
        /// Star event names come in three variants for each rarity from 1 to 5: collected,
        /// collected and new with animation, and disabled for cards not collected.
        /// </summary>
        protected abstract string StatesN1Stars { get; }
        protected abstract string StatesN1StarsAnim { get; }
        protected abstract string StatesN1StarsDisabled { get; }

        protected abstract string StatesN2Stars { get; }
        protected abstract string StatesN2StarsAnim { get; }
        protected abstract string StatesN2StarsDisabled { get; }

        protected abstract string StatesN3Stars { get; }
        protected abstract string StatesN3StarsAnim { get; }
        protected abstract string StatesN3StarsDisabled { get; }

        protected abstract string StatesN4Stars { get; }
        protected abstract string StatesN4StarsAnim { get; }
        protected abstract string StatesN4StarsDisabled { get; }

        protected abstract string StatesN5Stars { get; }
        protected abstract string StatesN5StarsAnim { get; }
        protected abstract string StatesN5StarsDisabled { get; }

        /// <summary>
        /// Calls the factory once to get the image helper, which this control owns and disposes. It
        /// also initializes the path provider with the collectibles image key before any path
        /// lookup.
        /// </summary>
        protected CollectiblesGroupBase(AbstractNode node, Func<LoadImageHelper> loadImageHelperFunc, ImagePathProvider imagePathProvider) : base(node)
	    {
	        _loadImageHelper = loadImageHelperFunc();
	        _loadImageHelper.Tag = "CollectiblesGroupBase";
	        _imagePathProvider = imagePathProvider;
	        _imagePathProvider.Initialize("collectibles_image");
	    }

        /// <summary>
        /// The loop runs over userCards, not CardSceneItemModels, so slots past the card count get
        /// no handlers and no image. Each call adds another pair of click handlers to every slot it
        /// reaches.
        /// </summary>
        public virtual async Task InitializeAsync(IList<GroupCardModel> userCards, int groupId)
        {
            _userCards = userCards;
            List<Task> loadImagesTasks = new List<Task>();

            for (int i = 0; i < userCards.Count; i++)
            {
                // Both values are copied into loop locals so each lambda captures its own card
                // model, not the loop variable shared by all iterations.
                CardSceneItemModel currentSceneItem = CardSceneItemModels[i];
                GroupCardModel currentCardServerModel = userCards[i];

                currentSceneItem.CardButton.Clicked += async () =>
                {
                    await OnCardClicked(currentCardServerModel);
                };

                currentSceneItem.StarsButton.Clicked += async () =>
                {
                    await OnCardClicked(currentCardServerModel);
                };

                // Only collected cards with an image URL get an image load. Other cards are
                // skipped here.
                if (currentCardServerModel.ImageUrl != null && currentCardServerModel.IsCollected)
                {
                    var fullImagePath = _imagePathProvider.GetFullImagePath(currentCardServerModel.ImageUrl);
                    // The task is not awaited yet, so all loads run at the same time. Its bool
                    // result is not inspected.
                    Task<bool> loadImageTask = _loadImageHelper.LoadImageAsync(currentSceneItem.CardImageHolder, fullImagePath);
                    loadImagesTasks.Add(loadImageTask);
                }
            }

            // With no collected cards the list is empty and WhenAll completes at once. A failed
            // load surfaces as this method's exception after all loads finish.
            await Task.WhenAll(loadImagesTasks);
        }

        /// <summary>
        /// Copies the event to a local before the null check, so an unsubscribe on another thread
        /// cannot null it between the check and the call.
        /// </summary>
        private async Task OnCardClicked(GroupCardModel currentCardServerModel)
        {
            using (await _lockActivate.ExecuteWithCancellationAsync())
            {
                var cardClicked = CardClicked;
                cardClicked?.Invoke(currentCardServerModel);
            }
        }

        /// <summary>
        /// IsNew takes precedence on the holder: a new card gets the animated collected state even
        /// if IsCollected is false. The stars use the animated variant only when IsCollected and
        /// IsNew are both true. Example: IsNew true, IsCollected false, rarity 3 posts
        /// StatesCollectedAnim to the holder and StatesN3StarsDisabled to the stars.
        /// </summary>
        public void SetItemsNewIndication()
        {
            for (int i = 0; i < _userCards.Count; i++)
			{
                var currentCardSceneItem = this.CardSceneItemModels[i];
				var currentServerModel = _userCards[i];
			    currentCardSceneItem.CardHolder.PostStateMachineEvent(currentServerModel.IsNew ? this.StatesCollectedAnim :
			        currentServerModel.IsCollected ? this.StatesCollected : this.StatesNotCollected);

			    this.SetCardRarityLevel(currentCardSceneItem.CardStarsObject, currentServerModel.Rareness, currentServerModel.IsCollected, currentServerModel.IsNew);
			}
        }

        /// <summary>
        /// Sets resting states with no animation, and a new card counts as not collected. Example:
        /// IsCollected true, IsNew true, rarity 2 posts StatesNotCollected and
        /// StatesN2StarsDisabled.
        /// </summary>
        public void SetItemsSlideStates()
        {
            for (int i = 0; i < _userCards.Count; i++)
            {
                bool isCollected = _userCards[i].IsCollected && !_userCards[i].IsNew;
                CardSceneItemModels[i].CardHolder.PostStateMachineEvent(isCollected ? StatesCollected : StatesNotCollected);
                    
                this.SetCardRarityLevel(this.CardSceneItemModels[i].CardStarsObject, _userCards[i].Rareness, isCollected, false);
            }
        }

        /// <summary>
        /// Not collected always gives the disabled event. Collected and new gives the animated one,
        /// and collected alone gives the plain one. A rarity outside 1 to 5, such as 0, posts
        /// nothing and leaves the stars as they were.
        /// </summary>
        private void SetCardRarityLevel(ContainerNode cardStarsObject, int rarityLevel, bool isCollected, bool isNew)
        {
            switch (rarityLevel)
            {
                case 1:
                    cardStarsObject.PostStateMachineEvent(isCollected ? (isNew ? this.StatesN1StarsAnim : this.StatesN1Stars) : this.StatesN1StarsDisabled);
                    break;

                case 2:
                    cardStarsObject.PostStateMachineEvent(isCollected ? (isNew ? this.StatesN2StarsAnim : this.StatesN2Stars) : this.StatesN2StarsDisabled);
                    break;

                case 3:
                    cardStarsObject.PostStateMachineEvent(isCollected ? (isNew ? this.StatesN3StarsAnim : this.StatesN3Stars) : this.StatesN3StarsDisabled);
                    break;

                case 4:
                    cardStarsObject.PostStateMachineEvent(isCollected ? (isNew ? this.StatesN4StarsAnim : this.StatesN4Stars) : this.StatesN4StarsDisabled);
                    break;

                case 5:
                    cardStarsObject.PostStateMachineEvent(isCollected ? (isNew ? this.StatesN5StarsAnim : this.StatesN5Stars) : this.StatesN5StarsDisabled);
                    break;
            }
        }

	    /// <summary>
	    /// Disposes the owned image helper only on explicit disposal, then lets the base release
	    /// its own resources.
	    /// </summary>
	    protected override void Dispose(bool disposing)
	    {
	        if (disposing)
	        {
	            _loadImageHelper.Dispose();
	        }

	        base.Dispose(disposing);
	    }
	}

    /// <summary>
    /// Holds the scene nodes for one card slot, set once in the constructor: the holder state
    /// machine, two buttons that raise the same card event, the image target and the star state
    /// machine.
    /// </summary>
    public class CardSceneItemModel
    {
        public ContainerNode CardHolder { get; }

        public ButtonNode CardButton { get; }

        public ButtonNode StarsButton { get; }

        public ContainerNode CardImageHolder { get; }

        public ContainerNode CardStarsObject { get; }

        public CardSceneItemModel(
            ContainerNode cardHolder, 
            ButtonNode cardButton,
            ButtonNode starsButton,
            ContainerNode cardImageHolder, 
            ContainerNode cardStarsObject)
        {
            CardHolder = cardHolder;
            CardButton = cardButton;
            StarsButton = starsButton;
            CardImageHolder = cardImageHolder;
            CardStarsObject = cardStarsObject;
        }
    }
}
