/*
 * A ring buffer of float samples turned into line-strip vertices for PointChart. AddValue writes
 * the value at Index, rescales every sample into the chart area with the oldest on the left and
 * the newest at the far right, then moves Index on modulo the size. Update feeds AddValue from the
 * value getter on every skipFrames-th call. Dimensions, Position and Texture are expected to be
 * set by PointChart before use.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Evtero.Graphics;
using Evtero.Scene;

namespace Evtero.Ext.Debugging
{
    public class Series
    {
        private readonly Func<float> _valueGetter;
        private readonly int _skipFrames;
        /// <summary>
        /// When set, these replace the automatic visible range.
        /// </summary>
        public float? MinValue;
        public float? MaxValue;
        public Color Color;
        internal float[] Data;
        internal int Index;

        internal VertexPosition2DTexture[] Vertices;

        internal Size Dimensions;
        internal Vector2D Position;
        private float maxVisibleValue;
        private float minVisibleValue;
        internal Graphics.Texture2D Texture;
        private int _currentFrame;

        public Series(int size,Func<float> valueGetter,int skipFrames = 5):this(size)
        {
            _valueGetter = valueGetter;
            _skipFrames = skipFrames;
        }

        public Series(int size)
        {
            Data = new float[size];
            Vertices = new VertexPosition2DTexture[size];
            Color = Color.Red;
        }
        public void AddValue(float value)
        {
            // The visible range comes from the buffer before the new value is stored, with 20%
            // added on top and 25% taken off the bottom (scaled away from the data for negative
            // values). An empty range is widened so the division stays finite.
            maxVisibleValue = MaxValue ?? Math.Max(Data.Max() * 1.2f, Data.Max() * 0.75f);
            // With buffer values from 10 to 50 the range is 7.5 to 60, and with a minimum of -10
            // the bottom becomes -12.
            minVisibleValue = MinValue ?? Math.Min(Data.Min() * 0.75f, Data.Min() * 1.2f);           
            // A new buffer is all zeros, so the range starts at 0 to 1.
            if (maxVisibleValue == minVisibleValue)
                maxVisibleValue = minVisibleValue + 1f;
            Data[Index] = value;
            float stepX = Dimensions.Width/(float) Data.Length;
            int index = 0;
            // Slots after Index hold the older samples and slots 0 to Index the newer ones. With
            // size 4 and Index 1 the order is Data[2], Data[3], Data[0], Data[1].
            for (int i = Index + 1; i < Data.Length; i++)
                    Vertices[index++] = new VertexPosition2DTexture
                    {
                        Position = Position + new Vector2D(index * stepX,Dimensions.Height - Dimensions.Height*(Data[i]-minVisibleValue)/(maxVisibleValue-minVisibleValue))
                    };
            for (int i = 0; i <= Index; i++)
                    Vertices[index++] = new VertexPosition2DTexture
                    {
                        Position = Position + new Vector2D(index * stepX, Dimensions.Height - Dimensions.Height * (Data[i] - minVisibleValue) / (maxVisibleValue - minVisibleValue))
                    };
            
            // Wraps so that the next value overwrites the oldest slot.
            Index = (Index + 1)%Data.Length;
                   
        }

        public void Update()
        {
            if (_valueGetter != null)
            {
                _currentFrame++;
                // With the default of 5, samples are taken on the 5th, 10th, and so on calls.
                if (_currentFrame%_skipFrames == 0)
                    AddValue(_valueGetter());
            }
        }
    }
}
