/*
 * Base for VIP box chat rows that take a text model and size themselves to it. Subclasses supply
 * the bubble layout group and the text node. OnInitialize sets the text markup. SetData writes the
 * text, reads the bubble's preferred height from its layout, and sets both the bubble's and the
 * row's bounds to the model's width by that height.
 */
using Evtero;
using Evtero.Ext.Utils;
using Evtero.Glyph;
using Evtero.Layouts.Elements;
using Evtero.MVC;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Models;
using Slots.Common.Scene;

namespace ZALVETIA.Common.UI.UserInterface.VipBox
{
    public abstract class VipBoxMessageBaseItem : ScrollItemUiControl, IDataView<VipBoxMessageBaseItemModel>,
                                                  IVipBoxMessageBaseItem
    {
        public abstract LinearLayoutGroupNode Blob { get; }
        public abstract MultilineBitmapTextNode OutputText { get; }


        #region Ctor

        protected VipBoxMessageBaseItem(ContainerNode node) : base(node)
        {

        }

        #endregion

        #region UI Control Implementation

        protected override void OnInitialize()
        {
            base.OnInitialize();

            OutputText.TextBlockRenderer.MarkupCreator = MarkUpCollection.DefaultMarkup[1];
        }

        #endregion

        #region Data

        public void SetData(VipBoxMessageBaseItemModel model)
        {
            OutputText.ChangeText(model.Text);

            ElementInfo elementInfo;

            Blob.AbstractLayoutGroup.GetElementInfo(out elementInfo);

            // The height is truncated to an int: a preferred height of 57.8 gives a bubble 57 high
            // at the model's RowWidth.
            var chatBubbleSize = new Size(model.RowWidth, (int) elementInfo.Height.PrefferedSize);

            Blob.BoundingRect = new Rectangle(0, 0, model.RowWidth, chatBubbleSize.Height);

            BoundingRect = Blob.BoundingRect;
        }

        #endregion
    }

    public class VipBoxMessageBaseItemModel
    {
        public string Id;

        public string Text;

        public int RowWidth;
    }
}
