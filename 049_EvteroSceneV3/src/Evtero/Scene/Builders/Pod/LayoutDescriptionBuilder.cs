/*
 * Turns a POD mesh's vertex attributes into a vertex layout with one interleaved slot, whose
 * stride is the position data's stride. The slot always has a position element, plus one element
 * each for normals, tangents, colors and texture coordinates whose component count is above zero,
 * in that order. A first pass counts the elements to size the array, and a second pass fills it
 * and gathers the define bits. Format maps each attribute's data type and component count to a
 * vertex format.
 */
namespace Evtero.Scene.Builders.Pod
{
    using System;

    using Evtero.Graphics.VertexLayout;
    using Evtero.Resource.Pod;

    public static class LayoutDescriptionBuilder
    {
        #region Methods

        public static LayoutDescription BuildLayout(Evtero.Resource.Pod.Mesh mesh)
        {
            // Starts at 1 for the position element, which is added without checking the vertex
            // component count; example: normals and UVs only give 3 elements.
            int elementsCount = 1;
            if (mesh.Normals.NumComponents > 0)
            {
                elementsCount++;
            }
            if (mesh.Tangent.NumComponents > 0)
            {
                elementsCount++;
            }
            if (mesh.Colors.NumComponents > 0)
            {
                elementsCount++;
            }
            if (mesh.Uvw.NumComponents > 0)
            {
                elementsCount++;
            }
            var elements = new VertexElement[elementsCount];
            // The position bit is always set; each present attribute ORs in its own bit below
            // (the common define bits the 3D programs read).
            ulong defines = Graphics.CommonDefines.Position3D;
            elements[0] = new VertexElement(
                (int)mesh.Vertices.DataArray[0],
                Format(mesh.Vertices),
                VertexUsage.Position,
                0);
            // The counter is reused as the write position, so the second pass must test the
            // attributes in the same order as the first.
            elementsCount = 1;
            if (mesh.Normals.NumComponents > 0)
            {
                defines |= Graphics.CommonDefines.Normals;
                elements[elementsCount++] = new VertexElement(
                    (int)mesh.Normals.DataArray[0],
                    Format(mesh.Normals),
                    VertexUsage.Normal,
                    0);
            }
            if (mesh.Tangent.NumComponents > 0)
            {
                defines |= Graphics.CommonDefines.Tangent;
                elements[elementsCount++] = new VertexElement(
                                                 (int)mesh.Tangent.DataArray[0],
                                                 Format(mesh.Tangent),
                                                 VertexUsage.Tangent,
                                                 0);
            }
            if (mesh.Colors.NumComponents > 0)
            {
                defines |= Graphics.CommonDefines.Color;
                elements[elementsCount++] = new VertexElement(
                             (int)mesh.Colors.DataArray[0],
                             Format(mesh.Colors),
                             VertexUsage.PrimaryColor,
                             0);
            }
            if (mesh.Uvw.NumComponents > 0)
            {
                defines |= Graphics.CommonDefines.Uv;
                // Texture coordinates are the last element, so the write position is not advanced;
                // for the normals-and-UVs example this writes index 2 with defines Position3D,
                // Normals and Uv.
                elements[elementsCount] = new VertexElement(
                                               (int)mesh.Uvw.DataArray[0],
                                               Format(mesh.Uvw),
                                               VertexUsage.TexCoords0,
                                               0);
            }
            return new LayoutDescription(
                defines,
                new[] { new SlotDescription((int)mesh.Vertices.Stride, elements) });
        }

        /// <summary>
        /// Float32 data needs 2 or 3 components (Vector2 or Vector3). Float16 data becomes
        /// HalfVector4 whatever its component count.
        /// </summary>
        private static VertexFormat Format(Data data)
        {
            switch (data.Type)
            {
                case DataType.Float32:

                    switch (data.NumComponents)
                    {
                        case 2:

                            return VertexFormat.Vector2;

                        case 3:
                            return VertexFormat.Vector3;
                    }

                    break;

                case DataType.Float16:
                    return VertexFormat.HalfVector4;

            }
            // Any other type, or Float32 with another component count, throws
            // NotSupportedException and stops the whole mesh build.
            throw new NotSupportedException();
        }

        #endregion
    }
}
