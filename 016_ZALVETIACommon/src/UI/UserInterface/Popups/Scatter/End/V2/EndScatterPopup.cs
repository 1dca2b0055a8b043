/*
 * Shows the end-of-scatter popup. InitializeComponents looks up the share checkbox, the back
 * button and the total-win text in the scene. Init then hides the checkbox when it exists, writes
 * the win amount as a comma-separated string, and makes a back-button click close the popup with
 * Unit.Nothing. Showing raises Show.
 */
using System;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using Evtero;
using XLog;
using IResourceFactory = Slots.Common.Machines.IResourceFactory;

namespace ZALVETIA.Common.UI.UserInterface.Popups.Scatter.End.V2
{
    public class EndScatterPopup : InnerPopup<Unit>
    {
        private CheckBox _share_checkbox;
        private Button _back_button;
        private BitmapTextSceneObject _totalwin_text;


        public event Action Show = () => { };

        public EndScatterPopup(IResourceFactory resourceFactory) : base(resourceFactory,
            "slot/scatter/scene.object")
        {
        }

        public override void OnShow()
        {
            Show();
        }

        public void Init(long winAmount)
        {
            // An exception from any step is logged and not rethrown. Steps after the failing one
            // are skipped, so the back button may end up with no close handler.
            try
            {
                if (_share_checkbox != null)
                {
                    _share_checkbox.Hidden = true;
                }


                _totalwin_text.TextRenderer.Text = winAmount.ToCommaSeparatedString();

                _back_button.Clicked += () => { DoClose(Unit.Nothing); };
            }
            catch (System.Exception e)
            {
                _log.Error(e);
            }
        }

        protected override void InitializeComponents()
        {
            _share_checkbox = _sceneObject.FindById<CheckBox>("share_checkbox");
            _back_button = _sceneObject.FindById<Button>("back_button");
            _totalwin_text = _sceneObject.FindById<BitmapTextSceneObject>("totalwin_text");
        }
    }
}
