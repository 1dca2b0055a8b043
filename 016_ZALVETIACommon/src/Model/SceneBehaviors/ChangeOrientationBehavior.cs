using System;
using Evtero;
using Evtero.Scene.V3;
using Slots.Common.Screen;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Common.Model.SceneBehaviors
{
    /// <summary>
    /// On a portrait screen, turns a scene that stays landscape (its OrientationInPortrait says
    /// so) a quarter turn, so that it lies along the screen's long side.
    /// </summary>
    public class ChangeOrientationBehavior : IDisposable
    {
        private readonly IScreenManager _screenManager;

        public ChangeOrientationBehavior(IScreenManager screenManager)
        {
            _screenManager = screenManager;
        }

        public void AttachTo(AbstractNode target)
        {
            Rectangle screen = _screenManager.CoordinateSystem;
            bool portrait = screen.Height > screen.Width;
            bool staysLandscape = target is IChangeOrientationSupport support && support.OrientationInPortrait == OrientationInPortrait.Landscape;
            target.TransformModel.Angle = portrait && staysLandscape ? 90f : 0f;
        }

        public void Dispose()
        {
        }
    }
}
