/*
 * Applies a ColorCorrectionModel on top of RenderStatesNode and exposes brightness, color offset
 * (whole or per channel), contrast, saturation and hue as named properties. On each Update or
 * CalculateModels it combines its own model with the color-correction model inherited through the
 * custom model array. It then passes a copy of that array, with its own model in that slot, down
 * to the base. The model is marked dirty on initialization and whenever the active state changes.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Models;

namespace Evtero.Scene.V3;

public class ColorCorrectionNode : RenderStatesNode
{
    public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

    public readonly ColorCorrectionModel ColorCorrectionModel;

    protected static PropertyMap RegisterProperties(PropertyMap map)
    {
        // Setters write the model's properties, while getters read its lower-case fields. A value
        // read back is therefore the stored field, not the result of a property getter.
        map.Register<ColorCorrectionNode, float>("Brightness",
            (o, v) => o.ColorCorrectionModel.Brightness = v,
            o => o.ColorCorrectionModel.brightness);

        map.Register<ColorCorrectionNode, ColorF>("ColorOffset",
            (o, v) => o.ColorCorrectionModel.ColorOffset = v,
            o => o.ColorCorrectionModel.colorOffset);
        // Each per-channel getter reads one component of the same colorOffset field that the
        // ColorOffset getter returns whole.
        map.Register<ColorCorrectionNode, float>("ColorOffsetR",
            (o, v) => o.ColorCorrectionModel.ColorOffsetR = v,
            o => o.ColorCorrectionModel.colorOffset.R);
        map.Register<ColorCorrectionNode, float>("ColorOffsetG",
            (o, v) => o.ColorCorrectionModel.ColorOffsetG = v,
            o => o.ColorCorrectionModel.colorOffset.G);
        map.Register<ColorCorrectionNode, float>("ColorOffsetB",
            (o, v) => o.ColorCorrectionModel.ColorOffsetB = v,
            o => o.ColorCorrectionModel.colorOffset.B);
        map.Register<ColorCorrectionNode, float>("ColorOffsetA",
            (o, v) => o.ColorCorrectionModel.ColorOffsetA = v,
            o => o.ColorCorrectionModel.colorOffset.A);

        map.Register<ColorCorrectionNode, float>("Contrast",
            (o, v) => o.ColorCorrectionModel.Contrast = v,
            o => o.ColorCorrectionModel.contrast,
            1);
        map.Register<ColorCorrectionNode, float>("Saturation",
            (o, v) => o.ColorCorrectionModel.Saturation = v,
            o => o.ColorCorrectionModel.saturation,
            1);
        map.Register<ColorCorrectionNode, float>("Hue",
            (o, v) => o.ColorCorrectionModel.Hue = v,
            o => o.ColorCorrectionModel.hue);
        return AbstractNode.RegisterProperties(map);
    }

    public ColorCorrectionNode(Game game, int capacity = 0) : base(game, capacity)
    {
        ColorCorrectionModel = new ColorCorrectionModel();
    }

    public override PropertyMap GetPropertyMap()
    {
        return PropertyMap;
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
        ColorCorrectionModel.Dirty = true;
    }

    protected override Task OnInitializeAsync()
    {
        // In the async path the flag is raised before base initialization, while the synchronous
        // path raises it after.
        ColorCorrectionModel.Dirty = true;

        return base.OnInitializeAsync();
    }

    protected override void OnActiveChanged()
    {
        ColorCorrectionModel.Dirty = true;
        // Dirty is raised and WorldDirty cleared before the base handler runs, so the base sees
        // the model in that state.
        ColorCorrectionModel.WorldDirty = false;
        base.OnActiveChanged();
    }

    public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
    {
        // Copying into the node's own _customModels leaves the caller's array untouched. Siblings
        // therefore still receive the parent's models rather than this node's.
        _customModels.CopyFrom(customModels);
        // When no ancestor supplied a color-correction model, the slot is null and Identity is
        // used as the parent. A topmost correction node thus combines with the identity model.
        ColorCorrectionModel.CalculateWorldParams((ColorCorrectionModel) _customModels[ColorCorrectionModel.IntType] ??
                                                  ColorCorrectionModel.Identity);
        // Placing this model in the slot makes it the parent model for every descendant reached
        // through the base call.
        _customModels[ColorCorrectionModel.IntType] = ColorCorrectionModel;

        base.Update(time, transformModel, _customModels);
    }

    public override void CalculateModels(TransformModel transformModel, AbstractModel[] customModels)
    {
        _customModels.CopyFrom(customModels);
        // Repeats Update's combination step, so CalculateModels passes the same models down as
        // Update would.
        ColorCorrectionModel.CalculateWorldParams((ColorCorrectionModel) _customModels[ColorCorrectionModel.IntType] ??
                                                  ColorCorrectionModel.Identity);
        _customModels[ColorCorrectionModel.IntType] = ColorCorrectionModel;

        base.CalculateModels(transformModel, _customModels);
    }
}
