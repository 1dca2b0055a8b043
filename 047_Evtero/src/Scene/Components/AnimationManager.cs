/*
 * Holds small scene components used when building and animating components. MaterialBuilder
 * assembles a Material from a description, loading each named texture through the content manager
 * and taking blend and sampler states from their managers. TtfGlyphMapComponent loads a font by
 * name and attaches its shared context to it. The two inverse kinematics components re-solve a two
 * or three bone chain toward a target only when something in the chain is dirty, and
 * BlendTransformComponent mixes a bone's own world transform with a target's by a weight.
 */
using Evtero.Actions;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Utils;
using System;

namespace Evtero.Scene.Components
{
    #region MaterialBuilder
    public class MaterialBuilder
    {
        private readonly Content.IContentManager _contentManager;

        private readonly Graphics.BlendStatesManager _blendStatesManager;
        private readonly Graphics.SamplerStatesManager _samplerStatesManager;

        public MaterialBuilder(Content.IContentManager contentManager,
            BlendStatesManager blendStatesManager,
            SamplerStatesManager samplerStatesManager)
        {
            _contentManager = contentManager;
            _blendStatesManager = blendStatesManager;
            _samplerStatesManager = samplerStatesManager;
        }

        public Material Build(MaterialDescription description)
        {
            // Each texture slot stays null when its name is null or empty, so a description may
            // leave any map out.
            Texture2D diffuse = null;
            if (!String.IsNullOrEmpty(description.DiffuseTextureName))
                diffuse = _contentManager.Load<Texture2D>(description.DiffuseTextureName);

            Texture2D normal = null;
            if (!String.IsNullOrEmpty(description.NormalTextureName))
                normal = _contentManager.Load<Texture2D>(description.NormalTextureName);

            Texture2D specular = null;
            if (!String.IsNullOrEmpty(description.SpecularColorTextureName))
                specular = _contentManager.Load<Texture2D>(description.SpecularColorTextureName);

            TextureCube reflection = null;
            if (!String.IsNullOrEmpty(description.ReflectionTextureName))
                reflection = _contentManager.Load<TextureCube>(description.ReflectionTextureName);

            var blend = _blendStatesManager.GetResource(ref description.BlendDescription);
            var sampler = _samplerStatesManager.GetResource(ref description.SamplerDescription);
            return new Material(diffuse, normal, specular, reflection, blend, sampler, description.Parameters);
        }
    }
    #endregion

    #region TtfGlyphMapComponent
    public class TtfGlyphMapComponent
    {
        private Glyph.TtfGlyphMap _glyphMap;
        /// <summary>
        /// Must be set before Initialize or InitializeAsync; an empty name leaves the glyph map
        /// untouched.
        /// </summary>
        public string FontName;
        public readonly Content.IContentManager ContentManager;
        /// <summary>
        /// Created once per component and attached to each glyph map it loads.
        /// </summary>
        public readonly Glyph.TtfGlyphMapContext Context;

        public TtfGlyphMapComponent(Content.IContentManager manager)
        {
            Context = new Glyph.TtfGlyphMapContext();
            ContentManager = manager;
        }

        public Glyph.TtfGlyphMap TtfGlyphMap { get => _glyphMap; }

        public void Initialize()
        {
            if (!String.IsNullOrEmpty(FontName))
            {
                // A null result from the content manager is tolerated: the context is attached
                // only to a loaded map.
                _glyphMap = ContentManager.Load<Glyph.TtfGlyphMap>(FontName);
                if (!(_glyphMap is null))
                    _glyphMap.Context = Context;
            }
        }

        public async System.Threading.Tasks.Task InitializeAsync()
        {
            if (!String.IsNullOrEmpty(FontName))
            {
                _glyphMap = await ContentManager.LoadAsync<Glyph.TtfGlyphMap>(FontName);
                if (!(_glyphMap is null))
                    _glyphMap.Context = Context;
            }
        }

        public void Deinitialize()
        {
            // Does nothing when no map was loaded.
            _glyphMap?.Dispose();
        }
    }
    #endregion

    #region InverseKinematic3Component
    public class InverseKinematic3Component
    {
        public TransformModel Bone1;
        public TransformModel Bone2;
        public TransformModel Bone3;
        public TransformModel Target;
        public Utils.BendDirection BendDirection = Utils.BendDirection.Right;
        public Utils.CompressStretchMode Mode;
        public bool Stretch;

        /// <summary>
        /// Nothing is solved unless all three bones and the target are set; parentModel is then
        /// dereferenced and must not be null.
        /// </summary>
        public void Calculate( TransformModel parentModel)
        {
            if (!(Bone1 is null || Bone2 is null || Bone3 is null || Target is null))
            { 
                // Bones are tested by their local dirty flags but the target and parent by their
                // world flags, so a moved target re-solves the chain even when the bones are
                // unchanged.
                int updateFlags = Bone1.Dirty | Bone2.Dirty | Bone3.Dirty | Target.WorldDirty | parentModel.WorldDirty;
                if (updateFlags != 0)
                {
                    // The target's world position is mapped through the inverse of the parent's
                    // world transform, so the solver gets it in the parent's local space.
                    TransformOrigin2D.InvertTransformVector(ref parentModel.WorldTransform, ref Target.WorldTransform.Position, out var result);
                    Utils.InverseKinematic.Calculate(
                        ref Bone1.position,
                        ref Bone2.position,
                        ref Bone3.position,
                        ref result,
                        BendDirection, Stretch, Mode, out var calc);
                    // Only the first two bones get new angles and only the first a new scale;
                    // Bone3 gets no angle or scale from the result.
                    Bone1.AngleInRadians = calc.Angle1;
                    Bone1.Scale = calc.Scale;
                    Bone2.AngleInRadians = calc.Angle2;
                }
            }
        }
    }
    #endregion

    #region InverseKinematic2Component
    public class InverseKinematic2Component
    {
        public TransformModel Bone1;
        public TransformModel Bone2;
        public TransformModel Target;
        public CompressStretchMode Mode;
        public bool Compress;
        public bool Stretch;

        /// <summary>
        /// Same scheme as the three-bone version with a single joint: the solver's one angle and
        /// scale go to Bone1, and the Compress and Stretch flags are passed through to it.
        /// </summary>
        public void Calculate(TransformModel parentModel)
        {
            if (!(Bone1 is null || Bone2 is null || Target is null))
            {
                int updateFlags = Bone1.Dirty | Bone2.Dirty | Target.WorldDirty | parentModel.WorldDirty;
                if (updateFlags != 0)
                {
                    TransformOrigin2D.InvertTransformVector(ref parentModel.WorldTransform, ref Target.WorldTransform.Position, out var result);
                    Utils.InverseKinematic.Calculate(
                        ref Bone1.position,
                        ref Bone2.position,
                        ref result,
                        Compress, Stretch, Mode,
                        out var calc);
                    Bone1.AngleInRadians = calc.Angle;
                    Bone1.Scale = calc.Scale;
                }
            }
        }
    }
    #endregion

    #region BlendTransformComponent
    public class BlendTransformComponent
    {
        private float _amount;
        private bool _dirty;
        /// <summary>
        /// Bone1's unblended world transform, captured whenever Bone1's transform flag is set and
        /// used as the blend's starting pose.
        /// </summary>
        private TransformOrigin2D _transform;

        public TransformModel Target;
        public TransformModel Bone1;

        public BlendTransformComponent()
        {
            // Starts dirty so the first Calculate blends even if neither transform has changed.
            _dirty = true;
        }

        public float Amount
        {
            get => _amount;
            set
            {
                _amount = value;
                _dirty = true;
            }
        }

        /// <summary>
        /// Bone1 must not be null, since it is read before the Target check. The capture runs first
        /// so the blend starts from Bone1's latest own pose, and Amount is passed as the
        /// interpolation weight from that pose toward the target's.
        /// </summary>
        public void Calculate()
        {
            if ((Bone1.WorldDirty & TransformModel.FlagTransform) != 0)
            {
                _transform = Bone1.WorldTransform;
            }
            if (!(Target is null))
            {
                if (_dirty ||
                    ((Target.WorldDirty | Bone1.WorldDirty) & TransformModel.FlagTransform) != 0)
                {
                    TransformOrigin2D.LinearInterpolation(
                        in _transform,
                        in Target.WorldTransform,
                        Amount,
                        out Bone1.WorldTransform);
                    // Marking Bone1's world transform dirty lets later consumers notice the
                    // blended result; a null Target leaves Bone1 unblended.
                    Bone1.WorldDirty |= TransformModel.FlagTransform;
                    _dirty = false;
                }
            }
        }
    }
    #endregion
}
