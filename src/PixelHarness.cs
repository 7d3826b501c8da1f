/*
 * Hosts the pixel games: it reads the list of games and visualizers from an XML file, shows a
 * selection menu over a default game, and swaps in the chosen pair. Games and visualizers are
 * found by class name through reflection and share one PixelAPI grid, which the game writes and
 * the visualizer renders. Each frame Update runs the current game and, in GAMESEL, the menu. Once
 * a choice is made the harness switches to VIZSEL, and it returns to the default pair and the menu
 * when the game stops being active. Escape or the gamepad Back button exits.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Reflection;
using System.Xml;
#endregion

namespace BeautifulPixels
{
    /// <summary>
    /// Harness states; Update and Draw compare the int field state against GAMESEL (menu up over
    /// the default game) and VIZSEL (a chosen game running).
    /// </summary>
    internal enum State
    {
        RESET = -1,
        GAMESEL = 0,
        VIZSEL = 1,
        FADEOUT = 2,
        ALLFADEIN = 3,
        ALLFADEOUT = 4,
        FADEIN = 5
    }

    public class PixelHarness : Microsoft.Xna.Framework.Game
    {

        GraphicsDeviceManager graphics;
        ContentManager content;
        PixelAPI PixelMaster;
        GameLogicAPI GameMaster;
        VisualizerAPI VisualizerMaster;
        MenuManager menuMaster;
        /// <summary>
        /// Path of the XML list read by the first pass of LoadGames.
        /// </summary>
        string gameSetFile = "Games.xml";
        /// <summary>
        /// Parallel arrays indexed by each Game element's position in the file; the jagged param
        /// arrays hold one name/value pair per Param element under that game, and the visualizer
        /// arrays follow the same layout.
        /// </summary>
        string[] gameNames;
        string[] gameClasses;
        string[][] gameParamNames;
        string[][] gameParamValues;
        string[] visualizerNames;
        string[] visualizerClasses;
        string[][] visualizerParamNames;
        string[][] visualizerParamValues;
        int state;
        /// <summary>
        /// Class names from the DefaultGame and DefaultVisualizer elements, loaded whenever no
        /// chosen game is running; they stay empty if the file has none.
        /// </summary>
        string defaultGame = "";
        string defaultVisualizer = "";
        /// <summary>
        /// Set when graphics content is unloaded, so the next LoadGraphicsContent reloads the
        /// visualizer's content.
        /// </summary>
        bool visualizerUnloaded;
        

        public PixelHarness()
        {
            graphics = new GraphicsDeviceManager(this);
            content = new ContentManager(Services);
        }


        /// <summary>
        /// The menu needs the names LoadGames reads, and the default pair is loaded before the menu
        /// resets so it runs behind the menu from the first frame.
        /// </summary>
        protected override void Initialize()
        {
            state = (int)State.GAMESEL;
            menuMaster = new MenuManager();
            menuMaster.Initialize(graphics,content);
            LoadGames();
            menuMaster.SetNames(gameNames, visualizerNames);
            LoadGame(defaultGame, null, null, defaultVisualizer, null, null);
            menuMaster.Reset();
            base.Initialize();
        }
        

        protected override void LoadGraphicsContent(bool loadAllContent)
        {
            menuMaster.LoadGraphicsContent(loadAllContent);
            // LoadGame loads each visualizer itself; a device reset unloaded this one, so it
            // reloads here.
            if (visualizerUnloaded)
                VisualizerMaster.LoadGraphicsContent(loadAllContent);
            visualizerUnloaded = false;
        }

        protected override void UnloadGraphicsContent(bool unloadAllContent)
        {
            menuMaster.UnloadGraphicsContent(unloadAllContent);
            VisualizerMaster.UnloadGraphicsContent(unloadAllContent);
            visualizerUnloaded = true;
        }

        /// <summary>
        /// The current game updates every frame, whether it is the default one behind the menu or a
        /// chosen one.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape))
            {
                this.Exit();
            }
            
            GameMaster.Update(gameTime);
            int gameSel, visSel;


            if (state == (int)State.GAMESEL)
            {
                // A false return from menuMaster.Update counts as a finished choice; gameSel and
                // visSel index the arrays LoadGames filled.
                if(!menuMaster.Update(gameTime, out gameSel, out visSel))
                {
                    LoadGame(gameClasses[gameSel], gameParamNames[gameSel], gameParamValues[gameSel], visualizerClasses[visSel], visualizerParamNames[visSel], visualizerParamValues[visSel]);
                    // The running game is watched until IsActive turns false.
                    state = (int)State.VIZSEL;
                }
            }
            else if (state == (int)State.VIZSEL && !(GameMaster.IsActive()))
            {
                // Back to the default pair with no parameters, and the menu resets so it starts a
                // fresh selection.
                LoadGame(defaultGame, null, null, defaultVisualizer, null, null);
                menuMaster.Reset();
                state = (int)State.GAMESEL;
            }

            base.Update(gameTime);
        }
        

        /// <summary>
        /// The visualizer draws the pixel grid first, so in GAMESEL the menu is drawn over it.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            VisualizerMaster.Render(gameTime);

            if(state == (int)State.GAMESEL)
            {
                 menuMaster.Draw(gameTime);
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Reads the XML in three passes because each array must be sized before it is filled. The
        /// first pass counts Game and Visualizer elements and takes the default class names. The
        /// second records names and classes and counts Param elements per entry, and the third
        /// stores each Param's name and value. A Param belongs to the most recent Game or
        /// Visualizer before it. Example: &lt;Game name="A" class="X"&gt;&lt;Param name="p"
        /// value="1"/&gt;&lt;/Game&gt; gives gameNames[0]="A", gameClasses[0]="X",
        /// gameParamNames[0]={"p"}.
        /// </summary>
        private void LoadGames()
        {

           
            //Count how many games and visualizers are in the file
            int numberOfGames = 0, numberOfVisualizers = 0;
            XmlTextReader Reader = new XmlTextReader(gameSetFile);
            // A null resolver keeps the reader from fetching external resources the file refers
            // to, such as DTDs.
            Reader.XmlResolver = null;
            while (Reader.Read())
            {
                if (Reader.NodeType == XmlNodeType.Element)
                {
                    if (Reader.Name == "DefaultGame")
                    {
                        //Load the attributes
                        while (Reader.MoveToNextAttribute())
                        {
                            if (Reader.Name == "class")
                                defaultGame = Reader.Value;
                        }
                        // Moves the reader from the attributes back to the element node so Read
                        // continues from there.
                        Reader.MoveToElement();
                    }
                    else if (Reader.Name == "DefaultVisualizer")
                    {
                        //Load the attributes
                        while (Reader.MoveToNextAttribute())
                        {
                            if (Reader.Name == "class")
                                defaultVisualizer = Reader.Value;
                        }
                        Reader.MoveToElement();
                    }
                    else if (Reader.Name == "Game")
                    {
                        numberOfGames++;
                    }
                    else if (Reader.Name == "Visualizer")
                    {
                        numberOfVisualizers++;
                    }
                }
            }
            Reader.Close();

            
            //Init the arrays
            gameNames = new string[numberOfGames];
            gameClasses = new string[numberOfGames];
            gameParamNames = new string[numberOfGames][];
            gameParamValues = new string[numberOfGames][];
            visualizerNames = new string[numberOfVisualizers];
            visualizerClasses = new string[numberOfVisualizers];
            visualizerParamNames = new string[numberOfVisualizers][];
            visualizerParamValues = new string[numberOfVisualizers][];
            

            //Load the games and visualizers 
            Reader = new XmlTextReader("Games.xml");
            Reader.XmlResolver = null;
            int game = 0, visualizer = 0;
            int[] numberOfGameParams = new int[numberOfGames];
            int[] numberOfVisualizerParams = new int[numberOfVisualizers];
            // Records whether the last Game or Visualizer seen was a game, so the Param elements
            // after it are counted for that entry.
            bool inGame = true;
            while (Reader.Read())
            {
                if (Reader.NodeType == XmlNodeType.Element)
                {
                    if (Reader.Name == "Game")
                    {
                        //Load the attributes
                        while (Reader.MoveToNextAttribute())
                        {
                            if (Reader.Name == "name")
                                gameNames[game] = Reader.Value;
                            else if (Reader.Name == "class")
                                gameClasses[game] = Reader.Value;
                        }
                        Reader.MoveToElement();
                        inGame = true;
                        // game is incremented after the attributes are stored, so from here on
                        // game - 1 is the index of the current entry.
                        game++;
                    }
                    else if (Reader.Name == "Visualizer")
                    {
                        //Load the attributes
                        while (Reader.MoveToNextAttribute())
                        {
                            if (Reader.Name == "name")
                                visualizerNames[visualizer] = Reader.Value;
                            else if (Reader.Name == "class")
                                visualizerClasses[visualizer] = Reader.Value;
                        }
                        Reader.MoveToElement();
                        inGame = false;
                        visualizer++;
                    }
                    else if (Reader.Name == "Param")
                    {
                        // The game > 0 test skips Param elements that come before the first Game.
                        if(inGame && game > 0)   //We are in game
                        {
                            numberOfGameParams[game-1]++;
                        }
                        else if(!inGame && visualizer > 0) //We are in a visualizer
                        {
                            numberOfVisualizerParams[visualizer - 1]++;
                        }
                    }
                }
            }
            Reader.Close();

            //Allocate params arrays
            Reader = new XmlTextReader("Games.xml");
            Reader.XmlResolver = null;
            for(int i = 0; i < numberOfGames; i++)
            {
                gameParamNames[i] = new string[numberOfGameParams[i]];
                gameParamValues[i] = new string[numberOfGameParams[i]];
            }
            for(int i = 0; i < numberOfVisualizers; i++)
            {
                visualizerParamNames[i] = new string[numberOfVisualizerParams[i]];
                visualizerParamValues[i] = new string[numberOfVisualizerParams[i]];
            }
            

            //Re-Load the games and visualizers 

            game = 0;
            visualizer = 0;
            int currentParam = 0;
            inGame = true;
            while (Reader.Read())
            {
                if (Reader.NodeType == XmlNodeType.Element)
                {
                    if (Reader.Name == "Game")
                    {
                        inGame = true;
                        game++;
                        currentParam = 0;
                    }
                    else if (Reader.Name == "Visualizer")
                    {
                        inGame = false;
                        visualizer++;
                        currentParam = 0;
                    }
                    else if (Reader.Name == "Param")
                    {
                        if (inGame && game > 0)   //We are in game
                        {
                            //Load the attributes
                            while (Reader.MoveToNextAttribute())
                            {
                                if (Reader.Name == "name")
                                    gameParamNames[game - 1][currentParam] = Reader.Value;
                                else if (Reader.Name == "value")
                                    gameParamValues[game - 1][currentParam] = Reader.Value;
                            }
                            Reader.MoveToElement();
                            currentParam++;
                        }
                        else if (!inGame && visualizer > 0) //We are in a visualizer
                        {
                            //Load the attributes
                            while (Reader.MoveToNextAttribute())
                            {
                                if (Reader.Name == "name")
                                    visualizerParamNames[visualizer - 1][currentParam] = Reader.Value;
                                else if (Reader.Name == "value")
                                    visualizerParamValues[visualizer - 1][currentParam] = Reader.Value;
                            }
                            Reader.MoveToElement();
                            currentParam++;
                        }
                    }
                }
            }
            Reader.Close();
        }

        /// <summary>
        /// Replaces both the game and the visualizer. The old visualizer's content is unloaded, and
        /// the executing assembly is searched for classes whose full name ends in "." plus each
        /// requested name. DebugLogic or DebugVisualizer is used when nothing matches. The new
        /// game's size request sizes a fresh PixelAPI, the game is initialized and reset on it, and
        /// then the visualizer is initialized on the same grid and its content loaded.
        /// </summary>
        private void LoadGame(string gameClassName, string[] gameParamNames, string[] gameParamValues, string visualizerClassName, string[] visualizerParamNames, string[] visualizerParamValues)
        {  
            //Find the game in the loaded assemblies
            GameMaster = null;
            if(VisualizerMaster != null)
                VisualizerMaster.UnloadGraphicsContent(true);
            VisualizerMaster = null;
            foreach (Type GameModule in Assembly.GetExecutingAssembly().GetTypes())
            {

                if (GameModule.IsClass)
                {
                    // A type matching both names becomes the game, since the visualizer test sits
                    // in the else branch; when several types match, each new instance replaces the
                    // one before.
                    if(GameModule.FullName.EndsWith("." + gameClassName))
                    {
                        GameMaster = (GameLogicAPI)Activator.CreateInstance(GameModule);
                        GameMaster.Load(gameParamNames, gameParamValues);
                    }
                    else if (GameModule.FullName.EndsWith("." + visualizerClassName))
                    {
                        VisualizerMaster = (VisualizerAPI)Activator.CreateInstance(GameModule);
                        VisualizerMaster.Load(visualizerParamNames, visualizerParamValues);

                    }
                }

            }

            if (GameMaster == null)
            {
                GameMaster = new DebugLogic();
            }
            if (VisualizerMaster == null)
            {
                VisualizerMaster = new DebugVisualizer();
            }

            int X, Y, PaletteSize;
            GameMaster.GetSizeRequirements(out X, out Y, out PaletteSize);
            // Each load gets a fresh grid sized to the game's request, e.g. 7 by 6 with 8 palette
            // slots for ConnectFourLogic.
            PixelMaster = new PixelAPI(X, Y, PaletteSize);
            // Initialize comes before Reset because ConnectFourLogic's Reset, for one, writes to
            // the grid it receives in Initialize.
            GameMaster.Initialize(PixelMaster, content);
            GameMaster.Reset();
            VisualizerMaster.Initialize(graphics, content, PixelMaster);
            VisualizerMaster.LoadGraphicsContent(true);
        }

      
    }

    static class Program
    {

        static void Main(string[] args)
        {
            // The using block disposes the game once Run returns after Exit.
            using (PixelHarness game = new PixelHarness())
            {
                game.Run();
            }
        }
    }
}
