/*
 * Counts draw calls and vertices for the frame in progress. EndFrame copies the running totals
 * into the Frame* fields, which then describe the last finished frame, and zeroes the counters.
 */
namespace Evtero.Graphics {
    public struct FrameStatistic {
        public int FrameDrawCallsCount;

        public int FrameVerticesCount;

        public int DrawCallsCount;

        private int _verticesCount;

        public void DrawCall(int verticesCount) {
            _verticesCount += verticesCount;
            DrawCallsCount++;
        }

        public void EndFrame() {
            FrameDrawCallsCount = DrawCallsCount;
            FrameVerticesCount = _verticesCount;

            DrawCallsCount = 0;
            _verticesCount = 0;
        }
    }
}
