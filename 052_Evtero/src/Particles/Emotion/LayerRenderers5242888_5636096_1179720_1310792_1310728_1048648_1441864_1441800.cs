/*
 * Draws particle layers as textured quads, one renderer class for each particle record layout.
 * Each Render pins the layer's particle bytes and reads them as an array of its own particle
 * struct. It walks that array in batches of at most 10922, gets room for each batch from the batch
 * state manager's quad buffer, and writes four vertices per particle straight into that room. A
 * particle's quad is its frame's render quad fitted into a square box of side RenderSizeX. The
 * quad may be rotated by Rotate degrees, is then scaled by the layer scale and is moved to the
 * layer position plus RenderPosition. Apart from the struct they read, the renderers differ in
 * whether the frame follows the particle's Frame or is always the first, whether rotation applies,
 * and whether vertex alpha is multiplied by the particle's ColorA; the vertex format follows that
 * last choice.
 */
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Animated, unrotated quads in one colour: the frame follows each particle's Frame, and every
    /// vertex takes the caller's colour unchanged.
    /// </summary>
    public class LayerRenderer5242888 : Evtero.Particles.Emotion.LayerRenderer
    {
        /// <summary>
        /// Emits nothing when there is no sprite frame sheet or no particle. Otherwise it emits one
        /// quad per particle in layer order, split into as many buffer batches as the count needs.
        /// </summary>
        public unsafe override void Render(Evtero.Particles.Emotion.Layer particleLayer, in Evtero.Vector2D position, in Evtero.Vector2D scale, in Evtero.Color color, Evtero.Graphics.Batching.BatchStateManager batchStateManager)
        {
            Evtero.Sprite.SpriteFrameSheet frameSheet = particleLayer.SpriteFrameSheet;
            // Without a frame sheet there is no texture and no frame to draw from, so the whole
            // layer is skipped.
            if (frameSheet is null) return;
            Evtero.Graphics.Texture2D texture = frameSheet.Texture;
            // part counts the particles still to send, and the batch loop ends when it reaches
            // zero, so a layer with no particles draws nothing.
            int part = particleLayer.ParticlesCount;
            // One colour serves every quad of this layer, because no particle value changes it
            // below.
            Evtero.Color renderColor = color;
            // The vertex layout asked for here must match the struct written through the buffer
            // pointer below: LayoutPosition2DColorTexture goes with VertexPosition2DColorTexture,
            // whose colour is a Color.
            Evtero.Graphics.Batching.IQuadRenderBuffer renderBuffer = batchStateManager.UseQuadRenderBuffer(
                Evtero.Graphics.VertexLayout.LayoutPosition2DColorTexture.Description.IntType);

            // Pinning keeps the particle bytes in place while raw pointers into them are in use.
            // The bytes are read as Particle5242888 records laid back to back, so the buffer's
            // layout must match that struct.
            fixed (byte * ptrParticles = particleLayer.ParticlesData)
            {
                Particle5242888 * @base = (Particle5242888 *)ptrParticles;
                // i is the particle index across the whole layer and is not reset for each batch,
                // so each batch starts where the previous one stopped.
                for (int i = 0; part > 0;)
                {
                    // A batch holds at most 10922 quads: 25000 particles are sent as 10922, 10922
                    // and then 3156.
                    int count = part > 10922 ? 10922 : part;
                    part -= count;
                    // The texture and quad count are given first. The loop then writes four
                    // vertices per particle, 4 * count in all, from the pointer that AllocBuffer
                    // returns.
                    renderBuffer.PrepareBuffer(texture, count);
                    Evtero.Graphics.VertexPosition2DColorTexture * vb = (Evtero.Graphics.VertexPosition2DColorTexture *)renderBuffer.AllocBuffer(count).ToPointer();

                    // The frame count and its inverse feed the modulo that wraps a particle's
                    // frame number into the sheet.
                    int frameCount = frameSheet.FrameCount;
                    double inverseCount = frameSheet.InverseFrameCount;
                    // j is where this batch ends in the whole particle array.
                    int j = i + count;
                    while (i < j)
                    {
                        Particle5242888 * particle = &@base[i];
                        // Frame is cut toward zero before it is wrapped, so 5.7 becomes 5 and -1.3
                        // becomes -1.
                        int frameIndex = Evtero.Utils.MathHelper.Mod((int)particle->Frame, frameCount, inverseCount);
                        // A negative remainder is moved back into range: with 4 frames, -1 becomes
                        // 3.
                        if (frameIndex < 0) frameIndex += frameCount;
                        Evtero.Sprite.SpriteFrame frame = frameSheet.FrameArray[frameIndex];
                        // invdX and invdY turn frame pixels into particle units. Both use
                        // RenderSizeX, so the box is square: with RenderSizeX 32 and InverseWidth
                        // 1/64, invdX is 0.5.
                        float invdX = particle->RenderSizeX * frame.InverseWidth;
                        float invdY = particle->RenderSizeX * frame.InverseHeight;
                        // Corners are measured from the box centre, so hdx and hdy are each half
                        // of RenderSizeX.
                        float hdx = particle->RenderSizeX * 0.5f, hdy = hdx;
                        // The scaled render quad is placed inside the box from its top-left
                        // corner. Continuing the example with X1 0 and X2 64, x1 is -16 + 0 = -16
                        // and x2 is -16 + 32 = 16, so the quad sits centred on the particle.
                        float x1 = -hdx + frame.RenderQuad.X1 * invdX, y1 = -hdy + frame.RenderQuad.Y1 * invdY;
                        float x2 = -hdx + frame.RenderQuad.X2 * invdX, y2 = -hdy + frame.RenderQuad.Y2 * invdY;

                        // cx, cy is the particle's centre: the layer position plus the particle's
                        // RenderPosition. Layer scale does not multiply this offset; it only sizes
                        // the corners.
                        float cx = position.X + particle->RenderPosition.X, cy = position.Y + particle->RenderPosition.Y;
                        // Without rotation the matrix is the identity with its columns scaled, so
                        // sb and sc are zero and corner (x, y) lands at (cx + x * scale.X, cy + y
                        // * scale.Y).
                        float sa = 1F * scale.X, sb = -0F * scale.Y;
                        float sc = 0F * scale.X, sd = 1F * scale.Y;

                        // The pair U1,V1 belongs to corner (x1, y1) and U2,V2 to corner (x2, y2),
                        // so the image keeps the frame's orientation on the quad.
                        float tx1 = frame.RenderQuad.U1, ty1 = frame.RenderQuad.V1;
                        float tx2 = frame.RenderQuad.U2, ty2 = frame.RenderQuad.V2;

                        // The vertices go around the quad in the order (x1, y2), (x1, y1), (x2,
                        // y1), (x2, y2), and each one carries the texture pair of its corner.
                        vb->Position.X = cx + (sa * x1 + sb * y2);
                        vb->Position.Y = cy + (sc * x1 + sd * y2);
                        vb->TextureCoordinates.X = tx1;
                        vb->TextureCoordinates.Y = ty2;
                        vb->Color = renderColor;

                        vb[1].Position.X = cx + (sa * x1 + sb * y1);
                        vb[1].Position.Y = cy + (sc * x1 + sd * y1);
                        vb[1].TextureCoordinates.X = tx1;
                        vb[1].TextureCoordinates.Y = ty1;
                        vb[1].Color = renderColor;

                        vb[2].Position.X = cx + (sa * x2 + sb * y1);
                        vb[2].Position.Y = cy + (sc * x2 + sd * y1);
                        vb[2].TextureCoordinates.X = tx2;
                        vb[2].TextureCoordinates.Y = ty1;
                        vb[2].Color = renderColor;

                        vb[3].Position.X = cx + (sa * x2 + sb * y2);
                        vb[3].Position.Y = cy + (sc * x2 + sd * y2);
                        vb[3].TextureCoordinates.X = tx2;
                        vb[3].TextureCoordinates.Y = ty2;
                        vb[3].Color = renderColor;

                        // i and vb move together: one particle, four vertices.
                        ++i;
                        vb += 4;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Animated, rotated quads whose alpha is faded per particle.
    /// </summary>
    public class LayerRenderer5636096 : Evtero.Particles.Emotion.LayerRenderer
    {
        public unsafe override void Render(Evtero.Particles.Emotion.Layer particleLayer, in Evtero.Vector2D position, in Evtero.Vector2D scale, in Evtero.Color color, Evtero.Graphics.Batching.BatchStateManager batchStateManager)
        {
            Evtero.Sprite.SpriteFrameSheet frameSheet = particleLayer.SpriteFrameSheet;
            if (frameSheet is null) return;
            Evtero.Graphics.Texture2D texture = frameSheet.Texture;
            int part = particleLayer.ParticlesCount;
            // The caller's colour is turned into ColorF once. localColor is a working copy in
            // which only alpha is rewritten for each particle, so its red, green and blue stay the
            // caller's.
            var renderColor = new Evtero.ColorF(color);
            Evtero.ColorF localColor = renderColor;
            // ColorF vertices need the LayoutPosition2DColorFTexture layout, which matches the
            // VertexPosition2DColorFTexture writes below.
            Evtero.Graphics.Batching.IQuadRenderBuffer renderBuffer = batchStateManager.UseQuadRenderBuffer(
                Evtero.Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);

            // The particle bytes are pinned and read as Particle5636096 records, whose layout must
            // match the layer's buffer.
            fixed (byte * ptrParticles = particleLayer.ParticlesData)
            {
                Particle5636096 * @base = (Particle5636096 *)ptrParticles;
                for (int i = 0; part > 0;)
                {
                    // Batches are capped at 10922 quads as in the renderer above, and i carries
                    // over from one batch to the next.
                    int count = part > 10922 ? 10922 : part;
                    part -= count;
                    renderBuffer.PrepareBuffer(texture, count);
                    Evtero.Graphics.VertexPosition2DColorFTexture * vb = (Evtero.Graphics.VertexPosition2DColorFTexture *)renderBuffer.AllocBuffer(count).ToPointer();

                    int frameCount = frameSheet.FrameCount;
                    double inverseCount = frameSheet.InverseFrameCount;
                    int j = i + count;
                    while (i < j)
                    {
                        Particle5636096 * particle = &@base[i];
                        // The frame is wrapped as above: with 5 frames, a remainder of -2 becomes
                        // 3.
                        int frameIndex = Evtero.Utils.MathHelper.Mod((int)particle->Frame, frameCount, inverseCount);
                        if (frameIndex < 0) frameIndex += frameCount;
                        Evtero.Sprite.SpriteFrame frame = frameSheet.FrameArray[frameIndex];
                        // Alpha is the caller's alpha times the particle's ColorA, so 0.8 and 0.5
                        // give 0.4.
                        localColor.A = renderColor.A * particle->ColorA;
                        // The square box and centred render quad are worked out as in
                        // LayerRenderer5242888.
                        float invdX = particle->RenderSizeX * frame.InverseWidth;
                        float invdY = particle->RenderSizeX * frame.InverseHeight;
                        float hdx = particle->RenderSizeX * 0.5f, hdy = hdx;
                        float x1 = -hdx + frame.RenderQuad.X1 * invdX, y1 = -hdy + frame.RenderQuad.Y1 * invdY;
                        float x2 = -hdx + frame.RenderQuad.X2 * invdX, y2 = -hdy + frame.RenderQuad.Y2 * invdY;

                        float cx = position.X + particle->RenderPosition.X, cy = position.Y + particle->RenderPosition.Y;

                        // Rotate is in degrees and is turned into radians before cos and sin are
                        // taken.
                        Evtero.Utils.MathHelper.CosSin(Evtero.Utils.MathHelper.ToRadians(particle->Rotate), out float cos, out float sin);
                        // The rotation matrix is [cos, -sin; sin, cos].
                        float rHa = cos;
                        float rHb = -sin;
                        float rHc = sin;
                        float rHd = cos;

                        // Scale multiplies the matrix columns, so a corner is scaled along its own
                        // axes first and rotated after. At Rotate 90 (cos 0, sin 1), corner (x, y)
                        // goes to (cx - y * scale.Y, cy + x * scale.X).
                        float sa = rHa * scale.X, sb = rHb * scale.Y;
                        float sc = rHc * scale.X, sd = rHd * scale.Y;

                        float tx1 = frame.RenderQuad.U1, ty1 = frame.RenderQuad.V1;
                        float tx2 = frame.RenderQuad.U2, ty2 = frame.RenderQuad.V2;

                        // The vertex order and texture pairing are those of the unrotated
                        // renderer; only the matrix entries differ.
                        vb->Position.X = cx + (sa * x1 + sb * y2);
                        vb->Position.Y = cy + (sc * x1 + sd * y2);
                        vb->TextureCoordinates.X = tx1;
                        vb->TextureCoordinates.Y = ty2;
                        // Every vertex of this quad stores the particle's faded colour.
                        vb->Color = localColor;

                        vb[1].Position.X = cx + (sa * x1 + sb * y1);
                        vb[1].Position.Y = cy + (sc * x1 + sd * y1);
                        vb[1].TextureCoordinates.X = tx1;
                        vb[1].TextureCoordinates.Y = ty1;
                        vb[1].Color = localColor;

                        vb[2].Position.X = cx + (sa * x2 + sb * y1);
                        vb[2].Position.Y = cy + (sc * x2 + sd * y1);
                        vb[2].TextureCoordinates.X = tx2;
                        vb[2].TextureCoordinates.Y = ty1;
                        vb[2].Color = localColor;

                        vb[3].Position.X = cx + (sa * x2 + sb * y2);
                        vb[3].Position.Y = cy + (sc * x2 + sd * y2);
                        vb[3].TextureCoordinates.X = tx2;
                        vb[3].TextureCoordinates.Y = ty2;
                        vb[3].Color = localColor;

                        // One particle is done, and vb moves on by its four vertices.
                        ++i;
                        vb += 4;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Single-frame, unrotated quads whose alpha is faded per particle.
    /// </summary>
    public class LayerRenderer1179720 : Evtero.Particles.Emotion.LayerRenderer
    {
        public unsafe override void Render(Evtero.Particles.Emotion.Layer particleLayer, in Vector2D position, in Vector2D scale, in Evtero.Color color, Evtero.Graphics.Batching.BatchStateManager batchStateManager)
        {
            Evtero.Sprite.SpriteFrameSheet frameSheet = particleLayer.SpriteFrameSheet;
            if (frameSheet is null) return;
            Evtero.Graphics.Texture2D texture = frameSheet.Texture;
            int part = particleLayer.ParticlesCount;
            // The caller's colour is turned into ColorF once, and only its alpha copy in
            // localColor changes for each particle.
            var renderColor = new Evtero.ColorF(color);
            Evtero.ColorF localColor = renderColor;
            Evtero.Graphics.Batching.IQuadRenderBuffer renderBuffer = batchStateManager.UseQuadRenderBuffer(
                Evtero.Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);

            fixed (byte * ptrParticles = particleLayer.ParticlesData)
            {
                // The bytes are read as Particle1179720 records.
                Particle1179720 * @base = (Particle1179720 *)ptrParticles;
                for (int i = 0; part > 0;)
                {
                    int count = part > 10922 ? 10922 : part;
                    part -= count;
                    renderBuffer.PrepareBuffer(texture, count);
                    Evtero.Graphics.VertexPosition2DColorFTexture * vb = (Evtero.Graphics.VertexPosition2DColorFTexture *)renderBuffer.AllocBuffer(count).ToPointer();

                    int j = i + count;
                    while (i < j)
                    {
                        Particle1179720 * particle = &@base[i];
                        // Every particle uses the sheet's first frame and Frame is never read, so
                        // the sheet must hold at least one frame.
                        Evtero.Sprite.SpriteFrame frame = frameSheet.FrameArray[0];
                        // Alpha is the caller's alpha times ColorA: 1.0 and 0.25 give 0.25.
                        localColor.A = renderColor.A * particle->ColorA;
                        float invdX = particle->RenderSizeX * frame.InverseWidth;
                        float invdY = particle->RenderSizeX * frame.InverseHeight;
                        float hdx = particle->RenderSizeX * 0.5f, hdy = hdx;
                        float x1 = -hdx + frame.RenderQuad.X1 * invdX, y1 = -hdy + frame.RenderQuad.Y1 * invdY;
                        float x2 = -hdx + frame.RenderQuad.X2 * invdX, y2 = -hdy + frame.RenderQuad.Y2 * invdY;

                        float cx = position.X + particle->RenderPosition.X, cy = position.Y + particle->RenderPosition.Y;
                        // No rotation: the matrix is the identity scaled by the layer scale.
                        float sa = 1F * scale.X, sb = -0F * scale.Y;
                        float sc = 0F * scale.X, sd = 1F * scale.Y;

                        float tx1 = frame.RenderQuad.U1, ty1 = frame.RenderQuad.V1;
                        float tx2 = frame.RenderQuad.U2, ty2 = frame.RenderQuad.V2;

                        vb->Position.X = cx + (sa * x1 + sb * y2);
                        vb->Position.Y = cy + (sc * x1 + sd * y2);
                        vb->TextureCoordinates.X = tx1;
                        vb->TextureCoordinates.Y = ty2;
                        // The faded colour goes on each of the four vertices.
                        vb->Color = localColor;

                        vb[1].Position.X = cx + (sa * x1 + sb * y1);
                        vb[1].Position.Y = cy + (sc * x1 + sd * y1);
                        vb[1].TextureCoordinates.X = tx1;
                        vb[1].TextureCoordinates.Y = ty1;
                        vb[1].Color = localColor;

                        vb[2].Position.X = cx + (sa * x2 + sb * y1);
                        vb[2].Position.Y = cy + (sc * x2 + sd * y1);
                        vb[2].TextureCoordinates.X = tx2;
                        vb[2].TextureCoordinates.Y = ty1;
                        vb[2].Color = localColor;

                        vb[3].Position.X = cx + (sa * x2 + sb * y2);
                        vb[3].Position.Y = cy + (sc * x2 + sd * y2);
                        vb[3].TextureCoordinates.X = tx2;
                        vb[3].TextureCoordinates.Y = ty2;
                        vb[3].Color = localColor;

                        ++i;
                        vb += 4;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Single-frame, rotated quads in the caller's colour.
    /// </summary>
    public class LayerRenderer1310792 : Evtero.Particles.Emotion.LayerRenderer
    {
        public unsafe override void Render(Evtero.Particles.Emotion.Layer particleLayer, in Evtero.Vector2D position, in Evtero.Vector2D scale, in Evtero.Color color, Evtero.Graphics.Batching.BatchStateManager batchStateManager)
        {
            Evtero.Sprite.SpriteFrameSheet frameSheet = particleLayer.SpriteFrameSheet;
            if (frameSheet is null) return;
            Evtero.Graphics.Texture2D texture = frameSheet.Texture;
            int part = particleLayer.ParticlesCount;
            // The caller's colour is used unchanged on every vertex, so no per-particle fade
            // applies.
            Evtero.Color renderColor = color;
            Evtero.Graphics.Batching.IQuadRenderBuffer renderBuffer = batchStateManager.UseQuadRenderBuffer(
                Evtero.Graphics.VertexLayout.LayoutPosition2DColorTexture.Description.IntType);

            fixed (byte * ptrParticles = particleLayer.ParticlesData)
            {
                // The bytes are read as Particle1310792 records.
                Particle1310792 * @base = (Particle1310792 *)ptrParticles;
                for (int i = 0; part > 0;)
                {
                    int count = part > 10922 ? 10922 : part;
                    part -= count;
                    renderBuffer.PrepareBuffer(texture, count);
                    Evtero.Graphics.VertexPosition2DColorTexture * vb = (Evtero.Graphics.VertexPosition2DColorTexture *)renderBuffer.AllocBuffer(count).ToPointer();

                    int j = i + count;
                    while (i < j)
                    {
                        Particle1310792 * particle = &@base[i];
                        // Only the first frame is drawn, whatever the particle's state.
                        Evtero.Sprite.SpriteFrame frame = frameSheet.FrameArray[0];
                        float invdX = particle->RenderSizeX * frame.InverseWidth;
                        float invdY = particle->RenderSizeX * frame.InverseHeight;
                        float hdx = particle->RenderSizeX * 0.5f, hdy = hdx;
                        float x1 = -hdx + frame.RenderQuad.X1 * invdX, y1 = -hdy + frame.RenderQuad.Y1 * invdY;
                        float x2 = -hdx + frame.RenderQuad.X2 * invdX, y2 = -hdy + frame.RenderQuad.Y2 * invdY;

                        float cx = position.X + particle->RenderPosition.X, cy = position.Y + particle->RenderPosition.Y;

                        // Rotate in degrees gives the cos and sin of the rotation matrix, as in
                        // LayerRenderer5636096.
                        Evtero.Utils.MathHelper.CosSin(Evtero.Utils.MathHelper.ToRadians(particle->Rotate), out float cos, out float sin);
                        float rHa = cos;
                        float rHb = -sin;
                        float rHc = sin;
                        float rHd = cos;

                        // Rotation times scale: at Rotate 0 this becomes the plain scaled
                        // identity.
                        float sa = rHa * scale.X, sb = rHb * scale.Y;
                        float sc = rHc * scale.X, sd = rHd * scale.Y;

                        float tx1 = frame.RenderQuad.U1, ty1 = frame.RenderQuad.V1;
                        float tx2 = frame.RenderQuad.U2, ty2 = frame.RenderQuad.V2;

                        vb->Position.X = cx + (sa * x1 + sb * y2);
                        vb->Position.Y = cy + (sc * x1 + sd * y2);
                        vb->TextureCoordinates.X = tx1;
                        vb->TextureCoordinates.Y = ty2;
                        vb->Color = renderColor;

                        vb[1].Position.X = cx + (sa * x1 + sb * y1);
                        vb[1].Position.Y = cy + (sc * x1 + sd * y1);
                        vb[1].TextureCoordinates.X = tx1;
                        vb[1].TextureCoordinates.Y = ty1;
                        vb[1].Color = renderColor;

                        vb[2].Position.X = cx + (sa * x2 + sb * y1);
                        vb[2].Position.Y = cy + (sc * x2 + sd * y1);
                        vb[2].TextureCoordinates.X = tx2;
                        vb[2].TextureCoordinates.Y = ty1;
                        vb[2].Color = renderColor;

                        vb[3].Position.X = cx + (sa * x2 + sb * y2);
                        vb[3].Position.Y = cy + (sc * x2 + sd * y2);
                        vb[3].TextureCoordinates.X = tx2;
                        vb[3].TextureCoordinates.Y = ty2;
                        vb[3].Color = renderColor;

                        ++i;
                        vb += 4;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drawn the same way as LayerRenderer1310792 (first frame, rotation, caller's colour); the
    /// only difference is that it reads Particle1310728 records.
    /// </summary>
    public class LayerRenderer1310728 : Evtero.Particles.Emotion.LayerRenderer
    {
        public unsafe override void Render(Evtero.Particles.Emotion.Layer particleLayer, in Evtero.Vector2D position, in Evtero.Vector2D scale, in Evtero.Color color, Evtero.Graphics.Batching.BatchStateManager batchStateManager)
        {
            Evtero.Sprite.SpriteFrameSheet frameSheet = particleLayer.SpriteFrameSheet;
            if (frameSheet is null) return;
            Evtero.Graphics.Texture2D texture = frameSheet.Texture;
            int part = particleLayer.ParticlesCount;
            Evtero.Color renderColor = color;
            Evtero.Graphics.Batching.IQuadRenderBuffer renderBuffer = batchStateManager.UseQuadRenderBuffer(
                Evtero.Graphics.VertexLayout.LayoutPosition2DColorTexture.Description.IntType);

            fixed (byte * ptrParticles = particleLayer.ParticlesData)
            {
                // The pointer's stride is the size of Particle1310728, and RenderSizeX,
                // RenderPosition and Rotate are read at that struct's offsets.
                Particle1310728 * @base = (Particle1310728 *)ptrParticles;
                for (int i = 0; part > 0;)
                {
                    int count = part > 10922 ? 10922 : part;
                    part -= count;
                    renderBuffer.PrepareBuffer(texture, count);
                    Evtero.Graphics.VertexPosition2DColorTexture * vb = (Evtero.Graphics.VertexPosition2DColorTexture *)renderBuffer.AllocBuffer(count).ToPointer();

                    int j = i + count;
                    while (i < j)
                    {
                        Particle1310728 * particle = &@base[i];
                        // Only the first frame is drawn.
                        Evtero.Sprite.SpriteFrame frame = frameSheet.FrameArray[0];
                        float invdX = particle->RenderSizeX * frame.InverseWidth;
                        float invdY = particle->RenderSizeX * frame.InverseHeight;
                        float hdx = particle->RenderSizeX * 0.5f, hdy = hdx;
                        float x1 = -hdx + frame.RenderQuad.X1 * invdX, y1 = -hdy + frame.RenderQuad.Y1 * invdY;
                        float x2 = -hdx + frame.RenderQuad.X2 * invdX, y2 = -hdy + frame.RenderQuad.Y2 * invdY;

                        float cx = position.X + particle->RenderPosition.X, cy = position.Y + particle->RenderPosition.Y;

                        // With Rotate 180, cos is -1 and sin is 0, so every corner is mirrored
                        // through the particle's centre.
                        Evtero.Utils.MathHelper.CosSin(Evtero.Utils.MathHelper.ToRadians(particle->Rotate), out float cos, out float sin);
                        float rHa = cos;
                        float rHb = -sin;
                        float rHc = sin;
                        float rHd = cos;

                        float sa = rHa * scale.X, sb = rHb * scale.Y;
                        float sc = rHc * scale.X, sd = rHd * scale.Y;

                        float tx1 = frame.RenderQuad.U1, ty1 = frame.RenderQuad.V1;
                        float tx2 = frame.RenderQuad.U2, ty2 = frame.RenderQuad.V2;

                        vb->Position.X = cx + (sa * x1 + sb * y2);
                        vb->Position.Y = cy + (sc * x1 + sd * y2);
                        vb->TextureCoordinates.X = tx1;
                        vb->TextureCoordinates.Y = ty2;
                        vb->Color = renderColor;

                        vb[1].Position.X = cx + (sa * x1 + sb * y1);
                        vb[1].Position.Y = cy + (sc * x1 + sd * y1);
                        vb[1].TextureCoordinates.X = tx1;
                        vb[1].TextureCoordinates.Y = ty1;
                        vb[1].Color = renderColor;

                        vb[2].Position.X = cx + (sa * x2 + sb * y1);
                        vb[2].Position.Y = cy + (sc * x2 + sd * y1);
                        vb[2].TextureCoordinates.X = tx2;
                        vb[2].TextureCoordinates.Y = ty1;
                        vb[2].Color = renderColor;

                        vb[3].Position.X = cx + (sa * x2 + sb * y2);
                        vb[3].Position.Y = cy + (sc * x2 + sd * y2);
                        vb[3].TextureCoordinates.X = tx2;
                        vb[3].TextureCoordinates.Y = ty2;
                        vb[3].Color = renderColor;

                        ++i;
                        vb += 4;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Single-frame, unrotated quads in the caller's colour: each particle is only moved and sized.
    /// </summary>
    public class LayerRenderer1048648 : Evtero.Particles.Emotion.LayerRenderer
    {
        public unsafe override void Render(Evtero.Particles.Emotion.Layer particleLayer, in Evtero.Vector2D position, in Evtero.Vector2D scale, in Evtero.Color color, Evtero.Graphics.Batching.BatchStateManager batchStateManager)
        {
            Evtero.Sprite.SpriteFrameSheet frameSheet = particleLayer.SpriteFrameSheet;
            if (frameSheet is null) return;
            Evtero.Graphics.Texture2D texture = frameSheet.Texture;
            int part = particleLayer.ParticlesCount;
            Evtero.Color renderColor = color;
            Evtero.Graphics.Batching.IQuadRenderBuffer renderBuffer = batchStateManager.UseQuadRenderBuffer(
                Evtero.Graphics.VertexLayout.LayoutPosition2DColorTexture.Description.IntType);

            fixed (byte * ptrParticles = particleLayer.ParticlesData)
            {
                // The bytes are read as Particle1048648 records.
                Particle1048648 * @base = (Particle1048648 *)ptrParticles;
                for (int i = 0; part > 0;)
                {
                    int count = part > 10922 ? 10922 : part;
                    part -= count;
                    renderBuffer.PrepareBuffer(texture, count);
                    Evtero.Graphics.VertexPosition2DColorTexture * vb = (Evtero.Graphics.VertexPosition2DColorTexture *)renderBuffer.AllocBuffer(count).ToPointer();

                    int j = i + count;
                    while (i < j)
                    {
                        Particle1048648 * particle = &@base[i];
                        // Only the first frame is drawn.
                        Evtero.Sprite.SpriteFrame frame = frameSheet.FrameArray[0];
                        float invdX = particle->RenderSizeX * frame.InverseWidth;
                        float invdY = particle->RenderSizeX * frame.InverseHeight;
                        float hdx = particle->RenderSizeX * 0.5f, hdy = hdx;
                        float x1 = -hdx + frame.RenderQuad.X1 * invdX, y1 = -hdy + frame.RenderQuad.Y1 * invdY;
                        float x2 = -hdx + frame.RenderQuad.X2 * invdX, y2 = -hdy + frame.RenderQuad.Y2 * invdY;

                        float cx = position.X + particle->RenderPosition.X, cy = position.Y + particle->RenderPosition.Y;
                        // The identity matrix is scaled by the layer scale; no rotation applies.
                        float sa = 1F * scale.X, sb = -0F * scale.Y;
                        float sc = 0F * scale.X, sd = 1F * scale.Y;

                        float tx1 = frame.RenderQuad.U1, ty1 = frame.RenderQuad.V1;
                        float tx2 = frame.RenderQuad.U2, ty2 = frame.RenderQuad.V2;

                        vb->Position.X = cx + (sa * x1 + sb * y2);
                        vb->Position.Y = cy + (sc * x1 + sd * y2);
                        vb->TextureCoordinates.X = tx1;
                        vb->TextureCoordinates.Y = ty2;
                        // All vertices share the caller's colour.
                        vb->Color = renderColor;

                        vb[1].Position.X = cx + (sa * x1 + sb * y1);
                        vb[1].Position.Y = cy + (sc * x1 + sd * y1);
                        vb[1].TextureCoordinates.X = tx1;
                        vb[1].TextureCoordinates.Y = ty1;
                        vb[1].Color = renderColor;

                        vb[2].Position.X = cx + (sa * x2 + sb * y1);
                        vb[2].Position.Y = cy + (sc * x2 + sd * y1);
                        vb[2].TextureCoordinates.X = tx2;
                        vb[2].TextureCoordinates.Y = ty1;
                        vb[2].Color = renderColor;

                        vb[3].Position.X = cx + (sa * x2 + sb * y2);
                        vb[3].Position.Y = cy + (sc * x2 + sd * y2);
                        vb[3].TextureCoordinates.X = tx2;
                        vb[3].TextureCoordinates.Y = ty2;
                        vb[3].Color = renderColor;

                        ++i;
                        vb += 4;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Single-frame, rotated quads whose alpha is faded per particle.
    /// </summary>
    public class LayerRenderer1441864 : Evtero.Particles.Emotion.LayerRenderer
    {
        public unsafe override void Render(Evtero.Particles.Emotion.Layer particleLayer, in Vector2D position, in Vector2D scale, in Evtero.Color color, Evtero.Graphics.Batching.BatchStateManager batchStateManager)
        {
            Evtero.Sprite.SpriteFrameSheet frameSheet = particleLayer.SpriteFrameSheet;
            if (frameSheet is null) return;
            Evtero.Graphics.Texture2D texture = frameSheet.Texture;
            int part = particleLayer.ParticlesCount;
            // The caller's colour is turned into ColorF once, and localColor's alpha is rewritten
            // for each particle.
            var renderColor = new Evtero.ColorF(color);
            Evtero.ColorF localColor = renderColor;
            Evtero.Graphics.Batching.IQuadRenderBuffer renderBuffer = batchStateManager.UseQuadRenderBuffer(
                Evtero.Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);

            fixed (byte * ptrParticles = particleLayer.ParticlesData)
            {
                // The bytes are read as Particle1441864 records.
                Particle1441864 * @base = (Particle1441864 *)ptrParticles;
                for (int i = 0; part > 0;)
                {
                    int count = part > 10922 ? 10922 : part;
                    part -= count;
                    renderBuffer.PrepareBuffer(texture, count);
                    Evtero.Graphics.VertexPosition2DColorFTexture * vb = (Evtero.Graphics.VertexPosition2DColorFTexture *)renderBuffer.AllocBuffer(count).ToPointer();

                    int j = i + count;
                    while (i < j)
                    {
                        Particle1441864 * particle = &@base[i];
                        // Only the first frame is drawn.
                        Evtero.Sprite.SpriteFrame frame = frameSheet.FrameArray[0];
                        // Alpha is the caller's alpha times the particle's ColorA.
                        localColor.A = renderColor.A * particle->ColorA;
                        float invdX = particle->RenderSizeX * frame.InverseWidth;
                        float invdY = particle->RenderSizeX * frame.InverseHeight;
                        float hdx = particle->RenderSizeX * 0.5f, hdy = hdx;
                        float x1 = -hdx + frame.RenderQuad.X1 * invdX, y1 = -hdy + frame.RenderQuad.Y1 * invdY;
                        float x2 = -hdx + frame.RenderQuad.X2 * invdX, y2 = -hdy + frame.RenderQuad.Y2 * invdY;

                        float cx = position.X + particle->RenderPosition.X, cy = position.Y + particle->RenderPosition.Y;

                        // Degrees are turned into radians, then used in the [cos, -sin; sin, cos]
                        // matrix.
                        Evtero.Utils.MathHelper.CosSin(Evtero.Utils.MathHelper.ToRadians(particle->Rotate), out float cos, out float sin);
                        float rHa = cos;
                        float rHb = -sin;
                        float rHc = sin;
                        float rHd = cos;

                        float sa = rHa * scale.X, sb = rHb * scale.Y;
                        float sc = rHc * scale.X, sd = rHd * scale.Y;

                        float tx1 = frame.RenderQuad.U1, ty1 = frame.RenderQuad.V1;
                        float tx2 = frame.RenderQuad.U2, ty2 = frame.RenderQuad.V2;

                        vb->Position.X = cx + (sa * x1 + sb * y2);
                        vb->Position.Y = cy + (sc * x1 + sd * y2);
                        vb->TextureCoordinates.X = tx1;
                        vb->TextureCoordinates.Y = ty2;
                        vb->Color = localColor;

                        vb[1].Position.X = cx + (sa * x1 + sb * y1);
                        vb[1].Position.Y = cy + (sc * x1 + sd * y1);
                        vb[1].TextureCoordinates.X = tx1;
                        vb[1].TextureCoordinates.Y = ty1;
                        vb[1].Color = localColor;

                        vb[2].Position.X = cx + (sa * x2 + sb * y1);
                        vb[2].Position.Y = cy + (sc * x2 + sd * y1);
                        vb[2].TextureCoordinates.X = tx2;
                        vb[2].TextureCoordinates.Y = ty1;
                        vb[2].Color = localColor;

                        vb[3].Position.X = cx + (sa * x2 + sb * y2);
                        vb[3].Position.Y = cy + (sc * x2 + sd * y2);
                        vb[3].TextureCoordinates.X = tx2;
                        vb[3].TextureCoordinates.Y = ty2;
                        vb[3].Color = localColor;

                        ++i;
                        vb += 4;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drawn the same way as LayerRenderer1441864 (first frame, rotation, per-particle alpha), from
    /// Particle1441800 records.
    /// </summary>
    public class LayerRenderer1441800 : Evtero.Particles.Emotion.LayerRenderer
    {
        public unsafe override void Render(Evtero.Particles.Emotion.Layer particleLayer, in Evtero.Vector2D position, in Evtero.Vector2D scale, in Evtero.Color color, Evtero.Graphics.Batching.BatchStateManager batchStateManager)
        {
            Evtero.Sprite.SpriteFrameSheet frameSheet = particleLayer.SpriteFrameSheet;
            if (frameSheet is null) return;
            Evtero.Graphics.Texture2D texture = frameSheet.Texture;
            int part = particleLayer.ParticlesCount;
            var renderColor = new Evtero.ColorF(color);
            Evtero.ColorF localColor = renderColor;
            Evtero.Graphics.Batching.IQuadRenderBuffer renderBuffer = batchStateManager.UseQuadRenderBuffer(
                Evtero.Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType);

            fixed (byte * ptrParticles = particleLayer.ParticlesData)
            {
                // The bytes are read as Particle1441800 records, back to back.
                Particle1441800 * @base = (Particle1441800 *)ptrParticles;
                for (int i = 0; part > 0;)
                {
                    int count = part > 10922 ? 10922 : part;
                    part -= count;
                    renderBuffer.PrepareBuffer(texture, count);
                    Evtero.Graphics.VertexPosition2DColorFTexture * vb = (Evtero.Graphics.VertexPosition2DColorFTexture *)renderBuffer.AllocBuffer(count).ToPointer();

                    int j = i + count;
                    while (i < j)
                    {
                        Particle1441800 * particle = &@base[i];
                        Evtero.Sprite.SpriteFrame frame = frameSheet.FrameArray[0];
                        // A ColorA of 0 makes the quad fully transparent, though its vertices are
                        // still written.
                        localColor.A = renderColor.A * particle->ColorA;
                        float invdX = particle->RenderSizeX * frame.InverseWidth;
                        float invdY = particle->RenderSizeX * frame.InverseHeight;
                        float hdx = particle->RenderSizeX * 0.5f, hdy = hdx;
                        float x1 = -hdx + frame.RenderQuad.X1 * invdX, y1 = -hdy + frame.RenderQuad.Y1 * invdY;
                        float x2 = -hdx + frame.RenderQuad.X2 * invdX, y2 = -hdy + frame.RenderQuad.Y2 * invdY;

                        float cx = position.X + particle->RenderPosition.X, cy = position.Y + particle->RenderPosition.Y;

                        // The rotation and scale are combined as in the other rotating renderers.
                        Evtero.Utils.MathHelper.CosSin(Evtero.Utils.MathHelper.ToRadians(particle->Rotate), out float cos, out float sin);
                        float rHa = cos;
                        float rHb = -sin;
                        float rHc = sin;
                        float rHd = cos;

                        float sa = rHa * scale.X, sb = rHb * scale.Y;
                        float sc = rHc * scale.X, sd = rHd * scale.Y;

                        float tx1 = frame.RenderQuad.U1, ty1 = frame.RenderQuad.V1;
                        float tx2 = frame.RenderQuad.U2, ty2 = frame.RenderQuad.V2;

                        vb->Position.X = cx + (sa * x1 + sb * y2);
                        vb->Position.Y = cy + (sc * x1 + sd * y2);
                        vb->TextureCoordinates.X = tx1;
                        vb->TextureCoordinates.Y = ty2;
                        vb->Color = localColor;

                        vb[1].Position.X = cx + (sa * x1 + sb * y1);
                        vb[1].Position.Y = cy + (sc * x1 + sd * y1);
                        vb[1].TextureCoordinates.X = tx1;
                        vb[1].TextureCoordinates.Y = ty1;
                        vb[1].Color = localColor;

                        vb[2].Position.X = cx + (sa * x2 + sb * y1);
                        vb[2].Position.Y = cy + (sc * x2 + sd * y1);
                        vb[2].TextureCoordinates.X = tx2;
                        vb[2].TextureCoordinates.Y = ty1;
                        vb[2].Color = localColor;

                        vb[3].Position.X = cx + (sa * x2 + sb * y2);
                        vb[3].Position.Y = cy + (sc * x2 + sd * y2);
                        vb[3].TextureCoordinates.X = tx2;
                        vb[3].TextureCoordinates.Y = ty2;
                        vb[3].Color = localColor;

                        // The next particle is written four vertices further on.
                        ++i;
                        vb += 4;
                    }
                }
            }
        }
    }
}
