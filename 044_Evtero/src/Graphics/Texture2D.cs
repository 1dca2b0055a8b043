/*
 * Describes mip levels and their surface data. LevelDescription.Make works out each level's width,
 * height and row pitch by halving down from the top size. MipmapArray pairs such levels with a
 * two-dimensional array of data pointers, and its Make builds the single-level case.
 */
using System;
using Evtero.Graphics.Buffers;
using Evtero.Utils;

namespace Evtero.Graphics {
    public struct LevelDescription {
        public int Width;
        public int Height;
        public int Pitch;

        public static LevelDescription[] Make(SurfaceFormat format, int width, int height, int levelCount) {
            if (levelCount == 0) {
                // A level count of 0 asks for the full chain down to 1×1, which is
                // floor(log2(larger side)) + 1 levels. For 256×64 that is 8 + 1 = 9 levels ending
                // 4×1, 2×1, 1×1, because a side halved to 0 is raised back to 1 before it is
                // stored.
                levelCount = (int) Math.Log(Math.Max(width, height), 2) + 1;
            }

            var result = new LevelDescription[levelCount];
            for (int i = 0; i < result.Length; i++) {
                if (width < 1) {
                    width = 1;
                }

                if (height < 1) {
                    height = 1;
                }

                result[i].Width = width;
                result[i].Height = height;
                // The pitch is the surface size of one row at this level's width.
                result[i].Pitch = Texture.SurfaceSize(format, width, 1);

                width >>= 1;
                height >>= 1;
            }

            return result;
        }
    }

    public struct MipmapArray {
        /// <summary>
        ///     Массив, описывающий дополнительные уровни детализации
        /// </summary>
        public readonly LevelDescription[] Descriptions;

        /// <summary>
        ///     Упорядоченный по индификатору грани массив данных
        /// </summary>
        public readonly IntPtr[,] Data;

        public MipmapArray(LevelDescription[] descriptions, IntPtr[,] data = null) {
            Descriptions = descriptions;
            Data = data;
        }

        public static MipmapArray Make(SurfaceFormat format, int width, int height, IntPtr data = default) {
            return new MipmapArray(new[] {
                new LevelDescription {
                    Width = width,
                    Height = height,
                    Pitch = Texture.SurfaceSize(format, width, 1)
                }
            }, data == IntPtr.Zero ? null : new[,] {{data}});
        }
    }
}
