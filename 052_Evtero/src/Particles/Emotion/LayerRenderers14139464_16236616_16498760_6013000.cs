/*
 * Four layer renderers turn a layer's packed particle records into textured, coloured quads in a
 * shared quad render buffer. Each Render pins ParticlesData, reads it as an array of its own
 * particle struct, and walks it in chunks of at most 10922 particles, preparing and allocating
 * buffer space for each chunk. For each particle it picks a sprite frame, multiplies the draw
 * colour by the particle's colour, builds the frame's render rectangle around the particle's
 * render position and writes four vertices. The classes differ only in how the quad's size and
 * rotation are read: one size for both axes or separate width and height, and an angle in degrees
 * or a normalized direction vector.
 */
using System;
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Draws square particles rotated by an angle in degrees: RenderSizeX alone sizes both axes and
	/// Rotate gives the orientation.
	/// </summary>
	public class LayerRenderer14139464 : LayerRenderer
	{
		/// <summary>
		/// With no frame sheet the layer draws nothing. A vertex position is the layer position
		/// plus the particle's render position plus a scaled, rotated local offset; the scale
		/// argument stretches only those local offsets, not RenderPosition, so scaling does not
		/// move particles apart.
		/// </summary>
		public unsafe override void Render( Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager )
		{
			var frameSheet = particleLayer.SpriteFrameSheet;
			if ( frameSheet == null )
				return;

			var texture = frameSheet.Texture;

			int particlesCount = particleLayer.ParticlesCount;

			// The draw colour is converted to float once; colorBuffer starts as a copy and each
			// particle overwrites all four channels, so no value carries from one particle to the
			// next.
			var baseColor = new ColorF( color );
			var colorBuffer = baseColor;

			// Picks the quad buffer for the position, float colour and texture layout, which
			// matches the VertexPosition2DColorFTexture records written below.
			var renderBuffer = batchStateManager.UseQuadRenderBuffer( Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType );

			// Pinning keeps the byte array from moving while raw pointers into it are in use; the
			// bytes are read as packed Particle14139464 records, so their layout must match that
			// struct.
			fixed ( byte* particleData = particleLayer.ParticlesData )
			{
				var particles = ( Particle14139464* )particleData;

				// index runs across all chunks, so each chunk resumes at the particle where the
				// previous one stopped.
				int index = 0;

				while ( particlesCount > 0 )
				{
					// Chunks are capped at 10922 particles; for example 25000 particles draw as
					// 10922, 10922 and 3156, each with its own PrepareBuffer and AllocBuffer call.
					var count = particlesCount > 10922 ? 10922 : particlesCount;
					particlesCount -= count;

					renderBuffer.PrepareBuffer( texture, count );
					// The loop writes four vertices per particle, so the returned block must hold
					// room for 4 * count vertices.
					var vertices = ( VertexPosition2DColorFTexture* )renderBuffer.AllocBuffer( count );

					int frameCount = frameSheet.FrameCount;
					double inverseFrameCount = frameSheet.InverseFrameCount;

					int indexEnd = index + count;
					for ( ; index < indexEnd; index++ )
					{
						var particle = particles + index;

						// Frame numbers wrap around the sheet. If the remainder comes back
						// negative it is shifted up by frameCount, so -1 with 8 frames becomes 7.
						int frameIndex = MathHelper.Mod( ( int )particle->Frame, frameCount, inverseFrameCount );
						if ( frameIndex < 0 )
							frameIndex += frameCount;

						var frame = frameSheet.FrameArray[ frameIndex ];

						// The particle's colour channels act as multipliers on the draw colour.
						colorBuffer.R = baseColor.R * particle->ColorR;
						colorBuffer.G = baseColor.G * particle->ColorG;
						colorBuffer.B = baseColor.B * particle->ColorB;
						colorBuffer.A = baseColor.A * particle->ColorA;

						// Maps frame pixels onto the particle's size box. Both axes use
						// RenderSizeX, so the box stays square even for a non-square frame.
						float scaleX = particle->RenderSizeX * frame.InverseWidth;
						float scaleY = particle->RenderSizeX * frame.InverseHeight;

						float halfSizeX = particle->RenderSizeX * 0.5f;
						float halfSizeY = halfSizeX;

						// Offsets of the frame's render rectangle from the box centre. Example:
						// RenderSizeX 32, frame width 64, X1 8 and X2 56 give scaleX 0.5, half
						// size 16, left offset -12 and right offset 12.
						float leftOffset = -halfSizeX + frame.RenderQuad.X1 * scaleX;
						float topOffset = -halfSizeY + frame.RenderQuad.Y1 * scaleY;
						float rightOffset = -halfSizeX + frame.RenderQuad.X2 * scaleX;
						float downOffset = -halfSizeY + frame.RenderQuad.Y2 * scaleY;

						float positionX = position.X + particle->RenderPosition.X;
						float positionY = position.Y + particle->RenderPosition.Y;

						MathHelper.CosSin( MathHelper.ToRadians( particle->Rotate ), out float cos, out float sin );

						// Local offsets are scaled first and then rotated: x' = cos*sx*x -
						// sin*sy*y and y' = sin*sx*x + cos*sy*y.
						float axisXx = cos * scale.X;
						float axisXy = -sin * scale.Y;
						float axisYx = sin * scale.X;
						float axisYy = cos * scale.Y;

						float u1 = frame.RenderQuad.U1;
						float v1 = frame.RenderQuad.V1;
						float u2 = frame.RenderQuad.U2;
						float v2 = frame.RenderQuad.V2;

						// Corners go left-down, left-top, right-top, right-down, paired with
						// (u1,v2), (u1,v1), (u2,v1), (u2,v2), so texture row V1 sits on the top
						// edge.
						vertices->Position.X = positionX + ( axisXx * leftOffset + axisXy * downOffset );
						vertices->Position.Y = positionY + ( axisYx * leftOffset + axisYy * downOffset );
						vertices->TextureCoordinates.X = u1;
						vertices->TextureCoordinates.Y = v2;
						vertices->Color = colorBuffer;

						vertices[ 1 ].Position.X = positionX + ( axisXx * leftOffset + axisXy * topOffset );
						vertices[ 1 ].Position.Y = positionY + ( axisYx * leftOffset + axisYy * topOffset );
						vertices[ 1 ].TextureCoordinates.X = u1;
						vertices[ 1 ].TextureCoordinates.Y = v1;
						vertices[ 1 ].Color = colorBuffer;

						vertices[ 2 ].Position.X = positionX + ( axisXx * rightOffset + axisXy * topOffset );
						vertices[ 2 ].Position.Y = positionY + ( axisYx * rightOffset + axisYy * topOffset );
						vertices[ 2 ].TextureCoordinates.X = u2;
						vertices[ 2 ].TextureCoordinates.Y = v1;
						vertices[ 2 ].Color = colorBuffer;

						vertices[ 3 ].Position.X = positionX + ( axisXx * rightOffset + axisXy * downOffset );
						vertices[ 3 ].Position.Y = positionY + ( axisYx * rightOffset + axisYy * downOffset );
						vertices[ 3 ].TextureCoordinates.X = u2;
						vertices[ 3 ].TextureCoordinates.Y = v2;
						vertices[ 3 ].Color = colorBuffer;

						// Moves to the next particle's four vertices.
						vertices += 4;
					}
				}
			}
		}
	}

	/// <summary>
	/// Same as LayerRenderer14139464 except that width and height come separately from RenderSizeX
	/// and RenderSizeY, so the quad can be non-square.
	/// </summary>
	public class LayerRenderer16236616 : LayerRenderer
	{
		public unsafe override void Render( Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager )
		{
			var frameSheet = particleLayer.SpriteFrameSheet;
			if ( frameSheet == null )
				return;

			var texture = frameSheet.Texture;

			int particlesCount = particleLayer.ParticlesCount;

			var baseColor = new ColorF( color );
			var colorBuffer = baseColor;

			var renderBuffer = batchStateManager.UseQuadRenderBuffer( Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType );

			fixed ( byte* particleData = particleLayer.ParticlesData )
			{
				// Reinterpreted as Particle16236616 records, whose layout must match the bytes in
				// ParticlesData.
				var particles = ( Particle16236616* )particleData;

				int index = 0;

				while ( particlesCount > 0 )
				{
					// Same 10922-particle chunking as above; index carries over between chunks.
					var count = particlesCount > 10922 ? 10922 : particlesCount;
					particlesCount -= count;

					renderBuffer.PrepareBuffer( texture, count );
					var vertices = ( VertexPosition2DColorFTexture* )renderBuffer.AllocBuffer( count );

					int frameCount = frameSheet.FrameCount;
					double inverseFrameCount = frameSheet.InverseFrameCount;

					int indexEnd = index + count;
					for ( ; index < indexEnd; index++ )
					{
						var particle = particles + index;

						int frameIndex = MathHelper.Mod( ( int )particle->Frame, frameCount, inverseFrameCount );
						if ( frameIndex < 0 )
							frameIndex += frameCount;

						var frame = frameSheet.FrameArray[ frameIndex ];

						colorBuffer.R = baseColor.R * particle->ColorR;
						colorBuffer.G = baseColor.G * particle->ColorG;
						colorBuffer.B = baseColor.B * particle->ColorB;
						colorBuffer.A = baseColor.A * particle->ColorA;

						// Each axis has its own scale: for example RenderSizeY 20 over a frame
						// height of 40 gives scaleY 0.5 and a half height of 10.
						float scaleX = particle->RenderSizeX * frame.InverseWidth;
						float scaleY = particle->RenderSizeY * frame.InverseHeight;

						float halfSizeX = particle->RenderSizeX * 0.5f;
						float halfSizeY = particle->RenderSizeY * 0.5f;

						float leftOffset = -halfSizeX + frame.RenderQuad.X1 * scaleX;
						float topOffset = -halfSizeY + frame.RenderQuad.Y1 * scaleY;
						float rightOffset = -halfSizeX + frame.RenderQuad.X2 * scaleX;
						float downOffset = -halfSizeY + frame.RenderQuad.Y2 * scaleY;

						float positionX = position.X + particle->RenderPosition.X;
						float positionY = position.Y + particle->RenderPosition.Y;

						// Rotate is in degrees and is converted to radians before cosine and sine
						// are taken.
						MathHelper.CosSin( MathHelper.ToRadians( particle->Rotate ), out float cos, out float sin );

						float axisXx = cos * scale.X;
						float axisXy = -sin * scale.Y;
						float axisYx = sin * scale.X;
						float axisYy = cos * scale.Y;

						float u1 = frame.RenderQuad.U1;
						float v1 = frame.RenderQuad.V1;
						float u2 = frame.RenderQuad.U2;
						float v2 = frame.RenderQuad.V2;

						// Same corner and UV order as the other renderers; only the axes feeding
						// these sums differ.
						vertices->Position.X = positionX + ( axisXx * leftOffset + axisXy * downOffset );
						vertices->Position.Y = positionY + ( axisYx * leftOffset + axisYy * downOffset );
						vertices->TextureCoordinates.X = u1;
						vertices->TextureCoordinates.Y = v2;
						vertices->Color = colorBuffer;

						vertices[ 1 ].Position.X = positionX + ( axisXx * leftOffset + axisXy * topOffset );
						vertices[ 1 ].Position.Y = positionY + ( axisYx * leftOffset + axisYy * topOffset );
						vertices[ 1 ].TextureCoordinates.X = u1;
						vertices[ 1 ].TextureCoordinates.Y = v1;
						vertices[ 1 ].Color = colorBuffer;

						vertices[ 2 ].Position.X = positionX + ( axisXx * rightOffset + axisXy * topOffset );
						vertices[ 2 ].Position.Y = positionY + ( axisYx * rightOffset + axisYy * topOffset );
						vertices[ 2 ].TextureCoordinates.X = u2;
						vertices[ 2 ].TextureCoordinates.Y = v1;
						vertices[ 2 ].Color = colorBuffer;

						vertices[ 3 ].Position.X = positionX + ( axisXx * rightOffset + axisXy * downOffset );
						vertices[ 3 ].Position.Y = positionY + ( axisYx * rightOffset + axisYy * downOffset );
						vertices[ 3 ].TextureCoordinates.X = u2;
						vertices[ 3 ].TextureCoordinates.Y = v2;
						vertices[ 3 ].Color = colorBuffer;

						vertices += 4;
					}
				}
			}
		}
	}

	/// <summary>
	/// Separate width and height as in LayerRenderer16236616, but oriented by the particle's
	/// Direction vector instead of a stored angle.
	/// </summary>
	public class LayerRenderer16498760 : LayerRenderer
	{
		public unsafe override void Render( Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager )
		{
			var frameSheet = particleLayer.SpriteFrameSheet;
			if ( frameSheet == null )
				return;

			var texture = frameSheet.Texture;

			int particlesCount = particleLayer.ParticlesCount;

			var baseColor = new ColorF( color );
			var colorBuffer = baseColor;

			var renderBuffer = batchStateManager.UseQuadRenderBuffer( Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType );

			fixed ( byte* particleData = particleLayer.ParticlesData )
			{
				// Read as Particle16498760 records.
				var particles = ( Particle16498760* )particleData;

				int index = 0;

				while ( particlesCount > 0 )
				{
					var count = particlesCount > 10922 ? 10922 : particlesCount;
					particlesCount -= count;

					renderBuffer.PrepareBuffer( texture, count );
					var vertices = ( VertexPosition2DColorFTexture* )renderBuffer.AllocBuffer( count );

					int frameCount = frameSheet.FrameCount;
					double inverseFrameCount = frameSheet.InverseFrameCount;

					int indexEnd = index + count;
					for ( ; index < indexEnd; index++ )
					{
						var particle = particles + index;

						int frameIndex = MathHelper.Mod( ( int )particle->Frame, frameCount, inverseFrameCount );
						if ( frameIndex < 0 )
							frameIndex += frameCount;

						var frame = frameSheet.FrameArray[ frameIndex ];

						colorBuffer.R = baseColor.R * particle->ColorR;
						colorBuffer.G = baseColor.G * particle->ColorG;
						colorBuffer.B = baseColor.B * particle->ColorB;
						colorBuffer.A = baseColor.A * particle->ColorA;

						float scaleX = particle->RenderSizeX * frame.InverseWidth;
						float scaleY = particle->RenderSizeY * frame.InverseHeight;

						float halfSizeX = particle->RenderSizeX * 0.5f;
						float halfSizeY = particle->RenderSizeY * 0.5f;

						float leftOffset = -halfSizeX + frame.RenderQuad.X1 * scaleX;
						float topOffset = -halfSizeY + frame.RenderQuad.Y1 * scaleY;
						float rightOffset = -halfSizeX + frame.RenderQuad.X2 * scaleX;
						float downOffset = -halfSizeY + frame.RenderQuad.Y2 * scaleY;

						float positionX = position.X + particle->RenderPosition.X;
						float positionY = position.Y + particle->RenderPosition.Y;

						// The unit direction supplies cos and sin directly, so the quad's local x
						// axis follows Direction and its length does not change the size;
						// Direction (3,4) gives cos 0.6 and sin 0.8.
						Vector2D.Normalize( in particle->Direction, out var direction );

						float cos = direction.X;
						float sin = direction.Y;

						float axisXx = cos * scale.X;
						float axisXy = -sin * scale.Y;
						float axisYx = sin * scale.X;
						float axisYy = cos * scale.Y;

						float u1 = frame.RenderQuad.U1;
						float v1 = frame.RenderQuad.V1;
						float u2 = frame.RenderQuad.U2;
						float v2 = frame.RenderQuad.V2;

						// Same corner and UV order as above.
						vertices->Position.X = positionX + ( axisXx * leftOffset + axisXy * downOffset );
						vertices->Position.Y = positionY + ( axisYx * leftOffset + axisYy * downOffset );
						vertices->TextureCoordinates.X = u1;
						vertices->TextureCoordinates.Y = v2;
						vertices->Color = colorBuffer;

						vertices[ 1 ].Position.X = positionX + ( axisXx * leftOffset + axisXy * topOffset );
						vertices[ 1 ].Position.Y = positionY + ( axisYx * leftOffset + axisYy * topOffset );
						vertices[ 1 ].TextureCoordinates.X = u1;
						vertices[ 1 ].TextureCoordinates.Y = v1;
						vertices[ 1 ].Color = colorBuffer;

						vertices[ 2 ].Position.X = positionX + ( axisXx * rightOffset + axisXy * topOffset );
						vertices[ 2 ].Position.Y = positionY + ( axisYx * rightOffset + axisYy * topOffset );
						vertices[ 2 ].TextureCoordinates.X = u2;
						vertices[ 2 ].TextureCoordinates.Y = v1;
						vertices[ 2 ].Color = colorBuffer;

						vertices[ 3 ].Position.X = positionX + ( axisXx * rightOffset + axisXy * downOffset );
						vertices[ 3 ].Position.Y = positionY + ( axisYx * rightOffset + axisYy * downOffset );
						vertices[ 3 ].TextureCoordinates.X = u2;
						vertices[ 3 ].TextureCoordinates.Y = v2;
						vertices[ 3 ].Color = colorBuffer;

						vertices += 4;
					}
				}
			}
		}
	}

	/// <summary>
	/// Square quads sized by RenderSizeX alone and oriented by the normalized Direction vector.
	/// </summary>
	public class LayerRenderer6013000 : LayerRenderer
	{
		public unsafe override void Render( Layer particleLayer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batchStateManager )
		{
			var frameSheet = particleLayer.SpriteFrameSheet;
			if ( frameSheet == null )
				return;

			var texture = frameSheet.Texture;

			int particlesCount = particleLayer.ParticlesCount;

			var baseColor = new ColorF( color );
			var colorBuffer = baseColor;

			var renderBuffer = batchStateManager.UseQuadRenderBuffer( Graphics.VertexLayout.LayoutPosition2DColorFTexture.Description.IntType );

			fixed ( byte* particleData = particleLayer.ParticlesData )
			{
				// The records are read as Particle5488712, so ParticlesData must hold that layout.
				var particles = ( Particle5488712* )particleData;

				int index = 0;

				while ( particlesCount > 0 )
				{
					// Same chunking as the other renderers, with index kept across chunks.
					var count = particlesCount > 10922 ? 10922 : particlesCount;
					particlesCount -= count;

					renderBuffer.PrepareBuffer( texture, count );
					var vertices = ( VertexPosition2DColorFTexture* )renderBuffer.AllocBuffer( count );

					int frameCount = frameSheet.FrameCount;
					double inverseFrameCount = frameSheet.InverseFrameCount;

					int indexEnd = index + count;
					for ( ; index < indexEnd; index++ )
					{
						var particle = particles + index;

						int frameIndex = MathHelper.Mod( ( int )particle->Frame, frameCount, inverseFrameCount );
						if ( frameIndex < 0 )
							frameIndex += frameCount;

						var frame = frameSheet.FrameArray[ frameIndex ];

						colorBuffer.R = baseColor.R * particle->ColorR;
						colorBuffer.G = baseColor.G * particle->ColorG;
						colorBuffer.B = baseColor.B * particle->ColorB;
						colorBuffer.A = baseColor.A * particle->ColorA;

						float scaleX = particle->RenderSizeX * frame.InverseWidth;
						// scaleY also uses RenderSizeX, which keeps the quad square.
						float scaleY = particle->RenderSizeX * frame.InverseHeight;

						float halfSizeX = particle->RenderSizeX * 0.5f;
						float halfSizeY = halfSizeX;

						float leftOffset = -halfSizeX + frame.RenderQuad.X1 * scaleX;
						float topOffset = -halfSizeY + frame.RenderQuad.Y1 * scaleY;
						float rightOffset = -halfSizeX + frame.RenderQuad.X2 * scaleX;
						float downOffset = -halfSizeY + frame.RenderQuad.Y2 * scaleY;

						float positionX = position.X + particle->RenderPosition.X;
						float positionY = position.Y + particle->RenderPosition.Y;

						// Orientation comes from the direction vector, not from an angle.
						Vector2D.Normalize( in particle->Direction, out var direction );

						float cos = direction.X;
						float sin = direction.Y;

						float axisXx = cos * scale.X;
						float axisXy = -sin * scale.Y;
						float axisYx = sin * scale.X;
						float axisYy = cos * scale.Y;

						float u1 = frame.RenderQuad.U1;
						float v1 = frame.RenderQuad.V1;
						float u2 = frame.RenderQuad.U2;
						float v2 = frame.RenderQuad.V2;

						// Same corner and UV order as above.
						vertices->Position.X = positionX + ( axisXx * leftOffset + axisXy * downOffset );
						vertices->Position.Y = positionY + ( axisYx * leftOffset + axisYy * downOffset );
						vertices->TextureCoordinates.X = u1;
						vertices->TextureCoordinates.Y = v2;
						vertices->Color = colorBuffer;

						vertices[ 1 ].Position.X = positionX + ( axisXx * leftOffset + axisXy * topOffset );
						vertices[ 1 ].Position.Y = positionY + ( axisYx * leftOffset + axisYy * topOffset );
						vertices[ 1 ].TextureCoordinates.X = u1;
						vertices[ 1 ].TextureCoordinates.Y = v1;
						vertices[ 1 ].Color = colorBuffer;

						vertices[ 2 ].Position.X = positionX + ( axisXx * rightOffset + axisXy * topOffset );
						vertices[ 2 ].Position.Y = positionY + ( axisYx * rightOffset + axisYy * topOffset );
						vertices[ 2 ].TextureCoordinates.X = u2;
						vertices[ 2 ].TextureCoordinates.Y = v1;
						vertices[ 2 ].Color = colorBuffer;

						vertices[ 3 ].Position.X = positionX + ( axisXx * rightOffset + axisXy * downOffset );
						vertices[ 3 ].Position.Y = positionY + ( axisYx * rightOffset + axisYy * downOffset );
						vertices[ 3 ].TextureCoordinates.X = u2;
						vertices[ 3 ].TextureCoordinates.Y = v2;
						vertices[ 3 ].Color = colorBuffer;

						vertices += 4;
					}
				}
			}
		}
	}
}
