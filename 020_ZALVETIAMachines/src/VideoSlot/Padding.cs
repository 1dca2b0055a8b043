/*
 * Holds four integer insets and raises PropertyChanged with the property's name whenever a side is
 * set, even if the value is unchanged.
 */
using System;
using System.ComponentModel;

namespace ZALVETIA.Machines.VideoSlot
{
	public class Padding : INotifyPropertyChanged
	{
		private int left;
		private int right;
		private int top;
		private int bottom;

		private const float indent = 0.15f;

		public int Left
		{
			get
			{
				return this.left;
			}
			set
			{
				this.left = value;
				this.OnPropertyChanged("Left");
			}
		}

		public int Right
		{
			get
			{
				return this.right;
			}
			set
			{
				this.right = value;
				this.OnPropertyChanged("Right");
			}
		}

		public int Top
		{
			get
			{
				return this.top;
			}
			set
			{
				this.top = value;
				this.OnPropertyChanged("Top");
			}
		}

		public int Bottom
		{
			get
			{
				return this.bottom;
			}
			set
			{
				this.bottom = value;
				this.OnPropertyChanged("Bottom");
			}
		}

		/// <summary>
		/// Sets all four sides to 15 percent of sourceHeight, truncated: 100 gives 15, and 110
		/// gives 16 from 16.5.
		/// </summary>
		public Padding(int sourceHeight)
		{
			// The local indent hides the constant, so the constant is reached as Padding.indent.
			var indent = (int)(sourceHeight * Padding.indent);
			this.left = indent;
			this.right = indent;
			this.top = indent;
			this.bottom = indent;

			// No handler can be attached during construction, so this call raises nothing.
			OnPropertyChanged(String.Empty);
		}

		public Padding(int left, int top, int right, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;

			OnPropertyChanged(String.Empty);
		}

		protected void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (this.PropertyChanged != null)
			{
				PropertyChanged(this, e);
			}
		}

		protected void OnPropertyChanged(string propertyName)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
