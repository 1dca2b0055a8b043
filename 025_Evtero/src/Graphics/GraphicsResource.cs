using System;

namespace Evtero.Graphics
{
	/// <summary>
	/// A resource that lives in a graphics device: it is told when the device loses its context
	/// (its device objects are gone) and when a new context is ready (they must be made again).
	/// </summary>
	public abstract class GraphicsResource : DisposableResource
	{
		public readonly IGraphicsDevice GraphicsDevice;

		protected GraphicsResource(IGraphicsDevice device)
		{
			GraphicsDevice = device;
			if (device != null)
			{
				device.DeviceLost += OnDeviceLost;
				device.DeviceReady += OnDeviceReady;
			}
		}

		private void OnDeviceLost() => ContextLost();

		private void OnDeviceReady() => ContextReady();

		/// <summary>
		/// The device lost its context: device objects are gone. Also called by owners that
		/// rebuild their parts themselves.
		/// </summary>
		public void ContextLost()
		{
			if (!IsDisposed)
				OnContextLost();
		}

		/// <summary>
		/// A new context is ready: device objects are made again.
		/// </summary>
		public void ContextReady()
		{
			if (!IsDisposed)
				OnContextReady();
		}

		protected abstract void OnContextLost();

		protected abstract void OnContextReady();

		protected override void Dispose(bool disposing)
		{
			if (GraphicsDevice != null)
			{
				GraphicsDevice.DeviceLost -= OnDeviceLost;
				GraphicsDevice.DeviceReady -= OnDeviceReady;
			}
		}
	}
}
