/*
 * Picks 2D spawn offsets for particles from a fixed table of shape emitters: a point, a
 * rectangular grid of lines, a filled disc, a circle outline, a chain of cubic Bézier curves and a
 * chain of straight segments. EmitterFunctions.Functions holds one instance of each, at the index
 * equal to the constant that instance passes to AbstractItem as its type. Callers give Emit a
 * XorshiftRandom and an EmitterFunctionParameters and receive a point through result. The curve
 * and segment emitters read a cumulative length table built by Prepare, so Prepare has to run with
 * the same parameters before Emit. Because that table lives in the one shared instance, it
 * reflects whichever parameters were prepared last.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public static class EmitterFunctions
    {
        /// <summary>
        /// Each emitter's position in this array equals the constant it passes to its base, 0 to 5.
        /// Reordering one without the other makes index and type disagree.
        /// </summary>
        private static EmitterAbstractFunction[] GetFunctions()
        {
            return new EmitterAbstractFunction[]
            {
                new PointEmitter(),
                new GridEmitter(),
                new FilledCircleEmitter(),
                new EmptyCircleEmitter(),
                new CubicBezierEmitter(),
                new PointLineEmitter()
            };
        }

        public const int PointFunction = 0;
        public const int GridFunction = 1;
        public const int FilledCircleFunction = 2;
        public const int EmptyCircleFunction = 3;
        public const int CubicBezierFunction = 4;
        public const int PointLineFunction = 5;

        /// <summary>
        /// Built once when the class is initialised, so each emitter type exists as a single
        /// instance shared by every caller.
        /// </summary>
        public static readonly EmitterAbstractFunction[] Functions = GetFunctions();
    }

    public abstract class EmitterAbstractFunction : AbstractItem
    {
        /// <summary>
        /// Writes a spawn offset, relative to the emitter, into result.
        /// </summary>
        public abstract void Emit(XorshiftRandom random, in EmitterFunctionParameters parameters, out Vector2D result);

        /// <summary>
        /// The default does nothing; emitters that need data precomputed from the parameters
        /// override it.
        /// </summary>
        public virtual void Prepare(in EmitterFunctionParameters parameters)
        { }

        protected EmitterAbstractFunction(int type)
            : base(type)
        { }
    }

    public class PointEmitter : EmitterAbstractFunction
    {
        public PointEmitter()
            : base(EmitterFunctions.PointFunction) 
        { }

        public override void Emit(XorshiftRandom random, in EmitterFunctionParameters parameters, out Vector2D result)
        {
            result = Vector2D.Zero;
        }
    }

    public class GridEmitter : EmitterAbstractFunction
    {
        public GridEmitter() 
            : base(EmitterFunctions.GridFunction)
        { }

        public override void Emit(XorshiftRandom random, in EmitterFunctionParameters parameters, out Vector2D result)
        {
            // Starts at the top-left corner of a GridEmitterSize box centred on the origin.
            result.X = -parameters.GridEmitterSize.Width * 0.5f;
            result.Y = -parameters.GridEmitterSize.Height * 0.5f;

            // Adding 2 counts the two outer border lines alongside the inner grid lines.
            var columnCount = parameters.GridColumnCount + 2;
            var rowCount = parameters.GridRowCount + 2;

            float rowWidth = parameters.GridEmitterSize.Width * rowCount;
            float columnHeight = parameters.GridEmitterSize.Height * columnCount;

            // A horizontal line is chosen with probability proportional to the total horizontal
            // length, so points spread evenly over all lines. For example, a 100×50 box with one
            // inner row and column gives rowWidth 300 and columnHeight 150, so rectPr is 300/450 ≈
            // 0.67.
            var rectPr = rowWidth / (rowWidth + columnHeight);

            if (random.NextFloat() < rectPr)
            {
                // Row index k lands at k·Height/(rowCount−1), so indices 0 and rowCount−1 sit on
                // the top and bottom edges. With rowCount 3 and Height 50, rows lie at offsets 0,
                // 25 and 50.
                result.Y += random.Next(rowCount) * (float)parameters.GridEmitterSize.Height / (rowCount - 1);
                result.X += parameters.GridEmitterSize.Width * random.NextFloat();              
            }
            else
            {
                // Vertical lines use the same even spacing across the width, and the point is
                // placed at a random height along the chosen line.
                result.X += random.Next(columnCount) * (float)parameters.GridEmitterSize.Width / (columnCount - 1);
                result.Y += parameters.GridEmitterSize.Height * random.NextFloat();
            }
        }
    }

    public class FilledCircleEmitter : EmitterAbstractFunction
    {
        public FilledCircleEmitter()
            : base(EmitterFunctions.FilledCircleFunction)
        { }

        public override void Emit(XorshiftRandom random, in EmitterFunctionParameters parameters, out Vector2D result)
        {
            float cosine;
            float sine;

            var multiplier = random.NextFloat();

            // 6.2831855f is 2π, which turns a uniform value into an angle.
            MathHelper.CosSin(multiplier * 6.2831855f, out cosine, out sine);

            // Taking the square root of the uniform value spreads points evenly over the disc's
            // area instead of bunching them at the centre, because area grows with the square of
            // the radius.
            multiplier = parameters.CircleEmitterRadius * (float)Math.Sqrt(random.NextFloat());

            // An angle of 0 points along +Y and increasing angles turn toward −X. For example, a
            // quarter turn gives (−r, 0).
            result.X = multiplier * -sine;
            result.Y = multiplier * cosine;
        }
    }

    public class EmptyCircleEmitter : EmitterAbstractFunction
    {
        public EmptyCircleEmitter()
            : base(EmitterFunctions.EmptyCircleFunction)
        { }

        public override void Emit(XorshiftRandom random, in EmitterFunctionParameters parameters, out Vector2D result)
        {
            float cosine;
            float sine;

            // Unlike the filled circle, the radius is fixed, so every point lies on the outline.
            MathHelper.CosSin(random.NextFloat() * 6.2831855f, out cosine, out sine);

            result.X = parameters.CircleEmitterRadius * -sine;
            result.Y = parameters.CircleEmitterRadius * cosine;
        }
    }

    public class CubicBezierEmitter : EmitterAbstractFunction
    {
        /// <summary>
        /// Holds the cumulative length of the curves up to and including curve i, divided by the
        /// total length, so the last entry is 1.
        /// </summary>
        private float[] _normalizedLength;

        public CubicBezierEmitter()
            : base(EmitterFunctions.CubicBezierFunction) 
        {
            _normalizedLength = EmptyArray<float>.Instance;
        }

        public override void Prepare(in EmitterFunctionParameters parameters)
        {
            var lines = parameters.CubicBezier;

            // Each curve uses four control points; points past the last full group of four are
            // ignored.
            var count = lines.Length >> 2;

            // The array is reallocated only when the curve count changes, so repeated Prepare
            // calls with input of the same size reuse it.
            if (count != _normalizedLength.Length)
            {
                _normalizedLength = new float[count];
            }

            float allLength = 0f;

            for (int i = 0; i < _normalizedLength.Length; i++)
            {
                ref var p1 = ref lines[i * 4];
                ref var p2 = ref lines[i * 4 + 1];
                ref var p3 = ref lines[i * 4 + 2];
                ref var p4 = ref lines[i * 4 + 3];

                // Approximates arc length with eight chords between samples at t = 0, 0.125, …, 1.
                // _p2 and _p3 alternate as the previous and current sample.
                Vector2D.CubicBezierInterpolation(in p1, in p2, in p3, in p4, 0.125f, out Vector2D _p2);
                Vector2D.Subtract(in _p2, in p1, out Vector2D temp1);
                allLength += Vector2D.Length(in temp1);

                Vector2D.CubicBezierInterpolation(in p1, in p2, in p3, in p4, 0.2500f, out Vector2D _p3);
                Vector2D.Subtract(in _p3, in _p2, out temp1);
                allLength += Vector2D.Length(in temp1);

                Vector2D.CubicBezierInterpolation(in p1, in p2, in p3, in p4, 0.3750f, out _p2);
                Vector2D.Subtract(in _p2, in _p3, out temp1);
                allLength += Vector2D.Length(in temp1);

                Vector2D.CubicBezierInterpolation(in p1, in p2, in p3, in p4, 0.5000f, out _p3);
                Vector2D.Subtract(in _p3, in _p2, out temp1);
                allLength += Vector2D.Length(in temp1);

                Vector2D.CubicBezierInterpolation(in p1, in p2, in p3, in p4, 0.6250f, out _p2);
                Vector2D.Subtract(in _p2, in _p3, out temp1);
                allLength += Vector2D.Length(in temp1);

                Vector2D.CubicBezierInterpolation(in p1, in p2, in p3, in p4, 0.7500f, out _p3);
                Vector2D.Subtract(in _p3, in _p2, out temp1);
                allLength += Vector2D.Length(in temp1);

                Vector2D.CubicBezierInterpolation(in p1, in p2, in p3, in p4, 0.8750f, out _p2);
                Vector2D.Subtract(in _p2, in _p3, out temp1);
                allLength += Vector2D.Length(in temp1);

                Vector2D.Subtract(in p4, in _p2, out temp1);
                allLength += Vector2D.Length(in temp1);

                // Stores the running total, not this curve's own length.
                _normalizedLength[i] = allLength;
            }

            // With no curves this is 1/0, and the next loop has nothing to scale. With curves of
            // zero total length the entries become NaN, and Emit then returns Zero.
            allLength = 1f / allLength;

            for (int i = 0; i < _normalizedLength.Length; i++)
            {
                _normalizedLength[i] *= allLength;
            }
        }

        public override void Emit(XorshiftRandom random, in EmitterFunctionParameters parameters, out Vector2D result)
        {
            var lines = parameters.CubicBezier;

            var multiplier = random.NextFloat();
            float lastLength = 0f;

            // Finds the curve whose slice of the table contains the random value. For example,
            // lengths 30 and 10 give the table [0.75, 1], and a value of 0.8 selects curve 1 with
            // t = (0.8 − 0.75)/0.25 = 0.2.
            for (int i = 0; i < _normalizedLength.Length; i++)
            {
                // A curve of zero length has an empty slice and is never chosen, which also keeps
                // totalLength from being zero.
                if (multiplier >= lastLength && multiplier < _normalizedLength[i])
                {
                    var totalLength = _normalizedLength[i] - lastLength;
                    var localLength = multiplier - lastLength;

                    // t is linear within the curve's share, so points are spread evenly across
                    // curves by length but spaced by the curve parameter within each curve.
                    Vector2D.CubicBezierInterpolation(in lines[i * 4], in lines[i * 4 + 1], 
                        in lines[i * 4 + 2], in lines[i * 4 + 3], localLength / totalLength, out result);
                    return;
                }

                lastLength = _normalizedLength[i];
            }

            // Reached when the table is empty or no slice matched.
            result = Vector2D.Zero;
        }
    }

    public class PointLineEmitter : EmitterAbstractFunction
    {
        /// <summary>
        /// Uses the same cumulative, normalised layout as CubicBezierEmitter, with one entry per
        /// segment.
        /// </summary>
        private float[] _normalizedLength;

        public PointLineEmitter()
            : base(EmitterFunctions.PointLineFunction)
        {
            _normalizedLength = EmptyArray<float>.Instance;
        }

        public override void Prepare(in EmitterFunctionParameters parameters)
        {
            var lines = parameters.PointLines;
            // Each segment uses two points; a trailing odd point is ignored.
            var count = lines.Length >> 1;

            if (count != _normalizedLength.Length)
            {
                _normalizedLength = new float[count];
            }

            float allLength = 0f;

            for (int i = 0; i < _normalizedLength.Length; i++)
            {
                // Segment i runs from lines[2i] to lines[2i+1], so segments need not join.
                Vector2D.Subtract(in lines[i * 2 + 1], in lines[i * 2], out Vector2D temp);

                allLength += Vector2D.Length(in temp);
                _normalizedLength[i] = allLength;
            }

            allLength = 1f / allLength;

            for (int i = 0; i < _normalizedLength.Length; i++)
            {
                _normalizedLength[i] *= allLength;
            }
        }

        public override void Emit(XorshiftRandom random, in EmitterFunctionParameters parameters, out Vector2D result)
        {
            var lines = parameters.PointLines;

            var multiplier = random.NextFloat();
            var lastLength = 0f;

            for (int i = 0; i < _normalizedLength.Length; i++)
            {
                // Uses the same slice search as the Bézier emitter. Because the interpolation is
                // linear, points are spread evenly by length along all segments.
                if (multiplier >= lastLength && multiplier < _normalizedLength[i])
                {
                    var totalLength = _normalizedLength[i] - lastLength;
                    var localLength = multiplier - lastLength;

                    Vector2D.LinearInterpolation(in lines[i * 2], in lines[i * 2 + 1], localLength / totalLength, out result);
                    return;
                }

                lastLength = _normalizedLength[i];
            }

            result = Vector2D.Zero;
        }
    }
}
