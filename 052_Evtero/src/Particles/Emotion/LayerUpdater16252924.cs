/*
 * Simulates one particle layer whose start colors are tinted by a color mask image. Update ages
 * and moves each live particle with StepParticle. When a particle's current segment runs out,
 * Update starts its next key frame segment with NextKeyFrame, and it removes the particle when no
 * segment is left. It then spawns burst and rate-driven particles into free slots of the layer's
 * raw buffer. InitParticle sets start values from key frame 0, and NextKeyFrame turns the gap to
 * the next key frame into per-second deltas that StepParticle applies.
 */
using System;

using Evtero.Particles;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater16252924 : LayerUpdater
    {
        public override unsafe int ParticleSize { get { return sizeof(Particle16236616); } }

        /// <summary>
        /// Callers follow this with NextKeyFrame, which rerolls LifeTime for the first segment and
        /// sets the deltas toward key frame 1, so the LifeTime and FrameSpeed set here are replaced
        /// when it succeeds.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,Layer layer,
            ref Vector2D position,ref Vector2D origin,ref Matrix2D transform,Particle16236616* particle
            )
        {
            particle->KeyFrameIndex=0;
            particle->EmitPosition.X=position.X;
            particle->EmitPosition.Y=position.Y;

            var emitter=layer.Emitter;

            // rn0 and rn1 are used twice: mapped to -1..1 they spread the spawn point across the
            // PositionVariance box, and kept as 0..1 they pick the mask pixel, so a particle's
            // place in the box matches its place in the image.
            var rn0=random.NextFloat();
            // Only the 2x2 part of transform is applied, after origin is subtracted;
            // PositionVariance.X 10, rn0 0.75, EmitterPosition.X 50 and origin.X 0 give px 55.
            var px=emitter.PositionVariance.X*(rn0*2-1)+emitter.EmitterPosition.X-origin.X;
            var rn1=random.NextFloat();
            var py=emitter.PositionVariance.Y*(rn1*2-1)+emitter.EmitterPosition.Y-origin.Y;
            particle->Position.X=transform.A*px+transform.B*py;
            particle->Position.Y=transform.C*px+transform.D*py;

            // A roll r becomes 1-2r, so 0.25 gives 0.5 and 0.75 gives -0.5, which lets each
            // variance spread its value on both sides of the base.
            var rn=1-random.NextFloat()*2;

            float sin,cos;
            // The angle is in degrees, and its unit vector is turned by the same matrix as the
            // position.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle+emitter.AngleVariance*rn),out sin,out cos);

            particle->Direction.X=transform.A*cos+transform.B*sin;
            particle->Direction.Y=transform.C*cos+transform.D*sin;

            rn=1-random.NextFloat()*2;
            var speed=emitter.Speed+emitter.SpeedVariance*rn;

            particle->Direction.X*=speed;
            particle->Direction.Y*=speed;

            rn=1-random.NextFloat()*2;
            particle->RadialAccel=emitter.RadialAccel+emitter.RadialAccelVariance*rn;

            rn=1-random.NextFloat()*2;
            particle->TangentialAccel=emitter.TangentialAccel+emitter.TangentialAccelVariance*rn;

            particle->LifeTime=emitter.KeyFrames[0].LifeTime
                +emitter.KeyFrames[0].LifeTimeVariance*random.NextFloat();

            // With ColorMaskWidth 64 and rn0 0.5 the column is (int)(0.5*63)=31; the minus one
            // keeps rolls below 1 inside the mask.
            var colorPx=(int)(rn0*(layer.ColorMaskWidth-1));
            var colorPy=(int)(rn1*(layer.ColorMaskHeight-1));

            // The mask is read as 32-bit pixels laid out in rows ColorMaskWidth long.
            var colorMask=((uint*)layer.ColorMask)[colorPx+colorPy*layer.ColorMaskWidth];
            ColorF cm=new ColorF(new Color(colorMask));

            rn=1-random.NextFloat()*2;
            // The mask channel is stored so NextKeyFrame can tint later key frame colors by the
            // same pixel; the variance is added after tinting and is itself untinted.
            particle->ColorMaskR=cm.R;
            particle->ColorR=emitter.KeyFrames[0].Color.R*cm.R
                +emitter.KeyFrames[0].ColorVariance.R*rn;

            rn=1-random.NextFloat()*2;
            particle->ColorMaskG=cm.G;
            particle->ColorG=emitter.KeyFrames[0].Color.G*cm.G
                +emitter.KeyFrames[0].ColorVariance.G*rn;

            rn=1-random.NextFloat()*2;
            particle->ColorMaskB=cm.B;
            particle->ColorB=emitter.KeyFrames[0].Color.B*cm.B
                +emitter.KeyFrames[0].ColorVariance.B*rn;

            rn=1-random.NextFloat()*2;
            particle->ColorMaskA=cm.A;
            particle->ColorA=emitter.KeyFrames[0].Color.A*cm.A
                +emitter.KeyFrames[0].ColorVariance.A*rn;

            rn=1-random.NextFloat()*2;
            particle->SizeX=emitter.KeyFrames[0].Size.X
                +emitter.KeyFrames[0].SizeVariance.X*rn;

            rn=1-random.NextFloat()*2;
            particle->SizeY=emitter.KeyFrames[0].Size.Y
                +emitter.KeyFrames[0].SizeVariance.Y*rn;

            rn=1-random.NextFloat()*2;
            particle->Rotate=emitter.KeyFrames[0].Rotate
                +emitter.KeyFrames[0].RotateVariance*rn;

            rn=1-random.NextFloat()*2;
            particle->Frame=emitter.KeyFrames[0].Frame
                +emitter.KeyFrames[0].FrameVariance*rn;

            rn=1-random.NextFloat()*2;
            particle->FrameSpeed=emitter.FrameSpeed
                +emitter.FrameSpeedVariance*rn;
        }

        /// <summary>
        /// The 0.001 factor turns a frameTime of 16 into a 0.016 s step. Existing particles are
        /// stepped before spawning, so particles spawned in this call are not moved by the full
        /// step.
        /// </summary>
        public override unsafe void Update(
            Layer layer,XorshiftRandom random,
            Vector2D origin,Matrix2D transform,float frameTime
            )
        {
            var dt=frameTime*0.001F;

            fixed(byte *pData=layer.ParticlesData)
            {
                var particles=(Particle16236616 *)pData;
                var emitter=layer.Emitter;

                for(var i=0;i<layer.ParticlesCount;i++)
                {
                    // NextKeyFrame runs only after StepParticle reports the segment lifetime used
                    // up, and the particle is dropped only if no further segment can start.
                    if(!StepParticle(emitter,&particles[i],dt)&&!NextKeyFrame(random,layer,&particles[i]))
                    {
                        // The last particle is copied into slot i, so order is not kept, and i is
                        // stepped back so the moved particle is still updated this frame.
                        layer.ParticlesCount--;
                        particles[i]=particles[(int)layer.ParticlesCount];
                        i--;
                    }
                }

                var emitters=layer.EmitterContexts;
                var particleLimit=(uint)emitter.ParticleLimit;

                // Clamping keeps every write to particles[ParticlesCount] inside the buffer.
                if(particleLimit>layer.Capacity)particleLimit=layer.Capacity;

                for(var e=0;e<layer.EmittersCount;e++)
                {
                    // Burst requests left over when the layer is full stay in EmitParticleCount
                    // and spawn in later frames as slots free up.
                    while(emitters[e].EmitParticleCount>0&&layer.ParticlesCount<particleLimit)
                    {
                        InitParticle(random,layer,ref emitters[e].Position,ref origin,ref transform,&particles[layer.ParticlesCount]);
                        NextKeyFrame(random,layer,&particles[layer.ParticlesCount]);

                        layer.ParticlesCount++;
                        emitters[e].EmitParticleCount--;
                    }
                }

                var emissionRate=emitter.EmissionRate;

                if(emissionRate>0F)
                {
                    for(var e=0;e<layer.EmittersCount;e++)
                    {
                        var elapsedTime=emitters[e].ElapsedTime+=dt;
                        // A context that failed its probability roll never emits over time.
                        if(elapsedTime < 0)continue;

                        if(emitter.Duration!=-1&&elapsedTime>emitter.Duration)continue;

                        // EmitCount carries leftover seconds between frames. With EmissionRate
                        // 0.01, EmitCount 0.005 and dt 0.016 the sum is 0.021, which gives two
                        // spawns, leaves 0.011 and then 0.001 after each, and carries 0.001 over.
                        var emitCount=emitters[e].EmitCount+dt;

                        while(emitCount>=emissionRate&&layer.ParticlesCount<particleLimit)
                        {
                            emitCount-=emissionRate;

                            InitParticle(random,layer,ref emitters[e].Position,ref origin,ref transform,&particles[layer.ParticlesCount]);
                            NextKeyFrame(random,layer,&particles[layer.ParticlesCount]);

                            // Each new particle is stepped by the time left after its spawn, which
                            // spreads spawns across the frame (0.011 s and 0.001 s in the
                            // example). If that step ends its lifetime, the count is not raised
                            // and the slot is reused.
                            if(StepParticle(emitter,&particles[layer.ParticlesCount],emitCount))layer.ParticlesCount++;
                        }

                        // A full interval remains only when the particle limit stopped the loop;
                        // the remainder drops it so the backlog is not spawned all at once later.
                        if(emitCount>=emissionRate)emitCount%=emissionRate;

                        emitters[e].EmitCount=emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false before moving the particle once its segment lifetime drops below zero; a
        /// lifetime of exactly zero still steps.
        /// </summary>
        protected unsafe bool StepParticle(Emitter description,Particle16236616 *particle,float timeInSeconds)
        {
            particle->LifeTime-=timeInSeconds;

            if(particle->LifeTime<0)return false;

            Vector2D radialForce=Vector2D.Zero;

            // Position is relative to origin, so radial and tangential accelerations act around
            // origin; at origin itself there is no direction to normalise and both are skipped.
            if(particle->Position.X!=0||particle->Position.Y!=0)
            {
                Vector2D.Normalize(in particle->Position,out var normal);

                var tangent=new Vector2D(normal.Y,-normal.X);

                normal.X*=particle->RadialAccel;
                normal.Y*=particle->RadialAccel;
                tangent.X*=particle->TangentialAccel;
                tangent.Y*=particle->TangentialAccel;

                radialForce.X=normal.X+tangent.X;
                radialForce.Y=normal.Y+tangent.Y;
            }

            radialForce.X+=description.Gravity.X;
            radialForce.Y+=description.Gravity.Y;

            float magneticDirX=description.MagneticPoint.X-particle->Position.X;
            float magneticDirY=description.MagneticPoint.Y-particle->Position.Y;

            if(magneticDirX!=0||magneticDirY!=0)
            {
                radialForce.X+=magneticDirX*description.MagneticForce;
                radialForce.Y+=magneticDirY*description.MagneticForce;
            }

            particle->Direction.X+=radialForce.X*timeInSeconds;
            particle->Direction.Y+=radialForce.Y*timeInSeconds;

            // Damping is applied once per whole millisecond: Viscosity 0.99 over 0.016 s scales
            // velocity by 0.99 to the 16th power, and steps under a millisecond get exponent 0.
            var viscosity=MathHelper.Power(description.Viscosity,(int)(timeInSeconds*1000));
            particle->Direction.X*=viscosity;
            particle->Direction.Y*=viscosity;

            particle->Position.X+=particle->Direction.X*timeInSeconds;
            particle->Position.Y+=particle->Direction.Y*timeInSeconds;

            // Overshoot is mirrored back inside, so LeftEdge -100 and X -110 give X -90; the
            // velocity is then scaled by that edge's bounce factor and its X component flipped.
            if(particle->Position.X<description.LeftEdge)
            {
                particle->Position.X=description.LeftEdge*2-particle->Position.X;
                Vector2D.Multiply(in particle->Direction,description.LeftEdgeBounce,out particle->Direction);
                particle->Direction.X=-particle->Direction.X;
            }

            if(particle->Position.X>description.RightEdge)
            {
                particle->Position.X=description.RightEdge*2-particle->Position.X;
                Vector2D.Multiply(in particle->Direction,description.RightEdgeBounce,out particle->Direction);
                particle->Direction.X=-particle->Direction.X;
            }

            // BottomEdge bounds Y from above and TopEdge bounds it from below.
            if(particle->Position.Y>description.BottomEdge)
            {
                particle->Position.Y=description.BottomEdge*2-particle->Position.Y;
                Vector2D.Multiply(in particle->Direction,description.BottomEdgeBounce,out particle->Direction);
                particle->Direction.Y=-particle->Direction.Y;
            }

            if(particle->Position.Y<description.TopEdge)
            {
                particle->Position.Y=description.TopEdge*2-particle->Position.Y;
                Vector2D.Multiply(in particle->Direction,description.TopEdgeBounce,out particle->Direction);
                particle->Direction.Y=-particle->Direction.Y;
            }

            particle->ColorR+=particle->DeltaColorR*timeInSeconds;
            particle->ColorG+=particle->DeltaColorG*timeInSeconds;
            particle->ColorB+=particle->DeltaColorB*timeInSeconds;
            particle->ColorA+=particle->DeltaColorA*timeInSeconds;

            particle->SizeX+=particle->DeltaSizeX*timeInSeconds;
            particle->SizeY+=particle->DeltaSizeY*timeInSeconds;

            particle->Rotate+=particle->DeltaRotate*timeInSeconds;

            particle->Frame+=timeInSeconds*particle->FrameSpeed;

            return true;
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random,Layer layer,Particle16236616 *particle)
        {
            // At the last key frame the particle loops back to 0 only with Loopback and at least
            // two key frames; otherwise false tells Update to remove it.
            if(particle->KeyFrameIndex>=layer.Emitter.KeyFrames.Length-1)
            {
                if(layer.Emitter.Loopback&&layer.Emitter.KeyFrames.Length>=2)particle->KeyFrameIndex=0;
                else return false;
            }

            float invLifeTime; ParticlesFlags updateFlags;

            // Lifetime and flags come from the key frame that starts the segment, and targets come
            // from the one after it.
            fixed(KeyFrame *lastKeyFrame=&layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                updateFlags=lastKeyFrame->UpdateFlags;

                particle->LifeTime=lastKeyFrame->LifeTime
                    +lastKeyFrame->LifeTimeVariance*random.NextFloat();
            }

            // Each delta is the gap to the target over the segment lifetime, so ColorA 1, target 0
            // and LifeTime 2 give -0.5 per second. A clear flag gives delta 0, which holds the
            // value.
            invLifeTime=1F/particle->LifeTime;
            particle->KeyFrameIndex++;

            fixed(KeyFrame *nextKeyFrame=&layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                if((updateFlags&ParticlesFlags.ColorR)!=0)
                {
                    var rn=1-random.NextFloat()*2;
                    var color=nextKeyFrame->Color.R*particle->ColorMaskR;
                    particle->DeltaColorR=((color+nextKeyFrame->ColorVariance.R*rn)
                        -particle->ColorR)*invLifeTime;
                }
                else particle->DeltaColorR=0;

                if((updateFlags&ParticlesFlags.ColorG)!=0)
                {
                    var rn=1-random.NextFloat()*2;
                    var color=nextKeyFrame->Color.G*particle->ColorMaskG;
                    particle->DeltaColorG=((color+nextKeyFrame->ColorVariance.G*rn)
                        -particle->ColorG)*invLifeTime;
                }
                else particle->DeltaColorG=0;

                if((updateFlags&ParticlesFlags.ColorB)!=0)
                {
                    var rn=1-random.NextFloat()*2;
                    var color=nextKeyFrame->Color.B*particle->ColorMaskB;
                    particle->DeltaColorB=((color+nextKeyFrame->ColorVariance.B*rn)
                        -particle->ColorB)*invLifeTime;
                }
                else particle->DeltaColorB=0;

                if((updateFlags&ParticlesFlags.ColorA)!=0)
                {
                    var rn=1-random.NextFloat()*2;
                    var color=nextKeyFrame->Color.A*particle->ColorMaskA;
                    particle->DeltaColorA=((color+nextKeyFrame->ColorVariance.A*rn)
                        -particle->ColorA)*invLifeTime;
                }
                else particle->DeltaColorA=0;

                if((updateFlags&ParticlesFlags.SizeX)!=0)
                {
                    var rn=1-(float)random.NextDouble()*2;
                    particle->DeltaSizeX=((nextKeyFrame->Size.X
                        +nextKeyFrame->SizeVariance.X*rn)-particle->SizeX)
                        *invLifeTime;
                }
                else particle->DeltaSizeX=0;

                if((updateFlags&ParticlesFlags.SizeY)!=0)
                {
                    var rn=1-(float)random.NextDouble()*2;
                    particle->DeltaSizeY=((nextKeyFrame->Size.Y
                        +nextKeyFrame->SizeVariance.Y*rn)-particle->SizeY)
                        *invLifeTime;
                }
                else particle->DeltaSizeY=0;

                if((updateFlags&ParticlesFlags.Rotate)!=0)
                {
                    var rn=1-random.NextFloat()*2;
                    particle->DeltaRotate=((nextKeyFrame->Rotate
                        +nextKeyFrame->RotateVariance*rn)-particle->Rotate)
                        *invLifeTime;
                }
                else particle->DeltaRotate=0;

                if((updateFlags&ParticlesFlags.Frame)!=0)
                {
                    var rn=1-random.NextFloat()*2;
                    // Without the Frame flag the emitter's base FrameSpeed is used, with no
                    // variance.
                    particle->FrameSpeed=((nextKeyFrame->Frame
                        +nextKeyFrame->FrameVariance*rn)-particle->Frame)
                        *invLifeTime;
                }
                else particle->FrameSpeed=layer.Emitter.FrameSpeed;
            }

            return true;
        }
    }
}
