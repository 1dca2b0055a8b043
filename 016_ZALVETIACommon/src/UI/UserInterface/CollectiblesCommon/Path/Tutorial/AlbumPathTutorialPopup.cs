/*
 * A landscape tutorial popup that shows paged items in a swipe table inside pageHolder, with left
 * and right arrows and a close button. OnInitialize wires the arrows to the base class's previous
 * and next actions, wraps a rewind navigation behaviour in an aggregator, and creates the table at
 * pageHolder's current size. The base class calls the Enable and Disable overrides, which become
 * Up and Disable events on the arrow state machines. Page index changes from the aggregator are
 * raised again through PageIndexChanged, and the aggregator is released in Dispose.
 */
using System;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Widgets.SwipeTable;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Path.Tutorial
{
    [DynamicSceneResource("{LantavexShow}/PathTutorial/pathTutorialScene.object", SceneAspect.Portrait)]
    public class AlbumPathTutorialPopup : TutorialPopupLayout<AlbumPathTutorialPageItem, Unit>
    {
        /// <summary>
        /// A zero swipe duration, applied in OnInitialize after the table has been created.
        /// </summary>
        private const int SwipeDuration = 0;
        
        private readonly AlbumPathTutorialPageFactory _pageFactory;
        
        private ScrollControlsBehaviorAggregator _behaviorAggregator;

        public static class States
        {
            public const string Up = "up";
            public const string Disable = "disable";
        }

        public event Action<int> PageIndexChanged;
        
        protected ProjectionBoundsNode _sceneTutorial;
        protected BoundsLayoutElementNode _tutorialScene;
        protected ControlNode _pageHolder;
        protected ButtonNode _closeBtn;
        protected ButtonNode _arrowLeft;
        protected ButtonNode _arrowRight;

        public override OrientationInPortrait OrientationInPortrait
        {
            get { return OrientationInPortrait.Landscape; }
        }

        /// <summary>
        /// Forwards to the factory, which copies the value into the second page only when it
        /// creates that page. Set this before that page is built; an existing page keeps its old
        /// number.
        /// </summary>
        public int AvailableSteps
        {
            set { _pageFactory.AvailableSteps = value; }
        }

        public AlbumPathTutorialPopup(ContainerNode root, ScreenManager screenManager,
            AlbumPathTutorialPageFactory pageFactory)
            : base(root, screenManager, pageFactory)
        {
            _pageFactory = pageFactory;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            _arrowLeft.Clicked += ClickPreviousButton;
            _arrowRight.Clicked += ClickNextButton;

            // The behaviour receives this popup and the literal 4, and CreateTable receives its
            // own literal 4. Changing one does not change the other.
            var rewindBehavior = new RewindOneNavigationBehavior(this, 4);
            _behaviorAggregator = new ScrollControlsBehaviorAggregator(rewindBehavior);

            _behaviorAggregator.CurrentPageIndexChanged += PageChanged;
            // The size is read from pageHolder's bounding rect once, at initialisation, so this
            // call does not follow later resizes of the holder.
            CreateTable<object, AlbumPathTutorialPageItem>(_behaviorAggregator, new Size(_pageHolder.BoundingRect.Size().Width, _pageHolder.BoundingRect.Size().Height), _pageHolder, 4);
            SetSwipeDuration(SwipeDuration);
        }

        protected override void EnableNextButton()
        {
            ArrowRight_Up();
        }

        protected override void DisableNextButton()
        {
            ArrowRight_Disable();
        }

        protected override void EnablePreviousButton()
        {
            ArrowLeft_Up();
        }

        protected override void DisablePreviousButton()
        {
            ArrowLeft_Disable();
        }

        /// <summary>
        /// Passes the aggregator's index on unchanged; if nothing is subscribed, the change is
        /// dropped.
        /// </summary>
        private void PageChanged(int index)
        {
            if (PageIndexChanged != null)
            {
                PageIndexChanged(index);
            }
        }

        /// <summary>
        /// On explicit disposal only, this detaches PageChanged before disposing the aggregator,
        /// then lets the base class dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _behaviorAggregator.CurrentPageIndexChanged -= PageChanged;
                _behaviorAggregator.Dispose();
            }

            base.Dispose(disposing);
        }

        #region StateMachines
        /// <summary>
        /// Up and Disable are the only events this class sends to these machines; Up serves as the
        /// enabled state.
        /// </summary>
        public void CloseBtn_Up() { _closeBtn.StateMachine.SendEvent(States.Up); }
        public void ArrowLeft_Up() { _arrowLeft.StateMachine.SendEvent(States.Up); }
        public void ArrowLeft_Disable() { _arrowLeft.StateMachine.SendEvent(States.Disable); }
        public void ArrowRight_Up() { _arrowRight.StateMachine.SendEvent(States.Up); }
        public void ArrowRight_Disable() { _arrowRight.StateMachine.SendEvent(States.Disable); }
        #endregion
        
        protected override void InitializeComponents()
        {
            _sceneTutorial = _sceneObject.FindById<ProjectionBoundsNode>("sceneTutorial");
            _tutorialScene = _sceneTutorial.FindById<BoundsLayoutElementNode>("tutorialScene");
            _pageHolder = _tutorialScene.FindById<ControlNode>("pageHolder");
            _closeBtn = _tutorialScene.FindById<ButtonNode>("CloseBtn");
            _arrowLeft = _tutorialScene.FindById<ButtonNode>("arrowLeft");
            _arrowRight = _tutorialScene.FindById<ButtonNode>("arrowRight");
            
            base.InitializeComponents();
        }
    }
}
