/*
 * Scene node that builds one container layer per map tile, placed at the tile's isometric position
 * and given a row-major draw order, and keeps the characters placed on the map. On each Update it
 * first moves every character's view into the layer of the tile the character stands on. The view
 * is positioned relative to that tile and raised by the tile's height, then the base container
 * updates its children. SetMapPositionAt shifts the whole node so that a chosen map point appears
 * at a given screen position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Evtero.Models;

namespace Evtero.Scene.V3.Iso
{
    public class TileMapNode : ContainerNode
    {
        public readonly TileMap Map;
        public readonly IList<Character> Characters;
        public bool EnableCulling;
        public RectangleF CullRect;
        private readonly YComparer<AbstractNode> _comparer = new YComparer<AbstractNode>();

        public TileMapNode(Game game, TileMap map) : base(game, map.Dimension.Width * map.Dimension.Height)
        {
            Map = map;
            Characters = new List<Character>(1);

            // Row-outer, column-inner order, so layers are added in the same row-major order that
            // DrawOrder assigns.
            TileIndex tileIndex = TileIndex.Zero;
            for (tileIndex.Row = 0; tileIndex.Row < map.Dimension.Height; tileIndex.Row++)
            {
                for (tileIndex.Column = 0; tileIndex.Column < map.Dimension.Width; tileIndex.Column++)
                {
                    ContainerNode tileLayer = new ContainerNode(game, 2);
                    // GetData returns a reference, so the layer is stored in the map's own array
                    // entry; every index in this loop is valid.
                    Map.GetData(in tileIndex).View = tileLayer;
                    Map.PositionAt(tileIndex, out Vector2D position);
                    IsoMath.ToIso(in position, out position);
                    tileLayer.TransformModel.Position = position;
                    // Step 2 gives the layers draw orders 0, 2, 4 and so on.
                    tileLayer.DrawOrder = Map.DrawOrder(tileIndex, 2);
                    AddChild(tileLayer);
                }
            }
        }

        public void SetMapPositionAt(in TileIndex index, in Vector2D screenPosition)
        {
            Map.PositionAt(index, out Vector2D position);
            SetMapPositionAt(in position, in screenPosition);
        }

        public void SetMapPositionAt(in Vector2D position2D, in Vector2D screenPosition)
        {
            Map.PositionIsoAt2D(in position2D, out Vector2D isoPosition);
            // Subtracting the point's isometric position moves the node so the point lands on
            // screenPosition: iso (96, 32) and screen (400, 300) give (304, 268).
            Vector2D.Subtract(in screenPosition, in isoPosition, out Vector2D vector2D);
            TransformModel.Position = vector2D;
        }

        public void AddCharacter(Character character, in TileIndex index)
        {
            // The tile's corner is written directly into the character's Position2D.
            Map.PositionAt(index, out character.Position2D);
            AddCharacter(character);
        }

        /// <summary>
        /// Duplicates are not checked, so a character added twice is processed twice per frame.
        /// </summary>
        public void AddCharacter(Character character) => Characters.Add(character);
        
        public void RemoveCharacter(Character character)
        {
            Characters.Remove(character);
            ((ContainerNode)character.View.Parent)?.RemoveChild(character.View);
        }

        /// <summary>
        /// Each frame the characters are moved into the layers of the tiles they stand on, before
        /// the layers update.
        /// </summary>
        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            UpdateCharacters();
            base.Update(time, transformModel, customModels);
        }

        private void UpdateCharacters()
        {
            AbstractNode node;
            ContainerNode tileLayer, parent;
            TileIndex index;
            Vector2D position, position2D = default;

            for (int i = 0; i < Characters.Count; i++)
            {
                Character character = Characters[i];
                // Off the map, index is Invalid, PositionAt gives (−TileSize, −TileSize), and
                // GetData returns the Empty copy, whose View is null.
                character.Index(Map, out index);
                Map.PositionAt(index, out position);
                // Only the offset within the tile is converted, because the view becomes a child
                // of the tile layer, which already sits at the tile's isometric origin.
                Vector2D.Subtract(character.Position2D, position, out position2D);
                IsoMath.ToIso(in position2D, out position2D);
                ref TileData data = ref Map.GetData(index);
                // Reduces screen Y by the tile's height.
                position2D.Y -= data.Height;
                node = character.View;
                node.TransformModel.Position = position2D;
                parent = (ContainerNode)node.Parent;
                tileLayer = data.View;
                // A null layer, as for positions off the map, detaches the view so nothing is
                // drawn for it.
                if (tileLayer == null)
                {
                    parent?.RemoveChild(node);
                    continue;
                }

                // Reparenting happens only when the character has changed tiles.
                if (parent != tileLayer)
                {
                    parent?.RemoveChild(node);
                    tileLayer.AddChild(node);
                }

                // The layer is sorted every frame, because a character can move in Y without
                // leaving its tile; YComparer orders children of equal DrawOrder by Y.
                tileLayer.SortVisibleComponents(_comparer);
            }
        }
    }
}
