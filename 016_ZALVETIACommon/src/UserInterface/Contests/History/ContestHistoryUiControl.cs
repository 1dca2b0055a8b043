/*
 * Fills one winning-history row: the prize amount, the finishing rank and the contest end date go
 * into bitmap text nodes, and the item's machine icon node is moved into the ForIcon slot.
 * InitializeComponents must run before SetData, since SetData writes through the node fields it
 * resolves.
 */
#pragma warning disable 108

namespace ZALVETIA.Common.UserInterface.Contests.History {
using System;
using System.Globalization;
using Evtero;
using Evtero.Components;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Xml;
using Evtero.Content;
using Evtero.Ext;
using Slots.Common;
using Slots.Common.Config;
using Slots.Common.Scene;
using Slots.Common.Scene.Resources;
using Slots.Common.Utils;
using ZALVETIA.Common.UserInterface.Contests.Data;

[SceneResourceAttribute("Panels/ContestInGame/sceneHistoryItem@.object", SceneAspect.Default)]
public class ContestHistoryUiControl : ScrollItemUiControl
{
	#region Fields
	private SlotsGame _game;
	protected ControlNode _forIcon;
	protected BitmapTextNode _coinsText;
	protected BitmapTextNode _titlePlaceText;
	protected BitmapTextNode _placeText;
	protected BitmapTextNode _timeText;
	#endregion

	#region Methods
	public ContestHistoryUiControl(ContainerNode root)
	: base(root)
	{
	}

	public void Init(SlotsGame game)
	{
		this._game = game;
	}

	public void SetData(ContestWinningHistoryItemData data)
	{
		// Amounts of 10000 or more use the "F2" format and smaller ones use "#,0"; for example,
		// 9999 takes "#,0" and 10000 takes "F2".
		this._coinsText.TextRenderer.Text = data.Dto.Amount.ToShortenedString(4, 1, data.Dto.Amount >= 10000 ? "F2" : "#,0");

		// Invariant culture keeps the rank digits free of locale-specific formatting.
		this._placeText.TextRenderer.Text = data.Dto.Rank.ToString(CultureInfo.InvariantCulture);

		var date = ConstantsAndOverrides.UnixTime;
		// ContestEndTs is in milliseconds since the Unix epoch, so multiplying by 0.001 gives
		// seconds. For example, 86400000 becomes 86400 seconds, which is one day.
		date = date.AddSeconds(data.Dto.ContestEndTs*0.001);
		// The date is formatted with literal slashes, so the culture's date separator does not
		// apply.
		this._timeText.TextRenderer.Text = date.ToString("dd'/'MM'/'yyyy");
		// The icon node is first removed from its current parent when that parent is a
		// ContainerNode, then made the single child of ForIcon; a null or non-container parent
		// skips the removal.
		var uiControl = data.GetMachineButton();
		(uiControl.Node.Parent as ContainerNode)?.RemoveChild(uiControl.Node);
		this._forIcon.SetSingleChild(uiControl.Node);
	}

	protected override void InitializeComponents()
	{
		this._forIcon = this._sceneObject.FindById<ControlNode>("ForIcon");
		this._coinsText = this._sceneObject.FindById<BitmapTextNode>("CoinsText");
		this._titlePlaceText = this._sceneObject.FindById<BitmapTextNode>("TitlePlaceText");
		this._placeText = this._sceneObject.FindById<BitmapTextNode>("PlaceText");
		this._timeText = this._sceneObject.FindById<BitmapTextNode>("TimeText");
		base.InitializeComponents();
	}
	#endregion
}

} // namespace CS.Common.UserInterface.Contests.History

#pragma warning restore 108
