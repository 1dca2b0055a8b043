/*
 * Binds a board scene of 5 rows by 8 columns of cells, plus a background node and a walkthrough
 * node. InitializeComponents finds the background, the walkthrough and the 40 cell nodes by id in
 * the scene object, then finds the "shipHolder" child inside each cell. OnInitialize then wraps
 * each ship holder in a BoardCell with its grid position and publishes the list as BoardCells, so
 * it depends on the lookups having filled the holder fields. The Bg_ and Walkthrough_ methods send
 * fixed event names, which mirror the constants in States, to the state machines of those two
 * nodes. BoardCell carries a cell's position, its ship holder node and a settable ShipId.
 */
using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System.Collections.Generic;

namespace ZALVETIA.Common.UI.UserInterface.ColumbusStrike
{
    [DynamicSceneResource("ColumbusStrike/Boards/board{1}.object")]
    public class ColumbusStrikeBoardUiControl : UiControl
    {
        /// <summary>
        /// Event names used by the Bg_ and Walkthrough_ methods. Those methods repeat these values
        /// as literals, so a rename must be made in both places to keep them matching.
        /// </summary>
        public static class States
        {
            /// <summary>
            /// The first five values go to the background node's state machine.
            /// </summary>
            public const string Default = "default";
            public const string Disabled = "disabled";
            public const string DarkeningHole = "darkening_hole";
            public const string Darkening = "darkening";
            public const string DarkeningHoleLight = "darkening_hole_light";

            /// <summary>
            /// Hide and the page values go to the walkthrough node. Pages run from 2 to 12, and
            /// there is no page 1 value here.
            /// </summary>
            public const string Hide = "hide";

            public const string Page2 = "page_2";
            public const string Page3 = "page_3";
            public const string Page4 = "page_4";
            public const string Page5 = "page_5";
            public const string Page6 = "page_6";
            public const string Page7 = "page_7";
            public const string Page8 = "page_8";
            public const string Page9 = "page_9";
            public const string Page10 = "page_10";
            public const string Page11 = "page_11";
            public const string Page12 = "page_12";
        }

        /// <summary>
        /// Background node whose state machine receives the Default, Disabled and three darkening
        /// events.
        /// </summary>
        protected ControlNode _bg;
        /// <summary>
        /// Walkthrough node whose state machine receives Hide and the eleven page events.
        /// </summary>
        protected ControlNode _walkthrough;

        /// <summary>
        /// Cell nodes are named _cellRxC for row R (0 to 4) and column C (0 to 7). They serve here
        /// only as the scope in which each cell's ship holder is looked up.
        /// </summary>
        protected ControlNode _cell0x0;
        protected ControlNode _cell0x1;
        protected ControlNode _cell0x2;
        protected ControlNode _cell0x3;
        protected ControlNode _cell0x4;
        protected ControlNode _cell0x5;
        protected ControlNode _cell0x6;
        protected ControlNode _cell0x7;

        /// <summary>
        /// Row 1 cells, columns 0 to 7; the rows below follow the same layout up to row 4.
        /// </summary>
        protected ControlNode _cell1x0;
        protected ControlNode _cell1x1;
        protected ControlNode _cell1x2;
        protected ControlNode _cell1x3;
        protected ControlNode _cell1x4;
        protected ControlNode _cell1x5;
        protected ControlNode _cell1x6;
        protected ControlNode _cell1x7;

        protected ControlNode _cell2x0;
        protected ControlNode _cell2x1;
        protected ControlNode _cell2x2;
        protected ControlNode _cell2x3;
        protected ControlNode _cell2x4;
        protected ControlNode _cell2x5;
        protected ControlNode _cell2x6;
        protected ControlNode _cell2x7;

        protected ControlNode _cell3x0;
        protected ControlNode _cell3x1;
        protected ControlNode _cell3x2;
        protected ControlNode _cell3x3;
        protected ControlNode _cell3x4;
        protected ControlNode _cell3x5;
        protected ControlNode _cell3x6;
        protected ControlNode _cell3x7;

        protected ControlNode _cell4x0;
        protected ControlNode _cell4x1;
        protected ControlNode _cell4x2;
        protected ControlNode _cell4x3;
        protected ControlNode _cell4x4;
        protected ControlNode _cell4x5;
        protected ControlNode _cell4x6;
        protected ControlNode _cell4x7;

        /// <summary>
        /// Ship holder child of each cell, named row first and then column like the cells. These
        /// are the nodes handed out through BoardCells.
        /// </summary>
        protected ControlNode _cell0x0shipHolder;
        protected ControlNode _cell0x1shipHolder;
        protected ControlNode _cell0x2shipHolder;
        protected ControlNode _cell0x3shipHolder;
        protected ControlNode _cell0x4shipHolder;
        protected ControlNode _cell0x5shipHolder;
        protected ControlNode _cell0x6shipHolder;
        protected ControlNode _cell0x7shipHolder;

        protected ControlNode _cell1x0shipHolder;
        protected ControlNode _cell1x1shipHolder;
        protected ControlNode _cell1x2shipHolder;
        protected ControlNode _cell1x3shipHolder;
        protected ControlNode _cell1x4shipHolder;
        protected ControlNode _cell1x5shipHolder;
        protected ControlNode _cell1x6shipHolder;
        protected ControlNode _cell1x7shipHolder;

        protected ControlNode _cell2x0shipHolder;
        protected ControlNode _cell2x1shipHolder;
        protected ControlNode _cell2x2shipHolder;
        protected ControlNode _cell2x3shipHolder;
        protected ControlNode _cell2x4shipHolder;
        protected ControlNode _cell2x5shipHolder;
        protected ControlNode _cell2x6shipHolder;
        protected ControlNode _cell2x7shipHolder;

        protected ControlNode _cell3x0shipHolder;
        protected ControlNode _cell3x1shipHolder;
        protected ControlNode _cell3x2shipHolder;
        protected ControlNode _cell3x3shipHolder;
        protected ControlNode _cell3x4shipHolder;
        protected ControlNode _cell3x5shipHolder;
        protected ControlNode _cell3x6shipHolder;
        protected ControlNode _cell3x7shipHolder;

        /// <summary>
        /// Last row of holders; together with the rows above this gives 40 holders, one per cell.
        /// </summary>
        protected ControlNode _cell4x0shipHolder;
        protected ControlNode _cell4x1shipHolder;
        protected ControlNode _cell4x2shipHolder;
        protected ControlNode _cell4x3shipHolder;
        protected ControlNode _cell4x4shipHolder;
        protected ControlNode _cell4x5shipHolder;
        protected ControlNode _cell4x6shipHolder;
        protected ControlNode _cell4x7shipHolder;

        /// <summary>
        /// Forty cells in row-major order, so the cell for column x and row y sits at index y * 8 +
        /// x. For example, index 19 is column 3, row 2, whose holder is _cell2x3shipHolder. The
        /// list stays null until OnInitialize runs, and each run replaces it with a new list.
        /// </summary>
        public IList<BoardCell> BoardCells { get; private set; }

        /// <summary>
        /// Passes the root node to UiControl; every node lookup happens later, in
        /// InitializeComponents.
        /// </summary>
        public ColumbusStrikeBoardUiControl(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        /// <summary>
        /// Builds BoardCells from the ship-holder fields, so InitializeComponents must already have
        /// filled them; a holder still null at this point becomes a cell with a null ShipHolder.
        /// ShipId is not set here, so it is 0 for every cell.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Vector2D takes the column first and the row second, the reverse of the field names.
            // For example, _cell1x3shipHolder gets Position (3, 1). Cells are listed row by row,
            // eight per row, which produces the index rule described on BoardCells.
            BoardCells = new List<BoardCell>
            {
                new BoardCell { Position = new Vector2D(0, 0), ShipHolder = _cell0x0shipHolder },
                new BoardCell { Position = new Vector2D(1, 0), ShipHolder = _cell0x1shipHolder },
                new BoardCell { Position = new Vector2D(2, 0), ShipHolder = _cell0x2shipHolder },
                new BoardCell { Position = new Vector2D(3, 0), ShipHolder = _cell0x3shipHolder },
                new BoardCell { Position = new Vector2D(4, 0), ShipHolder = _cell0x4shipHolder },
                new BoardCell { Position = new Vector2D(5, 0), ShipHolder = _cell0x5shipHolder },
                new BoardCell { Position = new Vector2D(6, 0), ShipHolder = _cell0x6shipHolder },
                new BoardCell { Position = new Vector2D(7, 0), ShipHolder = _cell0x7shipHolder },
                                                                
                new BoardCell { Position = new Vector2D(0, 1), ShipHolder = _cell1x0shipHolder },
                new BoardCell { Position = new Vector2D(1, 1), ShipHolder = _cell1x1shipHolder },
                new BoardCell { Position = new Vector2D(2, 1), ShipHolder = _cell1x2shipHolder },
                new BoardCell { Position = new Vector2D(3, 1), ShipHolder = _cell1x3shipHolder },
                new BoardCell { Position = new Vector2D(4, 1), ShipHolder = _cell1x4shipHolder },
                new BoardCell { Position = new Vector2D(5, 1), ShipHolder = _cell1x5shipHolder },
                new BoardCell { Position = new Vector2D(6, 1), ShipHolder = _cell1x6shipHolder },
                new BoardCell { Position = new Vector2D(7, 1), ShipHolder = _cell1x7shipHolder },
                                                               
                new BoardCell { Position = new Vector2D(0, 2), ShipHolder = _cell2x0shipHolder },
                new BoardCell { Position = new Vector2D(1, 2), ShipHolder = _cell2x1shipHolder },
                new BoardCell { Position = new Vector2D(2, 2), ShipHolder = _cell2x2shipHolder },
                new BoardCell { Position = new Vector2D(3, 2), ShipHolder = _cell2x3shipHolder },
                new BoardCell { Position = new Vector2D(4, 2), ShipHolder = _cell2x4shipHolder },
                new BoardCell { Position = new Vector2D(5, 2), ShipHolder = _cell2x5shipHolder },
                new BoardCell { Position = new Vector2D(6, 2), ShipHolder = _cell2x6shipHolder },
                new BoardCell { Position = new Vector2D(7, 2), ShipHolder = _cell2x7shipHolder },
                                                               
                new BoardCell { Position = new Vector2D(0, 3), ShipHolder = _cell3x0shipHolder },
                new BoardCell { Position = new Vector2D(1, 3), ShipHolder = _cell3x1shipHolder },
                new BoardCell { Position = new Vector2D(2, 3), ShipHolder = _cell3x2shipHolder },
                new BoardCell { Position = new Vector2D(3, 3), ShipHolder = _cell3x3shipHolder },
                new BoardCell { Position = new Vector2D(4, 3), ShipHolder = _cell3x4shipHolder },
                new BoardCell { Position = new Vector2D(5, 3), ShipHolder = _cell3x5shipHolder },
                new BoardCell { Position = new Vector2D(6, 3), ShipHolder = _cell3x6shipHolder },
                new BoardCell { Position = new Vector2D(7, 3), ShipHolder = _cell3x7shipHolder },
                                                               
                new BoardCell { Position = new Vector2D(0, 4), ShipHolder = _cell4x0shipHolder },
                new BoardCell { Position = new Vector2D(1, 4), ShipHolder = _cell4x1shipHolder },
                new BoardCell { Position = new Vector2D(2, 4), ShipHolder = _cell4x2shipHolder },
                new BoardCell { Position = new Vector2D(3, 4), ShipHolder = _cell4x3shipHolder },
                new BoardCell { Position = new Vector2D(4, 4), ShipHolder = _cell4x4shipHolder },
                new BoardCell { Position = new Vector2D(5, 4), ShipHolder = _cell4x5shipHolder },
                new BoardCell { Position = new Vector2D(6, 4), ShipHolder = _cell4x6shipHolder },
                new BoardCell { Position = new Vector2D(7, 4), ShipHolder = _cell4x7shipHolder }
            };
        }

        /// <summary>
        /// Each Bg_ method sends its matching States value to the background node's state machine.
        /// These methods keep no state of their own and do not check the machine's current state
        /// before sending.
        /// </summary>
        public void Bg_Default()
        {
            _bg.StateMachine.SendEvent("default");
        }

        /// <summary>
        /// Sends the Disabled value; like the other Bg_ methods, it can be called in any order
        /// relative to them.
        /// </summary>
        public void Bg_Disabled()
        {
            _bg.StateMachine.SendEvent("disabled");
        }

        public void Bg_DarkeningHole()
        {
            _bg.StateMachine.SendEvent("darkening_hole");
        }

        public void Bg_Darkening()
        {
            _bg.StateMachine.SendEvent("darkening");
        }

        public void Bg_DarkeningHoleLight()
        {
            _bg.StateMachine.SendEvent("darkening_hole_light");
        }

        /// <summary>
        /// The Walkthrough_ methods target the walkthrough node, one method per event: Hide plus
        /// pages 2 to 12.
        /// </summary>
        public void Walkthrough_Hide()
        {
            _walkthrough.StateMachine.SendEvent("hide");
        }

        /// <summary>
        /// The page methods start at 2, matching States; there is no page 1 method.
        /// </summary>
        public void Walkthrough_Page2()
        {
            _walkthrough.StateMachine.SendEvent("page_2");
        }

        public void Walkthrough_Page3()
        {
            _walkthrough.StateMachine.SendEvent("page_3");
        }

        public void Walkthrough_Page4()
        {
            _walkthrough.StateMachine.SendEvent("page_4");
        }

        public void Walkthrough_Page5()
        {
            _walkthrough.StateMachine.SendEvent("page_5");
        }

        public void Walkthrough_Page6()
        {
            _walkthrough.StateMachine.SendEvent("page_6");
        }

        public void Walkthrough_Page7()
        {
            _walkthrough.StateMachine.SendEvent("page_7");
        }

        public void Walkthrough_Page8()
        {
            _walkthrough.StateMachine.SendEvent("page_8");
        }

        public void Walkthrough_Page9()
        {
            _walkthrough.StateMachine.SendEvent("page_9");
        }

        public void Walkthrough_Page10()
        {
            _walkthrough.StateMachine.SendEvent("page_10");
        }

        public void Walkthrough_Page11()
        {
            _walkthrough.StateMachine.SendEvent("page_11");
        }

        public void Walkthrough_Page12()
        {
            // Page 12 is the highest page event defined in States.
            _walkthrough.StateMachine.SendEvent("page_12");
        }

        /// <summary>
        /// Finds the background, the walkthrough and all 40 cells by id in the scene object first,
        /// then each "shipHolder" inside its own cell. The cell lookups must come first because the
        /// holder searches run on the cell nodes they return.
        /// </summary>
        protected override void InitializeComponents()
        {
            _bg = _sceneObject.FindById<ControlNode>("bg");
            _walkthrough = _sceneObject.FindById<ControlNode>("walkthrough");

            // Cell ids follow the pattern cell{row}x{column}, the same as the field names, so
            // cell0x7 is row 0, column 7.
            _cell0x0 = _sceneObject.FindById<ControlNode>("cell0x0");
            _cell0x1 = _sceneObject.FindById<ControlNode>("cell0x1");
            _cell0x2 = _sceneObject.FindById<ControlNode>("cell0x2");
            _cell0x3 = _sceneObject.FindById<ControlNode>("cell0x3");
            _cell0x4 = _sceneObject.FindById<ControlNode>("cell0x4");
            _cell0x5 = _sceneObject.FindById<ControlNode>("cell0x5");
            _cell0x6 = _sceneObject.FindById<ControlNode>("cell0x6");
            _cell0x7 = _sceneObject.FindById<ControlNode>("cell0x7");

            _cell1x0 = _sceneObject.FindById<ControlNode>("cell1x0");
            _cell1x1 = _sceneObject.FindById<ControlNode>("cell1x1");
            _cell1x2 = _sceneObject.FindById<ControlNode>("cell1x2");
            _cell1x3 = _sceneObject.FindById<ControlNode>("cell1x3");
            _cell1x4 = _sceneObject.FindById<ControlNode>("cell1x4");
            _cell1x5 = _sceneObject.FindById<ControlNode>("cell1x5");
            _cell1x6 = _sceneObject.FindById<ControlNode>("cell1x6");
            _cell1x7 = _sceneObject.FindById<ControlNode>("cell1x7");

            _cell2x0 = _sceneObject.FindById<ControlNode>("cell2x0");
            _cell2x1 = _sceneObject.FindById<ControlNode>("cell2x1");
            _cell2x2 = _sceneObject.FindById<ControlNode>("cell2x2");
            _cell2x3 = _sceneObject.FindById<ControlNode>("cell2x3");
            _cell2x4 = _sceneObject.FindById<ControlNode>("cell2x4");
            _cell2x5 = _sceneObject.FindById<ControlNode>("cell2x5");
            _cell2x6 = _sceneObject.FindById<ControlNode>("cell2x6");
            _cell2x7 = _sceneObject.FindById<ControlNode>("cell2x7");

            _cell3x0 = _sceneObject.FindById<ControlNode>("cell3x0");
            _cell3x1 = _sceneObject.FindById<ControlNode>("cell3x1");
            _cell3x2 = _sceneObject.FindById<ControlNode>("cell3x2");
            _cell3x3 = _sceneObject.FindById<ControlNode>("cell3x3");
            _cell3x4 = _sceneObject.FindById<ControlNode>("cell3x4");
            _cell3x5 = _sceneObject.FindById<ControlNode>("cell3x5");
            _cell3x6 = _sceneObject.FindById<ControlNode>("cell3x6");
            _cell3x7 = _sceneObject.FindById<ControlNode>("cell3x7");

            _cell4x0 = _sceneObject.FindById<ControlNode>("cell4x0");
            _cell4x1 = _sceneObject.FindById<ControlNode>("cell4x1");
            _cell4x2 = _sceneObject.FindById<ControlNode>("cell4x2");
            _cell4x3 = _sceneObject.FindById<ControlNode>("cell4x3");
            _cell4x4 = _sceneObject.FindById<ControlNode>("cell4x4");
            _cell4x5 = _sceneObject.FindById<ControlNode>("cell4x5");
            _cell4x6 = _sceneObject.FindById<ControlNode>("cell4x6");
            _cell4x7 = _sceneObject.FindById<ControlNode>("cell4x7");

            // Every cell has a child with the same id "shipHolder". Searching from the cell node
            // rather than from the scene object picks the holder that belongs to that cell, so the
            // id only needs to be unique within a cell.
            _cell0x0shipHolder = _cell0x0.FindById<ControlNode>("shipHolder");
            _cell0x1shipHolder = _cell0x1.FindById<ControlNode>("shipHolder");
            _cell0x2shipHolder = _cell0x2.FindById<ControlNode>("shipHolder");
            _cell0x3shipHolder = _cell0x3.FindById<ControlNode>("shipHolder");
            _cell0x4shipHolder = _cell0x4.FindById<ControlNode>("shipHolder");
            _cell0x5shipHolder = _cell0x5.FindById<ControlNode>("shipHolder");
            _cell0x6shipHolder = _cell0x6.FindById<ControlNode>("shipHolder");
            _cell0x7shipHolder = _cell0x7.FindById<ControlNode>("shipHolder");

            _cell1x0shipHolder = _cell1x0.FindById<ControlNode>("shipHolder");
            _cell1x1shipHolder = _cell1x1.FindById<ControlNode>("shipHolder");
            _cell1x2shipHolder = _cell1x2.FindById<ControlNode>("shipHolder");
            _cell1x3shipHolder = _cell1x3.FindById<ControlNode>("shipHolder");
            _cell1x4shipHolder = _cell1x4.FindById<ControlNode>("shipHolder");
            _cell1x5shipHolder = _cell1x5.FindById<ControlNode>("shipHolder");
            _cell1x6shipHolder = _cell1x6.FindById<ControlNode>("shipHolder");
            _cell1x7shipHolder = _cell1x7.FindById<ControlNode>("shipHolder");
                                                
            _cell2x0shipHolder = _cell2x0.FindById<ControlNode>("shipHolder");
            _cell2x1shipHolder = _cell2x1.FindById<ControlNode>("shipHolder");
            _cell2x2shipHolder = _cell2x2.FindById<ControlNode>("shipHolder");
            _cell2x3shipHolder = _cell2x3.FindById<ControlNode>("shipHolder");
            _cell2x4shipHolder = _cell2x4.FindById<ControlNode>("shipHolder");
            _cell2x5shipHolder = _cell2x5.FindById<ControlNode>("shipHolder");
            _cell2x6shipHolder = _cell2x6.FindById<ControlNode>("shipHolder");
            _cell2x7shipHolder = _cell2x7.FindById<ControlNode>("shipHolder");
                                                
            _cell3x0shipHolder = _cell3x0.FindById<ControlNode>("shipHolder");
            _cell3x1shipHolder = _cell3x1.FindById<ControlNode>("shipHolder");
            _cell3x2shipHolder = _cell3x2.FindById<ControlNode>("shipHolder");
            _cell3x3shipHolder = _cell3x3.FindById<ControlNode>("shipHolder");
            _cell3x4shipHolder = _cell3x4.FindById<ControlNode>("shipHolder");
            _cell3x5shipHolder = _cell3x5.FindById<ControlNode>("shipHolder");
            _cell3x6shipHolder = _cell3x6.FindById<ControlNode>("shipHolder");
            _cell3x7shipHolder = _cell3x7.FindById<ControlNode>("shipHolder");
                                                
            // Final row of holders; after this step every holder field that OnInitialize reads has
            // been assigned.
            _cell4x0shipHolder = _cell4x0.FindById<ControlNode>("shipHolder");
            _cell4x1shipHolder = _cell4x1.FindById<ControlNode>("shipHolder");
            _cell4x2shipHolder = _cell4x2.FindById<ControlNode>("shipHolder");
            _cell4x3shipHolder = _cell4x3.FindById<ControlNode>("shipHolder");
            _cell4x4shipHolder = _cell4x4.FindById<ControlNode>("shipHolder");
            _cell4x5shipHolder = _cell4x5.FindById<ControlNode>("shipHolder");
            _cell4x6shipHolder = _cell4x6.FindById<ControlNode>("shipHolder");
            _cell4x7shipHolder = _cell4x7.FindById<ControlNode>("shipHolder");

            // Runs only after every cell and holder field has been set.
            base.InitializeComponents();
        }
    }

    /// <summary>
    /// Plain data for one board square; nothing in this class checks or limits its values.
    /// </summary>
    public class BoardCell
    {
        /// <summary>
        /// OnInitialize does not set this, so it holds 0 until a caller assigns a ship id.
        /// </summary>
        public int ShipId { get; set; }
        /// <summary>
        /// X holds the column and Y the row; for the cells built in OnInitialize, X runs from 0 to
        /// 7 and Y from 0 to 4.
        /// </summary>
        public Vector2D Position { get; set; }
        /// <summary>
        /// OnInitialize stores the ControlNode found as the cell's "shipHolder" child here.
        /// </summary>
        public ContainerNode ShipHolder { get; set; }
    }
}
