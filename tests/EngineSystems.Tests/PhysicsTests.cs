/*
 * Runs the engine's 2D physics world through falling, stacking, bouncing, sensor, collision-filter
 * and joint scenarios. It also checks contact and destruction callbacks, polygon hull and mass,
 * the lock while a step runs, and the scene components that step a world and copy body positions
 * out. Most tests build a world with gravity −10 on y over a static edge from x −40 to 40 at y 0.
 * They add dynamic bodies and step at 1/60 s with eight and three solver iterations. Bodies are
 * checked against position ranges after a number of steps. Each test that makes a world disposes
 * it, the last test through its world component.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Physics.Collision;
using Evtero.Physics.Collision.Shapes;
using Evtero.Physics.Dynamics;
using Evtero.Physics.Dynamics.Contacts;
using Evtero.Physics.Dynamics.Joints;
using Evtero.Models;
using Evtero.Scene.Components;
using Xunit;

namespace EngineSystems.Tests
{
	public class PhysicsTests
	{
		private const float Dt = 1.0f / 60.0f;

		/// <summary>
		/// Records only contact begins and ends, in the order they arrive.
		/// </summary>
		private sealed class Recorder : IContactListener
		{
			public readonly List<string> Events = new List<string>();

			public void BeginContact(Contact contact) => Events.Add("begin");

			public void EndContact(Contact contact) => Events.Add("end");

			public void PreSolve(Contact contact, ref Manifold oldManifold) { }

			public void PostSolve(Contact contact, ref ContactImpulse impulse) { }
		}

		private static World WorldWithGround(out Body ground)
		{
			var world = new World(new Vector2D(0.0f, -10.0f));
			BodyDef groundDef = BodyDef.Default;
			ground = world.CreateBody(ref groundDef);
			var edge = new EdgeShape();
			edge.Set(new Vector2D(-40.0f, 0.0f), new Vector2D(40.0f, 0.0f));
			ground.CreateFixture(edge, 0.0f);
			return world;
		}

		private static Body DynamicBody(World world, Vector2D position, Shape shape, float density = 1.0f)
		{
			BodyDef def = BodyDef.Default;
			def.Type = BodyType.Dynamic;
			def.Position = position;
			Body body = world.CreateBody(ref def);
			body.CreateFixture(shape, density);
			return body;
		}

		private static void Run(World world, int steps)
		{
			for (int i = 0; i < steps; i++)
			{
				world.Step(Dt, 8, 3);
			}
		}

		[Fact]
		public void BoxFallsOntoTheGroundAndRestsThere()
		{
			World world = WorldWithGround(out _);
			var recorder = new Recorder();
			world.SetContactListener(recorder);
			var box = new PolygonShape();
			box.SetAsBox(0.5f, 0.5f);
			Body body = DynamicBody(world, new Vector2D(0.0f, 4.0f), box);

			// Thirty steps are half a second, in which free fall alone would drop the box about
			// 1.25 units from 4.
			Run(world, 30);
			Assert.True(body.GetPosition().Y < 3.5f, "gravity pulls the box down");

			Run(world, 270);
			// A box of half-height 0.5 rests level with its centre near 0.5. It touched the ground
			// once and never separated, so there is one begin and no end.
			Assert.InRange(body.GetPosition().Y, 0.45f, 0.56f);
			Assert.InRange(body.GetAngle(), -0.01f, 0.01f);
			Assert.Equal(new[] { "begin" }, recorder.Events);
			Assert.False(body.IsAwake(), "a resting body falls asleep");
			world.Dispose();
		}

		[Fact]
		public void BodiesStackWithoutSinkingIntoEachOther()
		{
			World world = WorldWithGround(out _);
			var box = new PolygonShape();
			box.SetAsBox(0.5f, 0.5f);
			Body lower = DynamicBody(world, new Vector2D(0.0f, 0.5f), box);
			Body ball = DynamicBody(world, new Vector2D(0.1f, 3.0f), new CircleShape { Radius = 0.5f });

			Run(world, 240);

			float gap = ball.GetPosition().Y - lower.GetPosition().Y;
			// The centres of a touching half-size-0.5 box and 0.5 radius ball are 1.0 apart, and
			// the range allows a little overlap or settling.
			Assert.InRange(gap, 0.95f, 1.08f);
			world.Dispose();
		}

		[Fact]
		public void RestitutionMakesABallBounceAndFrictionlessBoxesSlide()
		{
			World world = WorldWithGround(out _);
			var ballDef = FixtureDef.Default;
			ballDef.Shape = new CircleShape { Radius = 0.25f };
			ballDef.Density = 1.0f;
			ballDef.Restitution = 0.9f;
			BodyDef def = BodyDef.Default;
			def.Type = BodyType.Dynamic;
			def.Position = new Vector2D(0.0f, 5.0f);
			Body ball = world.CreateBody(ref def);
			ball.CreateFixture(ref ballDef);

			// The track splits at the first upward velocity: before it the lowest point is kept,
			// after it the highest.
			float lowest = float.MaxValue;
			float highestAfter = float.MinValue;
			bool bounced = false;
			for (int i = 0; i < 240; i++)
			{
				world.Step(Dt, 8, 3);
				float y = ball.GetPosition().Y;
				if (!bounced && ball.GetLinearVelocity().Y > 0.0f)
				{
					bounced = true;
				}
				if (bounced)
				{
					highestAfter = System.Math.Max(highestAfter, y);
				}
				else
				{
					lowest = System.Math.Min(lowest, y);
				}
			}
			Assert.True(bounced);
			// A centre below 0.4 means the 0.25 radius ball came down to the ground, and climbing
			// past 3.0 after a drop from 5 is the bounce.
			Assert.True(lowest < 0.4f);
			Assert.True(highestAfter > 3.0f, "a bouncy ball climbs back most of the way");
			world.Dispose();
		}

		[Fact]
		public void SensorsReportContactButDoNotStopBodies()
		{
			World world = WorldWithGround(out Body ground);
			var recorder = new Recorder();
			world.SetContactListener(recorder);
			var sensorShape = new PolygonShape();
			sensorShape.SetAsBox(2.0f, 0.5f);
			FixtureDef sensor = FixtureDef.Default;
			sensor.Shape = sensorShape;
			sensor.IsSensor = true;
			BodyDef sensorBody = BodyDef.Default;
			sensorBody.Position = new Vector2D(0.0f, 2.0f);
			// A 4 by 1 sensor box lies across the fall path, centred at y 2.
			world.CreateBody(ref sensorBody).CreateFixture(ref sensor);

			Body ball = DynamicBody(world, new Vector2D(0.0f, 5.0f), new CircleShape { Radius = 0.25f });
			Run(world, 180);

			// The ball ends resting on the ground with its centre near its 0.25 radius, so the
			// sensor did not stop it. Since the ball stays on the ground, the end event comes from
			// it leaving the sensor.
			Assert.InRange(ball.GetPosition().Y, 0.2f, 0.3f);
			Assert.Contains("begin", recorder.Events);
			Assert.Contains("end", recorder.Events);
			world.Dispose();
		}

		[Fact]
		public void FixturesOfOneNegativeGroupPassThroughEachOther()
		{
			World world = WorldWithGround(out _);
			var box = new PolygonShape();
			box.SetAsBox(0.5f, 0.5f);

			FixtureDef def = FixtureDef.Default;
			def.Shape = box;
			def.Density = 1.0f;
			// Fixtures sharing a negative group index do not collide, so the upper box falls
			// through the lower one to the ground.
			def.Filter.GroupIndex = -1;
			BodyDef lowerDef = BodyDef.Default;
			lowerDef.Type = BodyType.Dynamic;
			lowerDef.Position = new Vector2D(0.0f, 0.5f);
			Body lower = world.CreateBody(ref lowerDef);
			lower.CreateFixture(ref def);
			BodyDef upperDef = lowerDef;
			upperDef.Position = new Vector2D(0.0f, 3.0f);
			Body upper = world.CreateBody(ref upperDef);
			upper.CreateFixture(ref def);

			Run(world, 240);

			// Both boxes end with their centres near 0.5, overlapping on the ground.
			Assert.InRange(upper.GetPosition().Y, 0.45f, 0.56f);
			Assert.InRange(lower.GetPosition().Y, 0.45f, 0.56f);
			world.Dispose();
		}

		[Fact]
		public void JointsHoldTheirBodies()
		{
			World world = WorldWithGround(out Body ground);
			var anchor = new Vector2D(0.0f, 10.0f);

			// The pendulum starts 3 units right of the anchor, so the revolute joint keeps it on a
			// circle of radius 3, which is asserted on every step.
			Body pendulum = DynamicBody(world, new Vector2D(3.0f, 10.0f), new CircleShape { Radius = 0.2f });
			RevoluteJointDef revolute = RevoluteJointDef.Default;
			revolute.Initialize(ground, pendulum, ref anchor);
			world.CreateJoint(ref revolute);

			Body hanging = DynamicBody(world, new Vector2D(-3.0f, 8.0f), new CircleShape { Radius = 0.2f });
			DistanceJointDef distance = DistanceJointDef.Default;
			distance.Base.BodyA = ground;
			distance.Base.BodyB = hanging;
			// The ground-local anchors here are treated as world points. The hanging body starts
			// about 2.83 from (−1, 10) and is pulled to the joint length of 2.
			distance.LocalAnchorA = new Vector2D(-1.0f, 10.0f);
			distance.Length = 2.0f;
			world.CreateJoint(ref distance);

			Body roped = DynamicBody(world, new Vector2D(6.0f, 9.0f), new CircleShape { Radius = 0.2f });
			RopeJointDef rope = RopeJointDef.Default;
			rope.Base.BodyA = ground;
			rope.Base.BodyB = roped;
			rope.LocalAnchorA = new Vector2D(6.0f, 10.0f);
			rope.LocalAnchorB = Vector2D.Zero;
			// The roped body starts 1 below its anchor and can fall until the 3-unit rope is taut.
			rope.MaxLength = 3.0f;
			world.CreateJoint(ref rope);

			float lowest = float.MaxValue;
			for (int i = 0; i < 120; i++)
			{
				world.Step(Dt, 8, 3);
				lowest = System.Math.Min(lowest, pendulum.GetPosition().Y);
				Assert.InRange((pendulum.GetPosition() - anchor).Length(), 2.95f, 3.05f);
			}

			// A height below 7.2 means the pendulum neared the lowest point of its circle, 10 − 3
			// = 7.
			Assert.True(lowest < 7.2f, "the pendulum swings through the bottom");
			Assert.InRange((hanging.GetPosition() - new Vector2D(-1.0f, 10.0f)).Length(), 1.95f, 2.05f);
			Assert.InRange((roped.GetPosition() - new Vector2D(6.0f, 10.0f)).Length(), 2.9f, 3.05f);
			Assert.Equal(3, world.GetJointCount());
			world.Dispose();
		}

		[Fact]
		public void DestroyingABodyTellsTheListenerOfItsJointsAndFixtures()
		{
			World world = WorldWithGround(out Body ground);
			Body body = DynamicBody(world, new Vector2D(0.0f, 5.0f), new CircleShape { Radius = 0.5f });
			WeldJointDef weld = WeldJointDef.Default;
			weld.Base.BodyA = ground;
			weld.Base.BodyB = body;
			world.CreateJoint(ref weld);
			var goodbyes = new List<object>();
			// The listener is set after the joint exists. DestroyBody reports the weld joint and
			// then the body's one fixture, and the ground remains as the only body.
			world.SetDestructionListener(new Goodbyes(goodbyes));

			world.DestroyBody(body);

			Assert.Equal(2, goodbyes.Count);
			Assert.IsAssignableFrom<Joint>(goodbyes[0]);
			Assert.IsType<Fixture>(goodbyes[1]);
			Assert.Equal(0, world.GetJointCount());
			Assert.Equal(1, world.GetBodyCount());
			world.Dispose();
		}

		private sealed class Goodbyes : IDestructionListener
		{
			private readonly List<object> _list;

			public Goodbyes(List<object> list) => _list = list;

			public void SayGoodbye(Joint joint) => _list.Add(joint);

			public void SayGoodbye(Fixture fixture) => _list.Add(fixture);
		}

		[Fact]
		public void PolygonSetTakesTheConvexHullAndItsMass()
		{
			var polygon = new PolygonShape();
			polygon.Set(new[]
			{
				new Vector2D(0.0f, 0.0f), new Vector2D(2.0f, 0.0f), new Vector2D(1.0f, 0.5f),
				new Vector2D(2.0f, 2.0f), new Vector2D(0.0f, 2.0f)
			}, 5);

			// (1, 0.5) lies inside the square with corners (0, 0) and (2, 2), so the hull keeps
			// four vertices.
			Assert.Equal(4, polygon.Count);
			polygon.ComputeMass(out MassData mass, 2.0f);
			// An area of 4 times density 2 gives mass 8, centred at (1, 1).
			Assert.Equal(8.0f, mass.Mass, 3);
			Assert.Equal(1.0f, mass.Center.X, 3);
			Assert.Equal(1.0f, mass.Center.Y, 3);
		}

		[Fact]
		public void StepRefusesChangesWhileTheWorldIsLocked()
		{
			World world = WorldWithGround(out Body ground);
			var recorder = new Locker(world);
			world.SetContactListener(recorder);
			// A 0.5 radius ball at y 0.4 already overlaps the ground, so the first step raises
			// BeginContact.
			DynamicBody(world, new Vector2D(0.0f, 0.4f), new CircleShape { Radius = 0.5f });

			world.Step(Dt, 8, 3);

			Assert.True(recorder.Refused);
			world.Dispose();
		}

		private sealed class Locker : IContactListener
		{
			private readonly World _world;
			public bool Refused;

			public Locker(World world) => _world = world;

			public void BeginContact(Contact contact)
			{
				BodyDef def = BodyDef.Default;
				try
				{
					// Creating a body inside the callback, while the world is stepping, is
					// expected to throw InvalidOperationException. Refused is set only in that
					// case.
					_world.CreateBody(ref def);
				}
				catch (System.InvalidOperationException)
				{
					Refused = true;
				}
			}

			public void EndContact(Contact contact) { }

			public void PreSolve(Contact contact, ref Manifold oldManifold) { }

			public void PostSolve(Contact contact, ref ContactImpulse impulse) { }
		}

		[Fact]
		public void WorldComponentStepsWithTheFrameTimeAndBodiesMoveTheirTransforms()
		{
			World world = WorldWithGround(out _);
			Body ball = DynamicBody(world, new Vector2D(1.0f, 5.0f), new CircleShape { Radius = 0.5f });
			var worldComponent = new PhysicsWorldComponent(new TransformModel(), world);
			// The scale (10, −10) maps world units into the body transform and flips y.
			worldComponent.WorldScale.Scale = new Vector2D(10.0f, -10.0f);
			var bodyTransform = new TransformModel();
			var bodyComponent = new PhysicsBodyComponent(bodyTransform, worldComponent.WorldScale, ball);
			var frame = new GameTime(1, System.TimeSpan.Zero, System.TimeSpan.FromMilliseconds(16));

			// With a time scale of 0 the update leaves the ball where it was.
			worldComponent.TimeScale = 0.0f;
			worldComponent.Update(frame);
			Assert.Equal(5.0f, ball.GetPosition().Y);

			worldComponent.TimeScale = 1.0f;
			// 30 updates of 16 ms are 0.48 s, in which free fall drops the ball about 1.15 units,
			// to below 4.
			for (int i = 0; i < 30; i++)
			{
				worldComponent.Update(frame);
			}
			Assert.True(ball.GetPosition().Y < 4.0f);

			// The body component writes the ball's position times the world scale into its
			// transform.
			bodyComponent.Update();
			Assert.Equal(ball.GetPosition().X * 10.0f, bodyTransform.Position.X, 3);
			Assert.Equal(ball.GetPosition().Y * -10.0f, bodyTransform.Position.Y, 3);
			worldComponent.Dispose();
		}
	}
}
