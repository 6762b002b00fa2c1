/*
 * Runs the game loop around a shared World and four agents. LoadContent builds the World, loads
 * the sounds and creates the agents. Each Update first turns the arrow keys and Space into the
 * player's movement and bombs, then lets World.DoAi steer the opponents and moves every agent
 * still alive. World.Update then settles bombs, items and deaths; it can empty an agent's slot and
 * set gameover. Draw paints the world and then the agents in one sprite batch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LD31
{
    class Main : Game
    {
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;
        private World world;
        private Agent[] agents;
        /// <summary>
        /// Turns a held Space key into one bomb per press, so holding it down does not try to place
        /// a bomb every frame.
        /// </summary>
        private KeyPressed bombKey = new KeyPressed();
        private bool gameover = false;

        public Main()
        {
            graphics = new GraphicsDeviceManager(this);
            // One block per map cell in each direction; the tests expect this to come to a
            // 768-pixel square.
            graphics.PreferredBackBufferWidth = World.SIZE * World.BLOCK_SIZE;
            graphics.PreferredBackBufferHeight = World.SIZE * World.BLOCK_SIZE;
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            world = new World();
            world.LoadContent(Content);
            Sound.LoadContent(Content);
            // Index 0 is the player; the others start in the corners that World.LoadContent clears.
            Texture2D player = Content.Load<Texture2D>("tex/player");
            Texture2D enemy = Content.Load<Texture2D>("tex/enemy");
            agents = new Agent[]
            {
                new Agent(player, new Vector2(1, 1) * World.BLOCK_SIZE),
                new Agent(enemy, new Vector2(22, 1) * World.BLOCK_SIZE),
                new Agent(enemy, new Vector2(1, 22) * World.BLOCK_SIZE),
                new Agent(enemy, new Vector2(22, 22) * World.BLOCK_SIZE)
            };
        }

        protected override void Update(GameTime gameTime)
        {
            KeyboardState keys = Keyboard.GetState();
            if (keys.IsKeyDown(Keys.Escape))
            {
                Exit();
            }
            // After the player's death the round stands still, so "You lost!" stays on screen.
            if (!gameover)
            {
                // Milliseconds, the unit that Agent.Update and World.Update both take.
                float delta = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                // World.Update sets a dead agent's slot to null, so every use of a slot is
                // guarded.
                if (agents[0] != null)
                {
                    // Opposite keys cancel, so Right and Left held together give 0 on X. Up gives
                    // -1 because screen Y grows downward.
                    agents[0].Direction = new Dimension2D(
                        (keys.IsKeyDown(Keys.Right) ? 1 : 0) - (keys.IsKeyDown(Keys.Left) ? 1 : 0),
                        (keys.IsKeyDown(Keys.Down) ? 1 : 0) - (keys.IsKeyDown(Keys.Up) ? 1 : 0));
                    if (bombKey.Pressed(keys.IsKeyDown(Keys.Space)))
                    {
                        agents[0].PlaceBomb(ref world, 0);
                    }
                }
                // The AI steers before anyone moves, and World.Update settles bombs, items and
                // deaths only after every agent has moved.
                world.DoAi(ref agents, ref world);
                for (int i = 0; i < agents.Length; i++)
                {
                    if (agents[i] != null)
                    {
                        agents[i].Update(delta, ref world);
                    }
                }
                world.Update(delta, ref agents, ref gameover);
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // Grass (id 0) has no texture, so the clear colour is the grass.
            GraphicsDevice.Clear(new Color(60, 140, 50));
            // The world is drawn first so the agents appear on top of it.
            spriteBatch.Begin();
            world.Draw(spriteBatch);
            for (int i = 0; i < agents.Length; i++)
            {
                if (agents[i] != null)
                {
                    agents[i].Draw(spriteBatch);
                }
            }
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
