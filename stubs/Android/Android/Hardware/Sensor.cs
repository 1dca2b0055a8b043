// Stand-in for Android.Hardware's sensor types: the stand-in device has no sensors (SensorManager
// answers none), so these only carry what a listener is handed on a device.
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Hardware
{
    public enum SensorType
    {
        Accelerometer = 1,
    }

    public enum SensorDelay
    {
        Game = 1,
    }

    public enum SensorStatus
    {
        Unreliable = 0,
    }

    [Register("android/hardware/Sensor", DoNotGenerateAcw = true)]
    public sealed class Sensor : Java.Lang.Object
    {
    }

    [Register("android/hardware/SensorEvent", DoNotGenerateAcw = true)]
    public class SensorEvent : Java.Lang.Object
    {
        public IList<float> Values { get; }
    }

    [Register("android/hardware/SensorEventListener", DoNotGenerateAcw = true)]
    public interface ISensorEventListener : IJavaObject
    {
        void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy);
        void OnSensorChanged(SensorEvent e);
    }
}
