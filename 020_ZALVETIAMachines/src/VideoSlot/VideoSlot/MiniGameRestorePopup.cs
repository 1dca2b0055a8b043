/*
 * A restore popup for an interrupted bonus, built from the BonusRecovery.object scene. The first
 * read of Scene wraps the V3 scene node in a V2 SceneObject bridge that copies the node's position
 * and bounding rect, so code that expects a V2 scene can host it. Pressing PLAY detaches the
 * close-request listeners, raises MiniGameRestoreEvent and closes the popup. CloseRequest forwards
 * to any SendCloseRequest listeners that remain, and Dispose releases the bridge after the base
 * popup.
 */
using System;

using ZALVETIA.Machines;

using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

using ReelsEngine.V2ToV3Migration;

using Slots.Common;
using Slots.Common.Utils;
using SceneNode = Evtero.Scene.V3.AbstractNode;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    internal class MiniGameRestorePopup : Popup
    {
        #region Private

        private SceneObject _sceneBridge;

        #endregion

        #region Delegates and events

        public delegate void MiniGameRestoreHandler();

        public event MiniGameRestoreHandler MiniGameRestoreEvent;

        public event EventHandler SendCloseRequest;

        #endregion

        #region Overrides

        public override SceneObject Scene
        {
            get
            {
                // The bridge is created once and reused, so later reads return the same object
                // until Dispose clears it.
                if (_sceneBridge == null)
                {
                    _sceneBridge = new SceneObject(Game);
                    _sceneBridge.CreatePlaceholderBridge().AddChild(_scene as SceneNode);
                    _sceneBridge.TransformModel.Position = _scene.GetTransformModel().Position;
                    _sceneBridge.BoundingRect = (_scene as SceneNode).BoundingRect;
                }

                return _sceneBridge;
            }
        }

        #endregion

        public MiniGameRestorePopup(SlotsGame game, IContentManager commonContentManager, string package
                                  , bool isPlayToReplay)
        : base(
               game, commonContentManager,
               new PopupConfig(package, "BonusRecovery.object", "CloseBtn", "true", true)
              )
        {
            var playBtn = _scene.FindById<AbstractButtonNode>("PlayBtn");
            playBtn.Clicked += () =>
                               {
                                   // Dropping every SendCloseRequest subscriber before the restore
                                   // means a later CloseRequest call does nothing for this popup.
                                   if (SendCloseRequest != null)
                                   {
                                       SendCloseRequest = null;
                                   }

                                   MiniGameRestoreEvent();

                                   FireClose();
                               };

            playBtn.FindById<TextRendererNode>("BtnName").TextRenderer.Text = "PLAY";
            string replayText = "";
            // With isPlayToReplay the title reads "REPLAY BONUS SAVED!", otherwise it reads "BONUS
            // SAVED!".
            if (isPlayToReplay)
                replayText = "REPLAY ";
            _scene.FindById<TextRendererNode>("TitleText").TextRenderer.Text = replayText + "BONUS SAVED!";
            _scene.FindById<TextRendererNode>("line0").TextRenderer.Text = "Your bonus ended unxpectedly,";
            _scene.FindById<TextRendererNode>("line1").TextRenderer.Text = "tap PLAY to continue.";

            // The close button is forced visible and touchable only when a debugger is attached;
            // otherwise it keeps the state the scene and popup setup give it.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                var closeBtn = _scene.FindById<AbstractButtonNode>("CloseBtn");
                if (closeBtn != null)
                {
                    closeBtn.AcceptTouch = true;
                    closeBtn.Visible     = true;
                }
            }
        }

        public void CloseRequest()
        {
            if (SendCloseRequest != null)
            {
                SendCloseRequest(this, EventArgs.Empty);
            }
        }

        protected override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);
            // The bridge is disposed only on explicit disposal, and only if Scene was ever read.
            if (disposing && _sceneBridge != null)
            {
                _sceneBridge.Dispose();
                _sceneBridge = null;
            }
        }
    }
}
