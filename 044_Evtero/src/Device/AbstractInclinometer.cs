/*
 * Base for inclinometers that remaps the raw Attitude from the derived device to the screen
 * orientation the game view reports at the moment OrientedAttitude is read. Derived classes supply
 * Attitude, Start and Stop; this class only does the axis rotation.
 */
using Evtero.Platform;

namespace Evtero.Device
{
    public abstract class AbstractInclinometer : Disposable, IInclinometer
    {
        public abstract Vector3D Attitude { get; }

        public abstract void Start();
        public abstract void Stop();

        private readonly IGameView _gameView;

        protected AbstractInclinometer(IGameView gameView)
        {
            _gameView = gameView;
        }

        public Vector3D OrientedAttitude
        {
            get
            {
                Vector3D angles = this.Attitude;

                // Z is kept in every case while X and Y are swapped or negated for the rotation;
                // for example, attitude (1, 2, 3) in LandscapeLeft gives (-2, 1, 3).
                switch (_gameView.CurrentDisplayMode.Orientation)
                {
                    case ScreenOrientation.PortraitUp:
                    {
                        return new Vector3D(angles.X, angles.Y, angles.Z);
                    }
                    case ScreenOrientation.PortraitDown:
                    {
                        return new Vector3D(-angles.X, -angles.Y, angles.Z);
                    }
                    case ScreenOrientation.LandscapeLeft:
                    {
                        return new Vector3D(-angles.Y, angles.X, angles.Z);
                    }
                    case ScreenOrientation.LandscapeRight:
                    {
                        return new Vector3D(angles.Y, -angles.X, angles.Z);
                    }
                }

                // Any orientation outside the four handled cases yields the zero vector.
                return Vector3D.Zero;
            }
        }
    }
}
