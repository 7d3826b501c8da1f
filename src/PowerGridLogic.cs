/*
 * Runs a turn-based territory game on a shared pixel grid. Players place five-cell pieces that
 * link scattered node cells back to a central core. When every player has passed in a row, the
 * player whose connected network holds the most powered nodes wins. Load reads settings,
 * GetSizeRequirements reports the grid size, Initialize builds the palette and piece shapes, Reset
 * lays out a board, and Update then runs each frame as a small state machine. Every cell value is
 * a palette index: the base kind, plus PowerOffset once connected to the core, plus
 * HighlightOffset while under the cursor. The play area sits BorderSize columns in from the left,
 * so grid writes add BorderSize to X, while Visited and the cursor use play-area coordinates.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BeautifulPixels
{
	/// <summary>
	/// Game logic driven through GameLoutcome-free API calls; Reset must run after Initialize,
	/// because it uses PixelMaster, Rand, StaticPalette and the piece arrays that Initialize
	/// creates.
	/// </summary>
	class PowerGridLogic : GameLogicAPI
	{
		#region LogicParameters

		//Logic parameters
		int Width = 25;
		int Height = 25;
		float TimeOutTime = 1.5f; // Time to let players admire completed round.

		/// <summary>
		/// Sizes PlayerPassed and ActiveSuperNodes in Reset, and PiecesUsed in Initialize, so
		/// changing it after Initialize leaves PiecesUsed at the old size.
		/// </summary>
		int PlayerCount = 2;
		int NodeCount = 30;
		/// <summary>
		/// Count of bonus cells scattered by Reset; it is zero unless Load sets it.
		/// </summary>
		int SuperNodeCount;
		/// <summary>
		/// 1 selects two cross-shaped cores; 0 and any other value select the single centre cross.
		/// </summary>
		int CoreStyle;
		float TimeLimit = 10f;
		/// <summary>
		/// Only Load turns this on, and only for a positive TimeLimit; while it is off, UpdateTimer
		/// never reports a timeout and draws no timer bar.
		/// </summary>
		bool TimeLimitOn;

		//Graphics parameters
		int NodePaletteIndex = 5;
		/// <summary>
		/// Palette layout: 0 empty, 1 to 4 players, 5 node, the same six plus PowerOffset for their
		/// powered forms (6 to 11), 12 border, and 13 to 25 the highlighted copies of 0 to 12.
		/// </summary>
		int PowerOffset = 6;
		int BorderIndex = 12;
		int HighlightOffset = 13;
		/// <summary>
		/// Must cover BorderIndex + HighlightOffset (25), the highest index any cell can take.
		/// </summary>
		int StaticPaletteSize = 26;

		/// <summary>
		/// Base colours; PixelMaster.Palette receives these, or pulsed multiples of them, so the
		/// base values are never lost.
		/// </summary>
		Vector3[] StaticPalette;

		#endregion

		//State parameters
		bool Active = false;
		float RoundStartTime = 0;
		float TurnStartTime = 0;
		/// <summary>
		/// Index is player minus one; the round ends only when every entry is true.
		/// </summary>
		bool[] PlayerPassed;
		int Winner;
		/// <summary>
		/// Bonus cells each player has collected and may still drop this turn; RecursePower adds to
		/// it and Update spends it.
		/// </summary>
		int[] ActiveSuperNodes;
		/// <summary>
		/// When true, the cursor is the single cell at CursorX/CursorY instead of the current
		/// piece.
		/// </summary>
		bool SuperCursor;

		/// <summary>
		/// Play-area sized (no border offset); each flood fill clears it first, since all of them
		/// share it.
		/// </summary>
		bool[,] Visited;
		PixelAPI PixelMaster;
		Random Rand;
		/// <summary>
		/// Grid X columns for each player's score bar: player 1 the outer left border, player 2 the
		/// outer right, player 3 and player 4 the next columns in.
		/// </summary>
		int[] ScoreColumn;

		/// <summary>
		/// Core centres in play-area coordinates; power and score floods start from each one.
		/// </summary>
		int[] CoreCenterX;
		int[] CoreCenterY;
		/// <summary>
		/// Number of powered node cells that make up the core(s), subtracted in UpdateScore so a
		/// bare core shows an empty bar.
		/// </summary>
		int CoreSize = 5;
		int CoreSpacingX = 4;
		int CoreSpacingY = 4;

		int CursorX = 0;
		int CursorY = 0;
		/// <summary>
		/// Fractional cursor position that accumulates small stick movements; CursorX/CursorY are
		/// its rounded values.
		/// </summary>
		Vector2 CursorPos = new Vector2();
		int BorderSize = 3;
		int CoreCount = 1;

		/// <summary>
		/// When on, any pad moves the cursor and buttons are read for player 0 instead of the
		/// current turn's player.
		/// </summary>
		bool HotSwap;
		PixelAPI.PadState PreviousState;

		int State = -1; //-1 = Not initialized.  0 = Playing.  1 = Displaying/Waiting.  2 = Done.
		int Turn = 1;

		//Cursor pieces
		float CursorSpeed = 0.2f;
		int PieceCount = 5;
		int PieceSize = 5;
		/// <summary>
		/// Cell offsets of each piece shape relative to the cursor cell, indexed [piece, cell];
		/// cell 0 is always (0,0), so the cursor cell is part of every piece.
		/// </summary>
		int[,] PieceX;
		int[,] PieceY;
		/// <summary>
		/// Per-player bag of pieces already dealt, indexed [player - 1, piece].
		/// </summary>
		bool[,] PiecesUsed;
		int[] CurPieceX;
		int[] CurPieceY;

		#region API Functions
		/// <summary>
		/// Width here is the value from Load; the two border bands add BorderSize columns on each
		/// side, so Size 25 asks for a 31 by 25 grid.
		/// </summary>
		public void GetSizeRequirements(out int X, out int Y, out int PaletteSize)
		{
			X = Width + BorderSize * 2;
			Y = Height;
			PaletteSize = StaticPaletteSize;
		}

		/// <summary>
		/// Must run before Reset. The order matters: InitPieces reads PlayerCount and Turn to deal
		/// the first piece.
		/// </summary>
		public void Initialize(PixelAPI PixelMaster_, ContentManager content_)
		{
			PixelMaster = PixelMaster_;

			InitStateVars();
			InitPalette();
			InitPieces();			
		}

		void InitStateVars()
		{
			Active = true;
			// Re-derives the play size from the grid actually supplied, so the Size value from
			// Load only counts through GetSizeRequirements.
			Width = PixelMaster.PixelGrid.GetLength(0) - BorderSize * 2;
			Height = PixelMaster.PixelGrid.GetLength(1);
			Rand = new Random();
			Visited = new bool[Width, Height];
		}

		void InitPalette()
		{
			int idx = 0;

			StaticPalette = new Vector3[StaticPaletteSize];
			StaticPalette[idx++] = new Vector3(0.2f, 0.2f, 0.2f); //Empty
			StaticPalette[idx++] = new Vector3(0.4f, 0.05f, 0f); //Player 1
			StaticPalette[idx++] = new Vector3(0f, 0.05f, 0.4f); //Player 2
			StaticPalette[idx++] = new Vector3(0f, 0.3f, 0.05f); //Player 3
			StaticPalette[idx++] = new Vector3(0.5f, 0.2f, 0f); //Player 4
			StaticPalette[idx++] = new Vector3(0.3f, 0.3f, 0f); //Node

			StaticPalette[idx++] = new Vector3(0.6f, 0.6f, 0.6f); //Empty Powered
			StaticPalette[idx++] = new Vector3(0.7f, 0.1f, 0f); //Player 1 Powered
			StaticPalette[idx++] = new Vector3(0f, 0.1f, 0.7f); //Player 2 Powered
			StaticPalette[idx++] = new Vector3(0f, 0.7f, 0.1f); //Player 3 Powered
			StaticPalette[idx++] = new Vector3(0.8f, 0.4f, 0f); //Player 4 Powered
			StaticPalette[idx++] = new Vector3(0.8f, 0.8f, 0f); //Node Powered

			StaticPalette[idx++] = new Vector3(0.1f, 0.1f, 0.1f); //Border

			// Fills the highlight half of the palette with neutral colours before any turn exists;
			// Reset later recolours it for player 1.
			SetHighlightColor(0);
			
			for (int i = 0; i < StaticPaletteSize; i++)
				PixelMaster.Palette[i] = StaticPalette[i];
			PixelMaster.BackgroundColor = new Vector3(0, 0, 0);
		}

		void InitPieces()
		{
			// Offsets use screen coordinates, with y increasing downward.
			PieceX = new int[PieceCount, PieceSize];
			PieceY = new int[PieceCount, PieceSize];

			CurPieceX = new int[PieceSize];
			CurPieceY = new int[PieceSize];

			//Piece 0 ---\
			PieceX[0, 0] = 0;
			PieceY[0, 0] = 0;
			PieceX[0, 1] = 0;
			PieceY[0, 1] = 1;
			PieceX[0, 2] = 0;
			PieceY[0, 2] = 2;
			PieceX[0, 3] = 0;
			PieceY[0, 3] = -1;
			PieceX[0, 4] = 0;
			PieceY[0, 4] = -2;

			//Piece 1 -\_
			PieceX[1, 0] = 0;
			PieceY[1, 0] = 0;
			PieceX[1, 1] = 0;
			PieceY[1, 1] = 1;
			PieceX[1, 2] = 0;
			PieceY[1, 2] = 2;
			PieceX[1, 3] = 1;
			PieceY[1, 3] = 0;
			PieceX[1, 4] = 2;
			PieceY[1, 4] = 0;

			//Piece 2 -/\-
			PieceX[2, 0] = 0;
			PieceY[2, 0] = 0;
			PieceX[2, 1] = -1;
			PieceY[2, 1] = 0;
			PieceX[2, 2] = -1;
			PieceY[2, 2] = 1;
			PieceX[2, 3] = 1;
			PieceY[2, 3] = 0;
			PieceX[2, 4] = 1;
			PieceY[2, 4] = 1;

			//Piece 3 -/\/
			PieceX[3, 0] = 0;
			PieceY[3, 0] = 0;
			PieceX[3, 1] = -1;
			PieceY[3, 1] = 0;
			PieceX[3, 2] = -1;
			PieceY[3, 2] = 1;
			PieceX[3, 3] = 1;
			PieceY[3, 3] = 0;
			PieceX[3, 4] = 1;
			PieceY[3, 4] = -1;

			//Piece 4 /|\
			PieceX[4, 0] = 0;
			PieceY[4, 0] = 0;
			PieceX[4, 1] = -1;
			PieceY[4, 1] = 0;
			PieceX[4, 2] = -1;
			PieceY[4, 2] = 1;
			PieceX[4, 3] = 0;
			PieceY[4, 3] = -1;
			PieceX[4, 4] = 1;
			PieceY[4, 4] = -1;

			// Allocated here, so it keeps the PlayerCount in force when Initialize runs.
			PiecesUsed = new bool[PlayerCount, PieceCount];
			for (int i = 0; i < PlayerCount; i++)
				for (int j = 0; j < PieceCount; j++)
					PiecesUsed[i, j] = false;

			//Initialize cursor piece
			SelectRandomCursorPiece();
		}

		/// <summary>
		/// Lays out a fresh board and per-round state; Update sees State -1 and starts the round
		/// clock on its next call.
		/// </summary>
		public void Reset()
		{
			State = -1;
			// Fixed start cell; MakeCursorPosValid below pulls the piece back inside if it
			// overhangs a small board.
			CursorX = 7;
			CursorY = 7;
			CursorPos.X = CursorX;
			CursorPos.Y = CursorY;
			Turn = 1;
			SuperCursor = false;

			// Recolours the highlight entries so the cursor shows player 1's tint.
			SetHighlightColor(Turn);

			//State is -1.  Perform reset.
			PixelMaster.ClearGrid(0);

			switch (CoreStyle)
			{
				case 1:
					//Two cross cores.
					PixelMaster.PixelGrid[Width / 2 - 3 + BorderSize, Height / 2] = NodePaletteIndex + PowerOffset;
					PixelMaster.PixelGrid[Width / 2 - 2 + BorderSize, Height / 2] = NodePaletteIndex + PowerOffset;
					PixelMaster.PixelGrid[Width / 2 - 4 + BorderSize, Height / 2] = NodePaletteIndex + PowerOffset;
					PixelMaster.PixelGrid[Width / 2 - 3 + BorderSize, Height / 2 + 1] = NodePaletteIndex + PowerOffset;
					PixelMaster.PixelGrid[Width / 2 - 3 + BorderSize, Height / 2 - 1] = NodePaletteIndex + PowerOffset;
					PixelMaster.PixelGrid[Width / 2 + 3 + BorderSize, Height / 2] = NodePaletteIndex + PowerOffset;
					PixelMaster.PixelGrid[Width / 2 + 2 + BorderSize, Height / 2] = NodePaletteIndex + PowerOffset;
					PixelMaster.PixelGrid[Width / 2 + 4 + BorderSize, Height / 2] = NodePaletteIndex + PowerOffset;
					PixelMaster.PixelGrid[Width / 2 + 3 + BorderSize, Height / 2 + 1] = NodePaletteIndex + PowerOffset;
					PixelMaster.PixelGrid[Width / 2 + 3 + BorderSize, Height / 2 - 1] = NodePaletteIndex + PowerOffset;
					// Ten powered node cells across the two five-cell crosses.
					CoreSize = 2 * 4 + 2;
					CoreCount = 2;
					CoreSpacingX = 7;
					CoreSpacingY = 4;
					CoreCenterX = new int[CoreCount];
					CoreCenterY = new int[CoreCount];
					// With Width 25 the centres sit at X 9 and 15, the middles of the two crosses
					// drawn above.
					CoreCenterX[0] = Width / 2 - 3;
					CoreCenterY[0] = Height / 2;
					CoreCenterX[1] = Width / 2 + 3;
					CoreCenterY[1] = Height / 2;
					break;

				default:
				case 0:
					//Classic style center core.

					// X
					// XXX
					// X
					PixelMaster.PixelGrid[Width / 2 + BorderSize, Height / 2] = NodePaletteIndex + PowerOffset;
					PixelMaster.PixelGrid[Width / 2 + 1 + BorderSize, Height / 2] = NodePaletteIndex + PowerOffset;
					PixelMaster.PixelGrid[Width / 2 - 1 + BorderSize, Height / 2] = NodePaletteIndex + PowerOffset;
					PixelMaster.PixelGrid[Width / 2 + BorderSize, Height / 2 + 1] = NodePaletteIndex + PowerOffset;
					PixelMaster.PixelGrid[Width / 2 + BorderSize, Height / 2 - 1] = NodePaletteIndex + PowerOffset;
					CoreSize = 5;
					CoreCount = 1;
					CoreSpacingX = 4;
					CoreSpacingY = 4;
					CoreCenterX = new int[CoreCount];
					CoreCenterY = new int[CoreCount];
					CoreCenterX[0] = Width / 2;
					CoreCenterY[0] = Height / 2;
					break;
			}

			for (int i = 0; i < NodeCount;)
			{
				// Strict comparisons make an exclusion box around the middle: with Width 25 and
				// spacing 4, nodes cannot land at X or Y 9 to 15.
				int CoreLeftBound = Width / 2 - CoreSpacingX;
				int CoreRightBound = Width / 2 + CoreSpacingX;
				int CoreTopBound = Height / 2 - CoreSpacingY;
				int CoreBottomBound = Height / 2 + CoreSpacingY;

				int Xpos = Rand.Next(Width);
				int Ypos = Rand.Next(Height);
				if (Xpos > CoreLeftBound && Xpos < CoreRightBound && Ypos > CoreTopBound && Ypos < CoreBottomBound)
				{
					//In core area - do nothing.
				}
				else
				{
					// Only empty cells count, so nodes never overwrite the core or each other and
					// the loop retries until NodeCount are placed.
					if (PixelMaster.PixelGrid[Xpos + BorderSize, Ypos] == 0)
					{
						PixelMaster.PixelGrid[Xpos + BorderSize, Ypos] = NodePaletteIndex;
						i++;
					}
				}
			}
			for (int i = 0; i < SuperNodeCount;)
			{
				int CoreLeftBound = Width / 2 - CoreSpacingX;
				int CoreRightBound = Width / 2 + CoreSpacingX;
				int CoreTopBound = Height / 2 - CoreSpacingY;
				int CoreBottomBound = Height / 2 + CoreSpacingY;

				int Xpos = Rand.Next(Width);
				int Ypos = Rand.Next(Height);
				if (Xpos > CoreLeftBound && Xpos < CoreRightBound && Ypos > CoreTopBound && Ypos < CoreBottomBound)
				{
					//In core area - do nothing.
				}
				else
				{
					if (PixelMaster.PixelGrid[Xpos + BorderSize, Ypos] == 0)
					{
						// Bonus cells use NodePaletteIndex + 1; RecursePower converts them into
						// ActiveSuperNodes when a flood touches one.
						PixelMaster.PixelGrid[Xpos + BorderSize, Ypos] = NodePaletteIndex + 1;
						i++;
					}
				}
			}

			// Draws the cursor once so that the HideCursor at the top of the first playing frame
			// has a highlight to remove.
			MakeCursorPosValid();
			HighlightCursor();

			//Now build in the borders that *will* be covered up later to power up the power column indicator.
			for (int i = 0; i < BorderSize; i++)
				for (int j = 0; j < Height; j++)
					PixelMaster.PixelGrid[i, j] = PixelMaster.PixelGrid[i + Width + BorderSize, j] = BorderIndex;
			// Index is player minus one, matching UpdateScore.
			ScoreColumn = new int[4];
			ScoreColumn[0] = 0; //ScoreColumnX Left Border
			ScoreColumn[1] = Width + BorderSize * 2 - 1; //ScoreColumnX Right Border
			ScoreColumn[2] = 1; //ScoreColumnX Left
			ScoreColumn[3] = ScoreColumn[1] - 1; //ScoreColumnX Right

			// Undoes any pulsing left in PixelMaster.Palette by the previous round.
			for (int i = 0; i < StaticPaletteSize; i++)
				PixelMaster.Palette[i] = StaticPalette[i];

			// Every button starts out marked as held in the state passed to CheckButtons.
			PreviousState.A = true;
			PreviousState.B = true;
			PreviousState.X = true;
			PreviousState.Y = true;

			// Rebuilt per round so a change to PlayerCount made through Load reaches these arrays
			// at the next Reset.
			PlayerPassed = new bool[PlayerCount];

			ActiveSuperNodes = new int[PlayerCount];
			for (int i = 0; i < PlayerCount; i++)
				ActiveSuperNodes[i] = 0;
			// Passing false clears every player's flag; the player number is not used in that
			// case.
			SetPlayerPassed(1, false);
		}

		/// <summary>
		/// State -1 starts the round, 0 handles a turn each frame, and 1 shows the winner until a
		/// button is pressed. The supernode pulse at the end runs in every state.
		/// </summary>
		public void Update(GameTime Time)
		{
			float CurrentTime;
			if (State == -1)
			{
				RoundStartTime = (float)Time.TotalGameTime.TotalSeconds;
				TurnStartTime = 0f;
				State = 0;
			}

			// Seconds since the round (or the result display) began; TurnCurrentTime is measured
			// from the last successful play or pass.
			CurrentTime = (float)Time.TotalGameTime.TotalSeconds - RoundStartTime;
			float TurnCurrentTime = CurrentTime - TurnStartTime;

			if (State == 0)
			{
				//Update time.
				bool TimedOut = UpdateTimer(TurnCurrentTime);

				//Hide Cursor
				HideCursor();

				//Check button input.
				bool A = false;
				bool B = false;
				bool X = false;
				bool Y = false;
				// Moves the cursor while it is hidden, so the highlight is later redrawn at the
				// new cell without leaving marks behind.
				CheckCursor(Turn, ref CursorX, ref CursorY);
				int PlayerToCheck = Turn;
				// In hot-swap mode, one shared controller reads the buttons for whoever's turn it
				// is.
				if (HotSwap)
					PlayerToCheck = 0;
				PixelAPI.CheckButtons(PlayerToCheck, out A, out B, out X, out Y, ref PreviousState);

				//Rotate cursor if player is using a rotate button.
				if (X || B)
				{
					// X rotates counterclockwise, and B clockwise.
					RotatePiece(X);
				}
				// Runs before any placement, so PlacePiece can index the grid without its own
				// bounds checks.
				MakeCursorPosValid(); //Make sure new rotation doesn't put it off the damn grid.

				//Attempt to place the piece we're holding.
				if (A)
				{
					//Determine how to place the piece.
					bool SuccessfulPlay = false;
					if (SuperCursor)
					{
						// A bonus cell may change which chains reach the core for any player, so
						// every player is re-powered and re-scored, not just the one whose turn it
						// is.
						if (PlaceSuperNode())
						{
							ActiveSuperNodes[Turn - 1]--;
							SuccessfulPlay = true;
							for (int i = 1; i <= PlayerCount; i++) //Have to do it for all players to get the disconnect.
							{
								PowerTheGrid(i);
								UpdateScore(i);
							}
						}
					}
					else if (PlacePiece())
					{
						SuccessfulPlay = true;
						PowerTheGrid(Turn);
						UpdateScore(Turn);
						// After a piece, the cursor becomes a single cell for dropping bonus
						// nodes; the block below reverts it at once if none were collected.
						SuperCursor = true;
					}
					// Example: a piece that reaches two bonus cells leaves ActiveSuperNodes at 2,
					// so the same player makes two more single-cell plays before the turn passes.
					if (SuccessfulPlay && ActiveSuperNodes[Turn - 1] == 0) //We did something and spent our last SuperNode.  Turn over.
					{
						SetPlayerPassed(Turn, false);
						SuperCursor = false;
						// Cycles 1..PlayerCount; with two players 1 goes to 2 and 2 goes to 1.
						Turn = Turn % PlayerCount + 1;
						SetHighlightColor(Turn);
						SelectRandomCursorPiece();
						MakeCursorPosValid();
					}
					// Each successful play, even mid-turn, restarts the turn timer.
					if (SuccessfulPlay)
						TurnStartTime = CurrentTime;
				}

				//Player passed or ran out of time; drop their supernodes.
				else if (Y || TimedOut)
				{
					// Passing forfeits any bonus nodes still held; ending a turn by play clears
					// all pass flags, so a round ends only after a full cycle of consecutive
					// passes.
					SetPlayerPassed(Turn, true);
					ActiveSuperNodes[Turn - 1] = 0;
					SuperCursor = false;
					Turn = Turn % PlayerCount + 1;
					SetHighlightColor(Turn);
					SelectRandomCursorPiece();
					MakeCursorPosValid();
					TurnStartTime = CurrentTime;
				}

				if (AllPlayersPassed())
				{
					Winner = DetermineWinner();
					
					//Transition just like when state = -1.
					RoundStartTime = (float)Time.TotalGameTime.TotalSeconds;
					// RoundStartTime was just reset, so CurrentTime in state 1 counts from the
					// moment the result appears.
					State = 1; //Present results.
					// An elapsed time equal to the limit draws the timer bar fully empty.
					UpdateTimer(TimeLimit);
				}
				
				if (State == 0) //Only show highlight if no one won this turn.
					HighlightCursor();
			}
			else if (State == 1)
			{
				//Check for exit.
				bool A = false;
				bool B = false;
				bool X = false;
				bool Y = false;
				PixelAPI.CheckButtons(0, out A, out B, out X, out Y, ref PreviousState);

				//Pulsate winner since we're displaying results.
				PixelMaster.Palette[Winner + PowerOffset] = StaticPalette[Winner + PowerOffset] * ((float)Math.Sin(CurrentTime * Math.PI * 2) * 0.6f + 1f);

				// Waits TimeOutTime seconds before any button ends the game, so a press made
				// during play cannot skip the result. On a tie Winner is 0, and the pulsed entry
				// is the one at PowerOffset.
				if (CurrentTime > TimeOutTime)
				{
					//Press any button when it times out to go back.
					if (A || B || X || Y)
						Active = false;
				}
			}

			//Pulsate supernodes this turn.
			PixelMaster.Palette[NodePaletteIndex + PowerOffset] = StaticPalette[NodePaletteIndex + PowerOffset] * ((float)Math.Sin(CurrentTime * Math.PI * 2) * 0.6f + 1f);
			// The factor sin(2πt)·0.6+1 swings between 0.4 and 1.6 once per second for powered
			// nodes; bonus cells use 0.4, swinging between 0.6 and 1.4.
			PixelMaster.Palette[NodePaletteIndex + 1] = StaticPalette[NodePaletteIndex + 1] * ((float)Math.Sin(CurrentTime * Math.PI * 2) * 0.4f + 1f);
		}

		#endregion

		#region Utility Functions

		/// <summary>
		/// Builds each highlight entry as its base colour plus a per-player tint, capped at 1 per
		/// channel. For player 2 the empty cell becomes (0.4, 0.4, 0.7). Unknown players get the
		/// neutral tint.
		/// </summary>
		void SetHighlightColor(int iPlayer)
		{
			//Calculate appropriate colors to change to.
			float diffR, diffG, diffB;
			switch (iPlayer)
			{
				case 1:
					diffR = 0.5f;
					diffG = 0.2f;
					diffB = 0.2f;
					break;
				case 2:
					diffR = 0.2f;
					diffG = 0.2f;
					diffB = 0.5f;
					break;
				case 3:
					diffR = 0.2f;
					diffG = 0.5f;
					diffB = 0.2f;
					break;
				case 4:
					diffR = 0.5f;
					diffG = 0.4f;
					diffB = 0.2f;
					break;
				default:
				case 0:
					diffR = 0.4f;
					diffG = 0.4f;
					diffB = 0.4f;
					break;
			}

			//Turn them into palette entries.
			for (int i = 0; i < HighlightOffset; i++)
			{
				// Both StaticPalette and the live palette get the result, so later copies from
				// StaticPalette keep this player's tint.
				StaticPalette[i + HighlightOffset].X = Math.Min(1f, StaticPalette[i].X + diffR);
				StaticPalette[i + HighlightOffset].Y = Math.Min(1f, StaticPalette[i].Y + diffG);
				StaticPalette[i + HighlightOffset].Z = Math.Min(1f, StaticPalette[i].Z + diffB);

				PixelMaster.Palette[i + HighlightOffset] = StaticPalette[i + HighlightOffset];
			}
		}

		void SetCurrentCursorPiece(int iPiece)
		{
			for (int i = 0; i < PieceSize; i++)
			{
				CurPieceX[i] = PieceX[iPiece, i];
				CurPieceY[i] = PieceY[iPiece, i];
			}
		}

		/// <summary>
		/// Deals the current player a random piece they have not had since their bag last emptied;
		/// the bag refills once all five are used. It reads Turn, so Turn must already hold the new
		/// player.
		/// </summary>
		void SelectRandomCursorPiece()
		{
			//Figure out how many are free.
			int PiecesFree = 0;
			for (int i = 0; i < PieceCount; i++)
				if (!PiecesUsed[Turn - 1, i])
					PiecesFree++;
			// Running out refills the bag, so there is always at least one free piece to choose.
			if (PiecesFree == 0)
			{
				//Reset.
				PiecesFree = PieceCount;
				for (int i = 0; i < PieceCount; i++)
					PiecesUsed[Turn - 1, i] = false;
			}

			//Select random free one.
			int RandPiece = Rand.Next(PiecesFree);
			// Picks the RandPiece-th free piece. With used [T,F,T,F,F] and RandPiece 1, it skips
			// piece 1 as free number 0 and picks piece 3.
			int PiecesSeenFree = 0;
			for (int i = 0; i < PieceCount; i++)
			{
				if (PiecesSeenFree == RandPiece && !PiecesUsed[Turn - 1, i])
				{
					PiecesUsed[Turn - 1, i] = true;
					SetCurrentCursorPiece(i);
					break;
				}
				else if (!PiecesUsed[Turn - 1, i])
					PiecesSeenFree++;
			}
		}

		/// <summary>
		/// Adds HighlightOffset to each cursor cell. It must be paired with HideCursor over the
		/// same cells and shape, or cell values drift off their palette meanings.
		/// </summary>
		void HighlightCursor()
		{
			if (SuperCursor)
			{
				PixelMaster.PixelGrid[CursorX + BorderSize, CursorY] += HighlightOffset;
				return;
			}
			int curX, curY;
			for (int i = 0; i < PieceSize; i++)
			{
				curX = CursorX + CurPieceX[i];
				curY = CursorY + CurPieceY[i];
				PixelMaster.PixelGrid[curX + BorderSize, curY] += HighlightOffset;
			}
		}

		/// <summary>
		/// Reverses HighlightCursor. Update calls it before moving, rotating or placing, so checks
		/// in PlacePiece and PlaceSuperNode see raw cell values.
		/// </summary>
		void HideCursor()
		{
			if (SuperCursor)
			{
				PixelMaster.PixelGrid[CursorX + BorderSize, CursorY] -= HighlightOffset;
				return;
			}
			int curX, curY;
			for (int i = 0; i < PieceSize; i++)
			{
				curX = CursorX + CurPieceX[i];
				curY = CursorY + CurPieceY[i];
				PixelMaster.PixelGrid[curX + BorderSize, curY] -= HighlightOffset;
			}
		}

		///Correct for the cursor rotating oddly.
		void MakeCursorPosValid()
		{
			// A single cell is already kept inside the board by CheckCursor's clamping.
			if (SuperCursor)
				return;
			// Takes the bounding box of the piece's cells and shifts the cursor just far enough to
			// fit. With Width 25, CursorX 24 and offsets reaching +2, maxRX is 26, so CursorX
			// moves by -2 to 22.
			int minRX = Width, maxRX = 0, minRY = Height, maxRY = 0;
			int testX, testY;
			for (int i = 0; i < PieceSize; i++)
			{
				testX = CursorX + CurPieceX[i];
				testY = CursorY + CurPieceY[i];
				if (testX < minRX)
					minRX = testX;
				if (testX > maxRX)
					maxRX = testX;
				if (testY < minRY)
					minRY = testY;
				if (testY > maxRY)
					maxRY = testY;
			}
			if (minRX < 0)
				CursorX -= minRX;
			if (maxRX >= Width)
				CursorX += Width - maxRX - 1;
			if (minRY < 0)
				CursorY -= minRY;
			if (maxRY >= Height)
				CursorY += Height - maxRY - 1;
		}

		/// <summary>
		/// Rotates the offsets a quarter turn about the cursor cell. Since cell 0 stays at (0,0),
		/// the piece pivots in place.
		/// </summary>
		void RotatePiece(bool CCW)
		{
			if (SuperCursor)
				return;

			// With y pointing down, counterclockwise maps (x,y) to (y,-x), so (1,0) becomes
			// (0,-1), one cell up. Clockwise maps (1,0) to (0,1).
			int mult = CCW ? 1 : -1;
			for (int i = 0; i < PieceSize; i++)
			{
				int tmp = CurPieceX[i];
				CurPieceX[i] = mult * CurPieceY[i];
				CurPieceY[i] = -tmp * mult;
			}
		}

		///Return true if successfully placed.
		bool PlacePiece()
		{
			// All five cells must be empty (0); otherwise nothing is written, so a failed attempt
			// leaves the board unchanged.
			bool Success = true;
			for (int i = 0; i < PieceSize; i++)
			{
				if (PixelMaster.PixelGrid[CursorX + CurPieceX[i] + BorderSize, CursorY + CurPieceY[i]] != 0)
					Success = false;
			}
			// Placed cells take the raw player number, unpowered; PowerTheGrid then powers them if
			// they connect to the core.
			if (Success)
				for (int i = 0; i < PieceSize; i++)
					PixelMaster.PixelGrid[CursorX + CurPieceX[i] + BorderSize, CursorY + CurPieceY[i]] = Turn;
			return Success;
		}

		/// <summary>
		/// Drops an unpowered node at the cursor cell unless one is already there, plain or
		/// highlighted. Any other cell value is overwritten, including player cells and powered
		/// nodes.
		/// </summary>
		bool PlaceSuperNode()
		{
			if (PixelMaster.PixelGrid[CursorX + BorderSize, CursorY] != NodePaletteIndex &&
				PixelMaster.PixelGrid[CursorX + BorderSize, CursorY] != NodePaletteIndex + HighlightOffset)
			{
				PixelMaster.PixelGrid[CursorX + BorderSize, CursorY] = NodePaletteIndex;
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Powers every cell of the player's pieces and every node linked to a core through them;
		/// cells already powered stay powered.
		/// </summary>
		void PowerTheGrid(int Player)
		{
			//Initialize Visited stuff.
			for (int i = 0; i < Width; i++)
				for (int j = 0; j < Height; j++)
					Visited[i, j] = false;

			//Given a player, power the grid starting from the core.
			for (int i = 0; i < CoreCount; i++)
				RecursePower(CoreCenterX[i], CoreCenterY[i], Player);
		}

		/// <summary>
		/// Depth-first flood from (X,Y). It passes through the player's cells and any node, and
		/// adds PowerOffset to those not yet powered. A neighbouring bonus cell is collected
		/// instead of entered: it is cleared to empty and credited to this player.
		/// </summary>
		void RecursePower(int X, int Y, int Player)
		{
			//Power this tile.
			if (PixelMaster.PixelGrid[X + BorderSize, Y] == Player ||
				PixelMaster.PixelGrid[X + BorderSize, Y] == NodePaletteIndex)
				PixelMaster.PixelGrid[X + BorderSize, Y] += PowerOffset;

			//Mark as visited.
			Visited[X, Y] = true;

			//Recursively check surrounding spaces for ones we can power.
			//Left:
			if (X > 0 && !Visited[X - 1, Y])
			{
				// Marking before the test means a blocked neighbour, such as another player's
				// cell, is not tested again from another side.
				Visited[X - 1, Y] = true;
				if (PixelMaster.PixelGrid[X - 1 + BorderSize, Y] == Player ||
					PixelMaster.PixelGrid[X - 1 + BorderSize, Y] == Player + PowerOffset ||
					PixelMaster.PixelGrid[X - 1 + BorderSize, Y] == NodePaletteIndex ||
					PixelMaster.PixelGrid[X - 1 + BorderSize, Y] == NodePaletteIndex + PowerOffset)
					RecursePower(X - 1, Y, Player);
				else if (PixelMaster.PixelGrid[X - 1 + BorderSize, Y] == NodePaletteIndex + 1)
				{
					// ActiveSuperNodes is indexed from the Player argument, so the credit goes to
					// the player being powered, even during the all-player pass after a bonus
					// drop.
					ActiveSuperNodes[Player - 1]++;
					PixelMaster.PixelGrid[X - 1 + BorderSize, Y] = 0;
				}
			}
			//Right:
			if (X < Width - 1 && !Visited[X + 1, Y])
			{
				Visited[X + 1, Y] = true;
				if (PixelMaster.PixelGrid[X + 1 + BorderSize, Y] == Player ||
					PixelMaster.PixelGrid[X + 1 + BorderSize, Y] == Player + PowerOffset ||
					PixelMaster.PixelGrid[X + 1 + BorderSize, Y] == NodePaletteIndex ||
					PixelMaster.PixelGrid[X + 1 + BorderSize, Y] == NodePaletteIndex + PowerOffset)
					RecursePower(X + 1, Y, Player);
				else if (PixelMaster.PixelGrid[X + 1 + BorderSize, Y] == NodePaletteIndex + 1)
				{
					ActiveSuperNodes[Player - 1]++;
					PixelMaster.PixelGrid[X + 1 + BorderSize, Y] = 0;
				}
			}
			//Above:
			if (Y > 0 && !Visited[X, Y - 1])
			{
				Visited[X, Y - 1] = true;
				if (PixelMaster.PixelGrid[X + BorderSize, Y - 1] == Player ||
					PixelMaster.PixelGrid[X + BorderSize, Y - 1] == Player + PowerOffset ||
					PixelMaster.PixelGrid[X + BorderSize, Y - 1] == NodePaletteIndex ||
					PixelMaster.PixelGrid[X + BorderSize, Y - 1] == NodePaletteIndex + PowerOffset)
					RecursePower(X, Y - 1, Player);
				else if (PixelMaster.PixelGrid[X + BorderSize, Y - 1] == NodePaletteIndex + 1)
				{
					ActiveSuperNodes[Player - 1]++;
					PixelMaster.PixelGrid[X + BorderSize, Y - 1] = 0;
				}
			}
			//Below:
			if (Y < Height - 1 && !Visited[X, Y + 1])
			{
				Visited[X, Y + 1] = true;
				if (PixelMaster.PixelGrid[X + BorderSize, Y + 1] == Player ||
					PixelMaster.PixelGrid[X + BorderSize, Y + 1] == Player + PowerOffset ||
					PixelMaster.PixelGrid[X + BorderSize, Y + 1] == NodePaletteIndex ||
					PixelMaster.PixelGrid[X + BorderSize, Y + 1] == NodePaletteIndex + PowerOffset)
					RecursePower(X, Y + 1, Player);
				else if (PixelMaster.PixelGrid[X + BorderSize, Y + 1] == NodePaletteIndex + 1)
				{
					ActiveSuperNodes[Player - 1]++;
					PixelMaster.PixelGrid[X + BorderSize, Y + 1] = 0;
				}
			}
		}

		//Returns 0 if no winner declared.
		int DetermineWinner()
		{
			// Winner stays 0 on a tie for the top score. A later higher score still overrides the
			// tie: scores 9, 9, 12 give player 3, while 9, 9, 7 give 0.
			int Winner = 0;
			// Core cells are not subtracted here; every player's count includes them equally, so
			// the comparison is unaffected.
			int MaxScore = 0;
			for (int iPlayer = 0; iPlayer < PlayerCount; iPlayer++)
			{
				for (int i = 0; i < Width; i++)
					for (int j = 0; j < Height; j++)
						Visited[i, j] = false;

				//Tabulate score.
				int Score = 0;
				for (int i = 0; i < CoreCount; i++)
					RecurseScore(CoreCenterX[i], CoreCenterY[i], iPlayer + 1, ref Score);

				//Determine if this player is winning.
				if (Score > MaxScore)
				{
					// Raw counts include the core, so the first player always beats the initial
					// zero.
					Winner = iPlayer + 1;
					MaxScore = Score;
				}
				else if (Score == MaxScore)
				{
					//Tie - no winner.
					Winner = 0;
					//No break, in case we're still ahead.
				}
			}
			return Winner;
		}

		/// <summary>
		/// Counts powered node cells reachable from (X,Y) through this player's powered cells and
		/// powered nodes. Unpowered cells and other players' cells stop it.
		/// </summary>
		void RecurseScore(int X, int Y, int Player, ref int Score)
		{
			//Count score of this tile.
			if (PixelMaster.PixelGrid[X + BorderSize, Y] == NodePaletteIndex + PowerOffset)
				Score++;

			//Mark as visited.
			Visited[X, Y] = true;

			//Recursively check surrounding spaces for ones we can score.
			//Left:
			if (X > 0 && !Visited[X - 1, Y])
			{
				Visited[X - 1, Y] = true;
				if (PixelMaster.PixelGrid[X - 1 + BorderSize, Y] == Player + PowerOffset ||
					PixelMaster.PixelGrid[X - 1 + BorderSize, Y] == NodePaletteIndex + PowerOffset)
					RecurseScore(X - 1, Y, Player, ref Score);
			}
			//Right:
			if (X < Width - 1 && !Visited[X + 1, Y])
			{
				Visited[X + 1, Y] = true;
				if (PixelMaster.PixelGrid[X + 1 + BorderSize, Y] == Player + PowerOffset ||
					PixelMaster.PixelGrid[X + 1 + BorderSize, Y] == NodePaletteIndex + PowerOffset)
					RecurseScore(X + 1, Y, Player, ref Score);
			}
			//Above:
			if (Y > 0 && !Visited[X, Y - 1])
			{
				Visited[X, Y - 1] = true;
				if (PixelMaster.PixelGrid[X + BorderSize, Y - 1] == Player + PowerOffset ||
					PixelMaster.PixelGrid[X + BorderSize, Y - 1] == NodePaletteIndex + PowerOffset)
					RecurseScore(X, Y - 1, Player, ref Score);
			}
			//Below:
			if (Y < Height - 1 && !Visited[X, Y + 1])
			{
				Visited[X, Y + 1] = true;
				if (PixelMaster.PixelGrid[X + BorderSize, Y + 1] == Player + PowerOffset ||
					PixelMaster.PixelGrid[X + BorderSize, Y + 1] == NodePaletteIndex + PowerOffset)
					RecurseScore(X, Y + 1, Player, ref Score);
			}
		}

		//Return true if the whole timer ran.
		bool UpdateTimer(float CurrentTime)
		{
			// The fraction of turn time left drives a bar in both inner border columns, drained
			// from the top down.
			if (TimeLimitOn)
			{
				//Update Timer indicator.
				float curTime = 1f - CurrentTime / TimeLimit;
				// With Height 25, TimeLimit 10 and 4 s elapsed, 0.6 remains, and rows 0 to 9 turn
				// plain while rows 10 to 24 stay highlighted.
				for (int i = 0; i < Height; i++)
				{
					float curY = (float)(Height - i) / Height;
					if (curY > curTime)
					{
						PixelMaster.PixelGrid[BorderSize - 1, i] = BorderIndex;
						PixelMaster.PixelGrid[Width + BorderSize, i] = BorderIndex;
					}
					else
					{
						PixelMaster.PixelGrid[BorderSize - 1, i] = BorderIndex + HighlightOffset;
						PixelMaster.PixelGrid[Width + BorderSize, i] = BorderIndex + HighlightOffset;
					}
				}

				// Reports a timeout only once elapsed time exceeds TimeLimit; at exactly the limit
				// it is still false.
				if (curTime < 0f)
					return true;
				else
					return false;
			}
			else
				return false;
		}

		/// <summary>
		/// Recounts the player's reachable powered nodes and fills their score column upward from
		/// the bottom row, one cell per node beyond the core.
		/// </summary>
		void UpdateScore(int Player)
		{
			//Initialize Visited stuff.
			for (int i = 0; i < Width; i++)
				for (int j = 0; j < Height; j++)
					Visited[i, j] = false;

			//Given a player, count the powered nodes reachable from the core.
			int Score = 0;
			for (int i = 0; i < CoreCount; i++)
				RecurseScore(CoreCenterX[i], CoreCenterY[i], Player, ref Score);
			// Example: classic core plus three connected nodes counts 8; minus CoreSize 5, that
			// leaves 3, so the bottom three rows of the column are lit.
			Score -= CoreSize;
			// The bar is capped at Height cells, so scores above Height do not show.
			for (int i = 0; i < Score; i++)
				if (i < Height)
					PixelMaster.PixelGrid[ScoreColumn[Player - 1], Height - i - 1] = Player + PowerOffset;
		}

		/// <summary>
		/// Sums movement from every pad that is allowed to move and from the arrow keys into a
		/// fractional position. It then clamps it to the board and rounds it to a cell.
		/// </summary>
		void CheckCursor(int Player, ref int X, ref int Y)
		{
			Vector2 Change = Vector2.Zero;
			//Check all gamepads.
			for (int Check = 1; Check < 5; Check++)
			{
				// Player 0 or hot-swap mode lets every connected pad steer; otherwise only the pad
				// matching the player's number does.
				if (Player == Check || Player == 0 || HotSwap)
				{
					if (GamePad.GetState((PlayerIndex)(Check - 1)).IsConnected)
					{
						//Analog
						Change.X += GamePad.GetState((PlayerIndex)(Check - 1)).ThumbSticks.Left.X * CursorSpeed;
						Change.Y -= GamePad.GetState((PlayerIndex)(Check - 1)).ThumbSticks.Left.Y * CursorSpeed;
						//DPad
						Change.X -= GamePad.GetState((PlayerIndex)(Check - 1)).DPad.Left == ButtonState.Pressed ? CursorSpeed : 0f;
						Change.X += GamePad.GetState((PlayerIndex)(Check - 1)).DPad.Right == ButtonState.Pressed ? CursorSpeed : 0f;
						Change.Y -= GamePad.GetState((PlayerIndex)(Check - 1)).DPad.Up == ButtonState.Pressed ? CursorSpeed : 0f;
						Change.Y += GamePad.GetState((PlayerIndex)(Check - 1)).DPad.Down == ButtonState.Pressed ? CursorSpeed : 0f;
					}
				}
			}

			// Keyboard arrows always move the cursor, whatever the turn or mode.
			KeyboardState keybState = Keyboard.GetState();
			if (keybState.IsKeyDown(Keys.Left))
				Change.X -= CursorSpeed;
			keybState = Keyboard.GetState();
			if (keybState.IsKeyDown(Keys.Right))
				Change.X += CursorSpeed;
			keybState = Keyboard.GetState();
			if (keybState.IsKeyDown(Keys.Up))
				Change.Y -= CursorSpeed;
			if (Keyboard.GetState().IsKeyDown(Keys.Down))
				Change.Y += CursorSpeed;

			//Move Cursor.
			if (Change.LengthSquared() < .01f) //Snap to a valid position if player let go.
			{
				// With no meaningful input (movement under 0.1), the fraction is dropped and the
				// position snaps back to the cell actually in use, which MakeCursorPosValid may
				// have shifted.
				CursorPos.X = CursorX;
				CursorPos.Y = CursorY;
			}
			else
				CursorPos += Change;

			//Bounds check.
			CursorPos.X = Math.Max(CursorPos.X, 0);
			// Only this clamp bounds the single-cell cursor; a piece's outer cells are handled by
			// MakeCursorPosValid.
			CursorPos.X = Math.Min(CursorPos.X, Width - 1);
			CursorPos.Y = Math.Max(CursorPos.Y, 0);
			CursorPos.Y = Math.Min(CursorPos.Y, Height - 1);

			// Adding 0.5 before truncating rounds the non-negative position to the nearest cell.
			// At CursorSpeed 0.2, holding right moves 7 to 7.2, 7.4, then 7.6, which shows as 8.
			X = (int)(CursorPos.X + .5f);
			Y = (int)(CursorPos.Y + .5f);
		}

		/// <summary>
		/// True only when every player's flag is set.
		/// </summary>
		bool AllPlayersPassed()
		{
			bool ret = true;
			for (int i = 0; i < PlayerCount; i++)
				if (!PlayerPassed[i])
					ret = false;
			return ret;
		}

		/// <summary>
		/// Passing sets one flag. Any other end of turn clears them all, so only an unbroken cycle
		/// of passes ends the round.
		/// </summary>
		void SetPlayerPassed(int iPlayer, bool bPassed)
		{
			if (!bPassed) //if they start back up, no one is passed.
			{
				for (int i = 0; i < PlayerCount; i++)
					PlayerPassed[i] = false;
			}
			else
			{
				PlayerPassed[iPlayer - 1] = true;
			}
		}
		#endregion
		public bool IsActive()
		{
			return Active;
		}

		/// <summary>
		/// Reads named settings and ignores unknown names. It returns false only for null or
		/// mismatched arrays, while a value that does not parse makes Convert throw.
		/// </summary>
		public bool Load(string[] paramNames, string[] paramValues)
		{
			// A later name in the arrays overrides an earlier one with the same name.
			if (paramNames == null || paramValues == null || paramNames.Length != paramValues.Length)
				return false;

			for (int i = 0; i < paramNames.Length; i++)
			{
				// Size sets a square play area; the grid adds the borders later through
				// GetSizeRequirements.
				if (paramNames[i] == "Size")
					Width = Height = Convert.ToInt32(paramValues[i]);
				if (paramNames[i] == "Nodes")
					NodeCount = Convert.ToInt32(paramValues[i]);
				if (paramNames[i] == "SuperNodes")
					SuperNodeCount = Convert.ToInt32(paramValues[i]);
				if (paramNames[i] == "Core")
					CoreStyle = Convert.ToInt32(paramValues[i]);
				if (paramNames[i] == "Players")
					PlayerCount = Convert.ToInt32(paramValues[i]);
				if (paramNames[i] == "TimeLimit")
				{
					// Parsed with the invariant culture, so "1.5" means one and a half on any
					// system locale. Zero or a negative value switches the timer off.
					TimeLimit = (float)Convert.ToDouble(paramValues[i], CultureInfo.InvariantCulture);
					TimeLimitOn = TimeLimit > 0;
				}
				if (paramNames[i] == "HotSwap")
					HotSwap = Convert.ToBoolean(paramValues[i]);
			}

			// Boards smaller than 9 are raised to 9 by 9. Width is the only dimension checked,
			// since Size always sets both.
			if (Width < 9)
				Width = Height = 9;
			// At least one ordinary node is always placed.
			if (NodeCount < 1)
				NodeCount = 1;

			return true;
		}
	}
}
