using System;
using System.Globalization;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.DynamicAssets;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.SkipCardPurchasePopup
{
    /// <summary>
    /// Offers skip mission cards for purchase: how many cards, their price, the points and coins
    /// that come with them and the chest reward; its background from the board game's assets.
    /// Its buy button is told to the caller, which closes it with the purchase's result; its close
    /// button closes it as canceled. Scene path and node names in the error popup's form.
    /// </summary>
    [DynamicSceneResource("{InfinityCommon}/SkipCardPurchasePopup/scenePurchasePopup.object")]
    public class SkipCardPurchasePopup : PopupV3<PurchasePopupResult>, ISkipCardPurchasePopup
    {
        protected ContainerNode _bgHolder;
        protected BitmapTextNode _cardsAmountTxt;
        protected BitmapTextNode _costTxt;
        protected BitmapTextNode _spPointsTxt;
        protected BitmapTextNode _coinsTxt;
        protected ContainerNode _chestRewardHolder;
        protected ButtonNode _buyBtn;
        protected ButtonNode _closeBtn;

        public event Action BuyButtonClicked;

        public SkipCardPurchasePopup(ContainerNode node) : base(node)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            _buyBtn.Clicked += () => BuyButtonClicked?.Invoke();
            _closeBtn.Clicked += () => Close(PurchasePopupResult.UserCanceled);
        }

        public void InitializeDynamicAssets(InfinityCommonDynamicAssetsBase assets)
        {
            if (assets == null || _bgHolder == null)
                return;

            assets.SetSingleChild(assets.PopupBackground, _bgHolder);
        }

        public void InitializeData(int cardsAmount, double cost, double spPoint, long coins, Slots.Common.Screen.UiControl chestReward)
        {
            _cardsAmountTxt.TextRenderer.Text = cardsAmount.ToString(CultureInfo.InvariantCulture);
            _costTxt.TextRenderer.Text = cost.ToString("0.00", CultureInfo.InvariantCulture);
            _spPointsTxt.TextRenderer.Text = spPoint.ToCommaSeparatedString();
            _coinsTxt.TextRenderer.Text = coins.ToCommaSeparatedString();
            if (chestReward != null)
            {
                _chestRewardHolder.AddChild(chestReward);
            }
        }

        protected override void InitializeComponents()
        {
            _bgHolder = _sceneObject.FindById<ContainerNode>("bgHolder");
            _cardsAmountTxt = _sceneObject.FindById<BitmapTextNode>("cardsAmountTxt");
            _costTxt = _sceneObject.FindById<BitmapTextNode>("costTxt");
            _spPointsTxt = _sceneObject.FindById<BitmapTextNode>("spPointsTxt");
            _coinsTxt = _sceneObject.FindById<BitmapTextNode>("coinsTxt");
            _chestRewardHolder = _sceneObject.FindById<ContainerNode>("chestRewardHolder");
            _buyBtn = _sceneObject.FindById<ButtonNode>("buyBtn");
            _closeBtn = _sceneObject.FindById<ButtonNode>("closeBtn");
            base.InitializeComponents();
        }
    }
}
