/*
 * Plays a video through a VideoPlayer and draws its current frame as a centered textured quad. The
 * constructor picks a conversion effect that matches the video's frame format, and Start and Stop
 * drive the player. Draw binds the latest frame to that effect, pushes alpha blending plus the
 * effect, draws, then pops the states. IconId, X and Y are stored and returned unchanged.
 */
using Evtero;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Renderers;
using Evtero.Video;

using Slots.Common.Machines;

using Color = Evtero.Color;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    public class IconVideo: IDrawableIcon
    {
        readonly VideoPlayer m_player;
        readonly TextureRenderer m_renderer;
        readonly Vector2D m_position;
        readonly int m_iconId;
        readonly int m_x;
        readonly int m_y;
        readonly Effect m_conversionEffect;
        IVideoFrameEffectBinder m_binder;
        
        private Game _game;
        
        public VideoPlayer VideoPlayer { get { return m_player; } }
        
        public float Duration 
        {
            // Returns milliseconds: total frames divided by frame rate, times 1000, so 90 frames
            // at 30 fps gives 3000.
            get { return (float)m_player.VideoDescription.TotalFrames / m_player.VideoDescription.FrameRate * 1000; }
        }
        
        public int IconId { get { return m_iconId; } }
        
        public int X { get { return m_x; } }
        
        public int Y { get { return m_y; } }

        public IconVideo(VideoPlayer player, Game game, int iconId, int x, int y, Vector2D position )
        {
            _game = game;
            // The binder maps the frame format to an effect type, and the registrator turns that
            // type into the interface bit used to create the effect once per instance.
            m_binder = VideoFrameEffectBinder.DefaultBinder;
            var effectType = m_binder.VideoFormat2EffectType( player.VideoDescription.FrameFormat );
            
            m_player = player;
            m_conversionEffect = game.RenderSupport.EffectFactory.CreateEffect( EffectRegistrator.DefaultEffectRegistrator.GetInterfaceBit( effectType ) );
            m_iconId = iconId;
            m_x = x;
            m_y = y;
            m_renderer = new TextureRenderer();
            m_position = position;
        }

        public void Start()
        {
            // Skipping the call while the video is already playing keeps a repeated Start from
            // restarting it.
            if (m_player.PlayerState != PlayerState.Playing)
            {
                m_player.Start();
            }
        }
        
        public void Stop()
        {
            m_player.Stop();
        }
        
        public void Draw( RenderContext renderContext, RenderSupport renderSupport, Matrix2D transform )
        {
            // Nothing is drawn until the player has produced a frame.
            if (m_player.CurrentFrame == null)
                return;
            
            m_renderer.Texture = m_player.CurrentFrame.FrameTexture;
            
            var w = (int)m_player.VideoDescription.FrameWidth;
            var h = (int)m_player.VideoDescription.FrameHeight;
            
            m_renderer.SourceFrame = new Rectangle( 0, 0, w, h );
            // The origin is the frame center truncated to whole pixels, so a 101x51 frame gives
            // (50, 25).
            var origin = new Vector2D( (int)( w / 2f ), (int)( h / 2f ) );

            m_binder.SetupEffect( m_conversionEffect, m_player.CurrentFrame );
           
            // Batches on the game's own render context rather than the renderContext argument; the
            // push and pop must stay paired so that later draws do not inherit this effect.
            _game.RenderContext.BatchStateManager.PushStates(renderSupport.BlendStatesManager.AlphaBlend, m_conversionEffect);
            m_renderer.Draw( m_position, origin, transform, Color.White, _game.RenderContext.QuadBatch );
            _game.RenderContext.BatchStateManager.PopStates();
        }
    }
}
