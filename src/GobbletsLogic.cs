using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BeautifulPixels
{
	class GobbletsLogic : GameLogicAPI
	{
		enum EGameState
		{
			Uninitialized,
			SelectGobblet,
			DropGobblet,
			GameOver,
		}

		public enum EGobblet
		{
			Player1,
			Player2,
			None
		}

		enum EGobbletPixel
		{
			Background,
			Invalid,
			/// <summary>
			/// Values are palette indices. Each HL entry sits exactly 4 above its plain entry, and
			/// HighlightOffset depends on that spacing.
			/// </summary>
			EmptyHL = 4,
			Player1_Size4,
			Player1_Size3,
			Player1_Size2,
			Player1_Size1,
			Player1_Size4HL,
			Player1_Size3HL,
			Player1_Size2HL,
			Player1_Size1HL,
			Player2_Size4,
			Player2_Size3,
			Player2_Size2,
			Player2_Size1,
			Player2_Size4HL,
			Player2_Size3HL,
			Player2_Size2HL,
			Player2_Size1HL,
			/// <summary>
			/// Covered and Valid are the selection-icon colours drawn in the bottom row at (2,5)
			/// and (3,5).
			/// </summary>
			Covered = 21,
			Valid
		};

		EGameState GameState;

		public EGobblet Turn;

		/// <summary>
		/// Board is indexed [x, y, size], with size 0 smallest and 3 largest. Each slot holds at
		/// most one owner, and the top piece is the highest non-None size.
		/// </summary>
		public EGobblet[,,] Board = new EGobblet[6, 6, 4];
		/// <summary>
		/// HighlightOffset is 4, so adding it to a pixel value gives its highlighted colour: 0
		/// becomes EmptyHL (4), Player1_Size4 (5) becomes Player1_Size4HL (9). Every add must be
		/// paired with a subtract on the same cell, or the value drifts out of the palette range.
		/// </summary>
		int HighlightOffset = GobbletsLogic.EGobbletPixel.EmptyHL - GobbletsLogic.EGobbletPixel.Background;
		float TimeOutTime = 1.5f;

		bool Active;
		int Width, Height;
		int CursorX, CursorY;
		int SelectedX, SelectedY;

		float RoundStartTime;

		PixelAPI PixelMaster;
		int SelectedGobbletSize;

		struct PadState
		{
			public bool Left;
			public bool Right;
			public bool Up;
			public bool Down;
			public bool Action;
		}

		PadState PreviousState;

		#region API
		public void GetSizeRequirements(out int X, out int Y, out int PaletteSize)
		{
			X = 6;
			Y = 6;
			PaletteSize = 32;
		}

		public void Initialize(PixelAPI PixelMaster_, Microsoft.Xna.Framework.Content.ContentManager content_)
		{
			PixelMaster = PixelMaster_;

			Active = true;
			Width = PixelMaster.PixelGrid.GetLength(0);
			Height = PixelMaster.PixelGrid.GetLength(1);
			CursorX = CursorY = 1;

			GameState = EGameState.GameOver;

			// Initialize the palette
			for (int i = 0; i < 32; ++i)
				PixelMaster.Palette[i] = new Vector3(0f, 0f, 0f);

			PixelMaster.Palette[(int)EGobbletPixel.Background] = new Vector3(0f, 0f, 0f); //Empty
			PixelMaster.Palette[(int)EGobbletPixel.Invalid] = new Vector3(0.6f, 0.6f, 0.6f); //Invalid (Grey)

			PixelMaster.Palette[(int)EGobbletPixel.EmptyHL] = new Vector3(0.8f, 0.8f, 0f); //EmptyHL (Yellow)

			PixelMaster.Palette[(int)EGobbletPixel.Player1_Size4] = new Vector3(1f, 0.0f, 0f); //Red4
			PixelMaster.Palette[(int)EGobbletPixel.Player1_Size3] = new Vector3(0.75f, 0.0f, 0f); //Red3
			PixelMaster.Palette[(int)EGobbletPixel.Player1_Size2] = new Vector3(0.5f, 0.0f, 0f); //Red2
			PixelMaster.Palette[(int)EGobbletPixel.Player1_Size1] = new Vector3(0.25f, 0.0f, 0f); //Red1

			PixelMaster.Palette[(int)EGobbletPixel.Player1_Size4HL] = new Vector3(1.0f, 0.6f, 0.5f); //Red4HL
			PixelMaster.Palette[(int)EGobbletPixel.Player1_Size3HL] = new Vector3(0.75f, 0.6f, 0.5f); //Red3HL
			PixelMaster.Palette[(int)EGobbletPixel.Player1_Size2HL] = new Vector3(0.5f, 0.6f, 0.5f); //Red2HL
			PixelMaster.Palette[(int)EGobbletPixel.Player1_Size1HL] = new Vector3(0.25f, 0.6f, 0.5f); //Red1HL

			PixelMaster.Palette[(int)EGobbletPixel.Player2_Size4] = new Vector3(0f, 0f, 1.0f); //Blue4
			PixelMaster.Palette[(int)EGobbletPixel.Player2_Size3] = new Vector3(0f, 0f, 0.75f); //Blue3
			PixelMaster.Palette[(int)EGobbletPixel.Player2_Size2] = new Vector3(0f, 0f, 0.5f); //Blue2
			PixelMaster.Palette[(int)EGobbletPixel.Player2_Size1] = new Vector3(0f, 0f, 0.25f); //Blue1

			PixelMaster.Palette[(int)EGobbletPixel.Player2_Size4HL] = new Vector3(0.5f, 0.6f, 1f); //Blue4HL
			PixelMaster.Palette[(int)EGobbletPixel.Player2_Size3HL] = new Vector3(0.5f, 0.6f, 0.75f); //Blue3HL
			PixelMaster.Palette[(int)EGobbletPixel.Player2_Size2HL] = new Vector3(0.5f, 0.6f, 0.5f); //Blue2HL
			PixelMaster.Palette[(int)EGobbletPixel.Player2_Size1HL] = new Vector3(0.5f, 0.6f, 0.25f); //Blue1HL

			PixelMaster.Palette[(int)EGobbletPixel.Covered] = new Vector3(0.4f, 0.4f, 0.4f); //Obscured (Grey)

			PixelMaster.Palette[(int)EGobbletPixel.Valid] = new Vector3(0.0f, 1.0f, 0.0f); //Valid (Green)

			PixelMaster.BackgroundColor = new Vector3(0.3f, 0.3f, 0.3f);

			PreviousState.Left = false;
			PreviousState.Right = false;
			PreviousState.Up = false;
			PreviousState.Down = false;
			PreviousState.Action = false;
		}

		public bool IsActive()
		{
			return Active;
		}

		public void Reset()
		{
			Active = true;
			GameState = EGameState.Uninitialized;

			CursorX = 1;
			CursorY = 1;

			Turn = EGobblet.Player1;

			PixelMaster.ClearGrid(0);

			//Set up the little image thingies
			for (int i = 0; i < 6; ++i)
			{
				PixelMaster.PixelGrid[i, 0] = (int)EGobbletPixel.Invalid;
				PixelMaster.PixelGrid[i, 5] = (int)EGobbletPixel.Invalid;
			}

			PixelMaster.PixelGrid[0, 4] = (int)EGobbletPixel.Invalid;
			PixelMaster.PixelGrid[5, 4] = (int)EGobbletPixel.Invalid;

			PixelMaster.PixelGrid[2, 5] = (int)EGobbletPixel.Covered;
			PixelMaster.PixelGrid[3, 5] = (int)EGobbletPixel.Covered;

			// Reset clears the grid to 0 first, so this highlights the empty start cell (1,1) as
			// EmptyHL.
			PixelMaster.PixelGrid[CursorX, CursorY] += HighlightOffset;

			for (int i = 0; i < 6; ++i)
			{
				for (int j = 0; j < 6; ++j)
				{
					for (int k = 0; k < 4; ++k)
					{
						Board[i, j, k] = EGobblet.None;
					}
				}
			}

			//Set up the game pieces
			for (int i = 1; i < 4; ++i)
			{
				for (int j = 0; j < 4; ++j)
				{
					Board[0, i, j] = EGobblet.Player1;
					Board[5, i, j] = EGobblet.Player2;
				}

				UpdateBoardColor(0, i);
				UpdateBoardColor(5, i);
			}
		}

		public void Update(Microsoft.Xna.Framework.GameTime Time)
		{
			if (GameState == EGameState.Uninitialized)
			{
				RoundStartTime = (float)Time.TotalGameTime.TotalSeconds;
				GameState = EGameState.SelectGobblet;
			}

			// Before the first round starts, Initialize sets GameState to GameOver and
			// RoundStartTime is 0.
			float TimeSinceLoss = (float)Time.TotalGameTime.TotalSeconds - RoundStartTime;

			bool Left, Right, Up, Down, Action;
			CheckKeyPresses(out Left, out Right, out Up, out Down, out Action);
			SetCursorLocation(Left, Right, Up, Down);
			CheckValidForAction(Action);

			// Logic to fade out after loser has been displayed
			if (GameState == EGameState.GameOver && TimeSinceLoss > TimeOutTime)
			{
				Active = false;
			}

			// Check win conditions
			EGobblet WinningPlayer = CheckForWin();
			if (WinningPlayer != EGobblet.None)
			{
				// The time-out counts from the win, so the result shows for TimeOutTime.
				if (GameState != EGameState.GameOver)
					RoundStartTime = (float)Time.TotalGameTime.TotalSeconds;
				GameState = EGameState.GameOver;
			}
		}

		public void CheckValidForAction(bool Action)
		{
			//Remove highlight from square underneath cursor (in case we're turning it off)
			PixelMaster.PixelGrid[CursorX, CursorY] -= HighlightOffset;

			bool Valid = false;
			int CursorColor = PixelMaster.PixelGrid[CursorX, CursorY];

			if (GameState == EGameState.SelectGobblet)
			{
				//Is the cursor aiming at a gobblet piece of the player
				if (GetGobbletOwnerFromColor(CursorColor) == Turn)
				{
					Valid = true;

					//Only show gobblet picture if user wants to select it
					if (!Action)
					{
						//Set the gobblet image to gobblet select
						PixelMaster.PixelGrid[2, 5] = (int)EGobbletPixel.Valid;
					}
					//If they actually are trying to select it
					else
					{
						//Show selection on icon
						PixelMaster.PixelGrid[2, 5] = CursorColor;

						// The piece is lifted off the board now, before it is dropped, so the cell
						// shows whatever was under it.
						RemoveTopGobblet(CursorX, CursorY);

						//Save piece size (to compare against other player's piece sizes later)
						SelectedGobbletSize = GetGobbletSizeFromColor(CursorColor);
						SelectedX = CursorX;
						SelectedY = CursorY;

						//Move to drop gobblet state
						GameState = EGameState.DropGobblet;

						//Move cursor to the board
						if (Turn == EGobblet.Player1)
						{
							// A piece picked from a player's side column leaves the cursor off the
							// playable 4x4 area. The cursor is clamped to the nearest board
							// column, 1 for Player1 and 4 for Player2, so DropGobblet starts on a
							// legal cell.
							if (CursorX < 1)
								CursorX = 1;
						}
						else
						{
							if (CursorX > 4)
								CursorX = 4;
						}
					}

				}
				//If it's not their piece
				else
				{
					//Set the gobblet image to gobblet select
					PixelMaster.PixelGrid[2, 5] = (int)EGobbletPixel.Covered;
				}
			}
			else if (GameState == EGameState.DropGobblet)
			{
				Valid = true; //We'll make sure it's not saying valid if it turns out not to be

				//Find the largest gobblet on the spot and compare it's color to see what size it is
				EGobblet TopGobbletColor = EGobblet.None;
				// -1 means the cell is empty, so any selected size from 0 to 3 passes the size
				// comparison.
				int TopGobbletSize = -1;

				for (int i = 3; i >= 0; --i)
				{
					if (Board[CursorX, CursorY, i] != EGobblet.None)
					{
						TopGobbletColor = Board[CursorX, CursorY, i];
						TopGobbletSize = i;
						break;
					}
				}

				//If the target spot has a higher top gobblet, then they can't place there
				if (SelectedGobbletSize <= TopGobbletSize)
				{
					Valid = false;
				}
				//If the target spot is covered by their own gobblet, they can't place there
				else if (TopGobbletColor == Turn)
				{
					Valid = false;
				}
				//can't place a gobblet in the spot the selected gobblet was picked up from
				else if (CursorX == SelectedX && CursorY == SelectedY)
				{
					Valid = false;
				}

				//If the position is valid
				if (Valid)
				{
					//If they're trying to place it
					if (Action)
					{
						// This writes the slot for the selected size directly. The size check
						// above guarantees that slot and every larger one are empty on this cell.
						if (Turn == EGobblet.Player1)
						{
							Board[CursorX, CursorY, SelectedGobbletSize] = EGobblet.Player1;
						}
						else
						{
							Board[CursorX, CursorY, SelectedGobbletSize] = EGobblet.Player2;
						}

						UpdateBoardColor(CursorX, CursorY);

						//Flip the player
						Turn = (Turn == EGobblet.Player1) ? EGobblet.Player2 : EGobblet.Player1;

						PixelMaster.PixelGrid[2, 5] = (int)EGobbletPixel.Covered;
						PixelMaster.PixelGrid[3, 5] = (int)EGobbletPixel.Covered;

						GameState = EGameState.SelectGobblet;
					}
					//If they're not trying to place it
					else
					{
						//Set image to selected
						PixelMaster.PixelGrid[3, 5] = (int)EGobbletPixel.Valid;
					}
				}
				//If the position is not valid
				else
				{
					//Set image to unselected
					PixelMaster.PixelGrid[3, 5] = (int)EGobbletPixel.Covered;
				}
			}

			//Put back highlight after everything else is done
			PixelMaster.PixelGrid[CursorX, CursorY] += HighlightOffset;
		}

		private void SetCursorLocation(bool Left, bool Right, bool Up, bool Down)
		{
			//Remove highlight from square underneath cursor
			PixelMaster.PixelGrid[CursorX, CursorY] -= HighlightOffset;

			int OldX = CursorX;
			int OldY = CursorY;

			//Check our position in the middle of the board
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
			if (CursorY > 0)
			{
				if (Up)
					CursorY--;
			}
			if (CursorY < Height - 1)
			{
				if (Down)
					CursorY++;
			}

			bool Invalid = false;

			if (GameState == EGameState.SelectGobblet)
			{
				//Check if we're at a bad spot in the middle of the board
				if (CursorX < 1 || CursorX > 4 || CursorY < 1 || CursorY > 4)
				{
					if (Turn == EGobblet.Player1)
					{
						if (CursorX == 0)
						{
							if (CursorY < 1 || CursorY > 3)
							{
								Invalid = true;
							}
						}
						else
						{
							Invalid = true;
						}
					}
					else
					{
						if (CursorX != 5)
						{
							Invalid = true;
						}
						else
						{
							if (CursorY < 1 || CursorY > 3)
							{
								Invalid = true;
							}
						}
					}
				}
			}
			else if (GameState == EGameState.DropGobblet)
			{
				//Check if we're at a bad spot in the middle of the board
				if (CursorX < 1 || CursorX > 4 || CursorY < 1 || CursorY > 4)
				{
					Invalid = true;
				}
			}

			//If we're hovering over a bad spot, don't let us move there
			if (Invalid)
			{
				CursorX = OldX;
				CursorY = OldY;
			}

			//Put highlight back at new cursor location
			PixelMaster.PixelGrid[CursorX, CursorY] += HighlightOffset;
		}

		/// <summary>
		/// Only the inner 4x4 board (1..4) is scanned: four rows, four columns and two diagonals,
		/// four cells each. Pieces still in the home columns never count toward a win.
		/// </summary>
		private EGobblet CheckForWin()
		{
			//Check across the top and bottom
			EGobblet Winner = EGobblet.None;
			for (int i = 1; i < 5; ++i)
			{
				// Each call starts at x=1 and steps +x, so this scans one horizontal line at
				// height i.
				Winner = CheckForWin(1, i, 1, 0);
				if (Winner != EGobblet.None)
					return Winner;
			}

			//Check down the left and right sides
			for (int i = 1; i < 5; ++i)
			{
				Winner = CheckForWin(i, 1, 0, 1);
				if (Winner != EGobblet.None)
					return Winner;
			}

			//Check the 2 diagonals
			Winner = CheckForWin(1, 1, 1, 1);
			if (Winner != EGobblet.None)
				return Winner;

			// The anti-diagonal runs from (4,1) to (1,4).
			Winner = CheckForWin(4, 1, -1, 1);
			return Winner;
		}

		/// <summary>
		/// Returns the owner only when all four top pieces along the line belong to the same
		/// player. Piece size is ignored.
		/// </summary>
		private EGobblet CheckForWin(int X, int Y, int incX, int incY)
		{
			//Get winning gobblet
			EGobblet Winner;
			int WinnerSize;
			GetTopGobblet(X, Y, out Winner, out WinnerSize);
			
			//If no one's pieces are visible, we can stop looking
			if(Winner == EGobblet.None)
			{
				return EGobblet.None;
			}

			//Loop through rest of row to see if someone won
			for (int i = 1; i < 4; ++i)
			{
				EGobblet Opponent;
				GetTopGobblet(X + incX * i, Y + incY * i, out Opponent, out WinnerSize);
				if (Opponent != Winner)
				{
					return EGobblet.None;
				}
			}

			return Winner;
		}

		private void CheckKeyPresses(out bool Left, out bool Right, out bool Up, out bool Down, out bool Action)
		{
			bool PadLeft = GamePad.GetState(PlayerIndex.One).DPad.Left == ButtonState.Pressed;
			bool PadRight = GamePad.GetState(PlayerIndex.One).DPad.Right == ButtonState.Pressed;
			bool PadUp = GamePad.GetState(PlayerIndex.One).DPad.Up == ButtonState.Pressed;
			bool PadDown = GamePad.GetState(PlayerIndex.One).DPad.Down == ButtonState.Pressed;
			bool PadAction = GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Pressed;
			var keyboardState =  Keyboard.GetState();
			bool Keyleft = keyboardState.IsKeyDown(Keys.Left);
			bool Keyright = keyboardState.IsKeyDown(Keys.Right);
			bool Keyup = keyboardState.IsKeyDown(Keys.Up);
			bool Keydown = keyboardState.IsKeyDown(Keys.Down);
			bool Keyaction = keyboardState.IsKeyDown(Keys.Space);

			// Edge detection: an input fires only on the frame it goes from up to down.
			// PreviousState merges pad and keyboard, so holding one device masks a fresh press on
			// the other.
			Left = (PadLeft && !PreviousState.Left);
			Right = (PadRight && !PreviousState.Right);
			Up = (PadUp && !PreviousState.Up);
			Down = (PadDown && !PreviousState.Down);
			Action = (PadAction && !PreviousState.Action);

			Left = Left || (Keyleft && !PreviousState.Left);
			Right = Right || (Keyright && !PreviousState.Right);
			Up = Up || (Keyup && !PreviousState.Up);
			Down = Down || (Keydown && !PreviousState.Down);
			Action = Action || (Keyaction && !PreviousState.Action);

			PreviousState.Left = Keyleft || PadLeft;
			PreviousState.Right = Keyright|| PadRight;
			PreviousState.Up = Keyup || PadUp;
			PreviousState.Down = Keydown || PadDown;
			PreviousState.Action = Keyaction || PadAction;
		}

		/// <summary>
		/// Returns the topmost gobblet at the position, as well as who owns it <para />
		/// NOTE Player gets set to non-owned if no piece is present
		/// </summary>
		/// <param name="X and Y">Position to get pices from</param>
		/// <param name="Player">Side who owns the piece</param>
		/// <param name="Size">Size of the piece found</param>
		public void GetTopGobblet(int X, int Y, out EGobblet Player, out int Size)
		{
			// With an empty cell this returns None and size 0, so check Player rather than Size to
			// tell empty from a size-0 piece.
			Player = EGobblet.None;
			Size = 0;

			for (int i = 3; i >= 0; --i)
			{
				if (Board[X, Y, i] != EGobblet.None)
				{
					//Found a piece, assign values and break
					Player = Board[X, Y, i];
					Size = i;
					break;
				}
			}
		}

		/// <summary>
		/// Removes the topmost (visible) gobblet from the array (from whoever owns it), and updates the color to display correctly
		/// </summary>
		/// <param name="X and Y">Position to remove the piece from</param>
		public void RemoveTopGobblet(int X, int Y)
		{
			//Actually remove the piece
			for (int i = 3; i >= 0; --i)
			{
				// Only the topmost piece is cleared. On an empty cell nothing changes.
				if (Board[X, Y, i] != EGobblet.None)
				{
					//Found a piece, remove from data structure and break
					Board[X, Y, i] = EGobblet.None;
					break;
				}
			}

			UpdateBoardColor(X, Y);
		}

		/// <summary>
		/// Updates the visual representation of a board square according to the game logic
		/// </summary>
		/// <param name="X and Y">Location to update color on</param>
		public void UpdateBoardColor(int X, int Y)
		{
			//Set to empty
			PixelMaster.PixelGrid[X, Y] = (int)EGobbletPixel.Background;

			//Find top tile
			for (int i = 3; i >= 0; --i)
			{
				if (Board[X, Y, i] != EGobblet.None)
				{
					//Found a piece, set the proper color
					if (Board[X, Y, i] == EGobblet.Player1)
					{
						if (i == 3)
							PixelMaster.PixelGrid[X, Y] = (int)EGobbletPixel.Player1_Size4;
						else if (i == 2)
							PixelMaster.PixelGrid[X, Y] = (int)EGobbletPixel.Player1_Size3;
						else if (i == 1)
							PixelMaster.PixelGrid[X, Y] = (int)EGobbletPixel.Player1_Size2;
						else
							PixelMaster.PixelGrid[X, Y] = (int)EGobbletPixel.Player1_Size1;
					}
					else
					{
						if (i == 3)
							PixelMaster.PixelGrid[X, Y] = (int)EGobbletPixel.Player2_Size4;
						else if (i == 2)
							PixelMaster.PixelGrid[X, Y] = (int)EGobbletPixel.Player2_Size3;
						else if (i == 1)
							PixelMaster.PixelGrid[X, Y] = (int)EGobbletPixel.Player2_Size2;
						else
							PixelMaster.PixelGrid[X, Y] = (int)EGobbletPixel.Player2_Size1;
					}
					break;
				}
			}
		}

		public int GetGobbletSizeFromColor(int Color)
		{
			switch ((EGobbletPixel)Color)
			{
				case EGobbletPixel.Player1_Size1:
					return 0;
				case EGobbletPixel.Player1_Size2:
					return 1;
				case EGobbletPixel.Player1_Size3:
					return 2;
				case EGobbletPixel.Player1_Size4:
					return 3;
				case EGobbletPixel.Player2_Size1:
					return 0;
				case EGobbletPixel.Player2_Size2:
					return 1;
				case EGobbletPixel.Player2_Size3:
					return 2;
				case EGobbletPixel.Player2_Size4:
					return 3;
				default:
					// -1 for empty, highlight or marker colours, which matches the empty value
					// used in the drop size check.
					return -1;
			}
		}

		public EGobblet GetGobbletOwnerFromColor(int Color)
		{
			switch ((EGobbletPixel)Color)
			{
					//Player1 pieces
				case EGobbletPixel.Player1_Size1:
				case EGobbletPixel.Player1_Size2:
				case EGobbletPixel.Player1_Size3:
				case EGobbletPixel.Player1_Size4:
					return EGobblet.Player1;
					//Player2 pieces
				case EGobbletPixel.Player2_Size1:
				case EGobbletPixel.Player2_Size2:
				case EGobbletPixel.Player2_Size3:
				case EGobbletPixel.Player2_Size4:
					return EGobblet.Player2;
			}

			return EGobblet.None;
		}

		public bool Load(string[] paramNames, string[] paramValues)
		{
			return false;
		}
		#endregion
	}
}
