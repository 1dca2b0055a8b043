/*
 * Static profiling counters: memory totals per allocator, per-frame node and pixel counts,
 * per-pass timings, and the loaded content manager tags. Every recording method carries
 * [Conditional("PROFILE")], so builds without that symbol drop those calls and the getters keep
 * their initial values. Memory totals are updated with Interlocked and the tag list is changed
 * under a lock. The frame counters, pixel sums and shared Stopwatch are plain statics. Expected
 * order: SetPasses once, then in each frame PassStart/PassEnd pairs in sequence, then EndFrame.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Evtero.Utils
{
    public static class PerformanceCollector
    {
        /// <summary>
        /// Pass names set by SetPasses; entry i matches PassTimings[i].
        /// </summary>
        public static string[] Passes;

        private static readonly List<string> _loadedContentManagers = new List<string>();
        /// <summary>
        /// A single stopwatch serves both pass and pulsate timing, so those two measurements must
        /// not overlap.
        /// </summary>
        private static readonly Stopwatch Watch = new Stopwatch();

        private static double[] _passTimings;

        private static double _pulsateDuration;

        private static int _textureAlloc;
        private static int _binkAlloc;
        /// <summary>
        /// _drawingPixels holds the last completed frame's total, while _curDrawingPixels
        /// accumulates the frame in progress.
        /// </summary>
        private static float _drawingPixels;
        private static float _curDrawingPixels;

        public static float DrawnPixels
        {
            get { return _drawingPixels; }
        }

        public static int BinkMemory
        {
            get { return _binkAlloc; }
        }

        private static readonly object _lockedObject = new object();

        private static int _audioBufferAlloc;

        public static int AudioBufferMemory
        {
            get { return _audioBufferAlloc; }
        }

        private static int _freeTypeAlloc;

        public static int FreeTypeMemory
        {
            get { return _freeTypeAlloc; }
        }

        public static int TextureMemory
        {
            get { return _textureAlloc; }
        }

        public static double PulsateDuration
        {
            get { return _pulsateDuration; }
        }

        public static double[] PassTimings
        {
            get { return _passTimings; }
        }

        public static IReadOnlyList<string> LoadedContentManagers
        {
            get { return _loadedContentManagers; }
        }

        private static int _updatedNode;
        private static int _spriteNode;
        private static int _textNode;
        private static int _maskNode;
        private static int _renderTargetNode;
        private static int _particles;
        /// <summary>
        /// Index of the pass being timed. It is -1 between frames, so the first PassStart moves it
        /// to 0.
        /// </summary>
        private static int _passId = -1;

        public static int UpdatedNode
        {
            get { return _updatedNode; }
        }

        public static int SpriteNode
        {
            get { return _spriteNode; }
        }

        public static int TextNode
        {
            get { return _textNode; }
        }

        public static int Particles
        {
            get { return _particles; }
        }

        public static int MaskNode
        {
            get { return _maskNode; }
        }

        public static int RenderTargetNode
        {
            get { return _renderTargetNode; }
        }

        [Conditional("PROFILE")]
        public static void TextureAlloc(int bytes)
        {
            // Atomic, so concurrent allocations on several threads cannot lose updates;
            // TextureFree subtracts the same way.
            Interlocked.Add(ref _textureAlloc, bytes);
        }

        [Conditional("PROFILE")]
        public static void TextureFree(int bytes)
        {
            Interlocked.Add(ref _textureAlloc, -bytes);
        }

        [Conditional("PROFILE")]
        public static void EndFrame()
        {
            // Publishes this frame's pixel total and zeroes the per-frame counters. Memory totals
            // and pass timings are left as they are.
            _passId = -1;
            _drawingPixels = _curDrawingPixels;
            _curDrawingPixels = 0;

            _updatedNode = 0;
            _spriteNode = 0;
            _textNode = 0;
            _particles = 0;
            _maskNode = 0;
            _renderTargetNode = 0;
        }

        [Conditional("PROFILE")]
        public static void PassStart()
        {
            // The k-th PassStart after EndFrame writes slot k-1. If more passes are started than
            // SetPasses declared, PassEnd throws IndexOutOfRangeException.
            _passId++;
            Watch.Restart();
        }

        [Conditional("PROFILE")]
        public static void PassEnd()
        {
            Watch.Stop();
            // Stores the elapsed milliseconds for the current pass. SetPasses must have run first,
            // or _passTimings is null.
            _passTimings[_passId] = Watch.Elapsed.TotalMilliseconds;
        }

        [Conditional("PROFILE")]
        public static void PulsateStart()
        {
            Watch.Restart();
        }

        [Conditional("PROFILE")]
        public static void PulsateEnd()
        {
            Watch.Stop();
            // Only the most recent pulsate duration is kept.
            _pulsateDuration = Watch.Elapsed.TotalMilliseconds;
        }

        [Conditional("PROFILE")]
        public static void BinkAlloc(int bytes)
        {
            Interlocked.Add(ref _binkAlloc, bytes);
        }

        [Conditional("PROFILE")]
        public static void BinkFree(int bytes)
        {
            Interlocked.Add(ref _binkAlloc, -bytes);
        }

        [Conditional("PROFILE")]
        public static void AudioBufferAlloc(int bytes)
        {
            Interlocked.Add(ref _audioBufferAlloc, bytes);
        }

        [Conditional("PROFILE")]
        public static void AudioBufferFree(int bytes)
        {
            Interlocked.Add(ref _audioBufferAlloc, -bytes);
        }

        [Conditional("PROFILE")]
        public static void FreeTypeAlloc(int bytes)
        {
            Interlocked.Add(ref _freeTypeAlloc, bytes);
        }

        [Conditional("PROFILE")]
        public static void FreeTypeFree(int bytes)
        {
            Interlocked.Add(ref _freeTypeAlloc, -bytes);
        }

        [Conditional("PROFILE")]
        public static void SetPasses(params string[] passes)
        {
            // A new array discards earlier timings, and its length fixes how many passes a frame
            // can time.
            _passTimings = new double[passes.Length];
            Passes = passes;
        }

        [Conditional("PROFILE")]
        public static void ContentManagerLoad(string tag)
        {
            lock (_lockedObject)
            {
                // The list accepts duplicates, and Remove deletes only the first matching tag, so
                // each load needs its own unload.
                _loadedContentManagers.Add(tag);
            }
        }

        [Conditional("PROFILE")]
        public static void ContentManagerUnload(string tag)
        {
            lock (_lockedObject)
            {
                _loadedContentManagers.Remove(tag);
            }
        }

        [Conditional("PROFILE")]
        public static void AddDrawingTriangle(in Vector2D v1, in Vector2D v2, in Vector2D v3, float multiplier = 1)
        {
            // Adds |cross| × multiplier, which with a multiplier of 1 is twice the triangle's
            // area; the sign only reflects winding. For (0,0), (10,0), (0,10), the edges are
            // (-10,0) and (10,-10), so it adds 100 for an area of 50.
            Vector2D p1, p2;
            Vector2D.Subtract(v1, v2, out p1);
            Vector2D.Subtract(v2, v3, out p2);

            float cross;
            Vector2D.Cross(p1, p2, out cross);

            _curDrawingPixels += cross > 0 ? (cross * multiplier) : (-cross * multiplier);
        }

        [Conditional("PROFILE")]
        public static void AddDrawingQuad(float width, float height)
        {
            // Adds the absolute area, so a negative width or height still counts: -4 by 5 adds 20.
            _curDrawingPixels += width * height >= 0 ? width * height : -(width * height);
        }

        [Conditional("PROFILE")]
        public static void AddUpdatedNode()
        {
            // The node counters are plain increments that EndFrame resets to zero.
            ++_updatedNode;
        }

        [Conditional("PROFILE")]
        public static void AddSpriteNode()
        {
            ++_spriteNode;
        }

        [Conditional("PROFILE")]
        public static void AddTextNode()
        {
            ++_textNode;
        }

        [Conditional("PROFILE")]
        public static void AddMaskNode()
        {
            ++_maskNode;
        }

        [Conditional("PROFILE")]
        public static void AddRenderTargetNode()
        {
            ++_renderTargetNode;
        }

        [Conditional("PROFILE")]
        public static void AddParticle()
        {
            ++_particles;
        }
    }
}
