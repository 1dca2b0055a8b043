/*
 * Numbers the deferred command kinds as int constants, each one more than the one before, starting
 * from Clear at 0. The values run 0 through Count minus 1 without gaps.
 */
namespace Evtero.Graphics.Deferred
{
    public static class CommandType
    {
        public const int Clear = 0;

        /// <summary>
        /// Inserting a constant into this chain shifts every later value, Count included.
        /// </summary>
        public const int SetData = Clear + 1;

        public const int SetSubData = SetData + 1;

        public const int Draw = SetSubData + 1;

        public const int DrawIndexed = Draw + 1;

        public const int DrawIndexedInstanced = DrawIndexed + 1;

        public const int Map = DrawIndexedInstanced + 1;

        public const int SetProgramData = Map + 1;

        public const int TextureData = SetProgramData + 1;

        public const int TextureSubData = TextureData + 1;

        public const int GenerateMips = TextureSubData + 1;

        /// <summary>
        /// With GenerateMips at 10, Count comes to 11.
        /// </summary>
        public const int Count = GenerateMips + 1;
    }
}
