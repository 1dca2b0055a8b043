/*
 * Turns a serialized PhysicsWorldResource into live physics objects in the supplied worlds. Shapes
 * and fixture definitions are decoded first, into arrays indexed like the resource tables; bodies
 * are then created with their fixtures, and joints are created last, between those bodies. Bodies
 * and joints follow the order of BodyBindingIndices and JointBindingIndices, and later steps find
 * earlier results by position in those arrays, so the order matters. Joints are made through a
 * static table of lambdas keyed by the JointType value. Each helper starts from the library's
 * Default and copies resource fields over it, turning integer flags into booleans by testing for
 * nonzero.
 */
namespace Evtero.Scene.V3.Builders.V3
{
    using Evtero.Physics.Collision.Shapes;
    using Evtero.Physics.Dynamics;
    using Evtero.Physics.Dynamics.Joints;
    using Evtero.Resource.Package;
    using Evtero.Resource.Scene.V3;
    using Evtero.Utils;
    using System;

    public sealed partial class PhysicsWorldBuilder
    {
        /// <summary>
        /// Dispatch table built once during static initialization and shared by every call to
        /// BuildPhysicsWorld. The slot index is the integer value of a JointType. Each lambda gets
        /// the resource, the binding, the two already-created bodies and the partly filled joint
        /// array, and returns the created joint.
        /// </summary>
        private static readonly Func<PhysicsWorldResource, PhysicsJointBindingData, Body, Body, Joint[], Joint>[] JointFunc = CreateJointFunc();

        /// <summary>
        /// Fills one slot per supported joint type. Ten of the twelve slots are assigned here. All
        /// lambdas share one pattern: copy the def data, decode it, set the id string and the
        /// bodies, then create the joint in bodyA's world.
        /// </summary>
        private static Func<PhysicsWorldResource, PhysicsJointBindingData, Body, Body, Joint[], Joint>[] CreateJointFunc()
        {
            // The size only has to exceed the largest JointType value stored below; the entries
            // are placed by enum value, not in sequence.
            Func<PhysicsWorldResource, PhysicsJointBindingData, Body, Body, Joint[], Joint>[] func = new Func<PhysicsWorldResource, PhysicsJointBindingData, Body, Body, Joint[], Joint>[12];
            // Distance Joint
            func[(int)JointType.Distance] = (resource, bindingData, bodyA, bodyB, joints) =>
            {
                // JointIndex picks the row in this joint type's own table, so the same index value
                // means different data for different joint types.
                var data = resource.DistanceJointDefResources[bindingData.JointIndex];
                DistanceJointDef def;
                CreateDistanceJointDefResource(ref data, out def);
                def.Base.Id = resource.Strings[bindingData.IdIndex];
                def.Base.BodyA = bodyA;
                def.Base.BodyB = bodyB;
                // The joint is always created in bodyA's world, so both bodies are expected to
                // belong to that world.
                return bodyA.GetWorld().CreateJoint(ref def);
            };

            // Friction Joint
            func[(int)JointType.Friction] = (resource, bindingData, bodyA, bodyB, joints) =>
            {
                var data = resource.FrictionJointDefResources[bindingData.JointIndex];
                FrictionJointDef def;
                CreateFrictionJointDefResource(ref data, out def);
                def.Base.Id = resource.Strings[bindingData.IdIndex];
                def.Base.BodyA = bodyA;
                def.Base.BodyB = bodyB;
                return bodyA.GetWorld().CreateJoint(ref def);
            };

            // Gear Joint
            func[(int)JointType.Gear] = (resource, bindingData, bodyA, bodyB, joints) =>
            {
                var data = resource.GearJointDefResources[bindingData.JointIndex];
                GearJointDef def;
                CreateGearJointDefResource(ref data, out def);
                def.Base.Id = resource.Strings[bindingData.IdIndex];
                def.Base.BodyA = bodyA;
                def.Base.BodyB = bodyB;
                // Gear joints link two other joints, looked up by position in the joint array
                // under construction. Joint1Index and Joint2Index must name joints that come
                // earlier in JointBindingIndices, or the slot is still null when read here.
                def.Joint1 = joints[bindingData.Joint1Index];
                def.Joint2 = joints[bindingData.Joint2Index];

                return bodyA.GetWorld().CreateJoint(ref def);
            };

            // Motor Joint
            func[(int)JointType.Motor] = (resource, bindingData, bodyA, bodyB, joints) =>
            {
                var data = resource.MotorJointDefResources[bindingData.JointIndex];
                MotorJointDef def;
                CreateMotorJointDefResource(ref data, out def);
                def.Base.Id = resource.Strings[bindingData.IdIndex];
                def.Base.BodyA = bodyA;
                def.Base.BodyB = bodyB;

                return bodyA.GetWorld().CreateJoint(ref def);
            };

            // Prismatic Joint
            func[(int)JointType.Prismatic] = (resource, bindingData, bodyA, bodyB, joints) =>
            {
                var data = resource.PrismaticJointDefResources[bindingData.JointIndex];
                PrismaticJointDef def;
                CreatePrismaticJointDefResource(ref data, out def);
                def.Base.Id = resource.Strings[bindingData.IdIndex];
                def.Base.BodyA = bodyA;
                def.Base.BodyB = bodyB;
                return bodyA.GetWorld().CreateJoint(ref def);
            };

            // Pulley Joint
            func[(int)JointType.Pulley] = (resource, bindingData, bodyA, bodyB, joints) =>
            {
                var data = resource.PulleyJointDefResources[bindingData.JointIndex];
                PulleyJointDef def;
                CreatePulleyJointDefResource(ref data, out def);
                // BodyA and BodyB are not assigned here; the Initialize call below receives both
                // bodies instead.
                def.Base.Id = resource.Strings[bindingData.IdIndex];
                // Initialize takes world-space anchor points, so each stored local anchor is first
                // mapped through its body's current transform. The bodies therefore need their
                // final positions, which they have because every body is created before any joint.
                var pointA = bodyA.GetWorldPoint(ref def.LocalAnchorA);
                var pointB = bodyB.GetWorldPoint(ref def.LocalAnchorB);
                // Copied into locals so that the ref arguments are not fields of the def that
                // Initialize is filling in.
                var groundAnchorA = def.GroundAnchorA;
                var groundAnchorB = def.GroundAnchorB;
                def.Initialize(bodyA, bodyB, ref groundAnchorA, ref groundAnchorB, ref pointA, ref pointB, def.Ratio);

                return bodyA.GetWorld().CreateJoint(ref def);
            };

            // Revolute Joint
            func[(int)JointType.Revolute] = (resource, bindingData, bodyA, bodyB, joints) =>
            {
                var data = resource.RevoluteJointDefResources[bindingData.JointIndex];
                RevoluteJointDef def;
                CreateRevoluteJointDefResource(ref data, out def);
                def.Base.Id = resource.Strings[bindingData.IdIndex];
                def.Base.BodyA = bodyA;
                def.Base.BodyB = bodyB;

                return bodyA.GetWorld().CreateJoint(ref def);
            };

            // Rope Joint
            func[(int)JointType.Rope] = (resource, bindingData, bodyA, bodyB, joints) =>
            {
                var data = resource.RopeJointDefResources[bindingData.JointIndex];
                RopeJointDef def;
                CreateRopeJointDefResource(ref data, out def);
                def.Base.Id = resource.Strings[bindingData.IdIndex];
                def.Base.BodyA = bodyA;
                def.Base.BodyB = bodyB;

                return bodyA.GetWorld().CreateJoint(ref def);
            };

            // Weld Joint
            func[(int)JointType.Weld] = (resource, bindingData, bodyA, bodyB, joints) =>
            {
                var data = resource.WeldJointDefResources[bindingData.JointIndex];
                WeldJointDef def;
                CreateWeldJointDefResource(ref data, out def);
                def.Base.Id = resource.Strings[bindingData.IdIndex];
                def.Base.BodyA = bodyA;
                def.Base.BodyB = bodyB;

                return bodyA.GetWorld().CreateJoint(ref def);
            };

            // Wheel Joint
            func[(int)JointType.Wheel] = (resource, bindingData, bodyA, bodyB, joints) =>
            {
                var data = resource.WheelJointDefResources[bindingData.JointIndex];
                WheelJointDef def;
                CreateWheelJointDefResource(ref data, out def);
                def.Base.Id = resource.Strings[bindingData.IdIndex];
                def.Base.BodyA = bodyA;
                def.Base.BodyB = bodyB;

                return bodyA.GetWorld().CreateJoint(ref def);
            };

            return func;
        }

        /// <summary>
        /// Shapes and fixture defs are decoded in full before any body exists, and every body
        /// exists before any joint. Joints index into newBodies, and gear joints into newJoints.
        /// The returned arrays are parallel to BodyBindingIndices and JointBindingIndices, so
        /// position i holds the object for the i-th listed binding.
        /// </summary>
        public PhysicsWorldBuilderResult BuildPhysicsWorld(World[] worlds, PhysicsWorldResource resource)
        {
            var circleShapes = new CircleShape[resource.CircleShapeResources.Length];
            var edgeShapes = new EdgeShape[resource.EdgeShapeResources.Length];
            var polygonShapes = new PolygonShape[resource.PolygonShapeResources.Length];
            var chainShapes = new ChainShape[resource.ChainShapeResources.Length];
            var fixutreDefs = new FixtureDef[resource.FixtureDefResources.Length];
            // The outer index is a fixture binding's ShapeType. By this order, 0 means circle, 1
            // edge, 2 polygon and 3 chain, and the stored ShapeType values must follow the same
            // order.
            var shapes = new Shape[][] {
                circleShapes,
                edgeShapes,
                polygonShapes,
                chainShapes
            };

            // Create Circle Shape
            for (int index = 0, count = resource.CircleShapeResources.Length; index < count; ++index)
            {
                var data = resource.CircleShapeResources[index];
                circleShapes[index] = CreateCircleShapeResource(ref data);
            }

            // Create Edge Shape
            for (int index = 0, count = resource.EdgeShapeResources.Length; index < count; ++index)
            {
                var data = resource.EdgeShapeResources[index];
                edgeShapes[index] = CreateEdgeShapeResource(ref data);
            }

            // Create Polygon Shape
            for (int index = 0, count = resource.PolygonShapeResources.Length; index < count; ++index)
            {
                var data = resource.PolygonShapeResources[index];
                polygonShapes[index] = CreatePolygonShapeResource(ref data);
            }

            // Create Chain Shape
            for (int index = 0, count = resource.ChainShapeResources.Length; index < count; ++index)
            {
                var data = resource.ChainShapeResources[index];
                // Chain shapes also receive the resource, because their points are stored
                // indirectly, through the shared IntArrays and Vectors tables.
                chainShapes[index] = CreateChainShapeResource(resource, ref data);
            }

            // Create Fixture Def
            for (int index = 0, count = resource.FixtureDefResources.Length; index < count; ++index)
            {
                var data = resource.FixtureDefResources[index];
                CreateFixtureDefResource(ref data, out fixutreDefs[index]);
            }

            // newBodies is indexed by position in BodyBindingIndices, not by binding index. For
            // example, if BodyBindingIndices is [3, 1], newBodies[0] comes from
            // BodyBindingResources[3], and a joint whose BodyNodeAIndex is 0 attaches to that
            // body.
            var newBodies = new Body[resource.BodyBindingIndices.Length];
            for (int bodyIndex = 0; bodyIndex < resource.BodyBindingIndices.Length; ++bodyIndex)
            {
                var bodyBindingIndex = resource.BodyBindingIndices[bodyIndex];
                var bodyBindingData = resource.BodyBindingResources[bodyBindingIndex];
                var bodyDeData = resource.BodyDefResources[bodyBindingData.BodyDefIndex];
                // An int array of indices into FixtureBindingResources. An empty array gives a
                // body with no fixtures.
                var indices = resource.IntArrays[bodyBindingData.BodyFixturesIndices];
                BodyDef bodyDef;
                CreateBodyDefResource(ref bodyDeData, out bodyDef);
                bodyDef.Id = resource.Strings[bodyBindingData.BodyIdIndex];
                // WorldIndex chooses which of the caller's worlds receives the body, so one
                // resource can fill several worlds.
                var newBody = worlds[bodyBindingData.WorldIndex].CreateBody(ref bodyDef);
                for (int index = 0; index < indices.Length; ++index)
                {
                    // The fixture def array is shared, not per fixture: each binding overwrites Id
                    // and Shape on the def it names just before CreateFixture. Bindings that reuse
                    // one def index still get their own id and shape, because these two fields are
                    // set again each time.
                    var fixtureBindingData = resource.FixtureBindingResources[indices[index]];
                    var fixtureDefIndex = fixtureBindingData.FixtureDefIndex;
                    fixutreDefs[fixtureDefIndex].Id = resource.Strings[fixtureBindingData.FixtureIdIndex];
                    // Picks the shape by kind, then by index within that kind. With ShapeType 2
                    // and ShapeIndex 5, for example, this is polygonShapes[5].
                    fixutreDefs[fixtureDefIndex].Shape = shapes[fixtureBindingData.ShapeType][fixtureBindingData.ShapeIndex];
                    newBody.CreateFixture(ref fixutreDefs[fixtureDefIndex]);
                }
                newBodies[bodyIndex] = newBody;
            }

            var newJoints = new Joint[resource.JointBindingIndices.Length];
            for (int jointIndex = 0; jointIndex < resource.JointBindingIndices.Length; ++jointIndex)
            {
                var bindingDataIndex = resource.JointBindingIndices[jointIndex];
                var bindingData = resource.JointBindingResources[bindingDataIndex];

                var bodyA = newBodies[bindingData.BodyNodeAIndex];
                var bodyB = newBodies[bindingData.BodyNodeBIndex];
                // The partly filled newJoints array is passed in so that a gear joint can reach
                // joints created earlier in this loop.
                newJoints[jointIndex] = JointFunc[(int)bindingData.JointType](resource, bindingData, bodyA, bodyB, newJoints);
            }

            return new PhysicsWorldBuilderResult()
            {
                Bodies = newBodies,
                Joints = newJoints
            };
        }

        private static CircleShape CreateCircleShapeResource(ref PhysicsCircleShapeData data)
        {
            return new CircleShape()
            {
                Radius = data.Radius,
                Position = data.Position,
            };
        }

        /// <summary>
        /// The two flags record whether the optional outer vertices, Vertex0 and Vertex3, are
        /// present. These are the adjacent vertices placed beyond the edge segment from Vertex1 to
        /// Vertex2.
        /// </summary>
        private static EdgeShape CreateEdgeShapeResource(ref PhysicsEdgeShapeData data)
        {
            return new EdgeShape()
            {
                HasVertex0 = data.HasVertex0 != 0,
                HasVertex3 = data.HasVertex3 != 0,
                Vertex0 = data.Vertex0,
                Vertex1 = data.Vertex1,
                Vertex2 = data.Vertex2,
                Vertex3 = data.Vertex3
            };
        }

        private static PolygonShape CreatePolygonShapeResource(ref PhysicsPolygonShapeData data)
        {
            var shape = new PolygonShape()
            {
                Radius = data.Radius
            };
            // The resource holds eight fixed vertex slots. data.Count tells Set how many of the
            // leading slots to use, so for a triangle Count is 3, and the contents of Vertex3 to
            // Vertex7 do not matter.
            shape.Set(new[] {
                data.Vertex0,
                data.Vertex1,
                data.Vertex2,
                data.Vertex3,
                data.Vertex4,
                data.Vertex5,
                data.Vertex6,
                data.Vertex7
            }, data.Count);
            return shape;
        }

        private static ChainShape CreateChainShapeResource(PhysicsWorldResource resource, ref PhysicsChainShapeData data)
        {
            var shape = new ChainShape();
            // PointsIndices selects an int array whose entries index into the shared Vectors
            // table. For example, an array [4, 5, 6] yields the points Vectors[4], Vectors[5] and
            // Vectors[6], in that order.
            var pointsIndices = resource.IntArrays[data.PointsIndices];
            var points = new Evtero.Vector2D[pointsIndices.Length];
            for (int j = 0; j < pointsIndices.Length; j++)
            {
                points[j] = resource.Vectors[pointsIndices[j]];
            }
            // A nonzero Loop flag builds a closed loop that joins the last point back to the
            // first; otherwise the chain is left open at both ends.
            if (data.Loop != 0)
            {
                shape.CreateLoop(points, points.Length);
            }
            else
            {
                shape.CreateChain(points, points.Length);
            }

            return shape;
        }

        private static void CreateFixtureDefResource(ref PhysicsFixtureDefData data, out FixtureDef result)
        {
            // Starting from Default keeps library defaults for any field the resource does not
            // store.
            result = FixtureDef.Default;
            result.Density = data.Density;
            result.Friction = data.Friction;
            result.Restitution = data.Restitution;
            result.IsSensor = data.Sensor != 0;
            // The filter values are stored wider and narrowed here. In an unchecked context,
            // excess high bits are dropped: 0x1FFFF becomes 0xFFFF as a ushort, and 65535 becomes
            // -1 as a short group index.
            result.Filter.CategoryBits = (ushort)data.FilterCategoryBits;
            result.Filter.MaskBits = (ushort)data.FilterMaskBits;
            result.Filter.GroupIndex = (short)data.FilterGroupIndex;
        }

        private static void CreateBodyDefResource(ref PhysicsBodyDefData data, out BodyDef result)
        {
            // Starting from Default keeps library defaults for any field not copied below. Stored
            // integer flags become booleans by testing for nonzero.
            result = BodyDef.Default;
            result.AllowSleep = data.AllowSleep != 0;
            result.AngularDamping = data.AngularDamping;
            result.AngularVelocity = data.AngularVelocity;
            // The stored integer is cast straight to BodyType, so its value must match the enum's
            // numbering.
            result.Type = (BodyType)data.BodyType;
            result.Bullet = data.Bullet != 0;
            result.FixedRotation = data.FixedRotation != 0;
            result.GravityScale = data.GravityScale;
            result.LinearDamping = data.LinearDamping;
            result.LinearVelocity = data.LinearVelocity;
            result.Position = data.Position;
            result.Angle = data.Angle;
        }

        // Distance Joint
        private static void CreateDistanceJointDefResource(ref PhysicsDistanceJointDefData data, out DistanceJointDef joint)
        {
            // Bodies and id are not set here; the joint-table lambda fills them after this
            // returns, and the same split holds for every joint helper below.
            joint = DistanceJointDef.Default;

            joint.Base.CollideConnected = data.CollideConnected != 0;
            joint.LocalAnchorA = data.LocalAnchorA;
            joint.LocalAnchorB = data.LocalAnchorB;
            // With a FrequencyHz of zero, a distance joint is conventionally rigid, and the
            // damping ratio then has no effect.
            joint.DampingRatio = data.DampingRatio;
            joint.FrequencyHz = data.FrequencyHz;
            joint.Length = data.Length;
        }

        // Friction Joint
        private static void CreateFrictionJointDefResource(ref PhysicsFrictionJointDefData data, out FrictionJointDef joint)
        {
            // MaxForce and MaxTorque cap how much linear and angular friction the joint applies
            // between the two bodies.
            joint = FrictionJointDef.Default;

            joint.Base.CollideConnected = data.CollideConnected != 0;
            joint.LocalAnchorA = data.LocalAnchorA;
            joint.LocalAnchorB = data.LocalAnchorB;
            joint.MaxForce = data.MaxForce;
            joint.MaxTorque = data.MaxTorque;
        }

        // Gear Joint
        private static void CreateGearJointDefResource(ref PhysicsGearJointDefData data, out GearJointDef joint)
        {
            // Only the ratio and the collide flag come from data; the two linked joints are set by
            // the gear lambda from already-built joints.
            joint = GearJointDef.Default;

            joint.Base.CollideConnected = data.CollideConnected != 0;
            joint.Ratio = data.Ratio;
        }

        // Motor Joint
        private static void CreateMotorJointDefResource(ref PhysicsMotorJointDefData data, out MotorJointDef joint)
        {
            joint = MotorJointDef.Default;

            joint.Base.CollideConnected = data.CollideConnected != 0;
            // LinearOffset and AngularOffset are the target pose of bodyB relative to bodyA.
            // CorrectionFactor scales how quickly the motor moves toward that target, within the
            // MaxForce and MaxTorque limits.
            joint.LinearOffset = data.LinearOffset;
            joint.AngularOffset = data.AngularOffset;
            joint.MaxForce = data.MaxForce;
            joint.MaxTorque = data.MaxTorque;
            joint.CorrectionFactor = data.CorrectionFactor;
        }

        // Prismatic Joint
        private static void CreatePrismaticJointDefResource(ref PhysicsPrismaticJointDefData data, out PrismaticJointDef joint)
        {
            joint = PrismaticJointDef.Default;

            joint.Base.CollideConnected = data.CollideConnected != 0;
            joint.LocalAnchorA = data.LocalAnchorA;
            joint.LocalAnchorB = data.LocalAnchorB;
            // LocalAxisA is the direction of travel in bodyA's frame. LowerTranslation and
            // UpperTranslation bound movement along it, but only when EnableLimit is nonzero.
            joint.LocalAxisA = data.LocalAxisA;

            joint.ReferenceAngle = data.ReferenceAngle;
            joint.EnableLimit = data.EnableLimit != 0;
            joint.LowerTranslation = data.LowerTranslation;
            joint.UpperTranslation = data.UpperTranslation;

            joint.EnableMotor = data.EnableMotor != 0;
            joint.MaxMotorForce = data.MaxMotorForce;
            joint.MotorSpeed = data.MotorSpeed;
        }

        // Pulley Joint
        private static void CreatePulleyJointDefResource(ref PhysicsPulleyJointDefData data, out PulleyJointDef joint)
        {
            // The local anchors set here are later turned into world points by the pulley lambda
            // and passed to Initialize together with the ground anchors and Ratio.
            joint = PulleyJointDef.Default;

            joint.Base.CollideConnected = data.CollideConnected != 0;
            joint.LocalAnchorA = data.LocalAnchorA;
            joint.LocalAnchorB = data.LocalAnchorB;
            joint.GroundAnchorA = data.GroundAnchorA;
            joint.GroundAnchorB = data.GroundAnchorB;
            joint.Ratio = data.Ratio;
        }

        // Revolute Joint
        private static void CreateRevoluteJointDefResource(ref PhysicsRevoluteJointDefData data, out RevoluteJointDef joint)
        {
            joint = RevoluteJointDef.Default;

            joint.Base.CollideConnected = data.CollideConnected != 0;
            joint.LocalAnchorA = data.LocalAnchorA;
            joint.LocalAnchorB = data.LocalAnchorB;
            // LowerAngle and UpperAngle only take effect when EnableLimit is nonzero, and they are
            // measured relative to ReferenceAngle.
            joint.EnableLimit = data.EnableLimit != 0;
            joint.ReferenceAngle = data.ReferenceAngle;

            joint.LowerAngle = data.LowerAngle;
            joint.UpperAngle = data.UpperAngle;

            joint.EnableMotor = data.EnableMotor != 0;
            joint.MaxMotorTorque = data.MaxMotorTorque;
            joint.MotorSpeed = data.MotorSpeed;
        }

        // Rope Joint
        private static void CreateRopeJointDefResource(ref PhysicsRopeJointDefData data, out RopeJointDef joint)
        {
            joint = RopeJointDef.Default;

            joint.Base.CollideConnected = data.CollideConnected != 0;
            joint.LocalAnchorA = data.LocalAnchorA;
            joint.LocalAnchorB = data.LocalAnchorB;
            // MaxLength caps the distance between the two anchors without pushing them apart when
            // they are closer.
            joint.MaxLength = data.MaxLength;
        }

        // Weld Joint
        private static void CreateWeldJointDefResource(ref PhysicsWeldJointDefData data, out WeldJointDef joint)
        {
            joint = WeldJointDef.Default;

            joint.Base.CollideConnected = data.CollideConnected != 0;
            joint.LocalAnchorA = data.LocalAnchorA;
            joint.LocalAnchorB = data.LocalAnchorB;
            // ReferenceAngle is the relative angle the weld holds. FrequencyHz and DampingRatio
            // soften the joint, and a FrequencyHz of zero is conventionally rigid.
            joint.ReferenceAngle = data.ReferenceAngle;
            joint.FrequencyHz = data.FrequencyHz;
            joint.DampingRatio = data.DampingRatio;
        }

        // Wheel Joint
        private static void CreateWheelJointDefResource(ref PhysicsWheelJointDefData data, out WheelJointDef joint)
        {
            joint = WheelJointDef.Default;

            joint.Base.CollideConnected = data.CollideConnected != 0;
            joint.LocalAnchorA = data.LocalAnchorA;
            joint.LocalAnchorB = data.LocalAnchorB;
            // LocalAxisA is the suspension axis in bodyA's frame. FrequencyHz and DampingRatio
            // below set the spring along that axis, and the motor drives rotation.
            joint.LocalAxisA = data.LocalAxisA;

            joint.EnableMotor = data.EnableMotor != 0;
            joint.MaxMotorTorque = data.MaxMotorTorque;
            joint.MotorSpeed = data.MotorSpeed;

            joint.FrequencyHz = data.FrequencyHz;
            joint.DampingRatio = data.DampingRatio;
        }

    }
}
