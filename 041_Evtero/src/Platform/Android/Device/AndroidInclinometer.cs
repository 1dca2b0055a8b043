using System;
using Android.Hardware;
using Evtero.Device;

namespace Evtero.Platform.Android.Device
{
	/// <summary>
	/// Tilt from the accelerometer: at rest it measures gravity, whose direction gives the rotation
	/// about the device's X axis (pitch) and Y axis (roll), in radians; the rotation about the
	/// vertical (Z) cannot be seen in gravity and stays zero. A device without the sensor reports
	/// zero angles.
	/// </summary>
	public sealed class AndroidInclinometer : AbstractInclinometer
	{
		private readonly SensorManager _sensorManager;
		private readonly Sensor _sensor;
		private readonly Listener _listener;
		private bool _started;

		public AndroidInclinometer(SensorManager sensorManager, AndroidView view) : base(view)
		{
			_sensorManager = sensorManager;
			_sensor = sensorManager?.GetDefaultSensor(SensorType.Accelerometer);
			_listener = new Listener();
		}

		public override Vector3D Attitude => _listener.Attitude;

		public override void Start()
		{
			if (_started || _sensor == null)
			{
				return;
			}
			_started = _sensorManager.RegisterListener(_listener, _sensor, SensorDelay.Game);
		}

		public override void Stop()
		{
			if (!_started)
			{
				return;
			}
			_sensorManager.UnregisterListener(_listener);
			_started = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Stop();
				_listener.Dispose();
			}
		}

		private sealed class Listener : Java.Lang.Object, ISensorEventListener
		{
			private readonly object _lock = new object();
			private Vector3D _attitude;

			public Vector3D Attitude
			{
				get { lock (_lock) return _attitude; }
			}

			public void OnAccuracyChanged(Sensor sensor, [global::Android.Runtime.GeneratedEnum] SensorStatus accuracy)
			{
			}

			public void OnSensorChanged(SensorEvent e)
			{
				float x = e.Values[0], y = e.Values[1], z = e.Values[2];
				// Lying flat and face up (gravity along +Z) gives zero on both axes.
				var attitude = new Vector3D(
					(float)Math.Atan2(y, z),
					(float)Math.Atan2(-x, Math.Sqrt(y * y + z * z)),
					0f);
				lock (_lock)
				{
					_attitude = attitude;
				}
			}
		}
	}
}
