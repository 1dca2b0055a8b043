/*
 * Tutorial last page that shows when the feature ends. The factory passes in the end date right
 * after creating the page. InitializeComponents must already have found the text node, since
 * SetFeatureEndDate writes straight to it.
 */
using System;
using System.Globalization;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Tutorial
{
    [DynamicSceneResource("{LantavexShow}/Tutorial/page{7}Item.object")]
    public class AlbumTutorialLastPageItem : AlbumTutorialPageItem
    {
        protected BitmapTextNode _featureEndsTxt;

        public AlbumTutorialLastPageItem(ContainerNode node)
            : base(node)
        {
        }

        public void SetFeatureEndDate(DateTime featureEndDate)
        {
            // DateTime.MinValue stands for no end date, so in that case the text keeps whatever
            // the scene already shows.
            if (!featureEndDate.Equals(DateTime.MinValue))
            {
                // The invariant culture gives the full English month name whatever the device
                // culture is, e.g. a date in March starts with "March " followed by the day's
                // ordinal text.
                _featureEndsTxt.TextRenderer.Text = featureEndDate.ToString("MMMM", CultureInfo.InvariantCulture) 
                    + " " + featureEndDate.Day.ToOrdinal();
            }
        }

        protected override void InitializeComponents()
        {
            _featureEndsTxt = _sceneObject.FindById<BitmapTextNode>("featureEndsTxt");

            base.InitializeComponents();
        }
    }
    // class AlbumTutorialLastPageItem
}
// namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Tutorial
