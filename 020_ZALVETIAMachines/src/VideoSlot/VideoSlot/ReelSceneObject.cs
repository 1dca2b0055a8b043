/*
 * Draws one vertical reel strip of sprite icons that scrolls by the fractional Offset. The strip
 * is an array of icon ids, and the spacing comes from the first two placeholders. Each draw
 * renders five consecutive strip positions, starting one slot above the first placeholder. Each id
 * is mapped to a sprite index, which selects a per-sprite offset, an optional per-row extra sprite
 * and an optional replacement sprite. SetSpinResult then InjectIcons place spin results as
 * overrides without changing the strip, and ResetInjection or ReplaceInjectionsIcons clear or
 * rewrite those overrides.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Renderers;
using Evtero.Scene.V1;
using Evtero.Scene.V2;

using Color = Evtero.Color;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    public class ReelSceneObject: SceneObject
    {
        private const int IconsOffset = 1;
        private const int IconsDrawCount = 5;

        private readonly SceneObject[]  m_placeholders;
        private readonly SpriteRenderer[] m_icons;
        private readonly Vector2D[] m_iconsOffsets;

        private SpriteRenderer[] m_extraSprites;
        private SpriteRenderer[] m_replacedSprites;

        private int[] m_config;
        private readonly Vector2D m_scale;
        
        /// <summary>
        /// Holds one icon id per strip position that overrides the strip entry, or -1 for no
        /// override.
        /// </summary>
        private int[] m_injectedIcons;
        private readonly int[] m_iconsMapping;
        /// <summary>
        /// Holds one flag per strip position, where false hides that entry; it is indexed like the
        /// strip, not by visible row.
        /// </summary>
        private readonly bool[] m_drawMask;
        private readonly Vector2D m_first;
        private readonly int    m_distance;

        /// <summary>
        /// Scratch vectors whose X and Y are overwritten for each drawn slot in DrawSelf.
        /// </summary>
        private readonly Vector2D m_originReusable = new Vector2D( 0, 0 );
        private readonly Vector2D m_vReusable = new Vector2D( 0, 0 );

        private int m_injectionIndex;

        public Single Offset { get; set; }
        
        /// <summary>
        /// The total strip height in pixels: a spacing of 100 with 20 entries gives 2000.
        /// </summary>
        public Single Length { get { return m_distance * m_config.Length; } }
        public Single ThresholdSquared { get { return m_distance * m_distance; } }

        public ReelSceneObject( Game game, SceneObject[] placeholders, SpriteRenderer[] icons, int[] mapping, Vector2D[] iconsOffsets, int[] reelConfig, Vector2D scale ) : base( game )
        {
            m_placeholders = placeholders;
            m_icons = icons;
            m_iconsMapping = mapping;
            m_iconsOffsets = iconsOffsets;
            m_config = reelConfig;
            m_scale = scale;

            m_injectedIcons = new int [ m_config.Length ];
            
            var p0 = placeholders[ 0 ];
            var p1 = placeholders[ 1 ];
            
            // Requires at least two placeholders; the spacing is their scaled vertical gap,
            // truncated to an integer.
            m_distance = (int)( ( p1.TransformModel.Position.Y - p0.TransformModel.Position.Y ) * m_scale.Y );
            // m_first is the center of the first placeholder's size moved up by one spacing, so
            // row i sits at m_first plus spacing times (i + 1), as in GetIconWorldPosition.
            m_first = new Vector2D(
                                  (int)( p0.Size.Width * m_scale.X / 2 ),
                                  (int)( p0.Size.Height * m_scale.Y / 2 - m_distance )
                                  );
            
            m_drawMask = new bool[ reelConfig.Length ];

            for( var i = 0; i < reelConfig.Length; ++i )
            {
                m_drawMask[ i ] = true;
                m_injectedIcons[i] = -1;
            }
        }
        
        public int GetIconIndex( float offset )
        {
            // Maps a fraction of a full turn to a strip position: with 20 entries, 0.37 gives 7
            // and 1.02 gives 0.
            return (int)( offset * m_config.Length ) % m_config.Length;
        }

        public SceneObject GetIconPlaceholder( int index )
        {
            return m_placeholders[index];
        }

        public List<int> DisplayedIcons { get; private set; }

        public void SetSpinResult( int[] icons )
        {
            // Must be called before InjectIcons or ResetInjection, because both read
            // DisplayedIcons.
            DisplayedIcons = new List<int>( icons );
        }

        public void InjectIcons( int iconOffset )
        {
            m_injectionIndex = iconOffset;
            for( var i = 0; i < DisplayedIcons.Count; ++i )
            {
                // Spin icons are written backwards from iconOffset with wrap-around, so offset 1
                // on a 20-entry strip puts them at positions 1, 0 and 19.
                var index = ( iconOffset - i + m_config.Length) % m_config.Length;
                m_injectedIcons[index] = DisplayedIcons[ i ];
            }
        }

        public void ReplaceInjectionsIcons(int newIndex)
        {
            for (int i = 0; i < m_injectedIcons.Length; i++)
            {
                if (m_injectedIcons[i] != -1)
                {
                    m_injectedIcons[i] = newIndex;
                }
            }
        }

        public void SetIconVisible( int index, bool visible )
        {
            // The visible row index is converted to a strip position relative to the last
            // injection, so it only lines up after InjectIcons.
            m_drawMask[ GetInjectedIconIndex(index)  ] = visible;
        }

        private int GetInjectedIconIndex(int index)
        {
            return (m_injectionIndex - index + m_config.Length) % m_config.Length;
        }

        public void ResetInjection( int iconOffset )
        {
            for( var i = 0; i < DisplayedIcons.Count; ++i )
            {
                var index = ( iconOffset - i + m_config.Length) % m_config.Length;
                // Uses the given offset, not the stored injection index, so pass the same value
                // that was given to InjectIcons.
                m_injectedIcons[index] = - 1;
            }
        }
        
        public void SetConfig( int[] config )
        {
            // A config of a different length is ignored, which keeps the strip aligned with the
            // injection and mask arrays.
            if( m_injectedIcons.Length == config.Length )
                m_config = config;
        }
        
        public void ReplaceIcon( int iconIndex, int iconId )
        {
            iconIndex = GetInjectedIconIndex(iconIndex);
            if( iconIndex < m_injectedIcons.Length )
                m_injectedIcons[ iconIndex ] = iconId;
        }

        public void SetExtraSprites( SpriteRenderer[] extras )
        {
            m_extraSprites = extras;
        }

        public void SetReplacedSprites( SpriteRenderer[] sprites )
        {
            m_replacedSprites = sprites;
        }

        public Vector2D GetIconWorldPosition( int i )
        {
            return TransformModel.WorldTransform.Position + m_first + new Vector2D( 0, m_distance * ( i + 1 ) );
        }
        
        protected override void OnTouch( Evtero.Events.AbstractTouchEvent e )
        {
            // Only TouchEvent instances reach the base handling; other touch event types are
            // dropped.
            if( e is Evtero.Events.TouchEvent )
                base.OnTouch( e );
        }

        protected override void DrawSelf( RenderContext renderContext )
        {
            var config    = m_config;
            var injected  = m_injectedIcons;
            var mapping   = m_iconsMapping;
            var distance  = m_distance;
            var icons     = m_icons;
            var extras    = m_extraSprites;
            var mask      = m_drawMask;
            var offsets   = m_iconsOffsets;
            var first     = m_first;
            var origin    = m_originReusable;
            var v         = m_vReusable;

            var firstIndex = GetIconIndex( Offset );
            // This is the pixel part of the scroll within one spacing: with spacing 100, 20
            // entries and Offset 0.37, it gives 740 - 700 = 40.
            var firstY     = ( Offset * distance) * config.Length - distance * firstIndex;

            for( var j = 0; j < IconsDrawCount; ++j )
            {
                // With firstIndex 7 and IconsOffset 1, slots j = 0 to 4 show strip entries 8, 7,
                // 6, 5 and 4 at Y 40, 140 and so on from m_first, so lower indices sit further
                // down.
                var index = ( firstIndex - j + config.Length + IconsOffset)  % config.Length;
                if( !mask[ index ] )
                    continue;
                
                var iconIndex = config[ index ];

                var injectedIndex = injected[index];

                if( injectedIndex != -1)
                {
                    iconIndex = injectedIndex;
                }
                
                // An injected id replaces the strip id, and the mapping then turns either id into
                // an index into the sprite and offset arrays.
                iconIndex = mapping[ iconIndex ];
                
                var icon = icons[ iconIndex ];

                v.Y = firstY + distance * j;
                var position = first + TransformModel.WorldTransform.Position + v;

                // Extras are chosen by drawn slot and drawn before the icon at the unshifted
                // position, with their size taken from the frame the icon currently shows.
                if (extras != null && j < extras.Length)
                {
                    var extra = extras[ j ];

                    if( extra.SpriteFrameSheet != null )
                    {
                        var dim = extra.SpriteFrameSheet.FrameArray[ icon.Frame ].Dimension;
                        origin.X = (int)(dim.Width  / 2);
                        origin.Y = (int)(dim.Height / 2);

                        extra.Draw( position, origin, TransformModel.WorldTransform.Transform, color: Color.White, quadBatch: renderContext.QuadBatch );
                    }
                }

                // The per-sprite offset applies only to the replacement or icon sprite, not to the
                // extra.
                position += offsets[ iconIndex ];
                
                // When a replacement sprite exists for this sprite index, it is drawn instead of
                // the icon. The icon is skipped even if the replacement has no frame sheet.
                if (m_replacedSprites != null && iconIndex < m_replacedSprites.Length)
                {
                    var replacedSprite = m_replacedSprites[iconIndex];

                    if(replacedSprite.SpriteFrameSheet != null)
                    {
                        var repldim = replacedSprite.SpriteFrameSheet.FrameArray[icon.Frame].Dimension;
                        origin.X = (int)(repldim.Width / 2);
                        origin.Y = (int)(repldim.Height / 2);

                        replacedSprite.Draw(position, origin, TransformModel.WorldTransform.Transform, color: Color.White, quadBatch: renderContext.QuadBatch);
                    }
                }
                else if( icon.SpriteFrameSheet != null )
                {
                    var dim = icon.SpriteFrameSheet.FrameArray[ icon.Frame ].Dimension;
                    origin.X = (int)(dim.Width  / 2);
                    origin.Y = (int)(dim.Height / 2);
                    
                    icon.Draw( position, origin, TransformModel.WorldTransform.Transform, color: Color.White, quadBatch: renderContext.QuadBatch  );
                }
            }
        }
    }
}
