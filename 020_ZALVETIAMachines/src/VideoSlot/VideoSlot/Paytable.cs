/*
 * A paged paytable popup with previous and next buttons, supporting two layouts. With the
 * scene2.0+states option, one "page" object has a state machine with one state per page, named by
 * a format pattern plus a numbering shift. Otherwise there are separate page objects page1, page2
 * and so on, toggled by visibility. The constructor counts pages by probing names until one is
 * missing. ShowPage is the only method that changes the current page and the button states. Lines
 * above the maximum line count are shown as locked.
 */
using System;

using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Scene.V1.Widgets;
using Evtero.Scene.V2;

using ZALVETIA.Machines;

using Slots.Common;


namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    internal class Paytable:Popup
    {
        private readonly int m_pagesCount;
        private readonly int m_maxLinesCount;
        private Int32 m_currentPage;
        private bool m_linesInited;

        private readonly PluginConfiguration m_config;
        
        private SceneObject m_prevButton;
        private SceneObject m_nextButton;

        #region Move to Slots

        /// <summary>
        /// Set when the scene2.0+states value is non-empty; it picks the state-machine layout or
        /// the page-object layout for the popup's whole lifetime.
        /// </summary>
        private readonly bool m_isV2withStates;
        
        private BaseState m_pagesStateMachine;
        private readonly string m_pagesStateNamePattern;
        private readonly int m_pagesNumberingShift;

        #endregion
        
        public Paytable(SlotsGame game, IContentManager commonContentManager, string package,
                        PluginConfiguration config, int maxLinesCount, SceneObject container)
            :base(game, commonContentManager,
                  new PopupConfig
                  (
                      package, "slot/paytable/scene.object", config.GetValue(ConfigurationSectionType.IconsPaytable, "closeButton"),
                      config.GetValue( ConfigurationSectionType.IconsPaytable, "scene2.0" ),
                      false
                  ),
                  container
                 )
        {
            m_pagesCount = 0;
            m_maxLinesCount = maxLinesCount;

            m_config = config;

            m_isV2withStates = !string.IsNullOrEmpty( config.GetValue( ConfigurationSectionType.IconsPaytable, "scene2.0+states" ) );

            if( m_isV2withStates )
            {
                m_pagesStateNamePattern = config.GetValue(ConfigurationSectionType.IconsPaytable, "pagesStateNamePattern") ?? "page{0}";

                m_pagesStateMachine = Scene.FindById<SceneObject>("page").StateMachine;

                var shift = config.GetValue(ConfigurationSectionType.IconsPaytable, "pagesNumberingShift");
                // Without a usable configured shift, the shift is guessed: if the pattern has no
                // state for 0, pages are numbered from 1. For example, pattern "page{0}" with
                // states page1 to page3 and no page0 gives a shift of 1.
                if (string.IsNullOrEmpty(shift) || !int.TryParse(shift, out m_pagesNumberingShift))
                {
                    var s = string.Format(m_pagesStateNamePattern, 0);
                    m_pagesNumberingShift = m_pagesStateMachine.FindStateById<AbstractState>(s) == null ? 1 : 0;
                }

                // Counts consecutive states from the shift upward, so states page1 to page3 with
                // shift 1 stop the loop at page4 and give 3 pages. A gap in the numbering ends the
                // count.
                while (m_pagesStateMachine.FindStateById<AbstractState>(string.Format(m_pagesStateNamePattern, m_pagesCount + m_pagesNumberingShift)) != null)
                {
                    m_pagesCount++;
                }
            }
            else
            {
                // GetPage is 1-based, so this stops at the first missing pageN. With zero pages,
                // every later ShowPage call is ignored.
                while( GetPage( m_pagesCount ) != null )
                {
                    m_pagesCount++;
                }
            }

            m_prevButton = Scene.FindById<SceneObject>( m_config.GetValue( ConfigurationSectionType.IconsPaytable, "prevButton" ) );
            
            m_prevButton.TouchEvent += (b,e)=>{
                // The page changes only on the release event, and ShowPage drops any move past
                // either end.
                if( e is Evtero.Events.UpEvent){
                    ShowPage( m_currentPage - 1 );
                }
            };
            
            m_nextButton = Scene.FindById<SceneObject>( m_config.GetValue( ConfigurationSectionType.IconsPaytable, "nextButton" ) );
            
            m_nextButton.TouchEvent += (b,e)=>{
                if( e is Evtero.Events.UpEvent){
                    ShowPage( m_currentPage + 1 );
                }
            };
            
            m_currentPage = 0;
        }
        
        public override void SceneAdded()
        {
            // The first page is shown when the scene is added, not in the constructor. In the
            // state layout, the locks are applied again on every add.
            ShowPage( m_currentPage );
            if (m_isV2withStates)
                ShowLocks( Scene.FindById<SceneObject>( "page" ) );
        }

        SceneObject GetPage(int i)
        {
            // Always uses the fixed "page{0}" name with a 1-based number, regardless of
            // pagesStateNamePattern.
            return Scene.FindById<SceneObject>( string.Format( "page{0}", i + 1 ) );
        }
        
        private void ShowPage( Int32 page )
        {
            // Out-of-range requests, including every request when there are no pages, leave the
            // current page and the button states unchanged.
            if( page < 0 || page > m_pagesCount - 1 )
                return;
            
            m_currentPage = page;

            if( m_isV2withStates )
            {
                SwitchPagesState( page );
            }
            else
            {
                ShowPageObjects( page );
            }

            if( IsV2Scene )
            {
                // The disabled state name is taken from the previous button: "dis" if it has that
                // state, "disabled" otherwise. The same name is then sent to the next button.
                string dis = "dis";
                
                if( m_prevButton.StateMachine.FindStateById<AbstractState>( dis ) == null )
                    dis = "disabled";
                
                m_prevButton.StateMachine.SendEvent( new ParamEvent<string>( page > 0 ? "up" : dis ) );
                m_nextButton.StateMachine.SendEvent( new ParamEvent<string>( page < m_pagesCount - 1 ? "up" : dis ) );
                // Touchability follows the same bounds as the button states.
                m_prevButton.IsTouchable = page > 0;
                m_nextButton.IsTouchable = page < m_pagesCount - 1;
            }
            else
            {
                ((Button)m_prevButton).Enable = page > 0;
                ((Button)m_nextButton).Enable = page < m_pagesCount - 1;
            }
        }

        private void SwitchPagesState(Int32 page)
        {
            m_pagesStateMachine.SendEvent( new ParamEvent<string>( string.Format( m_pagesStateNamePattern, page + m_pagesNumberingShift ) ) );            
        }

        private void ShowPageObjects( Int32 page )
        {
            // hide all pages
            for( var i = 0; i < m_pagesCount; ++i )
            {
                if( i == page )
                    continue;
                
                GetPage( i ).Visible = false;
            }
            
            var pageObj = GetPage( page );
            pageObj.Visible = true;
            
            // In the page-object layout, locks are searched only inside the shown page. The search
            // repeats on each page shown until a page holds a lock placeholder.
            if( !m_linesInited )
            {
                ShowLocks( pageObj);
            }
        }

        private void ShowLocks( SceneObject locksContainer )
        {
            if( m_isV2withStates )
            {
                var pattern = m_config.GetValue(ConfigurationSectionType.IconsPaytable, "lockNamePattern" ) ?? "lock{0}";
                // Locks start at the first line number above the maximum, so with maxLinesCount 20
                // the search tries lock21, lock22 and so on until a name is missing.
                var index   = m_maxLinesCount + 1;
                
                while( true )
                {
                    var e   = new ParamEvent<string>( "lock" );
                    var obj = locksContainer.FindById<SceneObject>( string.Format( pattern, index++ ) );
                    
                    if( obj == null )
                        break;
                    
                    obj.StateMachine.SendEvent( e );
                }
            }
            else
            {
                var lockPlaceholderId = m_config.GetValue(ConfigurationSectionType.IconsPaytable, "lockPlaceholder");
                var index = m_maxLinesCount + 1;
                
                while( true )
                {
                    var placeholder = locksContainer.FindById<SceneObject>( string.Format( lockPlaceholderId, index ++ ) );
                    
                    if( placeholder == null )
                        break;

                    placeholder.AddChild( new SpriteSceneObject( Scene.Game, ContentManager )
                                          {
                                              SpriteName = "slot/paytable/_i_lock.spr"
                                          });

                    // Set only after at least one placeholder is found, so ShowPageObjects stops
                    // adding lock sprites after the first page that has them.
                    m_linesInited = true;
                }    
            }
        }

        public override void UpdateState()
        {
            // Both disabled state names are sent because the button may define either one.
            m_prevButton.StateMachine.SendEvent( new ParamEvent<string>( "dis" ) );
            m_prevButton.StateMachine.SendEvent( new ParamEvent<string>( "disabled" ) );
        }
    }
}
