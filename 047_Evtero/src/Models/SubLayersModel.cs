/*
 * Keeps a local position and colour for each sub-layer and writes their world versions into arrays
 * supplied by the caller. The setters mark what changed with bits in Dirty, and
 * CalculateWorldParams recomputes only the parts those bits, or the transform's world flags, call
 * for. Only the first ActiveLayersCount entries are processed.
 */
using System;

namespace Evtero.Models
{
    public class SubLayersModel : AbstractModel
    {
        internal int activeLayers;
        internal Vector2D[] positions;
        internal Vector2D[] worldPositions;
        internal Color[] colors;
        internal Color[] worldColors;
        public byte Dirty;

        public SubLayersModel(Vector2D[] worldPos, Color[] worldcol)
        {            
            // The world arrays are kept as given rather than copied, so the results appear
            // directly in the caller's arrays; the local arrays are sized to match them.
            worldPositions = worldPos;
            worldColors = worldcol;
            positions = new Vector2D[worldPositions.Length];
            colors = new Color[worldColors.Length];

            for (int i = 0; i < colors.Length; i++)
                colors[i] = Color.White;

            // Set to 7 so that bits 1 and 4, the two that CalculateWorldParams tests, force a full
            // first calculation.
            Dirty = 7;            
        }

        public int ActiveLayersCount
        {
            get { return activeLayers; }
            // Capped at the array length, so asking for 10 layers with 6 slots gives 6; any change
            // marks everything dirty.
            set { activeLayers = Math.Min(value, positions.Length); Dirty = 7; }
        }

        public void SetPosition(int layer, Vector2D position)
        {
            positions[layer] = position;
            Dirty |= 1;
        }

        public Vector2D GetPosition(int layer)
        {
            return positions[layer];
        }

        public void SetColor(int layer, Color color)
        {
            colors[layer] = color;
            Dirty |= 4;
        }

        public Color GetColor(int layer)
        {
            return colors[layer];
        }
       
        public void CalculateWorldParams(TransformModel model, TransformModel parentModel)
        {            
            // The transform's WorldDirty is ORed in, so a world change of the transform in bit 1
            // or 4 also triggers a recompute.
            byte dirty = (byte)(Dirty | model.WorldDirty);

            if (dirty != 0)
            {
                if ((dirty & 1) != 0)
                    for (int i = 0; i < activeLayers; i++)
                    {
                        // Each local position is rotated and scaled by the world matrix and then
                        // offset by the world position.
                        Matrix2D.Multiply(ref model.WorldTransform.Transform, ref positions[i], out worldPositions[i]);
                        Vector2D.Add(ref worldPositions[i], ref model.WorldTransform.Position, out worldPositions[i]);
                    }

                if ((dirty & 4) != 0)                
                    for (int i = 0; i < activeLayers; i++)
                        Color.Multiply(ref colors[i], ref parentModel.WorldColor, out worldColors[i]);

                // Cleared as a whole even when only one part was recomputed.
                Dirty = 0;                
            }            
        }                 
    }
}
