/*
 * Runs a two-player Connect Four round on a 7 by 6 pixel grid, where each cell's value is a
 * palette index that also holds the board state. Update runs once per frame: it reads
 * edge-detected input from the gamepad and keyboard, moves a cursor along the top row, drops the
 * current player's piece into the lowest blank cell of the chosen column, and asks CheckForWin
 * about that player. A win or a full board floods the grid with the result color. After a short
 * timeout IsActive turns false so the caller can move on. Initialize must run before Reset, since
 * Reset writes to the grid.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BeautifulPixels
{
    class ConnectFourLogic : GameLogicAPI
    {
        /// <summary>
        /// Holds RESET, NORMAL or ENDING; Reset sets RESET so the next Update can stamp the round's
        /// start time before going NORMAL.
        /// </summary>
        private int State = -1;

        private bool Active;
        PixelAPI PixelMaster;
        private int Width, Height;
        private int CursorX, CursorY;
        /// <summary>
        /// Added to a cell to show the cursor and subtracted before game logic reads it; 3 maps
        /// BLANK (0), RED (1) and BLUE (2) onto HIGHLIGHT_BLANK (3), HIGHLIGHT_RED (4) and
        /// HIGHLIGHT_BLUE (5).
        /// </summary>
        private int HighlightOffset = 3;
        private int Turn = ConnectFourLogic.RED;
        /// <summary>
        /// Game-time seconds stamped at the round's start and again at its end; in ENDING, Update
        /// measures the timeout from the second stamp.
        /// </summary>
        private float RoundStartTime;
        /// <summary>
        /// Seconds the result color stays on screen before IsActive returns false.
        /// </summary>
        private float TimeOutTime = 1.5f;
        
        

        /// <summary>
        /// Requests 7 columns, 6 rows and 8 palette slots; the color constants use indices 0 to 5.
        /// </summary>
        public void GetSizeRequirements(out int X, out int Y, out int PaletteSize)
        {
            X = 7;
            Y = 6;
            PaletteSize = 8;
        }
        
        public void Initialize(PixelAPI PixelMaster_, Microsoft.Xna.Framework.Content.ContentManager content_)
        {
            PixelMaster = PixelMaster_;
            Active = true;

            // Dimension 0 is the column (x) and dimension 1 the row (y); a column counts as full
            // when row 0 is taken, and pieces settle at the highest row index.
            Width = PixelMaster.PixelGrid.GetLength(0);
            Height = PixelMaster.PixelGrid.GetLength(1);
            CursorX = 0; CursorY = 0;
            State = NORMAL;

            //set up the palette
            for (int i = 0; i < 8; i++)
            {
                PixelMaster.Palette[i] = new Vector3(0, 0, 0);
            }

            PixelMaster.Palette[RED] = new Vector3(1.0f, 0.0f, 0.0f);
            PixelMaster.Palette[BLUE] = new Vector3(0.0f, 0.0f, 1.0f);
            PixelMaster.Palette[HIGHLIGHT_BLANK] = new Vector3(0.5f, 0.5f, 0.5f);
            PixelMaster.Palette[HIGHLIGHT_RED] = new Vector3(1.0f, 0.6f, 0.5f);
            PixelMaster.Palette[HIGHLIGHT_BLUE] = new Vector3(0.5f, 0.6f, 1.0f);
            PixelMaster.BackgroundColor = new Vector3(0.3f, 0.3f, 0.3f);
            // With the previous state cleared, a key already held when the game starts counts as a
            // fresh press on the first frame.
            PreviousState.Left = false;
            PreviousState.Right = false;
            PreviousState.Action = false;

        }

        public bool IsActive()
        {
            return Active;
        }

        public void Reset()
        {
            Active = true;
            State = RESET;
            CursorX = 0; CursorY = 0;
            Turn = RED;
            PixelMaster.ClearGrid(BLANK);
            // The cursor cell (0,0) becomes BLANK + 3 = HIGHLIGHT_BLANK, so the cursor shows
            // before the first Update.
            PixelMaster.PixelGrid[CursorX, CursorY] += HighlightOffset;
        }

        public void Update(GameTime Time)
        {
            // Reset gets no GameTime, so the first Update after it records the round's start.
            if (State == RESET)
            {
                RoundStartTime = (float)Time.TotalGameTime.TotalSeconds;
                State = NORMAL;
            }
            float TimeElapsed = (float)Time.TotalGameTime.TotalSeconds - RoundStartTime;
            //normal state
            if (State == NORMAL)
            {
                // The highlight comes off first so the fullness test and piece placement below see
                // the real cell value; it is added back at the end of this branch.
                PixelMaster.PixelGrid[CursorX, CursorY] -= HighlightOffset;

               bool Left=false, Right=false, Action=false;
                CheckKeyPresses(out Left, out Right, out Action);

                
                // Each press moves one column and is ignored at the board's edges; with both
                // directions pressed in one frame Left applies first, so from column 3 the cursor
                // goes to 2 and back to 3.
                if (CursorX > 0)
                {
                    if (Left)
                        CursorX--;
                }
                if (CursorX < Width - 1)
                {
                    if (Right)
                        CursorX++;
                }

                //attempt to place a piece 
                if (Action && PixelMaster.PixelGrid[CursorX, 0] == BLANK)
                {
                    // The column's top cell is known to be blank, and scanning from the highest
                    // row index upward finds the lowest free cell; with rows 5 and 4 filled, the
                    // piece lands in row 3.
                    for (int i = PixelMaster.PixelGrid.GetLength(1) - 1; i >= 0; i--)
                    {
                        if (PixelMaster.PixelGrid[CursorX, i] == BLANK)
                        {
                            PixelMaster.PixelGrid[CursorX, i] = Turn;
                            // The turn passes only when this piece doesn't win, so CheckForWin
                            // below scans for the player who has just played.
                            if (CheckForWin() == 0)
                                Turn = (Turn == RED) ? BLUE : RED;
                            break;
                        }
                    }
                }
                // After a winning move Turn still holds the winner, so win is RED (1) or BLUE (2),
                // the color ClearGrid fills with below.
                int win = CheckForWin();
                // A board that is full and won at once is filled with the winner's color, since
                // ClearGrid takes win.
                bool full = Enumerable.Range(0, Width).All(x => PixelMaster.PixelGrid[x, 0] != BLANK);
                if (win != 0 || full)
                {
                    
                    // Restarting the clock here makes the ENDING timeout count from the end of
                    // play.
                    RoundStartTime = (float)Time.TotalGameTime.TotalSeconds;
                    // Fills the whole grid with the winner's color, or blanks it for a draw on a
                    // full board, and the early return skips the highlight add, since the grid was
                    // redrawn.
                    PixelMaster.ClearGrid(win);
                    State = ENDING;
                    return;
                }
                PixelMaster.PixelGrid[CursorX, CursorY] += HighlightOffset;
            }
             
            else if(State == ENDING)
            {
                // Measured against the end-of-round stamp, the result shows for TimeOutTime (1.5
                // s) before the game reports itself inactive.
                if (TimeElapsed > TimeOutTime)
                {
                    Active = false;
                }
            }
        }

        /// <summary>
        /// Tries every cell holding Turn as the start of a run and tests the three cells beyond it
        /// in six directions, bounds-checking before each index; a horizontal line is found from
        /// its leftmost cell and a vertical one from its lowest (highest y). Example: Turn pieces
        /// at (0,5),(1,5),(2,5),(3,5) match at x=0, y=5 by the rightward test, since 0+3 &lt; 7.
        /// Returns Turn on a match, else 0.
        /// </summary>
        private int CheckForWin()
        {
            
            for(int y = PixelMaster.PixelGrid.GetLength(1) - 1; y >= 0; y--)
            {
                for( int x = PixelMaster.PixelGrid.GetLength(0) - 1; x >= 0; x--)
                {
                    if (PixelMaster.PixelGrid[x, y] == Turn)
                    {
                        if( y-3 >= 0 && PixelMaster.PixelGrid[x,y-1] == Turn && PixelMaster.PixelGrid[x,y-2] == Turn && PixelMaster.PixelGrid[x,y-3] == Turn)
                            return Turn;
                        if (y-3 >= 0 && x+3 < Width && PixelMaster.PixelGrid[x + 1, y-1] == Turn && PixelMaster.PixelGrid[x + 2, y-2] == Turn && PixelMaster.PixelGrid[x + 3, y-3] == Turn)
                            return Turn;
                        if (x+3 < Width && PixelMaster.PixelGrid[x + 1, y] == Turn && PixelMaster.PixelGrid[x + 2, y] == Turn && PixelMaster.PixelGrid[x + 3, y] == Turn)
                            return Turn;
                        if (x+3 < Width && y+3 < Height && PixelMaster.PixelGrid[x + 1, y + 1] == Turn && PixelMaster.PixelGrid[x + 2, y + 2] == Turn && PixelMaster.PixelGrid[x + 3, y + 3] == Turn)
                            return Turn;
                        if (x-3 >= 0 && y+3 < Height && PixelMaster.PixelGrid[x - 1, y + 1] == Turn && PixelMaster.PixelGrid[x - 2, y + 2] == Turn && PixelMaster.PixelGrid[x - 3, y + 3] == Turn)
                            return Turn;
                        if (x-3 >= 0 && y-3 >= 0 && PixelMaster.PixelGrid[x - 1, y - 1] == Turn && PixelMaster.PixelGrid[x - 2, y - 2] == Turn && PixelMaster.PixelGrid[x - 3, y - 3] == Turn)
                            return Turn;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Pressed flags from the previous frame for the three controls, each merging gamepad and
        /// keyboard.
        /// </summary>
        struct PadState
        {
            public bool Left, Right, Action;
        }

        PadState PreviousState; //field to store previous game pad state

        /// <summary>
        /// Reports a control only on the frame it goes from up to down, so holding a button moves
        /// the cursor or drops a piece just once. The D-pad and A button feed the same flags as the
        /// arrow keys and Space, and because PreviousState stores their OR, holding one source
        /// masks a new press on the other.
        /// </summary>
        private void CheckKeyPresses(out bool Left, out bool Right, out bool Action)
        {
            //store basic inputs
            bool LeftKey = GamePad.GetState(PlayerIndex.One).DPad.Left == ButtonState.Pressed;
            bool RightKey = GamePad.GetState(PlayerIndex.One).DPad.Right == ButtonState.Pressed;
            bool ActionKey = GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Pressed;

            bool LeftKeyState = !PreviousState.Left && LeftKey; //edge detect
            bool RightKeyState = !PreviousState.Right && RightKey; //edge detect
            bool ActionKeyState = !PreviousState.Action && ActionKey; //edge detect

            //implement keyboard visual controller
            KeyboardState currentState = Keyboard.GetState();  //grab current keyboard state
            bool VisLeft = currentState.IsKeyDown(Keys.Left);
            bool VisRight = currentState.IsKeyDown(Keys.Right);
            bool VisAction = currentState.IsKeyDown(Keys.Space);

            Left = LeftKeyState;
            Right = RightKeyState;
            Action = ActionKeyState;

            //merge visualizer and arcade buttons
            Left = Left || (VisLeft && !PreviousState.Left);
            Right = Right || (VisRight && !PreviousState.Right);
            Action = Action || (VisAction && !PreviousState.Action);

            //store current key presses for the upcoming update to detect edge
            PreviousState.Left = LeftKey || VisLeft;
            PreviousState.Right = RightKey || VisRight;
            PreviousState.Action = ActionKey || VisAction;

        }

        /// <summary>
        /// Ignores its parameters and returns false; the harness passes null arrays here when
        /// loading the default game.
        /// </summary>
        public bool Load(string[] paramNames, string[] paramValues)
        {
            return false;
        }

        //GAME STATES
        const int RESET = -1;
        const int NORMAL = 0;
        const int ENDING = 1;

        //COLORS TO USE
        const int BLANK = 0;
        /// <summary>
        /// RED and BLUE double as CheckForWin's return values and as the fill color given to
        /// ClearGrid; 0 (BLANK) means no winner and blanks the board.
        /// </summary>
        const int RED = 1;
        const int BLUE = 2;
        /// <summary>
        /// Each highlight index equals its base color plus HighlightOffset, which the cursor
        /// arithmetic in Update relies on.
        /// </summary>
        const int HIGHLIGHT_BLANK = 3;
        const int HIGHLIGHT_RED = 4;
        const int HIGHLIGHT_BLUE = 5;
    }
}
