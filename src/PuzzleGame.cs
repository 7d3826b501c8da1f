using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using BeautifulPixels;

namespace BeautifulPixels
{
internal class PuzzleGame : GameLogicAPI
	{
		private bool Active = false;
		private int Width = 50;
		private int Height = 50;
		
		private int backgroundX = 0;
		private int backgroundY = 0;
		
		private PixelAPI.PadState padState;
		
		private int paletteCount = 8*64;
		private float speed = 1.0f;
		
		private int ViewportWidth = 21;
		private int ViewportHeight = 21;
		
		private int[,] backgroundGrid = new int[0, 0];
		private PixelAPI PixelMaster;
		private int levelCount = 0;
		private int currentLevel = 0;
		private string[] levelNames;
		private Texture2D[] levelTextures;
		private int[] levelPaletteOffsets;
		
		public void GetSizeRequirements(out int X, out int Y, out int PaletteSize)
		{
			X = ViewportWidth; Y = ViewportHeight; PaletteSize = paletteCount;
		}
		
		/// <summary>
		/// The palette is built per level and laid end to end, so each level's colours sit at an
		/// offset equal to the total colour count of the levels before it.
		/// </summary>
		public void Initialize(PixelAPI PixelMaster_, ContentManager content_)
		{
			PixelMaster = PixelMaster_;
			Active = true;
			Width = PixelMaster.PixelGrid.GetLength(0);
			Height = PixelMaster.PixelGrid.GetLength(1);
			
			levelTextures = new Texture2D[levelCount];
			levelPaletteOffsets = new int[levelCount];
			
			currentLevel = 0;
			
			int globalPaletteCount = 0;
			int paletteOffset = 0;
			
			for (int i = 0; i < levelCount; i++)
			{
				Color[] SharedPalette = new Color[1];
				levelTextures[i] = content_.Load<Texture2D>(@"GameLogic\textures\" + levelNames[i]);
				// This replaces backgroundGrid on every pass, so after the loop it holds the last
				// level's grid, not the first.
				PixelAPI.PalettizeBitmap(levelTextures[i], ref backgroundGrid, ref SharedPalette);
				paletteOffset = levelPaletteOffsets[i] = globalPaletteCount;
				for (int k = 0; k < Math.Min(PixelMaster.Palette.Length - paletteOffset, SharedPalette.Length); k++)
				{
					PixelMaster.Palette[paletteOffset + k] = PixelAPI.ColorToVec3(SharedPalette[k]);
					globalPaletteCount++;
				}
			}
		
		// Rebuilds the grid for level 0, because the loop above left the last level's grid in
		// place. With no levels the grid stays empty.
		if (levelCount > 0)
			LoadLevel(currentLevel);
		}
		
		
		public void LoadLevel(int levelValue)
		{
			//If we are loading a valid new level, update the current level
			if (levelCount > levelValue)
			{
				currentLevel = levelValue;
			}
			
			Color[] SharedPalette = new Color[1];
			
			PixelAPI.PalettizeBitmap(levelTextures[currentLevel], ref backgroundGrid, ref SharedPalette);
			// The level's colours sit at its offset in the palette; index 0 stays transparent.
			for (int x = 0; x < backgroundGrid.GetLength(0); x++)
				for (int y = 0; y < backgroundGrid.GetLength(1); y++)
					if (backgroundGrid[x, y] > 0)
						backgroundGrid[x, y] += levelPaletteOffsets[currentLevel];
		}
		
		//Load the next level, or end the game if this is the last level loaded
		public void NextLevel()
		{
			// Past the last level, the game goes inactive instead of wrapping round.
			if (currentLevel >= levelCount - 1)
				Active = false;
			else
				LoadLevel(currentLevel + 1);
		}
		
		public void Update(GameTime Time)
		{
			bool up, down, left, right;
			
			PixelAPI.CheckDirections(0, out left, out right, out up, out down, ref padState);

			bool a, b, x, y;
			PixelAPI.CheckButtons(0, out a, out b, out x, out y, ref padState);
			
			// Active is set again every frame, so it stays false only while Start is held on pad
			// One.
			if(GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed)
			{
				Active = false;
			} else
			{
				Active = true;
			}
			
			int xMove = 0;
			int yMove = 0;
			
			// Only one axis moves per frame, checked in the order left, right, up, down. The
			// scroll stays between (Width - 1 - grid width) and 1. For example, a 100-wide grid on
			// 50 cells scrolls from -51 to 1.
			if (left && (backgroundX < 1))
			{
				yMove = 0;
				
				if (left)
				{
					xMove = 1;
				}
				
			} else if (right && backgroundX > (backgroundGrid.GetLength(0) * -1 + Width - 1))
			{
				yMove = 0;
				
				if (right)
				{
					xMove = -1;
				}
				
			} else if (up && backgroundY < 1)
			{
				xMove = 0;
				
				if (up)
				{
					yMove = 1;
				}
				
			} else if (down && backgroundY > (backgroundGrid.GetLength(1) * -1 + Height - 1))
			{
				xMove = 0;
				
				if (down)
				{
					yMove = -1;
				}
			}
			
			//If Y is pressed, load the next level. The game ends if there is no next level to load
			if (y)
				NextLevel();
			
			backgroundX += xMove;
			backgroundY += yMove;
			
			// The grid is cleared before the blit because Blit skips index 0 and does not
			// overwrite those cells.
			PixelMaster.ClearGrid(0);

			PixelMaster.Blit(backgroundGrid, backgroundX, backgroundY);
		}
		
		public bool IsActive()
		{
			return Active;
		}
		
		public void Reset()
		{
			padState.Reset();
			// This replaces the 0.2 that Reset sets. At 1.0, a held direction gives one step every
			// frame.
			padState.CursorSpeed = speed;
			
			backgroundX = 0;
			backgroundY = 0;
			
			PixelMaster.ClearGrid(0);
		}
		
		public bool Load(string[] paramNames, string[] paramValues)
		{
			// This is cleared first, so a failed call leaves zero levels.
			levelCount = 0;

			//Make sure the list of names is the same length as the list of values
			if(paramNames == null || paramValues == null || paramNames.Length != paramValues.Length)
			{
				return false;
			}
			
			//Cound how many things we're trying to load
			int i = 0;
			// Levels are counted first so that levelNames can be sized exactly before it is
			// filled.
			for (i = 0; i < paramNames.Length; i++)
			{
				if(paramNames[i] == "Level")
					levelCount++;
			}
			
			//Initialise the array of stirng values for texture names
			levelNames = new string[levelCount];
			
			//Load the parameters into our internal variables
			int j = 0;
			for (i = 0; i < paramNames.Length; i++)
			{
				if(paramNames[i] == "Level")
				{
					levelNames[j] = paramValues[i];
					j++;
				} else if(paramNames[i] == "ViewPortSize")
				{
					// Convert.ToInt32 throws on text that is not a number. One value sets both
					// sides.
					ViewportWidth = ViewportHeight = Convert.ToInt32(paramValues[i]);
				}
			}
			// Sizes below 2 fall back to the default of 21.
			if (ViewportHeight < 2 || ViewportWidth < 2)
			{
				ViewportWidth = ViewportHeight = 21;
			}
			return true;
		}
	}
}
