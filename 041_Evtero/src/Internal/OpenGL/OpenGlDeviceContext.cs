/*
 * Implements the immediate rendering context on OpenGL ES 2.0. Callers set wanted state through
 * public properties (Program, BlendState, DepthStencilState, RasterizerContext, Textures,
 * SamplerStates), and each draw call runs ApplyDeviceState to push that state to GL. Each kind of
 * state keeps a matching _cur* field that records what GL already holds, so unchanged state costs
 * no GL calls, and setting a _cur* field to null forces it to be reapplied. Buffer and texture
 * uploads go through the same context; texture uploads save and restore the binding they disturb.
 * OnDeviceReady must run before Reset or any draw, because it allocates the texture and sampler
 * arrays.
 */
using Evtero.Exceptions;
using Evtero.Graphics;
using Evtero.Graphics.Buffers;
using Evtero.Graphics.States;
using Evtero.Graphics.VertexLayout;
using Evtero.Internal.OpenGL.Extensions;
using Evtero.Internal.OpenGL.States;
using Evtero.Utils;
using OpenTK.Graphics.ES20;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using PrimitiveType = Evtero.Graphics.PrimitiveType;

namespace Evtero.Internal.OpenGL
{
    public class OpenGlDeviceContext : Disposable, IImmediateContext
    {
        private readonly IOpenGlGameView _gameView;
        
        /// <summary>
        /// Default states created in the constructor. Reset restores them, and Dispose disposes
        /// them.
        /// </summary>
        private readonly OpenGlBlendState _glBlendState;
        private readonly RasterizerContext _rasterizerContext;
        private readonly OpenGlDepthStencilState _glStencilState;
        private readonly OpenGlSamplerState _glSamplerState;

        /// <summary>
        /// Vertex buffers for the next draw, at most two. They are handed to the input layout on
        /// every draw, whether or not they changed.
        /// </summary>
        private readonly OpenGlDataBuffer[] _vertexDataBuffers;
        /// <summary>
        /// Bind cache with one slot per buffer target, indexed as in BindBuffer.
        /// </summary>
        private readonly OpenGlDataBuffer[] _curDataBuffers;

        /// <summary>
        /// GL primitive mode derived from _primitiveType. It is kept in step by the PrimitiveType
        /// setter and recomputed in Reset.
        /// </summary>
        private BeginMode _beginMode;
        private OpenGlRenderTargetView _curTargetView;
        private OpenGlShaderProgram _curProgram;
        private OpenGlBlendState _curBlendState;
        private RasterizerContext _curRasterizerContext;
        private OpenGlDepthStencilState _curStensilState;
        
        private Texture[] _textures;
        private OpenGlSamplerState[] _samplerStates;
        private FrameStatistic _statistic;
        private OpenGlIndexBufferView _indexBufferView;
        private PrimitiveType _primitiveType;

        private IGlInstancedArrays _instancedArrays;
        private IGlBlendEquation _blendEquation;
        private IGlMapBufferRange _mapBufferRange;

        public OpenGlVertexAttributeArray VertexAttributeArray;

        /// <summary>
        /// The game view's events tie this context to the frame cycle: BeginFrame rebinds the
        /// frame's target, and SwappingBuffers closes the frame statistics. Dispose removes both
        /// handlers.
        /// </summary>
        public OpenGlDeviceContext(IOpenGlGameView gameView, OpenGlGraphicsDevice device)
        {
            _gameView = gameView;
            _vertexDataBuffers = new OpenGlDataBuffer[2];
            _curDataBuffers = new OpenGlDataBuffer[2];
            _gameView.BeginFrame += _gameView_BeginFrame;
            _gameView.SwappingBuffers += OnSwappingBuffers;
            ProjectionState = new ProjectionState(ProjectionDescription.Orthogonal(0.0f, 0.0f, 1.0f, 1.0f));
            _glBlendState = (OpenGlBlendState)device.CreateBlendState(BlendDescription.Disabled);
            _rasterizerContext = new RasterizerContext(device.CreateRasterizerState(RasterizerDescription.ScissorDisableViewPortDisable));
            _glStencilState = (OpenGlDepthStencilState)device.CreateDepthStencilState(DepthStencilDescription.Disabled);
            _glSamplerState = (OpenGlSamplerState)device.CreateSamplerState(SamplerDescription.LinearClamp);
        }

        /// <summary>
        /// Runs at the start of each frame. If the last applied rasterizer state had scissor on,
        /// scissor is disabled. If it had a custom viewport, the viewport is reset to the full
        /// target. All state caches are then cleared so the first draw of the frame reapplies
        /// program, blend, depth-stencil and rasterizer state.
        /// </summary>
        private void _gameView_BeginFrame(OpenGlRenderTargetView targetView)
        {
            if (_curRasterizerContext != null)
            {
                if (_curRasterizerContext.State.Description.ScissorTestEnable)
                {
                    GL.Disable(EnableCap.ScissorTest);
                }
                if (_curRasterizerContext.State.Description.ViewPortEnable)
                {
                    GL.Viewport(0, 0, targetView.Width, targetView.Height);
                }
            }
            _curProgram = null;
            _curBlendState = null;
            _curStensilState = null;
            _curRasterizerContext = null;
            _curTargetView = targetView;
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, _curTargetView.FrameBufferId);
        }

        public RenderTarget2DView CurrentTargetView
        {
            get { return _curTargetView; }
        }
        public PrimitiveType PrimitiveType
        {
            get
            {
                return _primitiveType;
            }
            // _beginMode is only recomputed when the value changes, which avoids a lookup on every
            // assignment.
            set
            {
                if (_primitiveType != value)
                {
                    _primitiveType = value;
                    _beginMode = OpenGlHelper.PrimitiveType2Gl(_primitiveType);
                }
            }
        }
        /// <summary>
        /// Wanted state read by ApplyDeviceState at draw time. Assigning these properties issues no
        /// GL calls.
        /// </summary>
        public LayoutDescription LayoutDescription { get; set; }
        public AbstractProgram Program { get; set; }
        public ProjectionState ProjectionState { get; set; }
        public BlendState BlendState { get; set; }
        public DepthStencilState DepthStencilState { get; set; }
        public RasterizerContext RasterizerContext { get; set; }
        public FrameStatistic FrameStatistic
        {
            get { return _statistic; }
        }
        /// <summary>
        /// Returns the live array, one slot per texture unit. Callers assign slots directly, and
        /// ApplyTextures2Gl binds every non-null slot at draw time.
        /// </summary>
        public Texture[] Textures
        {
            get { return _textures; }
        }
        /// <summary>
        /// Returns the live sampler array, not a copy, so writes by callers change the samplers
        /// used on the next draw.
        /// </summary>
        public SamplerState[] SamplerStates
        {
            get
            {
                SamplerState[] result = _samplerStates;
                return result;
            }
        }

        /// <summary>
        /// Sizes both per-unit arrays to the device's texture unit count. It takes the extension
        /// entry points used for instancing, blend equations and mapping, then calls Reset, which
        /// needs those arrays.
        /// </summary>
        private void Initialize(ref GraphicsDeviceSpecific deviceSpecific)
        {
            _statistic = new FrameStatistic();
            _textures = new Texture[deviceSpecific.Info.MaxTextureUnit];
            _samplerStates = new OpenGlSamplerState[deviceSpecific.Info.MaxTextureUnit];
            VertexAttributeArray = deviceSpecific.InputLayoutFactory.CreateVertexAttributeArray();
            _instancedArrays = deviceSpecific.InstancedArrays;
            _blendEquation = deviceSpecific.BlendEquation;
            _mapBufferRange = deviceSpecific.MapBufferRange;
            Reset();
        }
        internal void OnDeviceReady(ref GraphicsDeviceSpecific deviceSpecific)
        {
            Initialize(ref deviceSpecific);
        }

        #region SetData & Map

        private void OnSwappingBuffers()
        {
            _statistic.EndFrame();
        }
        /// <summary>
        /// The buffers bound now (one a target; null where none is).
        /// </summary>
        public OpenGlDataBuffer[] CurDataBuffers => _curDataBuffers;

        /// <summary>
        /// The low bit of the target's numeric value picks slot 0 or 1, so two targets differing in
        /// that bit are cached apart. GL.BindBuffer is skipped when the slot already holds this
        /// buffer.
        /// </summary>
        public void BindBuffer(OpenGlDataBuffer dataBuffer)
        {
            BufferTarget target = dataBuffer.BufferTarget;
            int index = (int)target & 1;
            if (_curDataBuffers[index] != dataBuffer)
            {
                GL.BindBuffer(target, dataBuffer.BufferId);
                _curDataBuffers[index] = dataBuffer;
            }
        }
        /// <summary>
        /// Forgets only the cached bindings and makes no GL call. The next BindBuffer for either
        /// target therefore always reissues GL.BindBuffer.
        /// </summary>
        public void UnbindIBuffers()
        {
            _curDataBuffers[0] = null;
            _curDataBuffers[1] = null;
        }

        // CPU to GPU
        public void SetData(DataBuffer buffer, int count, IntPtr data)
        {
            OpenGlDataBuffer dataBuffer = (OpenGlDataBuffer)buffer;
            BindBuffer(dataBuffer);
            GL.BufferData(dataBuffer.BufferTarget, new IntPtr(count), data, dataBuffer.Usage);
        }

        // CPU to GPU
        public void SetSubData(DataBuffer buffer, int offset, int count, IntPtr data)
        {
            OpenGlDataBuffer dataBuffer = (OpenGlDataBuffer)buffer;
            BindBuffer(dataBuffer);
            GL.BufferSubData(dataBuffer.BufferTarget, new IntPtr(offset), new IntPtr(count), data);
        }

        /// <summary>
        /// Always maps the whole buffer, from byte 0 to Size, with the access bits converted from
        /// mapMode. It requires the map-buffer-range extension supplied at OnDeviceReady.
        /// </summary>
        public IntPtr Map(DataBuffer buffer, BufferMapMode mapMode)
        {
            OpenGlDataBuffer dataBuffer = (OpenGlDataBuffer)buffer;
            BindBuffer(dataBuffer);
            return _mapBufferRange.MapBufferRange((int)dataBuffer.BufferTarget, 0, dataBuffer.Size, (int)OpenGlHelper.BufferMapMode2Gl(mapMode));
        }

        public void UnMap(DataBuffer buffer)
        {
            OpenGlDataBuffer dataBuffer = (OpenGlDataBuffer)buffer;
            BindBuffer(dataBuffer);
            _mapBufferRange.UnMapBuffer((int)dataBuffer.BufferTarget);
        }

        /// <summary>
        /// Uploads one mip level on the texture's last used unit. It queries the binding there,
        /// binds this texture only if another is bound, then restores the earlier one so the
        /// draw-time texture state stays valid. Textures without a GL name (id 0 or less) are
        /// skipped silently. The width and height come from LevelDescriptions[level], so level must
        /// be within that array.
        /// </summary>
        public void SetData(Texture2D texture, IntPtr data, int level)
        {
            OpenGlTexture2D glTexture = (OpenGlTexture2D)texture;
            int textureId = glTexture._context.TextureId;
            if(textureId > 0)
            {
                GL.ActiveTexture((TextureUnit)0x84C0 + glTexture._context.LastUnitUsed);
                GL.GetInteger(GetPName.TextureBinding2D, out int lastTexture);
                if (lastTexture != textureId)
                {
                    GL.BindTexture(TextureTarget.Texture2D, textureId);
                }
                GL.TexImage2D(TextureTarget.Texture2D, level, (PixelInternalFormat)glTexture.PixelFormat, glTexture.LevelDescriptions[level].Width, glTexture.LevelDescriptions[level].Height, 0, glTexture.PixelFormat, glTexture.PixelType, data);
                if (lastTexture != textureId)
                {
                    GL.BindTexture(TextureTarget.Texture2D, lastTexture);
                }
            }
        }
        /// <summary>
        /// The face target is the positive-X target offset by the face's integer value, so
        /// CubeMapFace values must follow the order of GL's consecutive face targets. Otherwise
        /// this follows the same bind, upload and restore pattern as the 2D upload.
        /// </summary>
        public void SetData(TextureCube texture, IntPtr data, CubeMapFace face, int level)
        {
            OpenGlTextureCube glTexture = (OpenGlTextureCube)texture;
            int textureId = glTexture._context.TextureId;
            if (textureId > 0)
            {
                GL.ActiveTexture((TextureUnit)0x84C0 + glTexture._context.LastUnitUsed);
                GL.GetInteger(GetPName.TextureBindingCubeMap, out int lastTexture);
                if (lastTexture != textureId)
                {
                    GL.BindTexture(TextureTarget.TextureCubeMap, textureId);
                }
                GL.TexImage2D(TextureTarget.TextureCubeMapPositiveX + (int)face, level, (PixelInternalFormat)glTexture.PixelFormat, glTexture.LevelDescriptions[level].Width, glTexture.LevelDescriptions[level].Height, 0, glTexture.PixelFormat, glTexture.PixelType, data);
                if (lastTexture != textureId)
                {
                    GL.BindTexture(TextureTarget.TextureCubeMap, lastTexture);
                }
            }
        }
        /// <summary>
        /// Replaces a rectangle inside an existing level without reallocating it, using the same
        /// bind and restore pattern.
        /// </summary>
        public void SetSubData(Texture2D texture, IntPtr data, int level, int xOffset, int yOffset, int width, int height)
        {
            OpenGlTexture2D glTexture = (OpenGlTexture2D)texture;
            int textureId = glTexture._context.TextureId;
            if(textureId > 0)
            {
                GL.ActiveTexture((TextureUnit)0x84C0 + glTexture._context.LastUnitUsed);
                GL.GetInteger(GetPName.TextureBinding2D, out int lastTexture);
                if (lastTexture != textureId)
                {
                    GL.BindTexture(TextureTarget.Texture2D, textureId);
                }
                GL.TexSubImage2D(TextureTarget.Texture2D, level, xOffset, yOffset, width, height, glTexture.PixelFormat, glTexture.PixelType, data);
                if (lastTexture != textureId)
                {
                    GL.BindTexture(TextureTarget.Texture2D, lastTexture);
                }
            }
        }
        /// <summary>
        /// Makes the program current if needed and records it in _curProgram, so the next draw does
        /// not call UseProgram again for the same program.
        /// </summary>
        public void SetData(AbstractProgram program, int count, IntPtr data)
        {
            if (_curProgram != program)
            {
                _curProgram = (OpenGlShaderProgram)program;
                GL.UseProgram(_curProgram.Id);
            }
            program.SetData(data, count);
        }
        /// <summary>
        /// Null selects the game view's own target. The rasterizer cache is cleared so scissor and
        /// cull enables are reapplied against the new target on the next draw.
        /// </summary>
        public void SetRenderTarget(RenderTarget2D renderTarget)
        {
            if(renderTarget != null)
            {
                _curTargetView = ((OpenGlRenderTarget2D)renderTarget).RenderTargetView;
            }
            else
            {
                _curTargetView = (OpenGlRenderTargetView)_gameView.TargetView;
            }
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, _curTargetView.FrameBufferId);
            _curRasterizerContext = null;
        }

        /// <summary>
        /// Restores default state and clears all caches. _beginMode is recomputed here because the
        /// initial _primitiveType value never passes through the setter. Every texture slot is
        /// emptied and every sampler reset to linear clamp. The game view's framebuffer is bound
        /// with a full-size viewport.
        /// </summary>
        public void Reset()
        {
            _beginMode = OpenGlHelper.PrimitiveType2Gl(_primitiveType);

            for (int i = 0; i < _textures.Length; i++)
            {
                _textures[i] = null;
                _samplerStates[i] = _glSamplerState;
            }
            VertexAttributeArray.DisableAll();
            _curDataBuffers[0] = null;
            _curDataBuffers[1] = null;
            _curProgram = null;
            BlendState = _glBlendState;
            _curBlendState = null;
            DepthStencilState = _glStencilState;
            _curStensilState = null;
            RasterizerContext = _rasterizerContext;
            _curRasterizerContext = null;

            _curTargetView = (OpenGlRenderTargetView)_gameView.TargetView;

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, _curTargetView.FrameBufferId);

            GL.Viewport(0, 0, _curTargetView.Width, _curTargetView.Height);
        }

        #endregion

        #region RenderTarget support

        /// <summary>
        /// Clips the rectangle to both source and destination, so nothing happens when they do not
        /// overlap. GL rows count from the bottom, so the read origin is flipped. For example,
        /// height 100, Y 10 and height 20 read from row 70. The rows are then copied back upside
        /// down into the destination. The temporary unmanaged block is sized from the format's
        /// per-pixel size and freed after the copy.
        /// </summary>
        public void CopyToDataBlock(RenderTarget2D source, Rectangle rectangle, DataBlock destination)
        {
            Rectangle copyRect;
            Point dstPoint = Point.Zero;

            if (Blit.Clip(rectangle, source.Width, source.Height, ref dstPoint, destination.Columns, destination.Rows, out copyRect))
            {
                OpenGlRenderTarget2D glRenderTarget = (OpenGlRenderTarget2D)source;
                int frameBufferId = glRenderTarget.RenderTargetView.FrameBufferId;
                if (frameBufferId > 0)
                {
                    // The current framebuffer binding is queried and restored afterwards, so a
                    // readback between draws leaves _curTargetView matching GL.
                    GL.GetInteger(GetPName.FramebufferBinding, out int lastFrameBufferId);
                    if(lastFrameBufferId != frameBufferId)
                    {
                        GL.BindFramebuffer(FramebufferTarget.Framebuffer, frameBufferId);
                    }

                    int elementSize = Texture.SurfaceSize(source.Format, 1, 1);
                    IntPtr data = Marshal.AllocHGlobal(elementSize * copyRect.Width * copyRect.Height);
                    GL.ReadPixels(copyRect.X, source.Height - copyRect.Y - copyRect.Height, copyRect.Width, copyRect.Height, glRenderTarget.PixelFormat, glRenderTarget.PixelType, data);

                    if (lastFrameBufferId != frameBufferId)
                    {
                        GL.BindFramebuffer(FramebufferTarget.Framebuffer, lastFrameBufferId);
                    }

                    DataBlock src;
                    src.Data = data;
                    src.Columns = copyRect.Width;
                    src.Rows = copyRect.Height;
                    src.Pitch = elementSize * copyRect.Width;
                    src.ElementSize = elementSize;

                    Rectangle sourceRect = new Rectangle(0, 0, copyRect.Width, copyRect.Height);
                    Blit.CopyBlockVerticalFlipped(ref src, ref sourceRect, ref destination, ref dstPoint);

                    Marshal.FreeHGlobal(data);
                }
            }
        }
        #endregion

        #region Drawing functions
        public IndexBufferView Indices
        {
            get
            {
                return _indexBufferView;
            }
            set
            {
                _indexBufferView = (OpenGlIndexBufferView)value;
            }
        }

        /// <summary>
        /// Activates the texture's last used unit and generates mips for whichever texture target
        /// the texture reports. It rebinds and restores around the call just as the uploads do.
        /// </summary>
        public void GenerateMips(Texture texture)
        {
            IOpenGlTexture glTexture = (IOpenGlTexture)texture;
            OpenglTextureContext surface = glTexture.Context;
            GL.ActiveTexture((TextureUnit)0x84C0 + surface.LastUnitUsed);
            GL.GetInteger(glTexture.TextureBinding, out int lastTexture);
            if (lastTexture != surface.TextureId)
            {
                GL.BindTexture(glTexture.TextureTarget, surface.TextureId);
            }
            GL.GenerateMipmap(glTexture.TextureTarget);
            if (lastTexture != surface.TextureId)
            {
                GL.BindTexture(glTexture.TextureTarget, lastTexture);
            }
        }
        public void Clear(Color color)
        {
            Clear(ClearPlane.Color, color, 0.0f, 0);
        }
        /// <summary>
        /// Color bytes are scaled to 0–1, so 255 gives 1.0 and 128 gives about 0.502. Only the
        /// planes selected in plane are added to the mask. An empty plane still calls GL.Clear with
        /// a zero mask.
        /// </summary>
        public void Clear(ClearPlane plane, Color color, float depth, int stencil)
        {
            ClearBufferMask mask = 0;
            if ((plane & ClearPlane.Color) != 0)
            {
                GL.ClearColor(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
                mask |= ClearBufferMask.ColorBufferBit;
            }
            if ((plane & ClearPlane.Depth) != 0)
            {
                // Clearing depth honours the depth write mask, so writes are enabled first; the
                // cached stencil state is dropped so the next draw restores the mask.
                GL.DepthMask(true);
                _curStensilState = null;
                GL.ClearDepth(depth);
                mask |= ClearBufferMask.DepthBufferBit;
            }
            if ((plane & ClearPlane.Stencil) != 0)
            {
                GL.ClearStencil(stencil);
                mask |= ClearBufferMask.StencilBufferBit;
            }
            GL.Clear(mask);
        }
        /// <summary>
        /// Only records the buffer in slot 0; binding happens when the next draw binds the layout.
        /// </summary>
        public void SetVertexBuffer(VertexBufferView buffer)
        {
            _vertexDataBuffers[0] = (OpenGlDataBuffer)buffer.DataBuffer;
        }
        /// <summary>
        /// count must not exceed 2, the length of _vertexDataBuffers.
        /// </summary>
        public void SetVertexBuffers(VertexBufferView[] buffer, int count)
        {
            for (int i = 0; i < count; i++)
            {
                _vertexDataBuffers[i] = (OpenGlDataBuffer)buffer[i].DataBuffer;
            }
        }

        /// <summary>
        /// Order matters: state and program first, because the input layout comes from the current
        /// program. primitiveCount is passed as the DrawArrays count and also added to the frame
        /// statistics. The layout is unbound after the draw.
        /// </summary>
        public void DrawPrimitives(int startVertex, int primitiveCount)
        {
            ApplyDeviceState();
            OpenGlAbstractInputLayout layout = (OpenGlAbstractInputLayout)_curProgram.GetInputLayout(LayoutDescription);
            layout.Bind(null, _vertexDataBuffers);
            GL.DrawArrays(_beginMode, startVertex, primitiveCount);
            layout.Unbind();
            _statistic.DrawCall(primitiveCount);
        }

        /// <summary>
        /// Requires Indices to be set. The byte offset into the index buffer is startIndex times
        /// the index stride, so startIndex 6 with 2-byte indices gives offset 12.
        /// </summary>
        public void DrawIndexedPrimitives(int startIndex, int primitiveCount)
        {
            ApplyDeviceState();
            OpenGlAbstractInputLayout layout = (OpenGlAbstractInputLayout)_curProgram.GetInputLayout(LayoutDescription);
            layout.Bind((OpenGlDataBuffer)_indexBufferView.DataBuffer, _vertexDataBuffers);
            IntPtr indexBufferOffset = new IntPtr(startIndex * _indexBufferView.Stride);
            GL.DrawElements(_beginMode, primitiveCount, _indexBufferView.ElementsType, indexBufferOffset);
            layout.Unbind();
            _statistic.DrawCall(primitiveCount);
        }

        /// <summary>
        /// Uses the instancing extension taken at OnDeviceReady. The statistics count
        /// primitiveCountPerInstance times instanceCount, so 6 per instance over 10 instances
        /// records 60.
        /// </summary>
        public void DrawIndexedInstancedPrimitives(int startIndex, int primitiveCountPerInstance, int instanceCount)
        {
            ApplyDeviceState();
            OpenGlAbstractInputLayout layout = (OpenGlAbstractInputLayout)_curProgram.GetInputLayout(LayoutDescription);
            layout.Bind((OpenGlDataBuffer)_indexBufferView.DataBuffer, _vertexDataBuffers);
            IntPtr indexBufferOffset = new IntPtr(startIndex * _indexBufferView.Stride);
            _instancedArrays.DrawElementsInstanced((int)_beginMode, primitiveCountPerInstance, (int)_indexBufferView.ElementsType, indexBufferOffset, instanceCount);
            layout.Unbind();
            _statistic.DrawCall(primitiveCountPerInstance * instanceCount);
        }

        #endregion

        /// <summary>
        /// Disposes only the default states this context created. States assigned by callers remain
        /// theirs to dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _gameView.BeginFrame -= _gameView_BeginFrame;
                _gameView.SwappingBuffers -= OnSwappingBuffers;
                _glBlendState.Dispose();
                _rasterizerContext.State.Dispose();
                _glStencilState.Dispose();
                _glSamplerState.Dispose();
            }
        }
        [Conditional("PROFILE")]
        private void VerifyTexture(Texture texture)
        {
            IOpenGlTexture tex = (IOpenGlTexture)texture;
            if (tex.Context.TextureId == 0)
            {
                Dev.Log.Error("Render disposed texture label = {0} name = {1} format = {2}", texture.GetDebugLabel(), texture.ResourceInfo.Name, texture.Format);
            }
        }

        [Conditional("PROFILE")]
        private void ThrowException()
        {
            throw new EvteroFatalException("Texture is disposed (see log)");
        }

        /// <summary>
        /// Program must be applied first, because the projection matrix and mip bias that follow
        /// are set on the current program. The bias is only set when the program has a bias
        /// location, and it reads the samplers at fixed units 0, 5, 6 and 7, so the sampler array
        /// must have at least eight entries.
        /// </summary>
        private void ApplyDeviceState()
        {
            if (_curProgram != Program)
            {
                _curProgram = (OpenGlShaderProgram)Program;
                GL.UseProgram(_curProgram.Id);
            }
            _curProgram.SetProjectionMatrix(ref ProjectionState.Projection);
            if(_curProgram.biasLocation > -1)
            {
                _curProgram.SetBias(_samplerStates[0].MipLodBias, _samplerStates[5].MipLodBias, _samplerStates[6].MipLodBias, _samplerStates[7].MipLodBias);
            }
            ApplyRasterizeState2Gl();
            ApplyBlendState2Gl();
            ApplyStencilState2Gl();
            ApplyTextures2Gl();
        }
        /// <summary>
        /// GL depth and stencil functions, masks and operations are only reissued when a different
        /// state object is assigned, or after the cache is cleared by Clear with depth, BeginFrame
        /// or Reset.
        /// </summary>
        private void ApplyStencilState2Gl()
        {
            if (_curStensilState != DepthStencilState)
            {
                _curStensilState = (OpenGlDepthStencilState)DepthStencilState;
                if (_curStensilState.StencilEnable)
                {
                    GL.Enable(EnableCap.StencilTest);
                }
                else
                {
                    GL.Disable(EnableCap.StencilTest);
                }
                if (_curStensilState.DepthEnable)
                {
                    GL.Enable(EnableCap.DepthTest);
                }
                else
                {
                    GL.Disable(EnableCap.DepthTest);
                }
                GL.DepthMask(_curStensilState.DepthWriteEnable);
                GL.DepthFunc(_curStensilState.DepthFunction);
                GL.StencilMask(_curStensilState.StencilWriteMask);
                GL.StencilFunc(_curStensilState.StencilFunction, _curStensilState.ReferenceValue, _curStensilState.StencilMask);
                GL.StencilOp(_curStensilState.FailStencilOperation, _curStensilState.ZFailStencilOperation, _curStensilState.ZPassStencilOperation);
            }
        }
        /// <summary>
        /// The blend equation goes through an extension entry point taken at OnDeviceReady. Blend
        /// factors and color write mask are set together with it whenever the state object changes.
        /// </summary>
        private void ApplyBlendState2Gl()
        {
            if (_curBlendState != BlendState)
            {
                _curBlendState = (OpenGlBlendState)BlendState;
                if (_curBlendState.Enable)
                {
                    GL.Enable(EnableCap.Blend);
                }
                else
                {
                    GL.Disable(EnableCap.Blend);
                }
                _blendEquation.BlendEquation((int)_curBlendState.EquationMode, (int)_curBlendState.EquationAlphaMode);
                GL.BlendFuncSeparate(_curBlendState.BlendFactorSrc, _curBlendState.BlendFactorDest, _curBlendState.BlendAlphaFactorSrc, _curBlendState.BlendAlphaFactorDest);
                GL.ColorMask(_curBlendState.WriteMaskR, _curBlendState.WriteMaskG, _curBlendState.WriteMaskB, _curBlendState.WriteMaskA);
            }
        }
        /// <summary>
        /// Enable switches for scissor and culling are only reissued when the context object
        /// changes. The scissor rectangle and viewport are recomputed on every draw because their
        /// values can change inside the same context.
        /// </summary>
        private void ApplyRasterizeState2Gl()
        {
            if (_curRasterizerContext != RasterizerContext)
            {
                _curRasterizerContext = RasterizerContext;
                OpenGlRasterizerState rasterizerState = (OpenGlRasterizerState)_curRasterizerContext.State;
                if (rasterizerState.ScissorEnable)
                {
                    GL.Enable(EnableCap.ScissorTest);
                }
                else
                {
                    GL.Disable(EnableCap.ScissorTest);
                }
                if (rasterizerState.CullEnable)
                {
                    GL.Enable(EnableCap.CullFace);
                    GL.CullFace(rasterizerState.CullFaceMode);
                }
                else
                {
                    GL.Disable(EnableCap.CullFace);
                }
            }
            // Scissor Y is flipped to GL's bottom-left origin. On a 600-high target, Y 50 with
            // height 100 gives 450.
            if (_curRasterizerContext.State.Description.ScissorTestEnable)
            {
                ref readonly Rectangle rect = ref _curRasterizerContext.Scissor;
                GL.Scissor(rect.X, _curTargetView.Height - rect.Y - rect.Height, rect.Width, rect.Height);
            }
            // Without a custom viewport the full current target is used, so a render target switch
            // is picked up on the next draw.
            if (_curRasterizerContext.State.Description.ViewPortEnable)
            {
                ref readonly ViewPort rect = ref _curRasterizerContext.ViewPort;
                GL.Viewport(rect.Left, _curTargetView.Height - rect.Top - rect.Height, rect.Width, rect.Height);
            }
            else
            {
                GL.Viewport(0, 0, _curTargetView.Width, _curTargetView.Height);
            }
        }
        /// <summary>
        /// Visits every unit, binding and applying sampler parameters for each non-null slot on
        /// every draw. Empty slots are not unbound, and the last unit stays active afterwards.
        /// </summary>
        private void ApplyTextures2Gl()
        {
            for (int i = 0; i < _textures.Length; i++)
            {
                GL.ActiveTexture((TextureUnit)0x84C0 + i);
                IOpenGlTexture tex = (IOpenGlTexture)_textures[i];
                if (tex != null)
                {
                    var texSurface = tex.Context;
                    GL.BindTexture(tex.TextureTarget, texSurface.TextureId);
                    tex.ApplyTexParam(i, _samplerStates[i]);
                }
            }
        }
    }
}
