/*
 * Runs a two-step selection menu, game first and then visualizer, with fades between steps, and
 * reports the chosen indices. Update reads pad 0 and moves between the selection states and into
 * fades. Draw times each fade from fadeStartTime and advances the state when a fade ends, so both
 * must be called every frame. SetNames supplies the name arrays and Reset puts the menu into its
 * start state. LoadGraphicsContent lays out a top box showing the current choices and a bottom box
 * listing names; Update returns false once the closing fade has finished.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace BeautifulPixels
{
    class MenuManager
    {
        GraphicsDeviceManager graphics;
        ContentManager content;

        SpriteBatch sprites;
        SpriteFont font;
        Texture2D menuTexture;
        string[] gameNames, visualizerNames;

        /// <summary>
        /// Carries pad state between calls to PixelAPI.CheckButtons and CheckDirections, which take
        /// it by reference; Reset clears it and sets its CursorSpeed.
        /// </summary>
        PixelAPI.PadState PreviousState;

        public void Initialize(GraphicsDeviceManager graphics_, ContentManager content_)
        {
            graphics = graphics_;
            content = content_;
        }
        /// <summary>
        /// Content loads only when loadAllContent is set, but the layout is recomputed on every
        /// call from the font, the texture and the current viewport.
        /// </summary>
        public void LoadGraphicsContent(bool loadAllContent)
        {
            if (loadAllContent)
            {
                sprites = new SpriteBatch(graphics.GraphicsDevice);
                font = content.Load<SpriteFont>(@"MenuManager\Courier12Font");
                menuTexture = content.Load<Texture2D>(@"MenuManager\PixelUISmall");
            }

            // Every line is measured as if it were longestString, so the boxes have a fixed width
            // whichever names are shown.
            lineSize = font.MeasureString(longestString);
            // A third of the texture is one border cell of the nine-slice frame drawn by
            // DrawMenuBackground, and it serves as the padding inside both boxes.
            lineOffset.X = menuTexture.Width / 3.0f;
            lineOffset.Y = menuTexture.Height / 3.0f;

            float topMenuWidth = lineSize.X + lineOffset.Y * 2;
            float topMenuHeight = 2 * lineSize.Y + lineOffset.Y * 2;
            GetCenteredRect(topMenuWidth, topMenuHeight, ref topMenuRect);

            // The bottom box fits maxNumGames lines.
            float bottomMenuHeight = maxNumGames * lineSize.Y + lineOffset.Y * 2;
            GetCenteredRect(topMenuWidth, bottomMenuHeight, ref bottomMenuRect);

            // Both boxes start centred; moving the top up by half the bottom's height and the
            // bottom down by half the top's makes them touch, with the pair centred as a whole. On
            // a 600-high viewport with heights 100 and 200, the top spans 150–250 and the bottom
            // 250–450.
            topMenuRect.Y -= (int)(bottomMenuHeight / 2);
            bottomMenuRect.Y += (int)(topMenuHeight / 2);
        }
        public void UnloadGraphicsContent(bool unloadAllContent)
        {
          
        }

        public void SetNames(string[] gameNames_, string[] visualizerNames_)
        {
            gameNames = gameNames_;
            visualizerNames = visualizerNames_;
        }
        /// <summary>
        /// SETUP makes the next Update start the fade-in, and nextState sends that fade-in to game
        /// selection; both choices and the cursor return to the first entry.
        /// </summary>
        public void Reset()
        {
            PreviousState.Reset();
            PreviousState.CursorSpeed = 0.1f;

            state = MENUSTATE_SETUP;
            nextState = MENUSTATE_GAMESELECT;

            selectedGame = 0;
            selectedVisualizer = 0;
            cursorPos = 0;
        }

        /// <summary>
        /// Returns true while the menu should stay open; the outputs always carry the current
        /// selections, including on the recursive path. Input is read only in the two selection
        /// states; during fades, only the closing fade's timeout changes anything here.
        /// </summary>
        public bool Update(GameTime gameTime, out int gameSelection, out int visualizerSelection)
        {
            float time = (float)gameTime.TotalGameTime.TotalSeconds;
            // The first call after Reset stamps the fade start; Draw then runs the fade-in.
            if (state == MENUSTATE_SETUP)
            {
                fadeStartTime = time;
                state = MENUSTATE_FADEIN;
            }

            bool stayOpen = true;
            if (state == MENUSTATE_GAMESELECT)
            {
                // With one game there is nothing to choose, so it jumps to visualizer selection
                // without a fade and reruns Update so that state is handled in the same frame.
                if (gameNames.Length == 1)
                {
                    selectedGame = 0;
                    cursorPos = 0;
                    state = MENUSTATE_VISUALIZERSELECT;
                    return Update(gameTime, out gameSelection, out visualizerSelection);
                }

                // Check button inputs
                bool A, B, X, Y;
                PixelAPI.CheckButtons(0, out A, out B, out X, out Y, ref PreviousState);

                // Select game
                if (A)
                {
                    // Confirming starts a fade-out whose second half, switched by Draw, lands on
                    // visualizer selection; the cursor restarts at the first visualizer.
                    selectedGame = cursorPos;
                    state = MENUSTATE_FADEOUT;
                    nextState = MENUSTATE_VISUALIZERSELECT;
                    fadeStartTime = time;
                    cursorPos = 0;
                    stayOpen = true;
                }

                // Check direction inputs
                bool U, D, L, R;
                PixelAPI.CheckDirections(0, out L, out R, out U, out D, ref PreviousState);

                // Menu scrolling
                if (state == MENUSTATE_GAMESELECT && D && cursorPos < gameNames.Length - 1)
                {
                    // The state check blocks scrolling in the frame that confirmed a choice, and
                    // the bounds keep cursorPos a valid index into gameNames.
                    ++cursorPos;
                }
                else if (state == MENUSTATE_GAMESELECT && U && cursorPos > 0)
                {
                    --cursorPos;
                }

                // Keep game selection sane
                if (selectedGame > gameNames.Length - 1)
                    selectedGame = gameNames.Length - 1;
            }
            else if (state == MENUSTATE_VISUALIZERSELECT)
            {
                // With one visualizer the menu closes at once with index 0; input handling below
                // still runs in this frame.
                if (visualizerNames.Length == 1)
                {
                    selectedVisualizer = 0;
                    stayOpen = false;
                }

                // Check button inputs
                bool A, B, X, Y;
                PixelAPI.CheckButtons(0, out A, out B, out X, out Y, ref PreviousState);

                // Select visualizer
                if (A)
                {
                    // The closing fade's nextState is itself, so Draw keeps it there once the fade
                    // ends, and the timeout below closes the menu.
                    selectedVisualizer = cursorPos;
                    cursorPos = 0;
                    state = MENUSTATE_FADEOUT_FINAL;
                    nextState = MENUSTATE_FADEOUT_FINAL;
                    fadeStartTime = time;
                }

                // Go back to game select
                if (B)
                {
                    // B is checked after A, so pressing both in one frame returns to game
                    // selection; the cursor goes back onto the game already chosen.
                    cursorPos = selectedGame;

                    state = MENUSTATE_FADEOUT;
                    nextState = MENUSTATE_GAMESELECT;
                    fadeStartTime = time;
                    stayOpen = true;
                }

                // Check direction inputs
                bool U, D, L, R;
                PixelAPI.CheckDirections(0, out L, out R, out U, out D, ref PreviousState);

                // Menu scrolling
                if (state == MENUSTATE_VISUALIZERSELECT && D && cursorPos < visualizerNames.Length - 1)
                {
                    ++cursorPos;
                }
                else if (state == MENUSTATE_VISUALIZERSELECT && U && cursorPos > 0)
                {
                    --cursorPos;
                }
            }
            else if (state == MENUSTATE_FADEOUT_FINAL)
            {
                // Closes after one fadeDuration, the same length Draw uses for the closing fade.
                if ((time - fadeStartTime) > fadeDuration)
                    stayOpen = false;
            }

            gameSelection = selectedGame;
            visualizerSelection = selectedVisualizer;
            return stayOpen;
        }
        /// <summary>
        /// Besides drawing, this advances fade states, so the menu stays in a fade until Draw runs.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            float time = (float)gameTime.TotalGameTime.TotalSeconds;

            sprites.Begin();

            Color cBack = Color.White, cText = Color.White, cCursor = Color.White, cThing = Color.Gray, cCursor2 = Color.White;
            // Step transition in two halves: the balance |1 − t/d| falls from 1 to 0 over the
            // first fadeDuration and rises back to 1 over the second. With d = 0.25 s, t = 0.125
            // gives 0.5, t = 0.25 gives 0, and t = 0.5 gives 1. Only the bottom box and list
            // colours fade; the top box and its text stay lit.
            if (state == MENUSTATE_FADEOUT || state == MENUSTATE_FADEIN_FINAL)
            {
                float fadedAmount = time - fadeStartTime;

                // fadeStartTime is not reset at the midpoint, so the second half keeps counting
                // from the same start.
                if (fadedAmount > fadeDuration && state == MENUSTATE_FADEOUT)
                {
                    state = MENUSTATE_FADEIN_FINAL;
                }
                else if (fadedAmount > fadeDuration * 2.0f)
                {
                    state = nextState;
                    fadedAmount = fadeDuration * 2.0f;
                }

                float fadedBalance = Math.Abs(1.0f - (fadedAmount / fadeDuration));
                MultiplyColor(ref cCursor, fadedBalance);
                MultiplyColor(ref cThing, fadedBalance);
                MultiplyColor(ref cCursor2, fadedBalance);
            }
            else if (state == MENUSTATE_FADEIN)
            {
                // The opening fade lasts two fadeDurations; 0.5 × t/d scales every colour from 0
                // up to 1, e.g. 0.25 at t = d/2.
                float fadedAmount = time - fadeStartTime;

                if (fadedAmount > fadeDuration * 2.0f)
                {
                    state = nextState;
                    fadedAmount = fadeDuration * 2.0f;
                }

                float fadedBalance = 0.5f * (fadedAmount / fadeDuration);
                MultiplyColor(ref cBack, fadedBalance);
                MultiplyColor(ref cText, fadedBalance);
                MultiplyColor(ref cCursor, fadedBalance);
                MultiplyColor(ref cThing, fadedBalance);
                MultiplyColor(ref cCursor2, fadedBalance);
            }
            else if (state == MENUSTATE_FADEOUT_FINAL)
            {
                // The closing fade scales everything from 1 to 0 over one fadeDuration, matching
                // the timeout in Update.
                float fadedAmount = time - fadeStartTime;

                if (fadedAmount > fadeDuration)
                {
                    state = nextState;
                    fadedAmount = fadeDuration;
                }

                float fadedBalance = 1.0f - (fadedAmount / fadeDuration);
                MultiplyColor(ref cBack, fadedBalance);
                MultiplyColor(ref cText, fadedBalance);
                MultiplyColor(ref cCursor, fadedBalance);
                MultiplyColor(ref cThing, fadedBalance);
                MultiplyColor(ref cCursor2, fadedBalance);
            }

            // Backgrounds go first; destPos is shared scratch that DrawMenuBackground overwrites,
            // so the text positions are set only afterwards.
            DrawMenuBackground(topMenuRect, cBack);
            DrawMenuBackground(bottomMenuRect, cCursor);

            // Draw game select
            destPos.X = (int)(topMenuRect.X + lineOffset.X);
            destPos.Y = (int)(topMenuRect.Y + lineOffset.Y);
            string thisString = "Game:";
            // While choosing, the top line previews the entry under the cursor; otherwise it shows
            // the committed choice.
            if (state == MENUSTATE_GAMESELECT)
                thisString += " " + gameNames[cursorPos];
            else
                thisString += " " + gameNames[selectedGame];
            sprites.DrawString(font, thisString, destPos, cText);
            destPos.Y += lineSize.Y;

            // Draw visualizer select
            thisString = "Vizualizer:";
            if (state == MENUSTATE_VISUALIZERSELECT)
                thisString += " " + visualizerNames[cursorPos];
            else
                thisString += " " + visualizerNames[selectedVisualizer];
            sprites.DrawString(font, thisString, destPos, cText);

            // Draw game/visualizer list
            int maxThings = 0;
            // At most maxNumGames names are drawn; later entries are not listed.
            if (ShouldListGames() == true)
                maxThings = Math.Min(maxNumGames, gameNames.Length);
            else
                maxThings = Math.Min(maxNumGames, visualizerNames.Length);

            string outString = "?";
            Color lineColor = Color.Red;
            for (int i = 0; i < maxThings; ++i)
            {
                destPos.Y = (int)(bottomMenuRect.Y + lineOffset.Y) + lineSize.Y * i;

                if (ShouldListGames() == true)
                    outString = gameNames[i];
                else
                    outString = visualizerNames[i];

                // Highlighting happens only in the selection states, so no row stands out during
                // fades.
                if (i == cursorPos && ShouldHighlight() == true)
                    lineColor = cCursor2;
                else
                    lineColor = cThing;

                sprites.DrawString(font, outString, destPos, lineColor);
            }

            sprites.End();
        }

        /// <summary>
        /// Centres a box of the given size in the viewport, truncating position and size to whole
        /// pixels.
        /// </summary>
        private void GetCenteredRect(float width, float height, ref Rectangle rect)
        {
            float x, y;
            x = graphics.GraphicsDevice.Viewport.Width;
            y = graphics.GraphicsDevice.Viewport.Height;

            rect.X = (int)((x - width) / 2.0f);
            rect.Y = (int)((y - height) / 2.0f);
            rect.Width = (int)width;
            rect.Height = (int)height;
        }
        /// <summary>
        /// Nine-slice frame: the texture is split into a 3×3 grid of equal cells. Corners are drawn
        /// at natural size, edge cells are stretched along their edge, and the centre cell fills
        /// the interior. The rect must be at least two cells wide and tall, or the stretched sizes
        /// go negative. A 48×48 texture gives 16-pixel cells, so a 200×100 rect gets a 168-wide top
        /// edge, 68-high sides and a 168×68 centre.
        /// </summary>
        private void DrawMenuBackground(Rectangle rect, Color color)
        {
            sourceRect.Width = menuTexture.Width / 3;
            sourceRect.Height = menuTexture.Height / 3;

            //OUTER CORNERS
            //top left
            sourceRect.X = 0;
            sourceRect.Y = 0;
            destPos.X = rect.X;
            destPos.Y = rect.Y;
            sprites.Draw(menuTexture, destPos, sourceRect, color);

            //top right
            sourceRect.X = menuTexture.Width * 2 / 3;
            sourceRect.Y = 0;
            destPos.X = rect.Right - sourceRect.Width;
            destPos.Y = rect.Y;
            sprites.Draw(menuTexture, destPos, sourceRect, color);

            //bottom left
            sourceRect.X = 0;
            sourceRect.Y = menuTexture.Height * 2 / 3;
            destPos.X = rect.X;
            destPos.Y = rect.Bottom - sourceRect.Height;
            sprites.Draw(menuTexture, destPos, sourceRect, color);

            //bottom right
            sourceRect.X = menuTexture.Width * 2 / 3;
            sourceRect.Y = menuTexture.Height * 2 / 3;
            destPos.X = rect.Right - sourceRect.Width;
            destPos.Y = rect.Bottom - sourceRect.Height;
            sprites.Draw(menuTexture, destPos, sourceRect, color);

            //OUTER SIDES
            //top
            sourceRect.X = menuTexture.Width / 3;
            sourceRect.Y = 0;
            destRect.X = rect.X + sourceRect.Width;
            destRect.Y = rect.Y;
            destRect.Width = rect.Width - 2 * sourceRect.Width;
            destRect.Height = sourceRect.Height;
            sprites.Draw(menuTexture, destRect, sourceRect, color);

            //left
            sourceRect.X = 0;
            sourceRect.Y = menuTexture.Height / 3;
            destRect.X = rect.X;
            destRect.Y = rect.Y + sourceRect.Height;
            destRect.Width = sourceRect.Width;
            destRect.Height = rect.Height - 2 * sourceRect.Height;
            sprites.Draw(menuTexture, destRect, sourceRect, color);

            //right
            sourceRect.X = menuTexture.Width * 2 / 3;
            sourceRect.Y = menuTexture.Height / 3;
            destRect.X = rect.Right - sourceRect.Width;
            destRect.Y = rect.Y + sourceRect.Height;
            destRect.Width = sourceRect.Width;
            destRect.Height = rect.Height - 2 * sourceRect.Height;
            sprites.Draw(menuTexture, destRect, sourceRect, color);

            //bottom
            sourceRect.X = menuTexture.Width / 3;
            sourceRect.Y = menuTexture.Height * 2 / 3;
            destRect.X = rect.X + sourceRect.Width;
            destRect.Y = rect.Bottom - sourceRect.Height;
            destRect.Width = rect.Width - 2 * sourceRect.Width;
            destRect.Height = sourceRect.Height;
            sprites.Draw(menuTexture, destRect, sourceRect, color);

            //INSIDE SIDE, we don't have to worry about the corners now
            sourceRect.X = menuTexture.Width / 3;
            sourceRect.Y = menuTexture.Height / 3;
            destRect.X = rect.X + sourceRect.Width;
            destRect.Y = rect.Y + sourceRect.Height;
            destRect.Width = rect.Width - 2 * sourceRect.Width;
            destRect.Height = rect.Height - 2 * sourceRect.Height;
            sprites.Draw(menuTexture, destRect, sourceRect, color);
        }

        /// <summary>
        /// Scales every channel, alpha included, truncating to whole bytes, then packs alpha into
        /// the top byte, followed by red, green and blue; white at 0.5 becomes 127 on each channel.
        /// </summary>
        private void MultiplyColor(ref Color inColor, float multiplier)
        {
            uint R = (byte)(inColor.R * multiplier);
            uint G = (byte)(inColor.G * multiplier);
            uint B = (byte)(inColor.B * multiplier);
            uint A = (byte)(inColor.A * multiplier);

            inColor.PackedValue = R * 0x10000 + G * 0x100 + B + A * 0x1000000;
        }

        /// <summary>
        /// Chooses which list the bottom box shows. In a step transition it shows the list being
        /// left during the first half and the list being entered during the second, so the content
        /// swaps at the midpoint, when the list is fully dark.
        /// </summary>
        private bool ShouldListGames()
        {
            if (state == MENUSTATE_GAMESELECT)
                return true;
            if (state == MENUSTATE_FADEIN_FINAL && nextState == MENUSTATE_GAMESELECT)
                return true;
            if (state == MENUSTATE_FADEOUT && nextState == MENUSTATE_VISUALIZERSELECT)
                return true;
            if (state == MENUSTATE_FADEIN)
                return true;
            return false;
        }
        private bool ShouldHighlight()
        {
            if (state == MENUSTATE_GAMESELECT ||
                state == MENUSTATE_VISUALIZERSELECT)
                return true;
            return false;
        }

        /// <summary>
        /// SETUP lasts only until the first Update. FADEIN_FINAL is the second half of a step
        /// transition, and FADEOUT_FINAL is the closing fade.
        /// </summary>
        const int MENUSTATE_SETUP = -1;
        const int MENUSTATE_GAMESELECT = 0;
        const int MENUSTATE_VISUALIZERSELECT = 1;
        const int MENUSTATE_FADEOUT = 2;
        const int MENUSTATE_FADEIN = 3;
        const int MENUSTATE_FADEOUT_FINAL = 4;
        const int MENUSTATE_FADEIN_FINAL = 5;

        /// <summary>
        /// Value before any Reset; Reset replaces it with SETUP.
        /// </summary>
        int state = MENUSTATE_FADEIN;

        /// <summary>
        /// nextState is the state a fade hands over to when it ends; cursorPos indexes whichever
        /// list is being chosen from.
        /// </summary>
        int cursorPos, nextState;
        int selectedGame, selectedVisualizer;

        Rectangle sourceRect, destRect, topMenuRect, bottomMenuRect;

        Vector2 destPos;

        float fadeStartTime;

        /// <summary>
        /// In seconds; a switch between steps takes twice this, 0.5 s.
        /// </summary>
        float fadeDuration = 0.25f;

        Vector2 lineOffset, lineSize;

        /// <summary>
        /// Only measured, never drawn; its length fixes the width of both boxes.
        /// </summary>
        private string longestString = "This is longest string allowed";
        /// <summary>
        /// Rows in the bottom box, and the cap on how many names are listed.
        /// </summary>
        private int maxNumGames = 10;
    }
}
