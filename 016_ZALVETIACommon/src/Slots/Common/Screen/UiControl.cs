using System;
using System.Reflection;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;

namespace Slots.Common.Screen
{
    /// <summary>
    /// A piece of UI built from one scene resource (named by the class's SceneResource attribute):
    /// the control holds the scene's root node as its child, looks up its nodes in
    /// InitializeComponents and drives them through their state machines; as a control node it has
    /// its own frame pulse, which its timers and animations run on.
    /// </summary>
    public class UiControl : ControlNode
    {
        /// <summary>
        /// The root node of the control's scene.
        /// </summary>
        protected readonly AbstractNode _sceneObject;

        public UiControl(AbstractNode root)
            : base(root.Game)
        {
            _sceneObject = root;
            AddChild(root);
        }

        /// <summary>
        /// The node that other controls are placed into; the scene's root unless a control names another.
        /// </summary>
        public virtual AbstractNode Container => _sceneObject;

        /// <summary>
        /// The scene's root node.
        /// </summary>
        public AbstractNode SceneObject => _sceneObject;

        /// <summary>
        /// The node that stands for the control where it is placed: the control itself.
        /// </summary>
        public AbstractNode Root => this;

        private bool _componentsInitialized;

        protected override void OnInitialize()
        {
            InitializeComponentsOnce();
            base.OnInitialize();
        }

        /// <summary>
        /// Looks up the control's nodes once: the control factories (the program's and the slots') do so
        /// before they initialize a control, since many controls initialize themselves without the base.
        /// </summary>
        public void InitializeComponentsOnce()
        {
            if (_componentsInitialized)
            {
                return;
            }
            _componentsInitialized = true;
            InitializeComponents();
        }

        /// <summary>
        /// Looks up the control's nodes. The base fills the fields marked SceneObjectAutoInit or
        /// AutoBind; controls that find their nodes themselves do so before calling it.
        /// </summary>
        protected virtual void InitializeComponents()
        {
            for (Type type = GetType(); type != null && type != typeof(UiControl); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetValue(this) != null)
                    {
                        continue;
                    }
                    SceneObjectAutoInitAttribute autoInit = field.GetCustomAttribute<SceneObjectAutoInitAttribute>();
                    AutoBindAttribute autoBind = field.GetCustomAttribute<AutoBindAttribute>();
                    if (autoInit == null && autoBind == null)
                    {
                        continue;
                    }
                    string id = autoBind != null ? autoBind.Id : autoInit.Id ?? field.Name.TrimStart('_');
                    AbstractNode node = _sceneObject.FindById(id);
                    if (node == null && autoInit != null && autoInit.Id == null && id.Length > 0)
                    {
                        // Scene ids are often capitalised where the field is not.
                        node = _sceneObject.FindById(char.ToUpperInvariant(id[0]) + id.Substring(1));
                    }
                    if (node != null && field.FieldType.IsInstanceOfType(node))
                    {
                        field.SetValue(this, node);
                    }
                    else if (autoBind != null && autoBind.Required)
                    {
                        throw new InvalidOperationException($"{GetType().Name}: required node '{id}' of type {field.FieldType.Name} is not in the scene");
                    }
                }
            }
        }

        /// <summary>
        /// Converts a point of the world space into this control's parent space.
        /// </summary>
        public Evtero.Vector2D CalculateWorldToLocal(Evtero.Vector2D world)
        {
            if (Parent == null)
            {
                return world;
            }
            Evtero.TransformOrigin2D.InvertTransformVector(in Parent.TransformModel.WorldTransform, in world, out Evtero.Vector2D local);
            return local;
        }
    }
}
