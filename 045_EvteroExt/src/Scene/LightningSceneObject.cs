/*
 * Draws a randomized lightning bolt as a polyline of quads, rebuilding its shape on every draw.
 * DrawSelf clears the previous branches and refreshes its endpoints, reading them from two tracked
 * scene objects when constructed with them. It then builds a jagged polyline with
 * CreateBoltPolyline, batches its quads and, when branching, adds child bolts from random vertices
 * to the same end point. Branches are built through the private constructor with 2/3 thickness,
 * fewer subdivisions and one lower branch level, and they inherit the root's origin and position.
 */
using System;
using System.Collections.Generic;
using Evtero.Scene.V2;
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Graphics.Primitives;

namespace Evtero.Ext.Scene
{
    public class LightningSceneObject : SceneObject
    {
        private readonly SceneObject _startObject;
        private readonly SceneObject _endObject;
        private readonly Texture2D _texture;
        private readonly Vector2D? _origin;
        private readonly Vector2D? _position;

        private readonly float _thickness;
        private readonly Color _vertexColor = new Color(255, 255, 255, 0);
        private readonly bool _isBranching;
        private readonly int _branchLevel;
        private readonly float _branchThickness;

        private readonly int _branchSubDivisions;
        private readonly float _jaggedness;
        private readonly int _subDivisions;
        private readonly int _sway;

        /// <summary>
        /// True only when built from two scene objects, whose positions are then re-read on every
        /// draw.
        /// </summary>
        private readonly bool _isDynamicSize;
        private Vector2D _startPoint;
        private Vector2D _endPoint;

        /// <summary>
        /// One Random shared by every bolt and branch.
        /// </summary>
        private static readonly Random Rnd = new Random(DateTime.Now.Millisecond);

        public LightningSceneObject(
            Game game,
            Vector2D startPoint,
            Vector2D endPoint,
            Texture2D texture,
            int subDivisions,
            float thickness,
            bool isBranching,
            int branchLevel = 1,
            int sway = 80):base(game)
        {
            _texture = texture;
            _isDynamicSize = false;
            _endPoint = endPoint;
            _startPoint = startPoint;
            _endPoint = endPoint;
            _subDivisions = subDivisions;
            _thickness = thickness;
            _isBranching = isBranching;
            _branchLevel = branchLevel;
            // Branches are two thirds as thick, for example 6 becomes 4.
            _branchThickness = _thickness / 1.5f;
            // Truncated, with a minimum of 1: 10 subdivisions give 6 for branches, and 1 gives 0,
            // which is raised to 1.
            _branchSubDivisions = Math.Max(1, (int)(_subDivisions / 1.5f));
            _sway = sway;
            // A larger sway gives smaller jaggedness, for example sway 80 gives 0.0125.
            _jaggedness = 1f / _sway;
        }

        public LightningSceneObject(
            Game game,
            SceneObject startObject,
            SceneObject endObject,
            Texture2D texture,
            int subDivisions,
            float thickness,
            bool isBranching,
            int branchLevel = 1,
            int sway = 80) : this(game, startObject.TransformModel.Position, endObject.TransformModel.Position,
                texture, subDivisions, thickness, isBranching, branchLevel, sway)
        {
            // The chained constructor has already copied these objects' positions. Keeping the
            // objects lets DrawSelf refresh the endpoints.
            _startObject = startObject;
            _endObject = endObject;
            _isDynamicSize = true;
        }

        /// <summary>
        /// Used only for branches: origin is the root bolt's start point and position is the root's
        /// position, both passed down unchanged.
        /// </summary>
        private LightningSceneObject(
           Game game,
           Vector2D startPoint,
           Vector2D endPoint,
           Texture2D texture,
           int subDivisions,
           float thickness,
           bool isBranching,
           int branchLevel,
           int sway,
           Vector2D origin,
           Vector2D position) : this(game, startPoint, endPoint, texture,
                subDivisions, thickness, isBranching, branchLevel, sway)
        {
            _origin = origin;
            _position = position;
        }

        protected override void DrawSelf(GameTime time, RenderSupport renderSupport)
        {
            // Branches from the previous frame are discarded, so each draw produces a fresh random
            // set.
            RemoveAllChildren();

            Vector2D rootPosition;
            if (_isDynamicSize)
            {
                // Endpoints use local positions, while the root position comes from the start
                // object's world position.
                _startPoint = _startObject.TransformModel.Position;
                _endPoint = _endObject.TransformModel.Position;
                rootPosition = _startObject.TransformModel.WorldPosition;
            }
            else
            {
                // A branch uses the root position handed down by its parent. A standalone bolt
                // uses its own world position.
                rootPosition = _position ?? TransformModel.WorldPosition;    
            }

            var polyLine = CreateBoltPolyline(_startPoint, _endPoint, _vertexColor,
                _thickness, _jaggedness, _sway, _subDivisions);

            // An empty polyline draws nothing and adds no branches.
            if (polyLine.Vertices.Length == 0)
                return;

            bool isAlphaEnabled = _texture != null;
            var batch = renderSupport.VertexBasedQuadBatch;
            // Four vertices make one quad, so 40 vertices give 40 >> 2 = 10 quads.
            batch.BeginBatch(_texture, polyLine.Vertices.Length >> 2);

            if (isAlphaEnabled)
            {
                batch.AddQuads(polyLine.Vertices, polyLine.Vertices.Length >> 2, TransformModel.WorldPosition,
                    TransformModel.Origin, TransformModel.WorldTransform, Color.White);
            }
            else
            {
                batch.AddQuads(polyLine.Vertices, TransformModel.WorldPosition, 
                    TransformModel.Origin, TransformModel.WorldTransform);
            }

            // Two to five branch start indices are drawn from the last three quarters of the
            // vertex array and then sorted. This happens even when branching is off.
            var length = Rnd.Next(2, 6);
            var branchIndexes = new List<int>();
            for (var i = 0; i < length; i++)
            {
                branchIndexes.Add(Rnd.Next(polyLine.Vertices.Length/4, polyLine.Vertices.Length));
            }
            branchIndexes.Sort();

            if (_isBranching)
            {
                // A child branches again only while its level stays above zero, so level 1 gives
                // one generation of branches and level 2 gives two.
                var newBranchLevel = _branchLevel - 1;
                foreach (var index in branchIndexes)
                {
                    AddChild(new LightningSceneObject(Game, polyLine.Vertices[index].Position, _endPoint, _texture, 
                        _branchSubDivisions, _branchThickness, newBranchLevel>0, newBranchLevel, _sway,
                        _origin ?? _startPoint, rootPosition));
                }
            }
        }

        /// <summary>
        /// Picks random break fractions along start to end and offsets each break point sideways by
        /// a random amount. Each offset is smoothed toward the previous one and tapered over the
        /// last 5%, and the bolt closes exactly at end.
        /// </summary>
        private static Polyline CreateBoltPolyline(
            Vector2D start, Vector2D end,
            Color color, float thickness,
            float jaggedness, int sway, int subDivisions)
        {
            var polylineData = new List<PolylineDataItem>();

            var v = end - start;
            // Unit vector perpendicular to the bolt, used for the sideways offsets.
            var direction = Vector2D.Normalize(new Vector2D(v.Y, -v.X));
            var length = v.Length();

            var ranges = new List<float> { 0 };
            // The loop runs once per whole or partial step: length 100 with 30 subdivisions gives
            // 3.33, so four breaks.
            var sPutativeBreakCount = length / subDivisions;
            for (var i = 0; i < sPutativeBreakCount; i++)
            {
                ranges.Add((float)Rnd.NextDouble());
            }
            // The leading 0 sorts first, so ranges[0] is the start and later entries rise toward
            // 1.
            ranges.Sort();

            var oldX = 0.0f;

            polylineData.Add(new PolylineDataItem(start));
            for (var j = 1; j < ranges.Count; j++)
            {
                var range = ranges[j];
                // Scales with the gap to the previous break: length 100, jaggedness 0.0125 and gap
                // 0.2 give 0.025.
                var runSway = length * jaggedness * (range - ranges[j - 1]);
                // Past 95% the offset shrinks linearly to zero, for example range 0.98 gives ramp
                // 0.4.
                var ramp = range > 0.95f ? 20 * (1 - range) : 1;
                // An integer in [-sway, sway - 1].
                float x = Rnd.Next(-sway, sway);
                // Equivalent to oldX + (x - oldX) * runSway: with oldX 10, x 50 and runSway 0.025
                // the result is 11, so offsets drift slowly.
                x -= (x - oldX) * (1 - runSway);
                x *= ramp;

                var p = start + v * range + direction * x;
                polylineData.Add( new PolylineDataItem(p));
                oldX = x;
            }

            // Appending end ensures the polyline finishes exactly on the end point despite the
            // tapered offsets.
            polylineData.Add(new PolylineDataItem(end));

            return new Polyline(polylineData, thickness, false);
        }
    }
}
