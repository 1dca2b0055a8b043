/*
 * Keeps local colour correction values and composes them with a parent's world values into world
 * values. Setters mark Dirty; CalculateWorldParams recomputes only when this model or its parent
 * changed, and sets WorldDirty so children calculated after it recompute too, which means parents
 * must be calculated before their children in a pass. Brightness and hue add along the chain,
 * contrast and saturation multiply, and colour offsets are summed with ColorF.Add.
 */
namespace Evtero.Models
{
    public class ColorCorrectionModel : AbstractModel
    {
        internal float brightness;
        internal float contrast;
        internal float saturation;
        internal float hue;
        /// <summary>
        /// Composed results; starting at 0 for the added values and 1 for the multiplied ones makes
        /// an unparented model neutral to its children.
        /// </summary>
        internal float worldBrightness;
        internal float worldContrast;
        internal float worldSaturation;
        internal float worldHue;
        internal ColorF colorOffset;
        internal ColorF worldColorOffset;
        public bool Dirty;
        /// <summary>
        /// True when the last CalculateWorldParams recomputed world values; children OR it into
        /// their own check.
        /// </summary>
        public bool WorldDirty;

        /// <summary>
        /// Copies the defaults into world values and clears both flags, so Identity as a parent
        /// never forces a child to recompute.
        /// </summary>
        protected static ColorCorrectionModel CreateIdentityCorrectionModel()
        {
            var identity = new ColorCorrectionModel();

            identity.CalculateWorldParams();
            identity.Dirty = false;
            identity.WorldDirty = false;

            return identity;
        }

        public ColorCorrectionModel()
        {
            brightness = 0;
            contrast = 1;
            saturation = 1;
            hue = 0;

            worldBrightness = 0;
            worldContrast = 1;
            worldSaturation = 1;
            worldHue = 0;

            // Starts dirty so the first CalculateWorldParams fills world values from the locals.
            Dirty = true;
        }

        public float Brightness
        {
            get => brightness;
            set
            {
                brightness = value;
                Dirty = true;
            }
        }

        public float Contrast
        {
            get => contrast;
            set
            {
                contrast = value;
                Dirty = true;
            }
        }

        public float Saturation
        {
            get => saturation;
            set
            {
                saturation = value;
                Dirty = true;
            }
        }

        public float Hue
        {
            get => hue;
            set
            {
                hue = value;
                Dirty = true;
            }
        }

        public ColorF ColorOffset
        {
            get => colorOffset;
            set
            {
                colorOffset = value;
                Dirty = true;
            }
        }

        /// <summary>
        /// Writes one component of the struct field in place; this works because colorOffset is a
        /// field, not a property returning a copy.
        /// </summary>
        public float ColorOffsetR
        {
            get => colorOffset.R;
            set
            {
                colorOffset.R = value;
                Dirty = true;
            }
        }

        public float ColorOffsetG
        {
            get => colorOffset.G;
            set
            {
                colorOffset.G = value;
                Dirty = true;
            }
        }

        public float ColorOffsetB
        {
            get => colorOffset.B;
            set
            {
                colorOffset.B = value;
                Dirty = true;
            }
        }

        public float ColorOffsetA
        {
            get => colorOffset.A;
            set
            {
                colorOffset.A = value;
                Dirty = true;
            }
        }

        public float WorldBrightness
        {
            get => worldBrightness;
        }

        public float WorldContrast
        {
            get => worldContrast;
        }

        public float WorldSaturation
        {
            get => worldSaturation;
        }

        public float WorldHue
        {
            get => worldHue;
        }

        public ColorF WorldColorOffset
        {
            get => worldColorOffset;
        }

        public void CalculateWorldParams()
        {
            // Root variant: copies the locals unchanged, and WorldDirty mirrors Dirty before it is
            // cleared, so an unchanged root tells children nothing changed.
            WorldDirty = Dirty;
            if (WorldDirty)
            {
                Dirty = false;
                worldBrightness = brightness;
                worldContrast = contrast;
                worldSaturation = saturation;
                worldHue = hue;
                worldColorOffset = colorOffset;
            }
        }


        public void CalculateWorldParams(ColorCorrectionModel parentModel)
        {
            // Example: parent worldContrast 2 with contrast 0.5 gives 1, and parent
            // worldBrightness 0.1 with brightness 0.2 gives 0.3.
            WorldDirty = parentModel.WorldDirty | Dirty;
            if (WorldDirty)
            {
                Dirty = false;
                worldBrightness = parentModel.worldBrightness + brightness;
                worldContrast = parentModel.worldContrast * contrast;
                worldSaturation = parentModel.worldSaturation * saturation;
                worldHue = parentModel.worldHue + hue;
                ColorF.Add(ref parentModel.worldColorOffset, ref colorOffset, out worldColorOffset);
            }
        }

        public static readonly ColorCorrectionModel Identity =
            CreateIdentityCorrectionModel();

        public static readonly int IntType = ModelsRegistrator.DefaultModelsRegistrator.ColorCorrectionModelTypeInt;
    }
}
