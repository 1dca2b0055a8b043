/*
 * Drives a card-album page made of twelve numbered card slots and two ace slots, each with an item
 * holder, a checkbox and a checkbox state node. InitializeComponents finds those nodes by id in
 * the scene tree. OnInitialize then groups them into GenericAlbumCardSceneItemModel objects and
 * builds two tables keyed by CardLayoutTemplate: one holds the intro method for each layout and
 * the other its index mapping. A caller first picks a layout with SetGroupTemplate, which records
 * it and plays its intro. After that, GetCardHolder, GetCheckBox and SetCheckBoxState turn a card
 * number into a slot through the current layout's mapping, while the remaining public methods each
 * send one fixed event name to one node's state machine.
 */
using System;
using System.Collections.Generic;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using ZALVETIA.Common.UI.UserInterface.RomanRiddle.GroupPages;

namespace ZALVETIA.Common.UI.UserInterface.GenericAlbum.GroupPages
{
  /// <summary>
  /// The node ids looked up in InitializeComponents, from "cardLayoutTemplate" down to each slot's
  /// "checkbox", must exist in the scene object this control is built on, or the matching fields
  /// end up unresolved.
  /// </summary>
  [SceneResource("GenericAlbum/CardLayoutTemplates/jokerChest.object", AsyncStates.NonBlockingWaitForProgressState)]
  public class GenericAlbumItemPickerGroupPageUiControl : UiControl
  {
    /// <summary>
    /// Twelve regular slots in list order: index 0 wraps the ItemStates1 nodes and index n wraps
    /// ItemStates(n+1), up to index 11 for ItemStates12. Any card number that is not claimed by an
    /// ace index is used directly as an index into this list.
    /// </summary>
    private List<GenericAlbumCardSceneItemModel> _cardSceneItemModels;
    /// <summary>
    /// Maps each supported layout to the method that sends its intro event. A layout with no entry
    /// here makes SetGroupTemplate throw KeyNotFoundException.
    /// </summary>
    private Dictionary<CardLayoutTemplate, Action> _cardLayoutTemplates;
    /// <summary>
    /// Layout last passed to SetGroupTemplate. Every card-number lookup reads its mapping, so it
    /// must be set before GetCardHolder, GetCheckBox or SetCheckBoxState is called.
    /// </summary>
    private CardLayoutTemplate _currentLayoutTemplate;
    /// <summary>
    /// Per-layout mapping whose FirstAceIndex and SecondAceIndex decide which card numbers go to
    /// the ace slots instead of the list. The value -1 appears in the layouts that use fewer
    /// positions.
    /// </summary>
    private Dictionary<CardLayoutTemplate, CardSceneItemModelIndexMapping>  _cardSceneItemModelIndexMappings;
    /// <summary>
    /// Ace slots are kept outside the list, so they are reached only through whatever card numbers
    /// the current layout's mapping assigns to the ace indices.
    /// </summary>
    private GenericAlbumCardSceneItemModel _firstAceSceneItemModel;
    private GenericAlbumCardSceneItemModel _secondAceSceneItemModel;
    public GenericAlbumItemPickerGroupPageUiControl(AbstractNode rootNode) : base(rootNode) { }
    protected override void OnInitialize()
    {
      base.OnInitialize();
      // Built from the node fields, so InitializeComponents must have filled them before this
      // runs; a field that is still null here is wrapped into its model as null.
      _cardSceneItemModels = new List<GenericAlbumCardSceneItemModel>
      {
          new GenericAlbumCardSceneItemModel(_itemStates1ItemHolder, _itemStates1checkboxStatescheckbox, _itemStates1checkboxStates),
          new GenericAlbumCardSceneItemModel(_itemStates2ItemHolder, _itemStates2checkboxStatescheckbox, _itemStates2checkboxStates),
          new GenericAlbumCardSceneItemModel(_itemStates3ItemHolder, _itemStates3checkboxStatescheckbox, _itemStates3checkboxStates),
          new GenericAlbumCardSceneItemModel(_itemStates4ItemHolder, _itemStates4checkboxStatescheckbox, _itemStates4checkboxStates),
          new GenericAlbumCardSceneItemModel(_itemStates5ItemHolder, _itemStates5checkboxStatescheckbox, _itemStates5checkboxStates),
          new GenericAlbumCardSceneItemModel(_itemStates6ItemHolder, _itemStates6checkboxStatescheckbox, _itemStates6checkboxStates),
          new GenericAlbumCardSceneItemModel(_itemStates7ItemHolder, _itemStates7checkboxStatescheckbox, _itemStates7checkboxStates),
          new GenericAlbumCardSceneItemModel(_itemStates8ItemHolder, _itemStates8checkboxStatescheckbox, _itemStates8checkboxStates),
          new GenericAlbumCardSceneItemModel(_itemStates9ItemHolder, _itemStates9checkboxStatescheckbox, _itemStates9checkboxStates),
          new GenericAlbumCardSceneItemModel(_itemStates10ItemHolder, _itemStates10checkboxStatescheckbox, _itemStates10checkboxStates),
          new GenericAlbumCardSceneItemModel(_itemStates11ItemHolder, _itemStates11checkboxStatescheckbox, _itemStates11checkboxStates),
          new GenericAlbumCardSceneItemModel(_itemStates12ItemHolder, _itemStates12checkboxStatescheckbox, _itemStates12checkboxStates)
      };

      // The two ace models wrap the ItemStatesAce1 and ItemStatesAce2 nodes, which are the same
      // nodes driven by the ItemStatesAce1… and ItemStatesAce2… methods below.
      _firstAceSceneItemModel = new GenericAlbumCardSceneItemModel(_itemStatesAce1ItemHolder, _itemStatesAce1checkboxStatescheckbox, _itemStatesAce1checkboxStates);
      _secondAceSceneItemModel = new GenericAlbumCardSceneItemModel(_itemStatesAce2ItemHolder, _itemStatesAce2checkboxStatescheckbox, _itemStatesAce2checkboxStates);

      // Only these seven layouts are registered, and every value is an Intro method. The Static,
      // Outro and Default methods are never run from here, so callers must invoke them directly.
      _cardLayoutTemplates = new Dictionary<CardLayoutTemplate, Action>
      {
        {CardLayoutTemplate.LayoutType111, CardLayoutTemplate_Intro111 },
        {CardLayoutTemplate.LayoutType112, CardLayoutTemplate_Intro112 },
        {CardLayoutTemplate.LayoutType121, CardLayoutTemplate_Intro121 },
        {CardLayoutTemplate.LayoutType30, CardLayoutTemplate_Intro3Items },
        {CardLayoutTemplate.LayoutType40, CardLayoutTemplate_Intro4items },
        {CardLayoutTemplate.LayoutType50, CardLayoutTemplate_Intro5items },
        {CardLayoutTemplate.LayoutType60, CardLayoutTemplate_Intro6items },
      };

      // The key set is the same seven layouts as the intro table, so any layout that
      // SetGroupTemplate accepts also has a mapping. Since the list's last index is 11, a mapping
      // value of 12 can only be served by a matching ace index.
      _cardSceneItemModelIndexMappings = new Dictionary<CardLayoutTemplate, CardSceneItemModelIndexMapping>
      {
        {CardLayoutTemplate.LayoutType111, new CardSceneItemModelIndexMapping(10, 11, -1) },
        {CardLayoutTemplate.LayoutType112, new CardSceneItemModelIndexMapping(10, 11, 12) },
        {CardLayoutTemplate.LayoutType121, new CardSceneItemModelIndexMapping(11, 12, -1) },
        {CardLayoutTemplate.LayoutType30, new CardSceneItemModelIndexMapping(3, -1, -1) },
        {CardLayoutTemplate.LayoutType40, new CardSceneItemModelIndexMapping(4, -1, -1) },
        {CardLayoutTemplate.LayoutType50, new CardSceneItemModelIndexMapping(5, -1, -1) },
        {CardLayoutTemplate.LayoutType60, new CardSceneItemModelIndexMapping(6, -1, -1) },
      };

    }
    /// <summary>
    /// Selects the layout whose mapping later lookups use and plays its intro.
    /// </summary>
    public void SetGroupTemplate(CardLayoutTemplate cardLayoutTemplate)
    {
      // The layout is stored before the intro table is read, so if the indexer throws for an
      // unregistered layout, _currentLayoutTemplate already holds that layout and every later card
      // lookup throws as well.
      _currentLayoutTemplate = cardLayoutTemplate;
      // The null-conditional only skips a null action stored in the table. None of the registered
      // actions is null, and a missing key still throws.
      _cardLayoutTemplates[cardLayoutTemplate]?.Invoke();
    }

    /// <summary>
    /// Goes through GetCardSceneItemModel, so the same card number can return an ace holder under
    /// one layout and a list holder under another.
    /// </summary>
    public ContainerNode GetCardHolder(int cardNumber)
    {
      return GetCardSceneItemModel(cardNumber).CardHolder;
    }

    /// <summary>
    /// Returns the checkbox of the same slot that GetCardHolder would pick for this card number
    /// under the current layout.
    /// </summary>
    public CheckBoxNode GetCheckBox(int cardNumber)
    {
      return GetCardSceneItemModel(cardNumber).CheckBox;
    }

    /// <summary>
    /// Resolves the slot through the layout mapping and posts "collected" or "not_collected" to its
    /// CheckBoxStateObject. The names equal States.Collected and States.NotCollected. Unlike the
    /// per-slot …_Collected methods, it follows whichever slot the current layout maps the number
    /// to.
    /// </summary>
    public void SetCheckBoxState(int cardNumber, bool isCollected)
    {
      var sceneItemModel = GetCardSceneItemModel(cardNumber);
      sceneItemModel.CheckBoxStateObject.PostStateMachineEvent(isCollected ? "collected" : "not_collected");
    }

    /// <summary>
    /// Ace indices are tested before the list, so a card number equal to an ace index never reaches
    /// the list. For example, if FirstAceIndex were 10, card 10 would return
    /// _firstAceSceneItemModel while card 9 would return list index 9, the ItemStates10 slot. Any
    /// unmatched number outside 0 to 11 makes the list indexer throw ArgumentOutOfRangeException.
    /// </summary>
    private GenericAlbumCardSceneItemModel GetCardSceneItemModel(int cardNumber)
    {
      // Throws KeyNotFoundException when _currentLayoutTemplate has no mapping. Before
      // SetGroupTemplate is first called it holds the enum's default value, which succeeds only if
      // that value is one of the seven registered keys.
      var cardSceneItemModelMapping = _cardSceneItemModelIndexMappings[_currentLayoutTemplate];
      // The first ace index is checked before the second, so if both held the same number, the
      // first ace slot would win.
      if (cardNumber == cardSceneItemModelMapping.FirstAceIndex)
      {
        return _firstAceSceneItemModel;
      }
      if (cardNumber == cardSceneItemModelMapping.SecondAceIndex)
      {
        return _secondAceSceneItemModel;
      }
      // The card number is used unchanged as a zero-based list index, so card 0 is the ItemStates1
      // slot.
      return _cardSceneItemModels[cardNumber];
    }

    /// <summary>
    /// Sends the reset event "default" to the layout node. It is not in the intro table, so it only
    /// runs when a caller invokes it.
    /// </summary>
    public void CardLayoutTemplate_Default()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("default");
    }
    /// <summary>
    /// Registered for LayoutType111 and run by SetGroupTemplate. Each layout family has an Intro,
    /// Static and Outro method that differ only in the event name, and each name matches the States
    /// constant of the same name.
    /// </summary>
    public void CardLayoutTemplate_Intro111()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("intro11_1");
    }
    /// <summary>
    /// Not reached through SetGroupTemplate; a caller has to send this after the intro if the
    /// layout should move to its static state.
    /// </summary>
    public void CardLayoutTemplate_Static111()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("static11_1");
    }
    /// <summary>
    /// The Outro events are likewise only sent on a caller's request; nothing here resets
    /// _currentLayoutTemplate after an outro.
    /// </summary>
    public void CardLayoutTemplate_Outro111()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("outro11_1");
    }
    /// <summary>
    /// Intro for LayoutType112, the one registered layout whose mapping uses all three positions
    /// with no -1.
    /// </summary>
    public void CardLayoutTemplate_Intro112()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("intro11_2");
    }
    public void CardLayoutTemplate_Static112()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("static11_2");
    }
    public void CardLayoutTemplate_Outro112()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("outro11_2");
    }
    /// <summary>
    /// Intro for LayoutType121, registered in the intro table alongside LayoutType111 and
    /// LayoutType112.
    /// </summary>
    public void CardLayoutTemplate_Intro121()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("intro12_1");
    }
    public void CardLayoutTemplate_Static121()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("static12_1");
    }
    public void CardLayoutTemplate_Outro121()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("outro12_1");
    }
    /// <summary>
    /// The three-item family sends "_3Items" with a capital I, while the four- to six-item families
    /// send lowercase "_4items" and so on. Each string is sent exactly as written, and the States
    /// constants keep the same spelling.
    /// </summary>
    public void CardLayoutTemplate_Intro3Items()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("intro_3Items");
    }
    public void CardLayoutTemplate_Static3Items()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("static_3Items");
    }
    public void CardLayoutTemplate_Outro3Items()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("outro_3Items");
    }
    /// <summary>
    /// Intro for LayoutType40, whose mapping holds 4 followed by -1, -1.
    /// </summary>
    public void CardLayoutTemplate_Intro4items()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("intro_4items");
    }
    public void CardLayoutTemplate_Static4items()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("static_4items");
    }
    public void CardLayoutTemplate_Outro4items()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("outro_4items");
    }
    public void CardLayoutTemplate_Intro5items()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("intro_5items");
    }
    public void CardLayoutTemplate_Static5items()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("static_5items");
    }
    public void CardLayoutTemplate_Outro5items()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("outro_5items");
    }
    /// <summary>
    /// Intro for LayoutType60, the last entry in the intro table.
    /// </summary>
    public void CardLayoutTemplate_Intro6items()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("intro_6items");
    }
    public void CardLayoutTemplate_Static6items()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("static_6items");
    }
    public void CardLayoutTemplate_Outro6items()
    {
      _cardLayoutTemplate.StateMachine.SendEvent("outro_6items");
    }
    /// <summary>
    /// The per-slot methods reach a slot's checkbox state node through a fixed field rather than a
    /// card number, so unlike SetCheckBoxState they ignore the current layout's mapping.
    /// </summary>
    public void ItemStates11checkboxStates_Default()
    {
      _itemStates11checkboxStates.StateMachine.SendEvent("default");
    }
    public void ItemStates11checkboxStates_NotCollected()
    {
      _itemStates11checkboxStates.StateMachine.SendEvent("not_collected");
    }
    public void ItemStates11checkboxStates_Collected()
    {
      _itemStates11checkboxStates.StateMachine.SendEvent("collected");
    }
    /// <summary>
    /// The CheckBoxNode field is cast to ControlNode here to reach a StateMachine. "up" goes to the
    /// checkbox itself, not to its checkboxStates parent.
    /// </summary>
    public void ItemStates11checkboxStatescheckbox_Up()
    {
      ((ControlNode)_itemStates11checkboxStatescheckbox).StateMachine.SendEvent("up");
    }
    /// <summary>
    /// Same three-event set as slot 11, sent to slot 10's checkbox state node (list index 9).
    /// </summary>
    public void ItemStates10checkboxStates_Default()
    {
      _itemStates10checkboxStates.StateMachine.SendEvent("default");
    }
    public void ItemStates10checkboxStates_NotCollected()
    {
      _itemStates10checkboxStates.StateMachine.SendEvent("not_collected");
    }
    public void ItemStates10checkboxStates_Collected()
    {
      _itemStates10checkboxStates.StateMachine.SendEvent("collected");
    }
    public void ItemStates10checkboxStatescheckbox_Up()
    {
      ((ControlNode)_itemStates10checkboxStatescheckbox).StateMachine.SendEvent("up");
    }
    public void ItemStates9checkboxStates_Default()
    {
      _itemStates9checkboxStates.StateMachine.SendEvent("default");
    }
    public void ItemStates9checkboxStates_NotCollected()
    {
      _itemStates9checkboxStates.StateMachine.SendEvent("not_collected");
    }
    public void ItemStates9checkboxStates_Collected()
    {
      _itemStates9checkboxStates.StateMachine.SendEvent("collected");
    }
    public void ItemStates9checkboxStatescheckbox_Up()
    {
      ((ControlNode)_itemStates9checkboxStatescheckbox).StateMachine.SendEvent("up");
    }
    public void ItemStates8checkboxStates_Default()
    {
      _itemStates8checkboxStates.StateMachine.SendEvent("default");
    }
    public void ItemStates8checkboxStates_NotCollected()
    {
      _itemStates8checkboxStates.StateMachine.SendEvent("not_collected");
    }
    public void ItemStates8checkboxStates_Collected()
    {
      _itemStates8checkboxStates.StateMachine.SendEvent("collected");
    }
    public void ItemStates8checkboxStatescheckbox_Up()
    {
      ((ControlNode)_itemStates8checkboxStatescheckbox).StateMachine.SendEvent("up");
    }
    public void ItemStates7checkboxStates_Default()
    {
      _itemStates7checkboxStates.StateMachine.SendEvent("default");
    }
    public void ItemStates7checkboxStates_NotCollected()
    {
      _itemStates7checkboxStates.StateMachine.SendEvent("not_collected");
    }
    public void ItemStates7checkboxStates_Collected()
    {
      _itemStates7checkboxStates.StateMachine.SendEvent("collected");
    }
    public void ItemStates7checkboxStatescheckbox_Up()
    {
      ((ControlNode)_itemStates7checkboxStatescheckbox).StateMachine.SendEvent("up");
    }
    /// <summary>
    /// Slot 6 is list index 5, so these act on the node that a plain card number 5 resolves to.
    /// </summary>
    public void ItemStates6checkboxStates_Default()
    {
      _itemStates6checkboxStates.StateMachine.SendEvent("default");
    }
    public void ItemStates6checkboxStates_NotCollected()
    {
      _itemStates6checkboxStates.StateMachine.SendEvent("not_collected");
    }
    public void ItemStates6checkboxStates_Collected()
    {
      _itemStates6checkboxStates.StateMachine.SendEvent("collected");
    }
    public void ItemStates6checkboxStatescheckbox_Up()
    {
      ((ControlNode)_itemStates6checkboxStatescheckbox).StateMachine.SendEvent("up");
    }
    public void ItemStates5checkboxStates_Default()
    {
      _itemStates5checkboxStates.StateMachine.SendEvent("default");
    }
    public void ItemStates5checkboxStates_NotCollected()
    {
      _itemStates5checkboxStates.StateMachine.SendEvent("not_collected");
    }
    public void ItemStates5checkboxStates_Collected()
    {
      _itemStates5checkboxStates.StateMachine.SendEvent("collected");
    }
    public void ItemStates5checkboxStatescheckbox_Up()
    {
      ((ControlNode)_itemStates5checkboxStatescheckbox).StateMachine.SendEvent("up");
    }
    /// <summary>
    /// These act directly on the first ace slot's nodes, the ones wrapped by
    /// _firstAceSceneItemModel, whatever card number the layout assigns to that ace.
    /// </summary>
    public void ItemStatesAce1checkboxStates_Default()
    {
      _itemStatesAce1checkboxStates.StateMachine.SendEvent("default");
    }
    public void ItemStatesAce1checkboxStates_NotCollected()
    {
      _itemStatesAce1checkboxStates.StateMachine.SendEvent("not_collected");
    }
    public void ItemStatesAce1checkboxStates_Collected()
    {
      _itemStatesAce1checkboxStates.StateMachine.SendEvent("collected");
    }
    public void ItemStatesAce1checkboxStatescheckbox_Up()
    {
      ((ControlNode)_itemStatesAce1checkboxStatescheckbox).StateMachine.SendEvent("up");
    }
    /// <summary>
    /// Slot 4 is list index 3; the methods appear in the same slot order as the lookups in
    /// InitializeComponents.
    /// </summary>
    public void ItemStates4checkboxStates_Default()
    {
      _itemStates4checkboxStates.StateMachine.SendEvent("default");
    }
    public void ItemStates4checkboxStates_NotCollected()
    {
      _itemStates4checkboxStates.StateMachine.SendEvent("not_collected");
    }
    public void ItemStates4checkboxStates_Collected()
    {
      _itemStates4checkboxStates.StateMachine.SendEvent("collected");
    }
    public void ItemStates4checkboxStatescheckbox_Up()
    {
      ((ControlNode)_itemStates4checkboxStatescheckbox).StateMachine.SendEvent("up");
    }
    public void ItemStates3checkboxStates_Default()
    {
      _itemStates3checkboxStates.StateMachine.SendEvent("default");
    }
    public void ItemStates3checkboxStates_NotCollected()
    {
      _itemStates3checkboxStates.StateMachine.SendEvent("not_collected");
    }
    public void ItemStates3checkboxStates_Collected()
    {
      _itemStates3checkboxStates.StateMachine.SendEvent("collected");
    }
    public void ItemStates3checkboxStatescheckbox_Up()
    {
      ((ControlNode)_itemStates3checkboxStatescheckbox).StateMachine.SendEvent("up");
    }
    public void ItemStates2checkboxStates_Default()
    {
      _itemStates2checkboxStates.StateMachine.SendEvent("default");
    }
    public void ItemStates2checkboxStates_NotCollected()
    {
      _itemStates2checkboxStates.StateMachine.SendEvent("not_collected");
    }
    public void ItemStates2checkboxStates_Collected()
    {
      _itemStates2checkboxStates.StateMachine.SendEvent("collected");
    }
    public void ItemStates2checkboxStatescheckbox_Up()
    {
      ((ControlNode)_itemStates2checkboxStatescheckbox).StateMachine.SendEvent("up");
    }
    /// <summary>
    /// Slot 1 is list index 0, the slot a plain card number 0 resolves to.
    /// </summary>
    public void ItemStates1checkboxStates_Default()
    {
      _itemStates1checkboxStates.StateMachine.SendEvent("default");
    }
    public void ItemStates1checkboxStates_NotCollected()
    {
      _itemStates1checkboxStates.StateMachine.SendEvent("not_collected");
    }
    public void ItemStates1checkboxStates_Collected()
    {
      _itemStates1checkboxStates.StateMachine.SendEvent("collected");
    }
    public void ItemStates1checkboxStatescheckbox_Up()
    {
      ((ControlNode)_itemStates1checkboxStatescheckbox).StateMachine.SendEvent("up");
    }
    /// <summary>
    /// These act directly on the second ace slot's nodes, the ones wrapped by
    /// _secondAceSceneItemModel.
    /// </summary>
    public void ItemStatesAce2checkboxStates_Default()
    {
      _itemStatesAce2checkboxStates.StateMachine.SendEvent("default");
    }
    public void ItemStatesAce2checkboxStates_NotCollected()
    {
      _itemStatesAce2checkboxStates.StateMachine.SendEvent("not_collected");
    }
    public void ItemStatesAce2checkboxStates_Collected()
    {
      _itemStatesAce2checkboxStates.StateMachine.SendEvent("collected");
    }
    public void ItemStatesAce2checkboxStatescheckbox_Up()
    {
      ((ControlNode)_itemStatesAce2checkboxStatescheckbox).StateMachine.SendEvent("up");
    }
    /// <summary>
    /// ItemStates12 is list index 11, the highest slot a plain card number can reach.
    /// </summary>
    public void ItemStates12checkboxStates_Default()
    {
      _itemStates12checkboxStates.StateMachine.SendEvent("default");
    }
    public void ItemStates12checkboxStates_NotCollected()
    {
      _itemStates12checkboxStates.StateMachine.SendEvent("not_collected");
    }
    public void ItemStates12checkboxStates_Collected()
    {
      _itemStates12checkboxStates.StateMachine.SendEvent("collected");
    }
    public void ItemStates12checkboxStatescheckbox_Up()
    {
      ((ControlNode)_itemStates12checkboxStatescheckbox).StateMachine.SendEvent("up");
    }

    /// <summary>
    /// Resolves nodes top-down, and each FindById searches under a node found by an earlier line.
    /// The groups must therefore stay in this order: layout children, then holders, then checkbox
    /// state nodes, then checkboxes. base.InitializeComponents runs only after every field is set.
    /// </summary>
    protected override void InitializeComponents()
    {
      // The one lookup made from the scene object; every other node is searched for below this
      // one.
      this._cardLayoutTemplate = _sceneObject.FindById<ControlNode>("cardLayoutTemplate");
      // Each ItemStates node is a direct search target under the layout node, and its id carries
      // the slot number or ace name.
      this._itemStates11 = ((AbstractNode)_cardLayoutTemplate).FindById<RenderStatesNode>("ItemStates11");
      this._itemStates10 = ((AbstractNode)_cardLayoutTemplate).FindById<RenderStatesNode>("ItemStates10");
      this._itemStates9 = ((AbstractNode)_cardLayoutTemplate).FindById<RenderStatesNode>("ItemStates9");
      this._itemStates8 = ((AbstractNode)_cardLayoutTemplate).FindById<RenderStatesNode>("ItemStates8");
      this._itemStates7 = ((AbstractNode)_cardLayoutTemplate).FindById<RenderStatesNode>("ItemStates7");
      this._itemStates6 = ((AbstractNode)_cardLayoutTemplate).FindById<RenderStatesNode>("ItemStates6");
      this._itemStates5 = ((AbstractNode)_cardLayoutTemplate).FindById<RenderStatesNode>("ItemStates5");
      this._itemStatesAce1 = ((AbstractNode)_cardLayoutTemplate).FindById<RenderStatesNode>("ItemStatesAce1");
      this._itemStates4 = ((AbstractNode)_cardLayoutTemplate).FindById<RenderStatesNode>("ItemStates4");
      this._itemStates3 = ((AbstractNode)_cardLayoutTemplate).FindById<RenderStatesNode>("ItemStates3");
      this._itemStates2 = ((AbstractNode)_cardLayoutTemplate).FindById<RenderStatesNode>("ItemStates2");
      this._itemStates1 = ((AbstractNode)_cardLayoutTemplate).FindById<RenderStatesNode>("ItemStates1");
      this._itemStatesAce2 = ((AbstractNode)_cardLayoutTemplate).FindById<RenderStatesNode>("ItemStatesAce2");
      this._itemStates12 = ((AbstractNode)_cardLayoutTemplate).FindById<RenderStatesNode>("ItemStates12");
      // Every slot uses the same child id "ItemHolder", so each search starts from that slot's own
      // ItemStates node to get the holder of that slot and not another.
      this._itemStates11ItemHolder = ((AbstractNode)_itemStates11).FindById<ContainerNode>("ItemHolder");
      this._itemStates10ItemHolder = ((AbstractNode)_itemStates10).FindById<ContainerNode>("ItemHolder");
      this._itemStates9ItemHolder = ((AbstractNode)_itemStates9).FindById<ContainerNode>("ItemHolder");
      this._itemStates8ItemHolder = ((AbstractNode)_itemStates8).FindById<ContainerNode>("ItemHolder");
      this._itemStates7ItemHolder = ((AbstractNode)_itemStates7).FindById<ContainerNode>("ItemHolder");
      this._itemStates6ItemHolder = ((AbstractNode)_itemStates6).FindById<ContainerNode>("ItemHolder");
      this._itemStates5ItemHolder = ((AbstractNode)_itemStates5).FindById<ContainerNode>("ItemHolder");
      this._itemStatesAce1ItemHolder = ((AbstractNode)_itemStatesAce1).FindById<ContainerNode>("ItemHolder");
      this._itemStates4ItemHolder = ((AbstractNode)_itemStates4).FindById<ContainerNode>("ItemHolder");
      this._itemStates3ItemHolder = ((AbstractNode)_itemStates3).FindById<ContainerNode>("ItemHolder");
      this._itemStates2ItemHolder = ((AbstractNode)_itemStates2).FindById<ContainerNode>("ItemHolder");
      this._itemStates1ItemHolder = ((AbstractNode)_itemStates1).FindById<ContainerNode>("ItemHolder");
      this._itemStatesAce2ItemHolder = ((AbstractNode)_itemStatesAce2).FindById<ContainerNode>("ItemHolder");
      this._itemStates12ItemHolder = ((AbstractNode)_itemStates12).FindById<ContainerNode>("ItemHolder");
      // The shared id "checkboxStates" is resolved per slot in the same way. These nodes receive
      // the default, collected and not_collected events.
      this._itemStates11checkboxStates = ((AbstractNode)_itemStates11).FindById<ControlNode>("checkboxStates");
      this._itemStates10checkboxStates = ((AbstractNode)_itemStates10).FindById<ControlNode>("checkboxStates");
      this._itemStates9checkboxStates = ((AbstractNode)_itemStates9).FindById<ControlNode>("checkboxStates");
      this._itemStates8checkboxStates = ((AbstractNode)_itemStates8).FindById<ControlNode>("checkboxStates");
      this._itemStates7checkboxStates = ((AbstractNode)_itemStates7).FindById<ControlNode>("checkboxStates");
      this._itemStates6checkboxStates = ((AbstractNode)_itemStates6).FindById<ControlNode>("checkboxStates");
      this._itemStates5checkboxStates = ((AbstractNode)_itemStates5).FindById<ControlNode>("checkboxStates");
      this._itemStatesAce1checkboxStates = ((AbstractNode)_itemStatesAce1).FindById<ControlNode>("checkboxStates");
      this._itemStates4checkboxStates = ((AbstractNode)_itemStates4).FindById<ControlNode>("checkboxStates");
      this._itemStates3checkboxStates = ((AbstractNode)_itemStates3).FindById<ControlNode>("checkboxStates");
      this._itemStates2checkboxStates = ((AbstractNode)_itemStates2).FindById<ControlNode>("checkboxStates");
      this._itemStates1checkboxStates = ((AbstractNode)_itemStates1).FindById<ControlNode>("checkboxStates");
      this._itemStatesAce2checkboxStates = ((AbstractNode)_itemStatesAce2).FindById<ControlNode>("checkboxStates");
      this._itemStates12checkboxStates = ((AbstractNode)_itemStates12).FindById<ControlNode>("checkboxStates");
      // Each checkbox sits under its slot's checkboxStates node, two levels below the ItemStates
      // node, so it can only be found after the group above.
      this._itemStates11checkboxStatescheckbox = ((AbstractNode)_itemStates11checkboxStates).FindById<CheckBoxNode>("checkbox");
      this._itemStates10checkboxStatescheckbox = ((AbstractNode)_itemStates10checkboxStates).FindById<CheckBoxNode>("checkbox");
      this._itemStates9checkboxStatescheckbox = ((AbstractNode)_itemStates9checkboxStates).FindById<CheckBoxNode>("checkbox");
      this._itemStates8checkboxStatescheckbox = ((AbstractNode)_itemStates8checkboxStates).FindById<CheckBoxNode>("checkbox");
      this._itemStates7checkboxStatescheckbox = ((AbstractNode)_itemStates7checkboxStates).FindById<CheckBoxNode>("checkbox");
      this._itemStates6checkboxStatescheckbox = ((AbstractNode)_itemStates6checkboxStates).FindById<CheckBoxNode>("checkbox");
      this._itemStates5checkboxStatescheckbox = ((AbstractNode)_itemStates5checkboxStates).FindById<CheckBoxNode>("checkbox");
      this._itemStatesAce1checkboxStatescheckbox = ((AbstractNode)_itemStatesAce1checkboxStates).FindById<CheckBoxNode>("checkbox");
      this._itemStates4checkboxStatescheckbox = ((AbstractNode)_itemStates4checkboxStates).FindById<CheckBoxNode>("checkbox");
      this._itemStates3checkboxStatescheckbox = ((AbstractNode)_itemStates3checkboxStates).FindById<CheckBoxNode>("checkbox");
      this._itemStates2checkboxStatescheckbox = ((AbstractNode)_itemStates2checkboxStates).FindById<CheckBoxNode>("checkbox");
      this._itemStates1checkboxStatescheckbox = ((AbstractNode)_itemStates1checkboxStates).FindById<CheckBoxNode>("checkbox");
      this._itemStatesAce2checkboxStatescheckbox = ((AbstractNode)_itemStatesAce2checkboxStates).FindById<CheckBoxNode>("checkbox");
      this._itemStates12checkboxStatescheckbox = ((AbstractNode)_itemStates12checkboxStates).FindById<CheckBoxNode>("checkbox");
      base.InitializeComponents();
    }
    /// <summary>
    /// Filled only by InitializeComponents and read by OnInitialize and the event methods. They are
    /// protected and so visible to subclasses.
    /// </summary>
    protected ControlNode _cardLayoutTemplate;
    protected RenderStatesNode _itemStates11;
    protected RenderStatesNode _itemStates10;
    protected RenderStatesNode _itemStates9;
    protected RenderStatesNode _itemStates8;
    protected RenderStatesNode _itemStates7;
    protected RenderStatesNode _itemStates6;
    protected RenderStatesNode _itemStates5;
    protected RenderStatesNode _itemStatesAce1;
    protected RenderStatesNode _itemStates4;
    protected RenderStatesNode _itemStates3;
    protected RenderStatesNode _itemStates2;
    protected RenderStatesNode _itemStates1;
    protected RenderStatesNode _itemStatesAce2;
    protected RenderStatesNode _itemStates12;
    /// <summary>
    /// One holder per slot, exposed through GetCardHolder via the slot models.
    /// </summary>
    protected ContainerNode _itemStates11ItemHolder;
    protected ContainerNode _itemStates10ItemHolder;
    protected ContainerNode _itemStates9ItemHolder;
    protected ContainerNode _itemStates8ItemHolder;
    protected ContainerNode _itemStates7ItemHolder;
    protected ContainerNode _itemStates6ItemHolder;
    protected ContainerNode _itemStates5ItemHolder;
    protected ContainerNode _itemStatesAce1ItemHolder;
    protected ContainerNode _itemStates4ItemHolder;
    protected ContainerNode _itemStates3ItemHolder;
    protected ContainerNode _itemStates2ItemHolder;
    protected ContainerNode _itemStates1ItemHolder;
    protected ContainerNode _itemStatesAce2ItemHolder;
    protected ContainerNode _itemStates12ItemHolder;
    /// <summary>
    /// One checkbox state node per slot, the target of SetCheckBoxState and of the …checkboxStates_
    /// methods.
    /// </summary>
    protected ControlNode _itemStates11checkboxStates;
    protected ControlNode _itemStates10checkboxStates;
    protected ControlNode _itemStates9checkboxStates;
    protected ControlNode _itemStates8checkboxStates;
    protected ControlNode _itemStates7checkboxStates;
    protected ControlNode _itemStates6checkboxStates;
    protected ControlNode _itemStates5checkboxStates;
    protected ControlNode _itemStatesAce1checkboxStates;
    protected ControlNode _itemStates4checkboxStates;
    protected ControlNode _itemStates3checkboxStates;
    protected ControlNode _itemStates2checkboxStates;
    protected ControlNode _itemStates1checkboxStates;
    protected ControlNode _itemStatesAce2checkboxStates;
    protected ControlNode _itemStates12checkboxStates;
    /// <summary>
    /// One checkbox per slot, exposed through GetCheckBox and sent "up" by the …checkbox_Up
    /// methods.
    /// </summary>
    protected CheckBoxNode _itemStates11checkboxStatescheckbox;
    protected CheckBoxNode _itemStates10checkboxStatescheckbox;
    protected CheckBoxNode _itemStates9checkboxStatescheckbox;
    protected CheckBoxNode _itemStates8checkboxStatescheckbox;
    protected CheckBoxNode _itemStates7checkboxStatescheckbox;
    protected CheckBoxNode _itemStates6checkboxStatescheckbox;
    protected CheckBoxNode _itemStates5checkboxStatescheckbox;
    protected CheckBoxNode _itemStatesAce1checkboxStatescheckbox;
    protected CheckBoxNode _itemStates4checkboxStatescheckbox;
    protected CheckBoxNode _itemStates3checkboxStatescheckbox;
    protected CheckBoxNode _itemStates2checkboxStatescheckbox;
    protected CheckBoxNode _itemStates1checkboxStatescheckbox;
    protected CheckBoxNode _itemStatesAce2checkboxStatescheckbox;
    protected CheckBoxNode _itemStates12checkboxStatescheckbox;
    /// <summary>
    /// Mirrors the event names as constants. The methods above send string literals rather than
    /// these, so editing a constant here does not change any event that is sent.
    /// </summary>
    public static class States
    {
      /// <summary>
      /// Sent to the layout node and to each checkbox state node alike.
      /// </summary>
      public const string Default = "default";
      public const string Intro111 = "intro11_1";
      public const string Static111 = "static11_1";
      public const string Outro111 = "outro11_1";
      public const string Intro112 = "intro11_2";
      public const string Static112 = "static11_2";
      public const string Outro112 = "outro11_2";
      public const string Intro121 = "intro12_1";
      public const string Static121 = "static12_1";
      public const string Outro121 = "outro12_1";
      public const string Intro3Items = "intro_3Items";
      public const string Static3Items = "static_3Items";
      public const string Outro3Items = "outro_3Items";
      public const string Intro4items = "intro_4items";
      public const string Static4items = "static_4items";
      public const string Outro4items = "outro_4items";
      public const string Intro5items = "intro_5items";
      public const string Static5items = "static_5items";
      public const string Outro5items = "outro_5items";
      public const string Intro6items = "intro_6items";
      public const string Static6items = "static_6items";
      public const string Outro6items = "outro_6items";
      /// <summary>
      /// NotCollected and Collected are the two names SetCheckBoxState picks between from its bool
      /// argument.
      /// </summary>
      public const string NotCollected = "not_collected";
      public const string Collected = "collected";
      /// <summary>
      /// Sent only to the checkbox nodes, never to the layout or checkbox state nodes.
      /// </summary>
      public const string Up = "up";
    }
  }
}
