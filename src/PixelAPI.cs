/*
 * Keeps a grid of palette indices and a palette of RGB colours, plus static helpers that fill
 * them. PalettizeBitmap turns a texture into an index grid and a colour list, CutOutAlpha marks
 * see-through cells, and Blit copies a grid onto PixelGrid at an offset with clipping.
 * CheckButtons and CheckDirections turn gamepad and keyboard input into per-frame events. They
 * keep their memory in a caller-owned PadState passed by ref, so the same PadState must be passed
 * every frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BeautifulPixels
{
	public class PixelAPI
	{
		/// <summary>
		/// Indexed [x, y], and each cell is an index into Palette.
		/// </summary>
		public int[,] PixelGrid;
		public Vector3[] Palette;
		public Vector3 BackgroundColor;
		
		/// <summary>
		/// All cells start at 0 and all palette entries at zero vectors.
		/// </summary>
		public PixelAPI(int X, int Y, int PaletteSize)
		{
			PixelGrid = new int[X,Y];
			Palette = new Vector3[PaletteSize];
			
			BackgroundColor = new Vector3(0.5f, 0.5f, 0.5f);
		}
		
		public void ClearGrid(int Value)
		{
			for (int x = 0; x < PixelGrid.GetLength(0); x++)
			{
				for (int y = 0; y < PixelGrid.GetLength(1); y++)
				{
					PixelGrid[x,y] = Value;
				}
			}
		}
				
		/// <summary>
		/// Player 1 to 4 reads only that pad and 0 combines all four; the keyboard is always ORed
		/// in. An output is true only on the frame its button goes from released to pressed, found
		/// by comparing with the held flags in PreviousState.
		/// </summary>
		public static void CheckButtons(int Player, out bool A, out bool B, out bool X, out bool Y, ref PadState PreviousState)
		{
			bool a = false, b = false, x = false, y = false;
			
			for(int i = 1; i < 5; i++)
			{
				if(Player == i || Player == 0)
				{
					GamePadState State = GamePad.GetState((PlayerIndex)(i - 1));
					if(State.IsConnected)
					{
						a = a || GamePad.GetState((PlayerIndex)(i - 1)).Buttons.A == ButtonState.Pressed;
						b = b || GamePad.GetState((PlayerIndex)(i - 1)).Buttons.B == ButtonState.Pressed;
						x = x || GamePad.GetState((PlayerIndex)(i - 1)).Buttons.X == ButtonState.Pressed;
						y = y || GamePad.GetState((PlayerIndex)(i - 1)).Buttons.Y == ButtonState.Pressed;
					}
				}
			}
			
			a = a || Keyboard.GetState().IsKeyDown(Keys.A);
			b = b || Keyboard.GetState().IsKeyDown(Keys.B);
			x = x || Keyboard.GetState().IsKeyDown(Keys.X);
			y = y || Keyboard.GetState().IsKeyDown(Keys.Y);
			
			A = a && !PreviousState.A;
			B = b && !PreviousState.B;
			X = x && !PreviousState.X;
			Y = y && !PreviousState.Y;
			
			PreviousState.A = a;
			PreviousState.B = b;
			PreviousState.X = x;
			PreviousState.Y = y;
		}
		
		/// <summary>
		/// A fresh press gives a full step of 1 at once. While the input is held, speed-scaled
		/// amounts add up in fX/fY and a step fires whenever they pass a whole unit. Example with
		/// CursorSpeed 0.2 and the D-pad held right: frame one adds 1, so Right fires and fX
		/// returns to 0. Later frames add 0.2 each, so Right fires again about every fifth frame.
		/// </summary>
		public static void CheckDirections(int Player, out bool Left, out bool Right, out bool Up, out bool Down, ref PadState PreviousState)
		{
			Vector2 Directions = new Vector2(0.0f, 0.0f);
			for(int i = 1; i < 5; i++)
			{
				if(Player == i || Player == 0)
				{
					GamePadState State = GamePad.GetState((PlayerIndex)(i - 1));
					if(State.IsConnected)
					{
					
						if (!PreviousState.Left
						&& (GamePad.GetState((PlayerIndex)(i - 1)).ThumbSticks.Left.X < -0.1f
						|| GamePad.GetState((PlayerIndex)(i - 1)).DPad.Left == ButtonState.Pressed))
						{
							Directions.X = -1;
						}
						else if (!PreviousState.Right
						&& (GamePad.GetState((PlayerIndex)(i - 1)).ThumbSticks.Left.X > 0.1f
						|| GamePad.GetState((PlayerIndex)(i - 1)).DPad.Right == ButtonState.Pressed))
						{
							Directions.X = 1;
						}
						else
						{
							Directions.X += GamePad.GetState((PlayerIndex)(i - 1)).ThumbSticks.Left.X * PreviousState.CursorSpeed;
							Directions.X -= GamePad.GetState((PlayerIndex)(i - 1)).DPad.Left == ButtonState.Pressed ? PreviousState.CursorSpeed : 0.0f;
							Directions.X += GamePad.GetState((PlayerIndex)(i - 1)).DPad.Right == ButtonState.Pressed ? PreviousState.CursorSpeed : 0.0f;
						}
					
					
					
					
						// Y grows downward, so up is -1. The continue skips the held-movement
						// lines below for this pad only, and the loop still goes on to the next
						// pad.
						if(!PreviousState.Up)
						{
							if (GamePad.GetState((PlayerIndex)(i - 1)).ThumbSticks.Left.Y > 0.1f
							|| GamePad.GetState((PlayerIndex)(i - 1)).DPad.Up == ButtonState.Pressed)
							{
								Directions.Y = -1;
								continue;
							}
						}
						if(!PreviousState.Down)
						{
							if (GamePad.GetState((PlayerIndex)(i - 1)).ThumbSticks.Left.Y < -0.1f
							|| GamePad.GetState((PlayerIndex)(i - 1)).DPad.Down == ButtonState.Pressed)
							{
								Directions.Y = 1;
								continue;
							}
						}
					
						Directions.Y -= GamePad.GetState((PlayerIndex)(i - 1)).ThumbSticks.Left.Y * PreviousState.CursorSpeed;
						Directions.Y -= GamePad.GetState((PlayerIndex)(i - 1)).DPad.Up == ButtonState.Pressed ? PreviousState.CursorSpeed : 0.0f;
						Directions.Y += GamePad.GetState((PlayerIndex)(i - 1)).DPad.Down == ButtonState.Pressed ? PreviousState.CursorSpeed : 0.0f;
					}
				}
			}
			// Arrow keys are applied after the pads: a fresh press overwrites the axis total with
			// ±1, while a held key adds CursorSpeed.
			if (Keyboard.GetState().IsKeyDown(Keys.Left) && !PreviousState.Left)
				Directions.X = -1;
			else if (Keyboard.GetState().IsKeyDown(Keys.Left))
				Directions.X -= PreviousState.CursorSpeed;
			if (Keyboard.GetState().IsKeyDown(Keys.Right) && !PreviousState.Right)
				Directions.X = 1;
			else if (Keyboard.GetState().IsKeyDown(Keys.Right))
				Directions.X += PreviousState.CursorSpeed;
			if (Keyboard.GetState().IsKeyDown(Keys.Up) && !PreviousState.Up)
				Directions.Y = -1;
			else if (Keyboard.GetState().IsKeyDown(Keys.Up))
				Directions.Y -= PreviousState.CursorSpeed;
			if (Keyboard.GetState().IsKeyDown(Keys.Down) && !PreviousState.Down)
				Directions.Y = 1;
			else if (Keyboard.GetState().IsKeyDown(Keys.Down))
				Directions.Y += PreviousState.CursorSpeed;
				
			PreviousState.fX += Directions.X;
			PreviousState.fY += Directions.Y;
				
			// Movement below 0.01 counts as released and drops any leftover fraction, so the next
			// press starts from zero.
			if (Directions.X < 0.01f && Directions.X > -0.01f)
				PreviousState.fX = 0.0f;
			if (Directions.Y < 0.01f && Directions.Y > -0.01f)
				PreviousState.fY = 0.0f;
				
			Left = false; Right = false; Up = false; Down = false;
				
			// Each loop sets its flag at most once but removes every whole unit, so a large
			// build-up does not carry into later frames.
			while (PreviousState.fX >= 1.0f)
			{
				Right = true;
				PreviousState.fX -= 1.0f;
			}
			while (PreviousState.fX <= -1.0f)
			{
				Left = true;
				PreviousState.fX += 1.0f;
			}
			while (PreviousState.fY <= -1.0f)
			{
				Up = true;
				PreviousState.fY += 1.0f;
			}
			while (PreviousState.fY >= 1.0f)
			{
				Down = true;
				PreviousState.fY -= 1.0f;
			}
				
				
			// These flags decide next frame whether a press is fresh, and they follow the movement
			// total rather than the raw input.
			PreviousState.Left = Directions.X < -0.01f;
			PreviousState.Right = Directions.X > 0.01f;
			PreviousState.Up = Directions.Y < -0.01f;
			PreviousState.Down = Directions.Y > 0.01f;
		}
		
		/// <summary>
		/// Frame-to-frame memory for the input helpers: held flags, fractional step build-up, and
		/// CursorSpeed, the per-frame scale for held movement.
		/// </summary>
		public struct PadState
		{
			public bool A;
			public bool B;
			public bool X;
			public bool Y;
			
			public bool Left;
			public bool Right;
			public bool Up;
			public bool Down;
			
			public float fX;
			public float fY;
			
			public float CursorSpeed;
			
			public void Reset()
			{
				// Buttons start as held, so a button already down at reset only counts after it is
				// released and pressed again.
				A = true; B = true; X = true; Y = true;
				Left = false; Right = false; Up = false; Down = false;
				fX = 0.0f; fY = 0.0f;
				CursorSpeed = 0.2f;
			}
		}
		
		/// <summary>
		/// Colours already in palette keep their indices. Each new exact colour, alpha included, is
		/// appended in row order, and the returned palette holds the starting entries followed by
		/// the new ones. The lookup is linear, so the cost grows with pixels times distinct
		/// colours.
		/// </summary>
		public static void PalettizeBitmap(Texture2D image, ref int[,] grid, ref Color[] palette)
		{
			int paletteCount = 0;
			
			int width = image.Width;
			int height = image.Height;
			
			// Sized for the worst case, where every pixel is a new colour.
			Color[] buffer = new Color[width * height + palette.Length];
			Color[] data = new Color[width * height];
			image.GetData(data);
			
			grid = new int[width, height];
			
			for (int i = 0; i < palette.Length; i++)
			{
				buffer[i] = palette[i];
				paletteCount++;
			}
			
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					bool success = false;
					
					for (int z = 0; z < paletteCount; z++)
					{
						if (data[x + y * width] == buffer[z])
						{
							grid[x, y] = z;
							success = true;
							break;
						}
					}
					
					if (!success)
					{
						buffer[paletteCount] = data[x + y * width];
						grid[x, y] = paletteCount;
						paletteCount++;
					}
				}
			}
			
			palette = new Color[paletteCount];
			
			for (int i = 0; i < paletteCount; i++)
			{
				palette[i] = buffer[i];
			}
		}
		
		/// <summary>
		/// Source cells of 0 or less are skipped, so they act as transparent. Example: a 21-wide
		/// target, a 50-wide source and destX -10 give left 0, right 20 and a skip of 10, so source
		/// columns 10 to 30 land in columns 0 to 20. With destX 25, left is 21 and right is 20, so
		/// nothing is copied.
		/// </summary>
		public void Blit(int[,] sourceGrid, int destX, int destY)
		{
			// These are last indices rather than lengths, so right and bottom are inclusive
			// bounds.
			int AvailableWidth = PixelGrid.GetLength(0) - 1;
			int SourceWidth = sourceGrid.GetLength(0) - 1;
			int AvailableHeight = PixelGrid.GetLength(1) - 1;
			int SourceHeight = sourceGrid.GetLength(1) - 1;
			int left = Math.Min(Math.Max(0, destX), AvailableWidth + 1);
			int right = Math.Max(Math.Min(AvailableWidth, destX + SourceWidth), -1);
			int top = Math.Min(Math.Max(0, destY), AvailableHeight + 1);
			int bottom = Math.Max(Math.Min(AvailableHeight, destY + SourceHeight), -1);
			int pixelsToSkipX = Math.Min(Math.Max(0, -destX), SourceWidth);
			int pixelsToSkipY = Math.Min(Math.Max(0, -destY), SourceHeight);
			
			for (int y = 0; y <= bottom - top; y++)
			{
				for (int x = 0; x <= right - left; x++)
				{
					if (sourceGrid[pixelsToSkipX + x, pixelsToSkipY + y] > 0)
						PixelGrid[left + x, top + y] = sourceGrid[pixelsToSkipX + x, pixelsToSkipY + y];
				}
			}
		}
		
		/// <summary>
		/// Cells whose colour has alpha at or below alphaRef become -1, which Blit then skips.
		/// Every cell must index into palette, so the grid must not have been cut already.
		/// </summary>
		public static void CutOutAlpha(ref int[,] grid, Color[] palette, byte alphaRef)
		{
			for (int y = 0; y < grid.GetLength(1); y++)
			{
				for (int x = 0; x < grid.GetLength(0); x++)
				{
					if (palette[grid[x, y]].A <= alphaRef)
						grid[x, y] = -1;
				}
			}
		}
		
		public static Vector3 ColorToVec3(Color source)
		{
			// Alpha is dropped, and each channel is scaled from 0–255 to 0–1.
			return new Vector3(source.R/255f, source.G/255f, source.B/255f);
		}
		
		/// <summary>
		/// Hue, saturation and value all come out in 0 to 1. Example: magenta (1, 0, 1) takes the
		/// red branch, giving (0 - 1) / 1 = -1, then -1/6, which wraps to about 0.833.
		/// </summary>
		public static void RGBtoHSV(float red, float green, float blue, out float hue, out float sat, out float val)
		{
			float min = Math.Min(Math.Min(red, green), blue);
			float max = Math.Max(Math.Max(red, green), blue);
			float delta = max - min;
			
			val = max;
			
			// Black and greys have no hue or saturation, so both are set to zero.
			if (delta <= 0.0f)
			{
				sat = 0.0f;
				hue = 0.0f;
				return;
			}
			
			sat = delta / max;
			
			if (red == max)
				hue = (green - blue)/ delta;
			else if (green == max)
				hue = 2.0f + (blue - red) / delta;
			else
				hue = 4.0f + (red - green) / delta;
			
			hue /= 6.0f;
			
			while (hue < 0.0f)
				hue += 1.0f;
			while (hue > 1.0f)
				hue -= 1.0f;
		}
		
		public static void PackColor(ref Color color, float red, float green, float blue)
		{
			// Red goes in bits 16–23, green in 8–15 and blue in 0–7, with the top byte fixed at
			// 0xFF. Components are expected in 0 to 1.
			color.PackedValue = (uint)(((byte)(red * 255.0f)) * 65536 + ((byte)(green * 255.0f)) * 256 + ((byte)(blue * 255.0f)) + 0xFF000000);
		}
	}
}
