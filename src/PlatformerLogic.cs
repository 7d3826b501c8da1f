/*
 * Runs a side-scrolling platformer on a pixel grid, where each grid cell holds a palette index
 * rather than a colour. Levels are built from images during Initialize: each pixel colour becomes
 * terrain in Level.bkg, and lime and yellow pixels also become Plodder and coin objects. Each
 * Update reads the gamepad, steps every object's physics one pixel at a time against terrain and
 * other objects, and centres a Window on the player. It then draws terrain, objects and the coin
 * bar into the grid, and recolours or dims the palette for pulsing, death fades and fade-in. Load
 * must run before Initialize, because Initialize reads the level names and sizes that Load stores.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections;
using System.Globalization;
using Microsoft.Xna.Framework.Input;

namespace BeautifulPixels
{
    /// <summary>
    /// Platformer game mode. Loads levels from images and reacts to input
    /// </summary>
    class PlatformerLogic : GameLogicAPI
    {
        /// <summary>
        /// False until Initialize runs; set false again when Start is pressed, which ends the mode
        /// for whoever polls IsActive.
        /// </summary>
        private bool active = false;
        /// <summary>
        /// Default to 40 in Load and are overwritten in Initialize with the real pixel grid
        /// dimensions.
        /// </summary>
        private int width, height;
        private PixelAPI pixelMaster;
        /// <summary>
        /// Multiplies game seconds into the time unit used by physics, jumps and the out-of-bounds
        /// timer. With the default of 10, one second is 10 units.
        /// </summary>
        private float timeScalar;

        /// <summary>
        /// Template player. Load writes tuned maximum speeds into it, and Reset clones it so every
        /// life starts from these values with fresh state.
        /// </summary>
        private PlayerObject playerClean = new PlayerObject();
        private PlayerObject player;
        public ContentManager content;
        /// <summary>
        /// Names of level images in the order Load received them. The list in the next line holds
        /// the built levels at the same indices.
        /// </summary>
        private ArrayList levelFileNames = new ArrayList();
        private ArrayList levels = new ArrayList();
        private Level level;

        Vector3[] staticPalette;
        Window window;

        float levelForceX = 0;
        /// <summary>
        /// Gravity, added as a force to every object each frame. Positive y points down the screen.
        /// </summary>
        float levelForceY = 0.8f;

        /// <summary>
        /// Scaled time at which the player first went out of bounds or died; 0 means no countdown
        /// is running.
        /// </summary>
        float outOfBoundsTime = 0.0f;
        /// <summary>
        /// Scaled units before an automatic Reset; 20 units is 2 seconds at the default time
        /// scalar.
        /// </summary>
        float outOfBoundsLimit = 20.0f;

        float lastTime = 0f;

        int currentLevel = 0;

        /// <summary>
        /// Unscaled time of the last reset for the fade-in. -1 means Update should stamp the
        /// current time on its next call.
        /// </summary>
        private float lastReset;

        public void GetSizeRequirements(out int X, out int Y, out int PaletteSize)
        {
            // Size Load chose, not yet the grid size when called before Initialize.
            X = width;
            Y = height;
            // One palette entry per EBkgType value before Max, so grid values can be used directly
            // as palette indices.
            PaletteSize = (int)EBkgType.Max;
        }

        private void InitializeStaticPalette()
        {
            // Every entry starts black, so any type without an explicit colour below renders
            // black.
            staticPalette = new Vector3[(int)EBkgType.Max];

            for (int i = 0; i < (int)EBkgType.Max; i++)
            {
                staticPalette[i] = Color.Black.ToVector3();
            }

            staticPalette[(int)EBkgType.Empty] = Color.Black.ToVector3();
            staticPalette[(int)EBkgType.Wall] = Color.Gray.ToVector3();
            staticPalette[(int)EBkgType.Start] = Color.Purple.ToVector3();
            staticPalette[(int)EBkgType.End] = Color.Magenta.ToVector3();
            staticPalette[(int)EBkgType.Water] = Color.Blue.ToVector3();
            staticPalette[(int)EBkgType.Ice] = Color.White.ToVector3();
            staticPalette[(int)EBkgType.Plodder] = Color.Lime.ToVector3();
            staticPalette[(int)EBkgType.Lava] = Color.Red.ToVector3();
            // Player shares white with Ice here, but UpdatePalette overwrites the Player entry
            // with a pulse every frame.
            staticPalette[(int)EBkgType.Player] = Color.White.ToVector3();

            staticPalette[(int)EBkgType.Coin] = Color.Yellow.ToVector3();
            staticPalette[(int)EBkgType.CollectedCoin] = new Vector3(0.5f, 0.5f, 0.0f);
        }

        private void SetPulseColor(EBkgType type, Vector3 color1, Vector3 color2, float period, float time)
        {
            // Maps time onto a 0 to 1 sine wave with the given period. For example, at time =
            // period/4 the sine is 1 and lerp is 1, giving color1. At time 0 lerp is 0.5, an even
            // mix, and at 3/4 period it is pure color2.
            float lerp = (float)Math.Sin((time / period) * Math.PI * 2)*0.5f + 0.5f;
            float r = color1.X * lerp + color2.X * (1-lerp);
            float g = color1.Y * lerp + color2.Y * (1-lerp);
            float b = color1.Z * lerp + color2.Z * (1-lerp);
            pixelMaster.Palette[(int)type].X = r;
            pixelMaster.Palette[(int)type].Y = g;
            pixelMaster.Palette[(int)type].Z = b;
        }

        /// <summary>
        /// Update the palette once per frame
        /// </summary>
        public void UpdatePalette(float time)
        {
            // Restores the base colours first, so the pulses below and any DimPalette scaling from
            // the previous frame do not compound.
            for (int i = 0; i < pixelMaster.Palette.Length; i++)
            {
                pixelMaster.Palette[i] = staticPalette[i];
            }

            Color playerColor1 = Color.White;
            Color playerColor2 = Color.Yellow;
            float playerPeriod;

            // Death states are checked in priority order: bleeding from a Plodder, then charred
            // from lava. Each changes the player's pulse colours and speed.
            if (player.bleeding)
            {
                playerColor1 = Color.Red;
                playerPeriod = 0.5f;
            }
            else if (player.charred)
            {
                playerColor1 = Color.DimGray;
                playerColor2 = Color.DarkGoldenrod;
                playerPeriod = 2.0f;
            }
            else
            {
                playerColor1 = Color.White;
                playerPeriod = 1.0f;
            }

            // Pulses use unscaled game seconds, so their periods are real seconds whatever the
            // time scalar is.
            SetPulseColor(EBkgType.Player, playerColor1.ToVector3(), playerColor2.ToVector3(), playerPeriod, time);

            SetPulseColor(EBkgType.Lava, Color.Red.ToVector3(), Color.DarkRed.ToVector3(), 1.2f, time);

            SetPulseColor(EBkgType.Coin, Color.Yellow.ToVector3(), Color.LightYellow.ToVector3(), 0.3f, time);

        }

        /// <summary>
        /// Set up the game, load the levels and start the first one
        /// </summary>
        /// <param name="PixelMaster_">the pixel master</param>
        /// <param name="content_">the content manager used to load the levels</param>
        public void Initialize(PixelAPI PixelMaster_, ContentManager content_)
        {
            pixelMaster = PixelMaster_;
            content = content_;
            active = true;

            // Grid dimension 0 is x and dimension 1 is y, matching PixelGrid[x, y] writes in
            // Window.
            width = pixelMaster.PixelGrid.GetLength(0);
            height = pixelMaster.PixelGrid.GetLength(1);
            window = new Window(pixelMaster, width, height);

            InitializeStaticPalette();

            // Each texture is disposed right after Level copies its pixel colours, so no Level
            // keeps a reference to it.
            for (int i = 0; i < levelFileNames.Count; i++)
            {
                string filename = (string)levelFileNames[i];
                Texture2D tex = content.Load<Texture2D>("PlatformerResources\\"+filename);
                levels.Add(new Level(tex));
                tex.Dispose();
            }

            // Sets the palette before the first frame, since UpdatePalette only runs inside
            // Update.
            for (int i = 0; i < pixelMaster.Palette.Length; i++)
            {
                pixelMaster.Palette[i] = staticPalette[i];
            }

            // Needs at least one loaded level; with an empty list, levels[0] in StartLevel throws
            // ArgumentOutOfRangeException.
            StartLevel(0);

        }

        public void StartLevel(int index)
        {
            // Any index outside the loaded range falls back to level 0, so reaching the End of the
            // last level restarts the first.
            if (index < 0 || index >= levels.Count)
            {
                currentLevel = 0;
            }
            else
            {
                currentLevel = index;
            }
            

            level = (Level)levels[currentLevel];
            Reset();
        }

        /// <summary>
        /// Determines if the game is active
        /// </summary>
        /// <returns>true if active, false otherwise</returns>
        public bool IsActive()
        {
            return active;
        }

        public void Reset()
        {
            // When the level has no Start pixel, FindStart leaves both values at -1 and the player
            // spawns off the top-left corner.
            int startx, starty;
            level.FindStart(out startx, out starty);
            player = (PlayerObject)playerClean.Clone();
            player.x = startx;
            // FindStart gives the free cell above the start pixel. The player is placed by its
            // top-left corner, so its bottom row sits on that cell, standing on the start pixel.
            player.y = starty - player.height + 1;

            // The player is added first and so sits at index 0, ahead of the fresh clones of the
            // level's coins and Plodders.
            level.objects.Clear();
            level.objects.Add(player);
            level.PopulateObjectArray();

            // Makes the next Update restart the fade-in from black.
            lastReset = -1f;
        }

        /// <summary>
        /// Scales every colour towards black. For example, amount 0.25 turns gray (about 0.5) into
        /// about 0.125. UpdatePalette rebuilds the palette each frame, so the scaling does not
        /// accumulate.
        /// </summary>
        private void DimPalette(float amount)
        {
            for (int i = 0; i < pixelMaster.Palette.Length; i++)
            {
                pixelMaster.Palette[i].X *= amount;
                pixelMaster.Palette[i].Y *= amount;
                pixelMaster.Palette[i].Z *= amount;
            }
        }

        /// <summary>
        /// Update the game
        /// </summary>
        /// <param name="Time">the time passed in</param>
        public void Update(GameTime Time)
        {
            float totalTime = (float)Time.TotalGameTime.TotalSeconds;
            // Physics, jumps and the out-of-bounds countdown run on this scaled time. For example,
            // at 60 frames per second with scalar 10, deltaTime is about 0.167 units.
            float time = totalTime * timeScalar;
            if (lastReset < 0f)
            {
                lastReset = totalTime;
            }
            float deltaTime = time - lastTime;

            // Palette is rebuilt before any dimming later in this frame, which then scales the
            // fresh colours.
            UpdatePalette(totalTime);

            bool A, B, X, Y;
            PixelAPI.CheckButtons(0, out A, out B, out X, out Y, ref lastState);

            GamePadState state = GamePad.GetState(PlayerIndex.One);

            // Start ends the mode at once, skipping physics and drawing for this frame.
            if (state.Buttons.Start == ButtonState.Pressed)
            {
                active = false;
                return;
            }

            bool keyPressed = false;

            // Stick X is in -1 to 1 and is passed straight on as the horizontal force.
            float horizMove = GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.X;
            // Must run before Jump. It recomputes wallHug for this frame, and Jump reads that flag
            // to choose between a wall jump and a normal jump.
            player.ControlHorizontal(level, horizMove);
            if (A)
            {
                player.Jump(level, time);
            }

            // Any input this frame holds off the out-of-bounds countdown below; death still starts
            // it.
            keyPressed = A || horizMove != 0;

            

            int numberOfCoins = 0;

            for (int i = 0; i < level.objects.Count; i++)
            {
                GameObject obj1 = (GameObject)level.objects[i];
                // Gravity is added to every object, but CoinObject's empty CommitForce drops it,
                // so coins never move.
                obj1.ApplyForce(levelForceX, levelForceY);
                obj1.CommitForce(level, deltaTime);

                bool recalc = false;
                // ApplyAccumulation moves at most one pixel per call and reports whether a whole
                // pixel of movement is still pending, so fast objects take several steps per
                // frame. Each step is checked on its own against lava and other objects.
                do
                {
                    int deltaX, deltaY;
                    recalc = obj1.ApplyAccumulation(level, out deltaX, out deltaY);
                    bool valid = true;

                    // CheckMove kills the object if the next position touches lava. It returns
                    // true in every case, so it never zeroes the step here; terrain blocking
                    // already happened inside ApplyAccumulation.
                    if (!level.CheckMove(obj1, deltaX, deltaY))
                    {
                        valid = false;
                        deltaX = 0;
                        deltaY = 0;
                    }

                    for (int j = 0; j < level.objects.Count; j++)
                    {
                        if (i != j)
                        {
                            GameObject obj2 = (GameObject)level.objects[j];

                            // Both sides are told of the contact, but only obj1's answer can block
                            // the move. For example, a Plodder walking into the player gets true
                            // from the non-solid player and moves on, while the player's own
                            // Collide kills it. Two Plodders meeting each return false and turn
                            // around.
                            if (obj1.WillCollideWith(obj2, deltaX, deltaY))
                            {
                                obj2.Collide(obj1);
                                valid &= obj1.Collide(obj2);
                            }
                        }
                    }

                    if (valid)
                    {
                        obj1.x += deltaX;
                        obj1.y += deltaY;
                    }

                    // Only solid objects count here, so in practice this is a Plodder under obj1's
                    // feet. When the player lands on one, PlayerObject.Collide kills it just as a
                    // side contact does.
                    GameObject standingOnObject = level.GetStandingOnObject(obj1);
                    if (standingOnObject != null)
                    {
                        standingOnObject.Collide(obj1);
                        obj1.Collide(standingOnObject);
                    }
                } while (recalc);

                // Removing the object during the loop shifts later entries down one place, so the
                // index steps back to move the next object this frame too. Only coins still in the
                // list are counted. Those are the ones not yet collected, which drives the status
                // bar.
                if (obj1.dead && obj1.removeWhenDead) level.objects.RemoveAt(i--);
                else if (obj1 is CoinObject) numberOfCoins++;
            }

            // Touching terrain or a solid object restores the normal jump allowance.
            if (level.IsStandingOnSomething(player))
            {
                player.jumps = 0;
            }

            // Passing false keeps the view centred on the player even past level edges; Level.Get
            // repeats edge cells to fill the gap.
            window.Update(player, level, false);
            level.Draw(window);

            // Objects are drawn after terrain so they cover it. The coin bar drawn later covers
            // column 0 over both.
            for (int i = 0; i < level.objects.Count; i++)
            {
                ((GameObject)level.objects[i]).Draw(window);
            }

            // Being off the level with no input, or dead, starts a countdown. For example, with
            // limit 20 and 5 units elapsed, the palette is scaled by 0.75; once more than 20 units
            // pass, the level resets.
            if ((level.IsOutOfBounds(player) && keyPressed == false) || player.dead)
            {
                if (outOfBoundsTime <= 0.0f)
                {
                    outOfBoundsTime = time;
                }
                else
                {
                    if (time - outOfBoundsTime > outOfBoundsLimit)
                    {
                        Reset();
                    }
                }
                // Right after Reset, time minus outOfBoundsTime is still above the limit, so this
                // factor is negative for that one frame.
                DimPalette(1.0f - (time - outOfBoundsTime) / outOfBoundsLimit);
            }
            else
            {
                // Leaving the countdown state cancels any pending reset.
                outOfBoundsTime = 0.0f;

                // Touching the End colour directly under the player's feet advances to the next
                // level index.
                if (level.IsStandingOn(player, EBkgType.End))
                {
                    StartLevel(currentLevel + 1);
                }

                // Fade-in from black after a reset. For example, 0.15 s after it the factor is
                // 0.15 / 0.3 = 0.5.
                if (totalTime - lastReset < fadeInPeriod)
                {
                    DimPalette((totalTime - lastReset) / fadeInPeriod);
                }
            }

            // Collected count is the level total minus the coins still alive in the object list.
            window.DrawStatusVertical(level.numCoins - numberOfCoins, level.numCoins, EBkgType.Coin, EBkgType.CollectedCoin);

            lastTime = time;
        }

        public bool Load(string[] paramNames, string[] paramValues)
        {
            // Defaults, used for any parameter not given.
            width = 40;
            height = 40;
            timeScalar = 10.0f;

            // paramValues must be at least as long as paramNames, since both are read at the same
            // index. Unknown names are ignored, and each Level entry appends another level in
            // order.
            for (int i = 0; i < paramNames.Length; i++)
            {
                if (paramNames[i] == "Level")
                {
                    levelFileNames.Add(paramValues[i]);
                }
                else if (paramNames[i] == "PlayerMaxVelX")
                {
                    // Float parameters are parsed with the invariant culture, so a dot is the
                    // decimal separator.
                    playerClean.velMaxX = (float)Convert.ToDouble(paramValues[i], CultureInfo.InvariantCulture);
                }
                else if (paramNames[i] == "PlayerMaxVelY")
                {
                    playerClean.velMaxY = (float)Convert.ToDouble(paramValues[i], CultureInfo.InvariantCulture);
                }
                else if (paramNames[i] == "TimeScalar")
                {
                    timeScalar = (float)Convert.ToDouble(paramValues[i], CultureInfo.InvariantCulture);
                }
                else if (paramNames[i] == "Width")
                {
                    // Width and Height are parsed with the current culture.
                    width = Convert.ToInt32(paramValues[i]);
                }
                else if (paramNames[i] == "Height")
                {
                    height = Convert.ToInt32(paramValues[i]);
                }
            }

            // Returns true whatever the parameters were. Bad numbers throw from Convert instead.
            return true;
        }

        #region Window
        /// <summary>
        /// Camera that maps level coordinates onto the pixel grid. minX to maxX and minY to maxY
        /// are the level cells visible this frame.
        /// </summary>
        private class Window
        {

            public int minX, maxX, minY, maxY;
            int leftBorder = 0;
            PixelAPI pixelMaster;
            int width, height;

            public Window(PixelAPI pixelMaster_, int width_, int height_)
            {
                pixelMaster = pixelMaster_;
                // leftBorder is 0, so the view uses the full grid width.
                width = width_- leftBorder;
                height = height_;
            }

            public void Update(GameObject obj, Level level, bool clampToBoundary)
            {
                // Integer centre of the object, rounding towards its top-left. A 1x2 player
                // centres on its upper cell.
                int objCenterX = obj.x + (obj.width-1) / 2;
                int objCenterY = obj.y + (obj.height-1) / 2;

                // Spans exactly width columns around the centre. For example, width 40 and centre
                // 10 give 20 to the left of the centre and 19 to the right, -10 to 29. An odd
                // height of 41 gives 20 on each side.
                minX = objCenterX - width / 2;
                maxX = objCenterX + width / 2 + width % 2 - 1;

                minY = objCenterY - height / 2;
                maxY = objCenterY + height / 2 + height % 2 - 1;

                // When requested, shifts the window inside the level while keeping its size; a
                // level smaller than the window is still over-run on the far side.
                if (clampToBoundary)
                {
                    if (minX < 0)
                    {
                        maxX -= minX;
                        minX = 0;
                    }
                    if (minY < 0)
                    {
                        maxY -= minY;
                        minY = 0;
                    }
                    if (maxX >= level.width)
                    {
                        minX -= maxX - level.width + 1;
                        maxX = level.width - 1;
                    }
                    if (maxY >= level.height)
                    {
                        minY -= maxY - level.height + 1;
                        maxY = level.height - 1;
                    }
                }
            }

            /// <summary>
            /// Display status in a vertical bar
            /// </summary>
            /// <param name="num">The numerator, showing the amount to be displayed</param>
            /// <param name="max">The denominator, showing the maximum</param>
            /// <param name="numType">The pixel color for the numerator</param>
            /// <param name="maxType">The pixel color for the denominator</param>
            public void DrawStatusVertical(int num, int max, EBkgType numType, EBkgType maxType)
            {
                // The bar is drawn over column 0, from the top down: `num` filled pixels, then the
                // rest up to `max` in the second colour, cut off at the bottom of the screen.
                for (int i = 0; i < max && i < height; i++)
                {
                    int color;
                    if (i < num) color = (int)numType;
                    else color = (int)maxType;

                    // Writes straight to grid row i, ignoring the camera and leftBorder.
                    pixelMaster.PixelGrid[0, i] = color;
                }
            }

            /// <summary>
            /// Set a pixel based on its x/y coords. Assume a rightside x and bottom y orientation
            /// </summary>
            public void SetPixel(int x, int y, EBkgType type)
            {
                // Cells outside the current view are skipped, so callers may draw anything without
                // bounds checks.
                if (x < minX || x > maxX || y < minY || y > maxY)
                {
                    return;
                }
                // Level to screen mapping. For example, with minX -10 the level column 0 lands in
                // grid column 10.
                pixelMaster.PixelGrid[leftBorder + x - minX, y - minY] = (int)type;
            }
        }
        #endregion

        #region Level
        /// <summary>
        /// Level built from an image: terrain types in bkg, plus templates for coins and Plodders
        /// that are cloned into objects on every reset. objects also holds the player during play.
        /// </summary>
        private class Level
        {
            public int width, height;
            public int numCoins;
            public EBkgType[,] bkg;
            public ArrayList objects;
            private ArrayList objectsClean;

            public Level(Texture2D tex)
            {
                width = tex.Width;
                height = tex.Height;


                objectsClean = new ArrayList();
                objects = new ArrayList();

                // GetData fills the array row by row, so the colour at (x, y) is at x + y * width,
                // the indexing used throughout.
                Color[] pixels = new Color[width * height];
                tex.GetData(pixels);

                bkg = new EBkgType[width, height];

                numCoins = 0;

                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        // Must come before ConvertToBkg for the same cell. CreateObject blackens
                        // the lime pixels below a Plodder's top one, so the inner loop, which runs
                        // down each column, turns them into Empty rather than more Plodders. The
                        // top lime pixel itself also becomes Empty.
                        GameObject newObject = CreateObject(pixels, x, y);
                        if (newObject != null)
                        {
                            newObject.x = x;
                            newObject.y = y;
                            objectsClean.Add(newObject);
                        }

                        bkg[x, y] = ConvertToBkg(pixels[x + y * width]);
                    }
                }

                // Runs as a separate pass because ReplaceCoin reads neighbour cells, which must
                // all be converted first.
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        ReplaceCoin(x, y);
                    }
                }
            }

            /// <summary>
            /// Finds the Start pixel's bounding box, then scans from its middle column leftwards.
            /// In the first column that holds Start, it takes the lowest Start pixel and returns
            /// the cell one row above it. For example, Start pixels spanning x 4 to 8 give midX 6.
            /// </summary>
            public bool FindStart(out int startx, out int starty)
            {
                bool found = false;
                int minX = width;
                int minY = height;
                int maxX = -1;
                int maxY = -1;

                startx = -1;
                starty = -1;

                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        if (bkg[x, y] == EBkgType.Start)
                        {
                            if (x > maxX) maxX = x;
                            if (x < minX) minX = x;
                            if (y > maxY) maxY = y;
                            if (y < minY) minY = y;
                            found = true;
                        }
                    }
                }
                if (!found)
                {
                    return false;
                }
                int midX = (maxX+minX)/2;

                //search near the center, then to the left
                for (int x = midX; x >= minX; x--)
                {
                    for (int y = height-1; y >= 0; y--)
                    {
                        if (bkg[x, y] == EBkgType.Start)
                        {
                            startx = x;
                            starty = y-1;

                            return true;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Exact colour matches only; any unlisted colour, including lime, becomes Empty. Gray
            /// and Silver both give Wall, and Magenta and TransparentBlack both give End.
            /// </summary>
            public EBkgType ConvertToBkg(Color col)
            {
                if (col == Color.Black)
                {
                    return EBkgType.Empty;
                }
                else if (col == Color.Purple)
                {
                    return EBkgType.Start;
                }
                else if (col == Color.Magenta || col == Color.TransparentBlack)
                {
                    return EBkgType.End;
                }
                else if (col == Color.Gray)
                {
                    return EBkgType.Wall;
                }
                else if (col == Color.Silver)
                {
                    return EBkgType.Wall;
                }
                else if (col == Color.Blue)
                {
                    return EBkgType.Water;
                }
                else if (col == Color.Red)
                {
                    return EBkgType.Lava;
                }
                else if (col == Color.White)
                {
                    return EBkgType.Ice;
                }
                else if (col == Color.Yellow)
                {
                    return EBkgType.Coin;
                }
                else return EBkgType.Empty;
            }

            /// <summary>
            /// Adds objects for two colours. A vertical run of lime pixels becomes one Plodder as
            /// tall as the run. For example, lime at rows 5, 6 and 7 of a column gives a Plodder of
            /// height 3 placed at row 5. Yellow becomes a coin and is counted in numCoins.
            /// </summary>
            public GameObject CreateObject(Color[] pixels, int x, int y)
            {
                Color col = pixels[x + y * width];
                if (col == Color.Lime)
                {
                    int monsterHeight = 1;
                    for (;
                        y + monsterHeight < height
                        && pixels[x+(y+monsterHeight) * width] == Color.Lime;
                        monsterHeight++)
                    {
                        pixels[x + (y + monsterHeight) * width] = Color.Black;
                    }
                    return new MonsterPlodder(monsterHeight);
                }
                else if (col == Color.Yellow)
                {
                    numCoins++;
                    return new CoinObject();
                }
                return null;
            }

            /// <summary>
            /// Walks every visible level cell, including cells beyond the edges, which Get fills
            /// from the nearest edge.
            /// </summary>
            public void Draw(Window window)
            {
                for (int x = window.minX; x <= window.maxX; x++)
                {
                    for (int y = window.minY; y <= window.maxY; y++)
                    {
                        window.SetPixel(x, y, Get(x, y));
                    }
                }
            }

            /// <summary>
            /// Clamps coordinates to the nearest edge cell, so the level's border terrain repeats
            /// forever outside it. For example, Get(-5, 3) returns bkg[0, 3], and anything below
            /// the bottom repeats the bottom row.
            /// </summary>
            private EBkgType Get(int x, int y)
            {
                int fixedX = x;
                int fixedY = y;
                if (x < 0)
                {
                    fixedX = 0;
                }
                else if (x >= width)
                {
                    fixedX = width - 1;
                }
                if (y < 0)
                {
                    fixedY = 0;
                }
                else if (y >= height)
                {
                    fixedY = height - 1;
                }
                return bkg[fixedX, fixedY];
            }

            /// <summary>
            /// First solid object covering the cell, in list order. Non-solid objects such as the
            /// player and coins are never returned.
            /// </summary>
            public GameObject GetSolidObject(int x, int y)
            {
                for (int i = 0; i < objects.Count; i++)
                {
                    GameObject obj = (GameObject)objects[i];
                    if (obj.solid && obj.ContainsPoint(x, y)) return obj;
                }
                return null;
            }

            public bool IsSolid(int x, int y)
            {
                // Ice, Wall, Start and End block movement; Empty, Water, Lava and Coin cells do
                // not.
                EBkgType bkg = Get(x, y);
                switch (bkg)
                {
                    case EBkgType.Ice:
                    case EBkgType.Wall:
                    case EBkgType.Start:
                    case EBkgType.End:
                        return true;
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Checks the row directly below the object's bottom edge, under each of its columns.
            /// </summary>
            public bool IsStandingOn(GameObject obj, EBkgType type)
            {
                int y = obj.y + obj.height;
                for (int i = 0; i < obj.width; i++)
                {
                    int x = obj.x + i;
                    if (Get(x, y) == type)
                    {
                        return true;
                    }
                }
                return false;
            }

            public bool IsStandingOnGround(GameObject obj)
            {
                int y = obj.y + obj.height;
                for (int i = 0; i < obj.width; i++)
                {
                    int x = obj.x + i;
                    if (IsSolid(x, y))
                    {
                        return true;
                    }
                }
                return false;
            }

            public bool IsStandingOnSomething(GameObject obj)
            {
                return IsStandingOnGround(obj) || GetStandingOnObject(obj) != null;
            }

            /// <summary>
            /// Perform a tricky ground check that allows objects to stand on solid ground 
            /// as well as solid objects where X is intersecting but the bottoms are flush
            /// </summary>
            public GameObject GetStandingOnObject(GameObject obj)
            {
                int y = obj.y + obj.height;
                for (int i = 0; i < obj.width; i++)
                {
                    int x = obj.x + i;
                    GameObject standingOnObject = GetSolidObject(x, y);
                    if (standingOnObject != null) return standingOnObject;

                }

                return null;
            }

            /// <summary>
            /// Friction multiplier for the row under the object: 0.05 if any cell there is Ice,
            /// otherwise 1. It stays 1 when that row lies below the level, before Get's clamping
            /// could see bottom-row ice.
            /// </summary>
            public float GetDampenFactor(GameObject obj)
            {
                float ret = 1;
                int y = obj.y + obj.height;
                if (y >= height) return ret;
                for (int i = 0; i < obj.width; i++)
                {
                    int x = obj.x + i;
                    if (Get(x, y) == EBkgType.Ice) ret = 0.05f;
                }
                return ret;
            }

            /// <summary>
            /// True only when the object lies wholly outside the level. For example, x + width
            /// &lt;= 0 means even its rightmost column is left of column 0.
            /// </summary>
            public bool IsOutOfBounds(GameObject obj)
            {
                return (obj.x + obj.width <= 0 
                    || obj.y + obj.height <= 0 
                    || obj.x >= width
                    || obj.y >= height);
            }

            public bool IsTouching(GameObject obj, EBkgType type)
            {
                return this.IsTouching(obj, type, 0, 0);
            }

            /// <summary>
            /// Tests every cell the object would cover if shifted by (oX, oY), so a move can be
            /// checked before it happens.
            /// </summary>
            public bool IsTouching(GameObject obj, EBkgType type, int oX, int oY)
            {
                for (int x = 0; x < obj.width; x++)
                {
                    for (int y = 0; y < obj.height; y++)
                    {
                        int posX = obj.x + x + oX;
                        int posY = obj.y + y + oY;

                        if (Get(posX, posY) == type)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Coins exist only as objects, so their background cell takes the type of the first
            /// non-solid neighbour, checked left, right, below, then above. If all four are solid
            /// it becomes Empty.
            /// </summary>
            private void ReplaceCoin(int x, int y)
            {
                if (Get(x, y) != EBkgType.Coin) return;

                if (!IsSolid(x - 1, y))
                {
                    bkg[x, y] = Get(x - 1, y);
                }
                else if (!IsSolid(x + 1, y))
                {
                    bkg[x, y] = Get(x + 1, y);
                }
                else if (!IsSolid(x, y + 1))
                {
                    bkg[x, y] = Get(x, y + 1);
                }
                else if (!IsSolid(x, y - 1))
                {
                    bkg[x, y] = Get(x, y - 1);
                }
                else
                {
                    bkg[x, y] = EBkgType.Empty;
                }
            }

            public bool CheckMove(GameObject obj, int deltaX, int deltaY)
            {
                if (IsTouching(obj, EBkgType.Lava, deltaX, deltaY))
                {
                    obj.Die(EBkgType.Lava);
                }

                return true;
            }

            /// <summary>
            /// Appends fresh clones of the templates, so coins and Plodders come back in their
            /// original places after every reset. Reset clears objects before calling this.
            /// </summary>
            public void PopulateObjectArray()
            {
                for (int i = 0; i < objectsClean.Count; i++)
                {
                    objects.Add(((GameObject)objectsClean[i]).Clone());
                }
            }

        }

        /// <summary>
        /// Rectangular object positioned by its top-left cell. Forces become velocity in
        /// CommitForce, velocity builds up fractional pixels in accumX and accumY, and
        /// ApplyAccumulation turns those into one-pixel steps.
        /// </summary>
        private class GameObject: System.ICloneable
        {
            public int width, height;
            public int x, y;
            public float velocity;
            /// <summary>
            /// Palette index written to every cell the object covers when drawn.
            /// </summary>
            public EBkgType color;
            public float mass;
            /// <summary>
            /// Solid objects block other objects' moves and can be stood on.
            /// </summary>
            public bool solid;

            // Pending forces and accumulation
            public float forceX, forceY;
            /// <summary>
            /// Fractional pixels of pending movement; a step happens only once a magnitude exceeds
            /// 1.
            /// </summary>
            public float accumX, accumY;
            public float velX, velY;
            public float velMaxX, velMaxY;
            public float dampenX;

            public bool charred;
            public bool bleeding;

            public bool dead;

            /// <summary>
            /// Set only by coins here. Update deletes such objects from the list once dead.
            /// </summary>
            public bool removeWhenDead;

            public GameObject()
            {
                width = 1;
                height = 1;
                x = y = 0;
                velocity = 1.0f;
                color = EBkgType.Max;
                mass = 1;
                forceX = forceY = accumX = accumY = 0;
                velMaxX = 0.2f;
                velMaxY = 0.3f;
                dampenX = 0.36f;
                charred = false;
                bleeding = false;
                dead = false;
                solid = true;
                removeWhenDead = false;
            }

            #region ICloneable Members

            /// <summary>
            /// Every field in GameObject and its subclasses is a value type, so a memberwise copy
            /// gives a fully independent object.
            /// </summary>
            public virtual object Clone()
            {
                return this.MemberwiseClone();
            }

            #endregion


            /// <summary>
            /// Inclusive bounds; for example, a 1x2 object at (3, 4) contains (3, 4) and (3, 5).
            /// </summary>
            public bool ContainsPoint(int compareX, int compareY)
            {
                return (x + width - 1 >= compareX 
                    && x <= compareX 
                    && y + height - 1 >= compareY 
                    && y <= compareY);
            }

            public bool IsCollidingWith(GameObject obj)
            {
                return (x + width - 1 >= obj.x 
                    && x <= obj.x + obj.width - 1 
                    && y + height - 1 >= obj.y 
                    && y <= obj.y + obj.height - 1);
            }

            /// <summary>
            /// Determines if an object will collide with this if it moves a certain amount
            /// </summary>
            public bool WillCollideWith(GameObject obj, int deltaX, int deltaY)
            {
                // Same overlap test as IsCollidingWith, with this object shifted by the delta. For
                // example, an object at x 3 with width 1 and deltaX 1 overlaps an object at x 4.
                return (x + deltaX + width - 1 >= obj.x
                    && x + deltaX <= obj.x + obj.width - 1
                    && y + deltaY + height - 1 >= obj.y
                    && y + deltaY <= obj.y + obj.height - 1);
            }

            /// <summary>
            /// Handle the case where this object collides with another.
            /// Return true if this object should continue to move
            /// </summary>
            public virtual bool Collide(GameObject obj)
            {
                return !obj.solid;
            }

            public void Draw(Window window)
            {
                for (int i = 0; i < width; i++)
                {
                    for (int j = 0; j < height; j++)
                    {
                        window.SetPixel(x + i, y + j, color);
                    }
                }
            }

            public void ApplyForce(float x, float y)
            {
                forceX += x;
                forceY += y;
            }

            /// <summary>
            /// Determines if this object can move to a particular x/y
            /// </summary>
            /// <param name="level">every object except this should already be created in the level</param>
            public bool IsInvalidMove(Level level, int x, int y)
            {
                for (int i = 0; i < width; i++)
                {
                    for (int j = 0; j < height; j++)
                    {
                        if (level.IsSolid(x + i, y + j)) return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Determines if this object can move to a particular x
            /// </summary>
            /// <param name="level">every object except this should already be created in the level</param>
            public bool CanMove(Level level, int x, int y, out int deltaY)
            {
                bool onSomething = level.IsStandingOnSomething(this);

                int minAllowedY = -(height/2);

                if (dead || !onSomething) minAllowedY = 0;

                deltaY = 0;
                while (deltaY >= minAllowedY)
                {
                    if (!IsInvalidMove(level, x, y + deltaY)) return true;
                    deltaY--;
                }

                return false;
            }

            public virtual void CollideLeft(Level level)
            { }

            public virtual void CollideRight(Level level)
            { }

            public virtual void CollideUp(Level level)
            { }

            public virtual void CollideDown(Level level)
            { }


            public virtual bool ApplyAccumulation(Level level, out int deltaX, out int deltaY)
            {
                deltaX = 0;
                deltaY = 0;

                // Moves along whichever axis has more pending movement. Blocked moves zero that
                // axis's accumulator and fire the matching CollideLeft, Right, Up or Down hook.
                if (Math.Abs(accumX) > 1 || Math.Abs(accumY) > 1)
                {
                    if (Math.Abs(accumX) > Math.Abs(accumY))
                    {
                        if (accumX > 0)
                        {
                            int step;
                            if (CanMove(level, x + 1, y, out step))
                            {
                                deltaX++;
                                // Carries the step-up from CanMove, so a horizontal step can also
                                // move the object up one row.
                                deltaY += step;
                                accumX -= 1;
                                if (accumY < step)
                                {
                                    accumY -= step;
                                }
                                else if (accumY < 0)
                                {
                                    accumY = 0;
                                }
                            }
                            else
                            {
                                accumX = 0;

                                CollideRight(level);
                            }
                        }
                        else
                        {
                            int step;
                            if (CanMove(level, x - 1, y, out step))
                            {
                                deltaX--;
                                deltaY += step;
                                accumX += 1;
                                if (accumY < step)
                                {
                                    accumY -= step;
                                }
                                else if (accumY < 0)
                                {
                                    accumY = 0;
                                }
                            }
                            else
                            {
                                accumX = 0;

                                CollideLeft(level);
                            }
                        }
                    }
                    else if (accumY > 0)
                    {
                        if (IsInvalidMove(level, x, y+1))
                        {
                            accumY = 0;

                            CollideDown(level);
                        }
                        else
                        {
                            deltaY++;
                            accumY -= 1;
                        }
                    }
                    else
                    {
                        if (IsInvalidMove(level, x, y-1))
                        {
                            accumY = 0;

                            CollideUp(level);
                        }
                        else
                        {

                            deltaY--;
                            accumY += 1;
                        }
                    }
                }

                // Tells Update whether to call again this frame for another pixel.
                return Math.Abs(accumX) > 1 || Math.Abs(accumY) > 1;
            }

            public virtual void CommitForce(Level level, float timeDelta)
            {
                // Velocity is in pixels per frame; the timeDelta factor makes a force's effect
                // depend on frame length. For example, gravity 0.8 over 0.167 units adds about
                // 0.133 to velY, up to the velMaxY cap.
                velX += forceX * timeDelta / mass;
                velY += forceY * timeDelta / mass;

                if (velX >= velMaxX) velX = velMaxX;
                if (velX <= -velMaxX) velX = -velMaxX;
                if (velY >= velMaxY) velY = velMaxY;
                if (velY <= -velMaxY) velY = -velMaxY;

                // Velocity is added once per frame without a time factor.
                accumX += velX;
                accumY += velY;

                // Dead objects slide to a stop with a 2% decay per frame instead of normal
                // friction.
                if (dead)
                {
                    velX *= 0.98f;
                    velY *= 0.98f;
                }
                else if (velX > 0)
                {
                    // Horizontal friction removes dampenX per unit of time, never crossing zero.
                    // For example, 0.36 times 0.167 is about 0.06 per frame, or about 0.003 on
                    // ice.
                    float dampen = timeDelta * dampenX * level.GetDampenFactor(this);
                    if (velX > dampen) velX -= dampen;
                    else velX = 0;

                }
                else if (velX < 0)
                {
                    float dampen = timeDelta * dampenX * level.GetDampenFactor(this);
                    if (velX < -dampen) velX += dampen;
                    else velX = 0;
                }

                // Forces last one frame; callers must re-apply them each Update.
                forceX = 0;
                forceY = 0;

                // A full stop also drops leftover fractions, so a resting object cannot drift a
                // pixel later.
                if (velX == 0 && velY == 0)
                {
                    accumX = 0f;
                    accumY = 0f;
                }
            }

            public virtual void Die(EBkgType killer)
            {
                switch (killer)
                {
                    case EBkgType.Plodder:
                        bleeding = true;
                        break;
                    case EBkgType.Lava:
                        charred = true;
                        break;
                }
                dead = true;
            }
        }

        private class PlayerObject: GameObject
        {
            /// <summary>
            /// Jump and wall-jump durations are in scaled time units; for example, 5 units is half
            /// a second at the default scalar.
            /// </summary>
            private float lastJumpTime;
            private float jumpDuration;
            private float jumpDurationCurrent;
            private float wallJumpDuration;
            private float wallJumpDurationCurrent;
            private int wallJumpDir;
            private float minTimeUntilJump;

            public int jumps;
            private int maxJumps;

            private float horizontalForce;

            private bool wallHug;

            
            public PlayerObject()
            {
                height = 2;
                color = EBkgType.Player;
                jumps = 0;
                maxJumps = 2;
                jumpDuration = 5;
                wallJumpDuration = 3;
                minTimeUntilJump = 6;
                // Non-solid, so Plodders and coins never block the player and only its own Collide
                // decides outcomes.
                solid = false;
            }

            public override void CommitForce(Level level, float timeDelta)
            {
                if (jumpDurationCurrent > 0.0f)
                {
                    if (jumpDurationCurrent > timeDelta)
                    {
                        // Force chosen so the velocity change this frame is velMaxY times the
                        // remaining fraction of the jump, given mass 1. For example, the first
                        // frame adds -0.3 to velY with the default cap; the push then tapers
                        // linearly to zero.
                        ApplyForce(0, -velMaxY / timeDelta 
                            * (jumpDurationCurrent / jumpDuration));
                        jumpDurationCurrent -= timeDelta;
                    }
                    else
                    {
                        // The last partial frame's push is scaled down by how much jump time was
                        // left.
                        ApplyForce(0, -velMaxY / timeDelta 
                            * (jumpDurationCurrent / jumpDuration) * jumpDurationCurrent / timeDelta);
                        jumpDurationCurrent = 0;
                    }
                }

                if (wallJumpDurationCurrent > 0.0f)
                {
                    // Pushes away from the wall, since wallJumpDir points away from it, by velMaxX
                    // of velocity per full frame.
                    float force = wallJumpDir * velMaxX;
                    if (wallJumpDurationCurrent > timeDelta)
                    {
                        ApplyForce(force / timeDelta, 0);
                        wallJumpDurationCurrent -= timeDelta;
                    }
                    else
                    {
                        ApplyForce(force / wallJumpDurationCurrent, 0);
                        wallJumpDurationCurrent = 0;
                    }
                }

                // Jump forces must be applied before the base call, because it turns forces into
                // velocity and then clears them.
                base.CommitForce(level, timeDelta);

                // Hugging a wall stops downward motion, so the player clings instead of sliding.
                if (wallHug && velY > 0)
                {
                    velY = 0;
                }
            }

            public override void CollideUp(Level level)
            {
                base.CollideUp(level);

                // Hitting a ceiling cancels the rest of the jump's upward push.
                jumpDurationCurrent = 0;
            }

            public override void CollideDown(Level level)
            {
                base.CollideDown(level);

                // A dead, upright player that lands while moving sideways lies down, swapping 1x2
                // into 2x1.
                if (dead && height > width && velX != 0)
                {
                    int tmp = width;
                    width = height;
                    height = tmp;
                }
            }

            public override bool Collide(GameObject obj)
            {
                // Touching a Plodder in any direction kills the player, but returns true so the
                // move still goes through.
                if (obj is MonsterPlodder)
                {
                    bleeding = true;
                    this.Die(EBkgType.Plodder);

                    return true;
                }

                return base.Collide(obj);
            }

            public void Jump(Level level, float time)
            {
                if (dead) return;

                // A wall jump bypasses the jump limit and resets the count. After the count
                // increments below, jumps is 1, so no normal air jump follows.
                if (wallHug)
                {
                    jumps = 0;
                    wallJumpDurationCurrent = wallJumpDuration;
                }
                else
                {// wall jumps do not count towards the jump limits
                    // With maxJumps 2, a normal jump is allowed only while jumps is 0. For
                    // example, after one jump, 1 + 1 >= 2 rejects further ones until landing
                    // resets the count.
                    if (jumps + 1 >= maxJumps) return;
                    if (jumps > 0 && time - lastJumpTime < minTimeUntilJump) return;
                }

                wallHug = false;

                jumps++;

                lastJumpTime = time;

                jumpDurationCurrent = jumpDuration;
            }

            /// <summary>
            /// Runs every frame before Jump. It applies the stick as a horizontal force and
            /// recomputes wallHug.
            /// </summary>
            public void ControlHorizontal(Level level, float amount)
            {
                // Cleared first, so a hug lasts only for frames in which it is re-established
                // below.
                wallHug = false;

                if (dead) return;

                if (wallJumpDurationCurrent > 0.0f)
                {
                    // During a wall-jump push, input back towards the wall is ignored entirely.
                    if ((amount > 0.0f && wallJumpDir < 0)
                        || (amount < 0.0f && wallJumpDir > 0))
                    {
                        return;
                    }
                }

                horizontalForce = amount;

                if (horizontalForce == 0) return;

                ApplyForce(horizontalForce, 0);

                if (wallJumpDurationCurrent > 0.0f) return;
                if (level.IsStandingOnSomething(this)) return;

                // Airborne and pushing sideways: wallJumpDir is set to point away from the pushed
                // side. Pushing right gives -1, so x - wallJumpDir checks the column to the
                // player's right.
                wallJumpDir = horizontalForce > 0 ? -1 : 1;

                wallHug = true;

                // The hug holds only if every cell of the adjoining column beside the player's
                // full height is solid.
                for (int i = 0; i < height; i++)
                {
                    if (!level.IsSolid(x - wallJumpDir, y + i))
                    {
                        wallHug = false;
                    }
                }
            }
        }

        private class CoinObject: GameObject
        {
            /// <summary>
            /// Stationary pickup: non-solid, so nothing bumps into it, and removed from the list
            /// once collected.
            /// </summary>
            public CoinObject()
            {
                color = EBkgType.Coin;
                solid = false;
                removeWhenDead = true;
            }

            public override bool Collide(GameObject obj)
            {
                if (obj is PlayerObject)
                {
                    // Only the player collects coins; Plodders pass through them.
                    this.Die(EBkgType.Player);
                }

                return true;
            }

            /// <summary>
            /// Empty, so gravity and other forces are dropped and the accumulators stay zero.
            /// </summary>
            public override void  CommitForce(Level level, float timeDelta)
            {
            }
        }

        private class MonsterObject: GameObject
        {
            public MonsterObject()
            {
            }
        }

        private class MonsterPlodder: MonsterObject
        {
            /// <summary>
            /// Walking speed. velocity holds its signed value, starting leftwards.
            /// </summary>
            float velocityMax;

            public MonsterPlodder(int height_)
            {
                width = 1;
                height = height_;
                velocityMax = 0.03f;
                velocity = -velocityMax;
                color = EBkgType.Plodder;
            }

            /// <summary>
            /// Pushes only while standing, with force scaled so velX changes by velocity per frame.
            /// A Plodder in mid-air just falls.
            /// </summary>
            public override void CommitForce(Level level, float timeDelta)
            {
                if (level.IsStandingOnSomething(this))
                {
                    ApplyForce(velocity / timeDelta, 0);
                }
                base.CommitForce(level, timeDelta);
            }

            /// <summary>
            /// A terrain wall on either side turns it around.
            /// </summary>
            public override void CollideLeft(Level level)
            {
                base.CollideLeft(level);

                velocity = velocityMax;
            }

            public override void CollideRight(Level level)
            {
                base.CollideRight(level);

                velocity = -velocityMax;
            }

            public override bool Collide(GameObject obj)
            {
                // Non-solid objects, the player and coins, never stop a Plodder.
                if (!obj.solid) return true;
                // Turns away from another solid object's side and refuses the move; at equal x the
                // direction is kept.
                if (obj.x > x)
                {
                    velocity = -velocityMax;
                }
                else if (obj.x < x)
                {
                    velocity = velocityMax;
                }

                return false;
            }
        }

        #endregion

        /// <summary>
        /// Values are palette indices and grid cell values, so the order fixes palette slots. Max
        /// is the count used for the palette size.
        /// </summary>
        private enum EBkgType
        {
            Empty = 0,
            Wall,
            Start,
            End,
            Water,
            Lava,
            Ice,
            Coin,
            CollectedCoin,
            Player,
            Plodder,

            Max,
        }

        /// <summary>
        /// Fade-in length in real game seconds, not scaled units.
        /// </summary>
        private float fadeInPeriod = 0.3f;
        /// <summary>
        /// Gamepad state kept between frames and passed by reference to PixelAPI.CheckButtons on
        /// every Update.
        /// </summary>
        private PixelAPI.PadState lastState = new PixelAPI.PadState();

        private enum EGameState
        {
            StatusScreen,
            Playing,

            Max,
        }
    }
}
