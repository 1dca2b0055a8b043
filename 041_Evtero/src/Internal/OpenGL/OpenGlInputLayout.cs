/*
 * Turns a layout description into per-slot lists of GL vertex attribute settings and applies them
 * at bind time. The shared base resolves every element's attribute location from the shader
 * program once, in its constructor. The plain layout rebinds every buffer and attribute pointer on
 * each Bind. The VAO layout records the bindings in a vertex array object and re-specifies only
 * the slots whose buffer changed since its last Bind; it also drops and recreates that array along
 * with the context. Two factories pair each layout kind with the vertex attribute array type it
 * needs.
 */
using Evtero.Graphics;
using Evtero.Graphics.VertexLayout;
using Evtero.Internal.OpenGL.Extensions;
using OpenTK.Graphics.ES20;
using VertexFormat = Evtero.Graphics.VertexLayout.VertexFormat;

namespace Evtero.Internal.OpenGL
{
    /// <summary>
    /// Stride and step for one vertex buffer; both are handed to every attribute Set call for that
    /// slot.
    /// </summary>
    public class OpenGlInputSlot
    {
        public readonly int Stride;
        public readonly int Step;
        public readonly OpenGlInputElement[] Elements;

        public OpenGlInputSlot(int stride, int step, OpenGlInputElement[] elements)
        {
            Stride = stride;
            Step = step;
            Elements = elements;
        }
    }

    public class OpenGlInputElement
    {
        public readonly int Location;
        public readonly int Size;
        public readonly int Offset;
        public readonly VertexAttribPointerType Type;
        public readonly bool Normalized;

        public OpenGlInputElement(int location, VertexFormat format, int offset)
        {
            Location = location;
            Offset = offset;
            Normalized = false;
            // A format with no case leaves Size at 0 and Normalized false.
            switch (format)
            {
                case VertexFormat.Vector2:
                    Type = VertexAttribPointerType.Float;
                    Size = 2;
                    break;
                case VertexFormat.Vector3:
                    Type = VertexAttribPointerType.Float;
                    Size = 3;
                    break;
                case VertexFormat.Color:
                    Type = VertexAttribPointerType.UnsignedByte;
                    Size = 4;
                    // Colors are four normalized unsigned bytes, so a stored 255 reaches the
                    // shader as 1.0.
                    Normalized = true;
                    break;
                case VertexFormat.Vector4:
                    Type = VertexAttribPointerType.Float;
                    Size = 4;
                    break;
                case VertexFormat.Matrix:
                    Type = VertexAttribPointerType.Float;
                    // Matrix is specified like Vector4: four floats at one location.
                    Size = 4;
                    break;
                case VertexFormat.HalfVector4:
                    // The half-float type comes from the OES constant in All, cast to the
                    // attribute type.
                    Type = (VertexAttribPointerType)All.HalfFloatOes;
                    Size = 4;
                    break;
            }
        }
    }

    public abstract class OpenGlAbstractInputLayout : InputLayout
    {
        public readonly OpenGlAbstractVertexAttribute[] VertexAttributes;
        public readonly OpenGlInputSlot[] Slots;

        public abstract void Bind(OpenGlDataBuffer indexBuffer, OpenGlDataBuffer[] vertexBuffers);
        public abstract void Unbind();

        protected OpenGlAbstractInputLayout(LayoutDescription description, AbstractProgram program)
            : base(description, program)
        {
            var device = (OpenGlGraphicsDevice)GraphicsDevice;
            // This is the context's attribute array, shared by every layout and indexed by
            // attribute location.
            VertexAttributes = device.Context.VertexAttributeArray.VertexAttributes;
            Slots = new OpenGlInputSlot[description.Slots.Length];
            for (int i = 0; i < Slots.Length; i++)
            {
                SlotDescription slotDesc = description.Slots[i];

                var elements = new OpenGlInputElement[slotDesc.Elements.Length];
                for (int j = 0; j < elements.Length; j++)
                {
                    VertexElement element = slotDesc.Elements[j];
                    // The location is looked up by slot index and element usage. A result of -1 is
                    // skipped by both Bind implementations, so that element is never set.
                    int location = ((OpenGlShaderProgram)program).VertexElementLocation(i, element.Usage);
                    elements[j] = new OpenGlInputElement(location, element.Format, element.Offset);
                }

                Slots[i] = new OpenGlInputSlot(slotDesc.Stride, slotDesc.Step, elements);
            }
        }
    }

    internal class OpenGlInputLayout : OpenGlAbstractInputLayout
    {
        private readonly OpenGlVertexAttributeArrayEx _vertexAttributeArray;

        public OpenGlInputLayout(LayoutDescription description, AbstractProgram program)
            : base(description, program)
        {
            var device = (OpenGlGraphicsDevice)GraphicsDevice;
            // This cast requires the context's array to be an OpenGlVertexAttributeArrayEx, the
            // type supplied by OpenGlInputLayoutFactory.
            _vertexAttributeArray = (OpenGlVertexAttributeArrayEx)device.Context.VertexAttributeArray;
        }

        public override void Bind(OpenGlDataBuffer indexBuffer, OpenGlDataBuffer[] vertexBuffers)
        {
            var device = (OpenGlGraphicsDevice)GraphicsDevice;
            if (indexBuffer != null)
            {
                device.Context.BindBuffer(indexBuffer);
            }

            // Despite its name, this value is a bit mask with one bit per used location; for
            // example, locations 0, 1 and 3 give 0b1011, which is 11.
            int divisor = 0;

            for (int i = 0; i < Slots.Length; i++)
            {
                OpenGlInputSlot slot = Slots[i];
                OpenGlDataBuffer vertexBuffer = vertexBuffers[i];

                // The buffer must be bound before Set, because GL records the currently bound
                // array buffer when an attribute pointer is specified; vertexBuffers needs one
                // entry per slot.
                device.Context.BindBuffer(vertexBuffer);

                foreach (OpenGlInputElement element in slot.Elements)
                {
                    if (element.Location == -1) continue;

                    VertexAttributes[element.Location].Set(element, slot.Stride, slot.Step);
                    divisor |= 1 << element.Location;
                }
            }

            // Hands the mask of locations used by this layout to the attribute array in a single
            // call.
            _vertexAttributeArray.Switch(divisor);
        }

        /// <summary>
        /// This layout owns no GL object, so unbinding and the context hooks have nothing to
        /// release or rebuild.
        /// </summary>
        public override void Unbind()
        {
        }

        protected override void OnContextLost()
        { }

        protected override void OnContextReady()
        { }
    }

    internal class OpenGlInputLayoutVao : OpenGlAbstractInputLayout
    {
        private readonly OpenGlDataBuffer[] _vertexBuffers;
        private readonly IGlVertexArrayObject _vertexArrayObject;

        private OpenGlDataBuffer _indexBuffer;
        private int _id;

        public OpenGlInputLayoutVao(LayoutDescription description, AbstractProgram program, IGlVertexArrayObject vertexArrayObject)
            : base(description, program)
        {
            _vertexBuffers = new OpenGlDataBuffer[Slots.Length];
            _vertexArrayObject = vertexArrayObject;

            Init();
        }

        private void Init()
        {
            // While the device is not ready nothing is created, and OnContextReady calls Init
            // again later. A nonzero id means the array already exists, so a second one is not
            // generated.
            if (GraphicsDevice.Status != GraphicsDeviceStatus.Ready) return;
            if (_id != 0) return;

            _id = _vertexArrayObject.GenVertexArray();
            _indexBuffer = null;
            // A new array has no buffer bindings, so the caches are cleared; the next Bind then
            // specifies the index buffer and every slot.
            System.Array.Clear(_vertexBuffers, 0, _vertexBuffers.Length);
            _vertexArrayObject.BindVertexArray(_id);

            for (int i = 0; i < Slots.Length; i++)
            {
                OpenGlInputSlot slot = Slots[i];

                foreach (OpenGlInputElement element in slot.Elements)
                {
                    if (element.Location == -1) continue;
                    // Attribute enables are stored in the bound vertex array, so they are set once
                    // here and not on every Bind.
                    VertexAttributes[element.Location].Enable();
                }
            }

            _vertexArrayObject.BindVertexArray(0); // default VAO
        }

        private void DeInit()
        {
            // Deleting is skipped while the context is not ready. On context loss the array went
            // with the context, so the id is cleared and the next Init creates a new array.
            if (GraphicsDevice.Status != GraphicsDeviceStatus.Ready || _id <= 0)
            {
                _id = 0;
                return;
            }
            
            _vertexArrayObject.DeleteVertexArray(_id);
            _id = 0;
        }

        public override void Bind(OpenGlDataBuffer indexBuffer, OpenGlDataBuffer[] vertexBuffers)
        {
            _vertexArrayObject.BindVertexArray(_id);

            // The element buffer binding is part of the vertex array's state, so one bind persists
            // across draws. A null index buffer leaves both the previous binding and the cache
            // unchanged.
            if (!ReferenceEquals(_indexBuffer, indexBuffer))
            {
                if (indexBuffer != null)
                {
                    _indexBuffer = indexBuffer;
                    GL.BindBuffer(indexBuffer.BufferTarget, indexBuffer.BufferId);
                }
            }

            for (int i = 0; i < Slots.Length; i++)
            {
                // The same buffer reference means its pointers are already recorded in this vertex
                // array, so the slot is skipped.
                if (ReferenceEquals(_vertexBuffers[i], vertexBuffers[i]))
                {
                    continue;
                }
                OpenGlDataBuffer vertexBuffer = vertexBuffers[i];
                _vertexBuffers[i] = vertexBuffer;
                GL.BindBuffer(vertexBuffer.BufferTarget, vertexBuffer.BufferId);

                OpenGlInputSlot slot = Slots[i];
                foreach (OpenGlInputElement element in slot.Elements)
                {
                    if (element.Location == -1)
                    {
                        continue;
                    }
                    VertexAttributes[element.Location].Set(element, slot.Stride, slot.Step);
                }
            }
        }

        public override void Unbind()
        {
            _vertexArrayObject.BindVertexArray(0);
            ((OpenGlGraphicsDevice)GraphicsDevice).Context.UnbindIBuffers();
        }

        protected override void OnContextLost()
        {
            DeInit();
        }

        protected override void OnContextReady()
        {
            Init();
        }

        /// <summary>
        /// The vertex array is deleted only on the disposing path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DeInit();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Pairs VAO layouts with the plain OpenGlVertexAttributeArray, since OpenGlInputLayoutVao
    /// needs no particular array subtype.
    /// </summary>
    public class OpenGlInputLayoutFactoryVao : IOpenGlInputLayoutFactory
    {
        private readonly IGlVertexArrayObject _vertexArrayObject;
        private readonly IOpenGlVertexAttributeFactory _attributeFactory;

        public OpenGlInputLayoutFactoryVao(IGlVertexArrayObject vertexArrayObject, IOpenGlVertexAttributeFactory attributeFactory)
        {
            _vertexArrayObject = vertexArrayObject;
            _attributeFactory = attributeFactory;
        }

        public OpenGlAbstractInputLayout CreateInputLayout(LayoutDescription description, AbstractProgram program)
        {
            return new OpenGlInputLayoutVao(description, program, _vertexArrayObject);
        }

        public OpenGlVertexAttributeArray CreateVertexAttributeArray()
        {
            return new OpenGlVertexAttributeArray(_attributeFactory);
        }
    }

    /// <summary>
    /// Pairs the non-VAO layout with OpenGlVertexAttributeArrayEx, the type that the
    /// OpenGlInputLayout constructor casts the context's array to.
    /// </summary>
    internal class OpenGlInputLayoutFactory : IOpenGlInputLayoutFactory
    {
        private readonly IOpenGlVertexAttributeFactory _attributeFactory;

        public OpenGlInputLayoutFactory(IOpenGlVertexAttributeFactory attributeFactory)
        {
            _attributeFactory = attributeFactory;
        }

        public OpenGlAbstractInputLayout CreateInputLayout(LayoutDescription description, AbstractProgram program)
        {
            return new OpenGlInputLayout(description, program);
        }

        public OpenGlVertexAttributeArray CreateVertexAttributeArray()
        {
            return new OpenGlVertexAttributeArrayEx(_attributeFactory);
        }
    }
}
