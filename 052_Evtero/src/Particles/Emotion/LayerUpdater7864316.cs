/*
 * Simulates one particle layer from an emitter description and its key frames. Each Update call
 * first advances every live particle by the frame time, moving it to its next key frame segment
 * when the current one ends and dropping it when none is left. It then fills free buffer slots
 * with burst particles and with particles spawned at a fixed interval. InitParticle gives a
 * particle its start values from key frame 0 and the emitter. NextKeyFrame sets per-second rates
 * that carry color, size, rotation and frame toward the following key frame, and StepParticle
 * applies them along with forces, damping and edge bounces.
 */
using System;

using Evtero.Particles;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater7864316 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; ParticlesData is read as a packed array of this
        /// struct.
        /// </summary>
        public override unsafe int ParticleSize { get { return sizeof(Particle7848008); } }

        protected unsafe void InitParticle(
            XorshiftRandom random,Layer layer,
            ref Vector2D position,ref Vector2D origin,ref Matrix2D transform,Particle7848008* particle
            )
        {
            particle->KeyFrameIndex=0;
            particle->EmitPosition.X=position.X;
            particle->EmitPosition.Y=position.Y;

            var emitter=layer.Emitter;

            // Each 0..1 roll is mapped to -1..1 and scaled by the variance, so the spawn point
            // lands in a box of half-size PositionVariance around EmitterPosition before origin is
            // subtracted and the 2x2 transform is applied.
            var rn0=random.NextFloat();
            var px=emitter.PositionVariance.X*(rn0*2-1)+emitter.EmitterPosition.X-origin.X;
            var rn1=random.NextFloat();
            var py=emitter.PositionVariance.Y*(rn1*2-1)+emitter.EmitterPosition.Y-origin.Y;
            particle->Position.X=transform.A*px+transform.B*py;
            particle->Position.Y=transform.C*px+transform.D*py;

            var rn=1-random.NextFloat()*2;

            float sin,cos;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle+emitter.AngleVariance*rn),out sin,out cos);

            // The direction is turned by the same matrix as the position and then scaled by the
            // rolled speed, so Direction holds velocity.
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

            // The lifetime variance is added with the raw roll rather than a centred one like the
            // other values.
            particle->LifeTime=emitter.KeyFrames[0].LifeTime
                +emitter.KeyFrames[0].LifeTimeVariance*random.NextFloat();

            // Start colors come straight from key frame 0 plus a centred variance; for Color.R
            // 0.5, ColorVariance.R 0.2 and a roll of 0.25 (centred to 0.5), ColorR is 0.6.
            rn=1-random.NextFloat()*2;
            particle->ColorR=emitter.KeyFrames[0].Color.R
                +emitter.KeyFrames[0].ColorVariance.R*rn;

            rn=1-random.NextFloat()*2;
            particle->ColorG=emitter.KeyFrames[0].Color.G
                +emitter.KeyFrames[0].ColorVariance.G*rn;

            rn=1-random.NextFloat()*2;
            particle->ColorB=emitter.KeyFrames[0].Color.B
                +emitter.KeyFrames[0].ColorVariance.B*rn;

            rn=1-random.NextFloat()*2;
            particle->ColorA=emitter.KeyFrames[0].Color.A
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
        /// Rate-driven particles are stepped by their share of the frame right after spawning,
        /// while burst particles start unmoved.
        /// </summary>
        public override unsafe void Update(
            Layer layer,XorshiftRandom random,
            Vector2D origin,Matrix2D transform,float frameTime
            )
        {
            var dt=frameTime*0.001F;

            // Particle pointers taken from the pinned buffer are only valid inside this block.
            fixed(byte *pData=layer.ParticlesData)
            {
                var particles=(Particle7848008 *)pData;
                var emitter=layer.Emitter;

                for(var i=0;i<layer.ParticlesCount;i++)
                {
                    if(!StepParticle(emitter,&particles[i],dt)&&!NextKeyFrame(random,layer,&particles[i]))
                    {
                        // When i is the last slot the copy is onto itself and the loop then ends;
                        // otherwise the moved particle is visited again because i is decremented.
                        layer.ParticlesCount--;
                        particles[i]=particles[(int)layer.ParticlesCount];
                        i--;
                    }
                }

                var emitters=layer.EmitterContexts;
                var particleLimit=(uint)emitter.ParticleLimit;

                // ParticleLimit may exceed the buffer, so the lower of the two bounds the spawn
                // loops.
                if(particleLimit>layer.Capacity)particleLimit=layer.Capacity;

                for(var e=0;e<layer.EmittersCount;e++)
                {
                    while(emitters[e].EmitParticleCount>0&&layer.ParticlesCount<particleLimit)
                    {
                        InitParticle(random,layer,ref emitters[e].Position,ref origin,ref transform,&particles[layer.ParticlesCount]);
                        // The result is not checked here, and the burst particle is counted
                        // straight away.
                        NextKeyFrame(random,layer,&particles[layer.ParticlesCount]);

                        layer.ParticlesCount++;
                        emitters[e].EmitParticleCount--;
                    }
                }

                var emissionRate=emitter.EmissionRate;

                // EmissionRate is the number of seconds between spawns; zero or less disables rate
                // emission.
                if(emissionRate>0F)
                {
                    for(var e=0;e<layer.EmittersCount;e++)
                    {
                        var elapsedTime=emitters[e].ElapsedTime+=dt;
                        // A context that failed its probability roll never emits over time.
                        if(elapsedTime < 0)continue;

                        // A Duration of -1 lets the context emit without end; otherwise it stops
                        // once ElapsedTime passes Duration.
                        if(emitter.Duration!=-1&&elapsedTime>emitter.Duration)continue;

                        var emitCount=emitters[e].EmitCount+dt;

                        // Several particles can spawn per context per frame when dt spans several
                        // intervals, up to the layer limit.
                        while(emitCount>=emissionRate&&layer.ParticlesCount<particleLimit)
                        {
                            emitCount-=emissionRate;

                            InitParticle(random,layer,ref emitters[e].Position,ref origin,ref transform,&particles[layer.ParticlesCount]);
                            NextKeyFrame(random,layer,&particles[layer.ParticlesCount]);

                            // The leftover time is how long the new particle has already existed
                            // this frame, so stepping by it spaces spawns in time instead of
                            // stacking them. A particle whose first step already ends its lifetime
                            // is not counted, and its slot is reused.
                            if(StepParticle(emitter,&particles[layer.ParticlesCount],emitCount))layer.ParticlesCount++;
                        }

                        if(emitCount>=emissionRate)emitCount%=emissionRate;

                        // Storing the remainder keeps the spawn timing continuous from frame to
                        // frame.
                        emitters[e].EmitCount=emitCount;
                    }
                }
            }
        }

        protected unsafe bool StepParticle(Emitter description,Particle7848008 *particle,float timeInSeconds)
        {
            particle->LifeTime-=timeInSeconds;

            if(particle->LifeTime<0)return false;

            Vector2D radialForce=Vector2D.Zero;

            // A particle exactly at origin has no direction to normalise, so it gets no radial or
            // tangential push.
            if(particle->Position.X!=0||particle->Position.Y!=0)
            {
                Vector2D.Normalize(in particle->Position,out var normal);

                // (normal.Y, -normal.X) is normal rotated a quarter turn, so normal (1,0) gives
                // tangent (0,-1).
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

            // The pull toward MagneticPoint is the raw offset times MagneticForce, so it grows
            // with distance.
            if(magneticDirX!=0||magneticDirY!=0)
            {
                radialForce.X+=magneticDirX*description.MagneticForce;
                radialForce.Y+=magneticDirY*description.MagneticForce;
            }

            // Velocity is updated before position, so this step's forces already affect this
            // step's movement.
            particle->Direction.X+=radialForce.X*timeInSeconds;
            particle->Direction.Y+=radialForce.Y*timeInSeconds;

            // The integer cast drops fractions of a millisecond, so Viscosity 0.98 over 0.0105 s
            // gives 0.98 to the 10th power.
            var viscosity=MathHelper.Power(description.Viscosity,(int)(timeInSeconds*1000));
            particle->Direction.X*=viscosity;
            particle->Direction.Y*=viscosity;

            particle->Position.X+=particle->Direction.X*timeInSeconds;
            particle->Position.Y+=particle->Direction.Y*timeInSeconds;

            // Edges are tested once each, in this order, and a particle mirrored off one edge is
            // tested against the opposite edge right after.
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

            // Y above BottomEdge or below TopEdge is mirrored back by the overshoot, so BottomEdge
            // 200 and Y 205 give Y 195, and the Y velocity is flipped after the bounce scaling.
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

            // These linear rates bring each value to its target as the segment lifetime reaches
            // zero.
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

        /// <summary>
        /// Returns false only when the particle sits on the last key frame and cannot loop, which
        /// Update treats as the end of the particle.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random,Layer layer,Particle7848008 *particle)
        {
            if(particle->KeyFrameIndex>=layer.Emitter.KeyFrames.Length-1)
            {
                // Looping resets only the index, not the particle's values, so the next deltas
                // head for key frame 1 from the current values.
                if(layer.Emitter.Loopback&&layer.Emitter.KeyFrames.Length>=2)particle->KeyFrameIndex=0;
                else return false;
            }

            float invLifeTime; ParticlesFlags updateFlags;

            // KeyFrames holds structs, so each element is pinned before it is read through a
            // pointer.
            fixed(KeyFrame *lastKeyFrame=&layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                updateFlags=lastKeyFrame->UpdateFlags;

                particle->LifeTime=lastKeyFrame->LifeTime
                    +lastKeyFrame->LifeTimeVariance*random.NextFloat();
            }

            // Rates are the difference to the target divided by this lifetime, so SizeX 10 toward
            // 30 over 4 s gives 5 per second.
            invLifeTime=1F/particle->LifeTime;
            particle->KeyFrameIndex++;

            fixed(KeyFrame *nextKeyFrame=&layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                // Channels whose flag is clear get a zero rate and keep their value through the
                // segment.
                if((updateFlags&ParticlesFlags.ColorR)!=0)
                {
                    var rn=1-random.NextFloat()*2;
                    var color=nextKeyFrame->Color.R;
                    particle->DeltaColorR=((color+nextKeyFrame->ColorVariance.R*rn)
                        -particle->ColorR)*invLifeTime;
                }
                else particle->DeltaColorR=0;

                if((updateFlags&ParticlesFlags.ColorG)!=0)
                {
                    var rn=1-random.NextFloat()*2;
                    var color=nextKeyFrame->Color.G;
                    particle->DeltaColorG=((color+nextKeyFrame->ColorVariance.G*rn)
                        -particle->ColorG)*invLifeTime;
                }
                else particle->DeltaColorG=0;

                if((updateFlags&ParticlesFlags.ColorB)!=0)
                {
                    var rn=1-random.NextFloat()*2;
                    var color=nextKeyFrame->Color.B;
                    particle->DeltaColorB=((color+nextKeyFrame->ColorVariance.B*rn)
                        -particle->ColorB)*invLifeTime;
                }
                else particle->DeltaColorB=0;

                if((updateFlags&ParticlesFlags.ColorA)!=0)
                {
                    var rn=1-random.NextFloat()*2;
                    var color=nextKeyFrame->Color.A;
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

                // With the Frame flag the frame speed is set to reach the target frame when the
                // segment ends; without it, a fresh emitter speed with variance is rolled.
                if((updateFlags&ParticlesFlags.Frame)!=0)
                {
                    var rn=1-random.NextFloat()*2;
                    particle->FrameSpeed=((nextKeyFrame->Frame
                        +nextKeyFrame->FrameVariance*rn)-particle->Frame)
                        *invLifeTime;
                }
                else
                {
                    var rn=1-random.NextFloat()*2;
                    particle->FrameSpeed=layer.Emitter.FrameSpeed
                        +layer.Emitter.FrameSpeedVariance*rn;
                }
            }

            return true;
        }
    }
}
