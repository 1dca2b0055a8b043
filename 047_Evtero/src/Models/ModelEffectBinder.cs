/*
 * Copies parameters from an object's array of models into a graphics effect just before the effect
 * is used. The constructor builds a table of setter delegates indexed by effect type id.
 * ApplyModelsToEffect picks the entry for the effect's IntType and runs it, and effect types with
 * no entry are left untouched. Each setter reads the models it needs from the collection by model
 * type id, casts the effect to its concrete class and copies values across. The colour setters
 * leave the effect unchanged when their model is absent, while the mask setters first clear the
 * mask flags so that a missing mask model turns masking off.
 */
using System;
using Evtero.Graphics.Effects;
using Evtero.Graphics.States;

namespace Evtero.Models
{
    public class ModelEffectBinder
    {
        /// <summary>
        /// Shared instance; each instance builds its own table once, in its constructor.
        /// </summary>
        public static ModelEffectBinder DefaultModelEffectBinder = new ModelEffectBinder();
        /// <summary>
        /// Indexed by effect IntType; slots for effect types that get no setter stay null.
        /// </summary>
        readonly Action<AbstractModel[], Effect>[] _functions;
        
        static Action<AbstractModel[], Effect>[] SetParamsFunctions()
        {
            // The length is the effect registrator's type count, so every registered effect id has
            // a slot.
            var actions = new Action<AbstractModel[], Effect>[EffectRegistrator.DefaultEffectRegistrator.IntTypesCount];
            
            actions[VertexColor.IntType] = SetVertexColorParams;
            actions[Brightness.IntType] = SetBrightnessParams;
            actions[Contrast.IntType] = SetContrastParams;
            actions[Saturation.IntType] = SetSaturationParams;
            actions[Hue.IntType] = SetHueParams;
            actions[ColorOffset.IntType] = SetColorOffsetParams;
            actions[Mask.IntType] = SetMaskParams;
            actions[MultiMask.IntType] = SetMultiMaskParams;
            // Joint and Joint2 each do the work of several single-purpose setters in one effect:
            // vertex colour, colour correction, and either a single mask or a multi-mask.
            actions[Joint.IntType] = SetJointParams;
            actions[Joint2.IntType] = SetJoint2Params;
            actions[MultiLight.IntType] = SetMultiLightParams;

            return actions;
        }

        public ModelEffectBinder()
        {
            _functions = SetParamsFunctions();
        }

        static void SetVertexColorParams(AbstractModel[] collection, Effect effect)
        {
            // The collection is indexed by model IntType, and a slot for a model the object lacks
            // is null, so every setter checks before using it.
            var vertexColorModel = (VertexColorModel)collection[VertexColorModel.IntType];
            if (vertexColorModel == null) return;
            ((VertexColor)effect).TextureFunction = vertexColorModel.TextureFunction;
        }

        static void SetBrightnessParams(AbstractModel[] collection, Effect effect)
        {
            // Brightness, contrast, saturation, hue and colour offset all read the same
            // ColorCorrectionModel, and each copies one of its world values.
            var colorCorrectionModel = (ColorCorrectionModel)collection[ColorCorrectionModel.IntType];
            if (colorCorrectionModel == null) return;
            ((Brightness)effect).BrightnessFactor = colorCorrectionModel.worldBrightness;
        }

        static void SetContrastParams(AbstractModel[] collection, Effect effect)
        {
            var colorCorrectionModel = (ColorCorrectionModel)collection[ColorCorrectionModel.IntType];
            if (colorCorrectionModel == null) return;
            ((Contrast)effect).ContrastScale = colorCorrectionModel.worldContrast;
        }

        static void SetSaturationParams(AbstractModel[] collection, Effect effect)
        {
            var colorCorrectionModel = (ColorCorrectionModel)collection[ColorCorrectionModel.IntType];
            if (colorCorrectionModel == null) return;
            ((Saturation)effect).SaturationScale = colorCorrectionModel.worldSaturation;
        }

        static void SetHueParams(AbstractModel[] collection, Effect effect)
        {
            var colorCorrectionModel = (ColorCorrectionModel)collection[ColorCorrectionModel.IntType];
            if (colorCorrectionModel == null) return;
            ((Hue)effect).HueAngle = colorCorrectionModel.worldHue;
        }

        static void SetColorOffsetParams(AbstractModel[] collection, Effect effect)
        {
            var colorCorrectionModel = (ColorCorrectionModel)collection[ColorCorrectionModel.IntType];
            if (colorCorrectionModel == null) return;
            ((ColorOffset)effect).SetColor(ref colorCorrectionModel.worldColorOffset);
        }

        static void SetMaskParams(AbstractModel[] collection, Effect effect)
        {
            var mask = (Mask)effect;
            // Cleared before the null check, so an object without a MaskModel draws unmasked
            // rather than keeping flags left by an earlier call.
            mask.MaskFlags = (MaskFlags)0;
            var maskModel = (MaskModel)collection[MaskModel.IntType];
            if (maskModel == null) return;
            // Takes bits 1 and 2 of the model flags and moves them down to bits 0 and 1; for
            // example Flags 6 gives (6 & 6) >> 1 = 3, and Flags 2 gives 1.
            mask.MaskFlags = (MaskFlags)(((int)maskModel.Flags & 6) >> 1);
            mask.SetMaskParameters(maskModel.MaskTexture, ref maskModel.SourcePosition, ref maskModel.WorldTransform);
        }

        static void SetMultiMaskParams(AbstractModel[] collection, Effect effect)
        {
            var mask = (MultiMask)effect;
            // Only the flags are cleared here; Mode and the unit parameters keep their earlier
            // values when the model is missing or holds fewer masks.
            mask.MaskFlags = (MultiMaskFlags)0;
            var multiMaskModel = (MultiMaskModel)collection[MultiMaskModel.IntType];
            if (multiMaskModel == null) return;
            mask.Mode = multiMaskModel.MaskMode;
            // Units are filled in order and the method returns at the first unused one, so at most
            // four masks, the MultiMaskModel capacity, are applied.
            if (multiMaskModel.ModelsCount <= 0) return;
            MaskModel maskModel = multiMaskModel.MaskModels[0];
            // Each mask's two flag bits land in their own pair: mask 0 in bits 0-1, mask 1 (left
            // 1) in bits 2-3, mask 2 (left 3) in bits 4-5, mask 3 (left 5) in bits 6-7; with Flags
            // 6 on all four the result is 3 + 12 + 48 + 192 = 255.
            mask.MaskFlags |= (MultiMaskFlags)(((int)maskModel.Flags & 6) >> 1);
            mask.SetMaskUnitParameters1(maskModel.MaskTexture, ref maskModel.WorldTransform);
            if (multiMaskModel.ModelsCount <= 1) return;
            maskModel = multiMaskModel.MaskModels[1];
            mask.MaskFlags |= (MultiMaskFlags)(((int)maskModel.Flags & 6) << 1);
            mask.SetMaskUnitParameters2(maskModel.MaskTexture, ref maskModel.WorldTransform);
            if (multiMaskModel.ModelsCount <= 2) return;
            maskModel = multiMaskModel.MaskModels[2];
            mask.MaskFlags |= (MultiMaskFlags)(((int)maskModel.Flags & 6) << 3);
            mask.SetMaskUnitParameters3(maskModel.MaskTexture, ref maskModel.WorldTransform);
            if (multiMaskModel.ModelsCount <= 3) return;
            maskModel = multiMaskModel.MaskModels[3];
            mask.MaskFlags |= (MultiMaskFlags)(((int)maskModel.Flags & 6) << 5);
            mask.SetMaskUnitParameters4(maskModel.MaskTexture, ref maskModel.WorldTransform);
        }

        static void SetJointParams(AbstractModel[] collection, Effect effect)
        {
            var joint = (Joint)effect;
            // Reset first so that a Joint without a MaskModel draws unmasked; the vertex colour
            // and colour-correction values are overwritten only when their models exist.
            joint.MaskFlags = (MaskFlags)0;

            var vertexColorModel = (VertexColorModel)collection[VertexColorModel.IntType];
            if (vertexColorModel != null)
            {
                joint.TextureFunction = vertexColorModel.TextureFunction;                
            }

            var colorCorrectionModel = (ColorCorrectionModel)collection[ColorCorrectionModel.IntType];
            if (colorCorrectionModel != null)
            {
                joint.BrightnessFactor = colorCorrectionModel.worldBrightness;
                joint.ContrastScale = colorCorrectionModel.worldContrast;
                joint.SaturationScale = colorCorrectionModel.worldSaturation;
                joint.HueAngle = colorCorrectionModel.worldHue;
                joint.SetColor(ref colorCorrectionModel.worldColorOffset);
            }

            var maskModel = (MaskModel)collection[MaskModel.IntType];
            if (maskModel != null)
            {
                joint.MaskFlags = (MaskFlags)(((int)maskModel.Flags & 6) >> 1);
                joint.SetMaskParameters(maskModel.MaskTexture, ref maskModel.SourcePosition, ref maskModel.WorldTransform);
            }           
        }

        static void SetJoint2Params(AbstractModel[] collection, Effect effect)
        {
            var joint = (Joint2)effect;
            // The same reset for the multi-mask flags; the nested checks below use the same bit
            // layout as SetMultiMaskParams, one flag pair per mask unit.
            joint.MaskFlags = (MultiMaskFlags)0;

            var vertexColorModel = (VertexColorModel)collection[VertexColorModel.IntType];
            if (vertexColorModel != null)
            {
                joint.TextureFunction = vertexColorModel.TextureFunction;
            }

            var colorCorrectionModel = (ColorCorrectionModel)collection[ColorCorrectionModel.IntType];
            if (colorCorrectionModel != null)
            {
                joint.BrightnessFactor = colorCorrectionModel.worldBrightness;
                joint.ContrastScale = colorCorrectionModel.worldContrast;
                joint.SaturationScale = colorCorrectionModel.worldSaturation;
                joint.HueAngle = colorCorrectionModel.worldHue;
                joint.SetColor(ref colorCorrectionModel.worldColorOffset);
            }

            var multiMaskModel = (MultiMaskModel)collection[MultiMaskModel.IntType];
            if (multiMaskModel != null)
            {
                joint.Mode = multiMaskModel.MaskMode;
                if (multiMaskModel.ModelsCount > 0)
                {
                    var maskModel = multiMaskModel.MaskModels[0];
                    joint.MaskFlags |= (MultiMaskFlags)(((int)maskModel.Flags & 6) >> 1);
                    joint.SetMaskUnitParameters1(maskModel.MaskTexture, ref maskModel.WorldTransform);
                    if (multiMaskModel.ModelsCount > 1)
                    { 
                        maskModel = multiMaskModel.MaskModels[1];
                        joint.MaskFlags |= (MultiMaskFlags)(((int)maskModel.Flags & 6) << 1);
                        joint.SetMaskUnitParameters2(maskModel.MaskTexture, ref maskModel.WorldTransform);
                        if (multiMaskModel.ModelsCount > 2)
                        {
                            maskModel = multiMaskModel.MaskModels[2];
                            joint.MaskFlags |= (MultiMaskFlags)(((int)maskModel.Flags & 6) << 3);
                            joint.SetMaskUnitParameters3(maskModel.MaskTexture, ref maskModel.WorldTransform);
                            if (multiMaskModel.ModelsCount > 3)
                            {
                                maskModel = multiMaskModel.MaskModels[3];
                                joint.MaskFlags |= (MultiMaskFlags)(((int)maskModel.Flags & 6) << 5);
                                joint.SetMaskUnitParameters4(maskModel.MaskTexture, ref maskModel.WorldTransform);
                            }
                        }
                    }
                }
            }
        }

        static void SetMultiLightParams(AbstractModel[] collection, Effect effect)
        {
            var lightEffect = (MultiLight)effect;
            var viewModel = (ViewModel)collection[ViewModel.IntType];
            var multiLightModel = (MultiLightModel)collection[MultiLightModel.IntType];
            // Both models are required; if either one is missing, the effect keeps whatever view
            // and light values it already had.
            if (viewModel == null || multiLightModel == null) return;

            lightEffect.SetView(ref viewModel.CameraModel.WorldPosition, ref viewModel.AmbientColor);
            // Point lights are passed in slot order, up to five; MultiLightModel can hold eight,
            // and any beyond the fifth are not passed. For example, ModelsCount 3 calls SetPoint1
            // to SetPoint3 and leaves points 4 and 5 as they were.
            if (multiLightModel.ModelsCount > 0)
            {
                lightEffect.SetPoint1(ref multiLightModel.LightModels[0].Position);
                if (multiLightModel.ModelsCount > 1)
                {
                    lightEffect.SetPoint2(ref multiLightModel.LightModels[1].Position);
                    if (multiLightModel.ModelsCount > 2)
                    {
                        lightEffect.SetPoint3(ref multiLightModel.LightModels[2].Position);
                        if (multiLightModel.ModelsCount > 3)
                        {
                            lightEffect.SetPoint4(ref multiLightModel.LightModels[3].Position);
                            if (multiLightModel.ModelsCount > 4)
                            {
                                lightEffect.SetPoint5(ref multiLightModel.LightModels[4].Position);
                            }
                        }
                    }
                }
            }

            // DirectionLightModel takes priority over the pod-scene DirectionalLightModel; with
            // neither set, the direction is not changed.
            if (multiLightModel.DirectionLightModel != null)
                lightEffect.SetDirection(ref multiLightModel.DirectionLightModel.Direction);
            else if (multiLightModel.DirectionalLightModel != null)
                lightEffect.SetDirection(ref multiLightModel.DirectionalLightModel.Parameters.Direction);
        }

        public void ApplyModelsToEffect(AbstractModel[] collection, Effect effect)
        {
            // Does nothing for a null collection or a null effect.
            if(collection == null || effect == null) return;
            // The null-conditional call skips effect types that have no setter in the table.
            _functions[effect.IntType]?.Invoke(collection, effect);
        }
    }
}
