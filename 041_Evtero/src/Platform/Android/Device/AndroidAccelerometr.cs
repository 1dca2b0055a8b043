using Android.Hardware;
using Evtero.Device;

namespace Evtero.Platform.Android.Device
{
	/// <summary>
	/// The device's accelerometer: while started, Acceleration holds the last reading of the three
	/// axes, in m/s² as the sensor reports them (gravity included). A device without the sensor
	/// keeps reporting zero.
	/// </summary>
	public sealed class AndroidAccelerometr : Java.Lang.Object, IAccelerometer, ISensorEventListener
	{
		private readonly SensorManager _sensorManager;
		private readonly Sensor _sensor;
		private readonly object _lock = new object();
		private Vector3D _acceleration;
		private bool _started;

		public AndroidAccelerometr(SensorManager sensorManager)
		{
			_sensorManager = sensorManager;
			_sensor = sensorManager?.GetDefaultSensor(SensorType.Accelerometer);
		}

		public Vector3D Acceleration
		{
			get { lock (_lock) return _acceleration; }
		}

		public void Start()
		{
			if (_started || _sensor == null)
			{
				return;
			}
			_started = _sensorManager.RegisterListener(this, _sensor, SensorDelay.Game);
		}

		public void Stop()
		{
			if (!_started)
			{
				return;
			}
			_sensorManager.UnregisterListener(this);
			_started = false;
		}

		public void OnAccuracyChanged(Sensor sensor, [global::Android.Runtime.GeneratedEnum] SensorStatus accuracy)
		{
		}

		public void OnSensorChanged(SensorEvent e)
		{
			var values = e.Values;
			lock (_lock)
			{
				_acceleration = new Vector3D(values[0], values[1], values[2]);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Stop();
			}
			base.Dispose(disposing);
		}
	}
}
