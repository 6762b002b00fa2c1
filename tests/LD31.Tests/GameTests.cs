/*
 * Checks the game's rules against a real World inside a running Main: the arena layout, movement,
 * bombs and their blast, items, opponent AI, the end of a round, and the key and health helpers.
 * Each test gets a fresh World built from the shared game's content and reshapes cells with Put,
 * PutItem and Clear. It then drives the World by calling World.Update, World.DoAi and Agent.Update
 * directly with chosen millisecond steps instead of running frames. The constructor reads
 * Bomb.Radius and Bomb.Damage and Dispose writes them back, so a test that changes them does not
 * affect the next one.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

// One Game at a time, and Bomb.Radius and Bomb.Damage are shared statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LD31.Tests
{
    public class GameTests : IDisposable
    {
        // One Game for the whole run: its first frame creates the graphics device and loads the
        // content and the sounds, which every World here shares.
        private static readonly Main game = Start();
        private readonly World world = new World();
        private readonly byte radius = Bomb.Radius;
        private readonly float damage = Bomb.Damage;

        private static Main Start()
        {
            Main main = new Main();
            main.RunOneFrame();
            return main;
        }

        public GameTests()
        {
            world.LoadContent(game.Content);
        }

        public void Dispose()
        {
            Bomb.Radius = radius;
            Bomb.Damage = damage;
        }

        private Agent NewAgent(float x, float y)
        {
            return new Agent(game.Content.Load<Texture2D>("tex/enemy"), new Vector2(x, y));
        }

        private void Put(int x, int y, byte id)
        {
            // Cells are 32 pixels wide, so cell (x, y) sits at pixel (x*32, y*32). The flag is set
            // only for id 1, the crates that the blast tests expect bombs to remove.
            world.Set(new Dimension2D(x, y), new Tile(id, new Vector2(x * 32, y * 32), id == 1));
        }

        private void PutItem(int x, int y, ItemEffect effect, float requiredTime)
        {
            Item item = new Item(new Vector2(x * 32, y * 32));
            item.effect = effect;
            item.requiredTime = requiredTime;
            world.Set(new Dimension2D(x, y), item);
        }

        private void Clear(int x, int y)
        {
            world.Reset(new Dimension2D(x, y));
        }

        private void ClearAround(int x, int y)
        {
            // Frees the cell and every cell GetSurroundingBlocks returns for it, making room
            // without touching the rest of the arena.
            Clear(x, y);
            foreach (Dimension2D d in world.GetSurroundingBlocks(new Dimension2D(x, y)))
            {
                Clear(d.X, d.Y);
            }
        }

        private bool Blocked(int x, int y)
        {
            // True for crates, placed bombs and items still lying on the ground alike, as the
            // tests below rely on.
            return world.IsThereBlockAt(new Dimension2D(x, y));
        }

        [Fact]
        public void StartRunsFramesOnA768SquareWindow()
        {
            // A second frame shows the loop keeps running. The constructor asked for World.SIZE *
            // World.BLOCK_SIZE pixels in each direction.
            game.RunOneFrame();
            Assert.Equal(768, game.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(768, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
        }

        [Fact]
        public void ArenaHasAStoneBorderAndFreeCorners()
        {
            for (int i = 0; i < World.SIZE; i++)
            {
                Assert.False(world.CanWalkHere(new Dimension2D(i, 0)));
                Assert.False(world.CanWalkHere(new Dimension2D(i, World.SIZE - 1)));
                Assert.False(world.CanWalkHere(new Dimension2D(0, i)));
                Assert.False(world.CanWalkHere(new Dimension2D(World.SIZE - 1, i)));
            }
            foreach (int[] c in new[] { new[] { 1, 1 }, new[] { 22, 1 }, new[] { 1, 22 }, new[] { 22, 22 } })
            {
                // dx and dy point inward, so for corner (22, 1) the test also checks (21, 1) and
                // (22, 2), the first cells an agent can step into.
                int dx = c[0] == 1 ? 1 : -1;
                int dy = c[1] == 1 ? 1 : -1;
                Assert.True(world.CanWalkHere(new Dimension2D(c[0], c[1])));
                Assert.True(world.CanWalkHere(new Dimension2D(c[0] + dx, c[1])));
                Assert.True(world.CanWalkHere(new Dimension2D(c[0], c[1] + dy)));
            }
        }

        [Fact]
        public void AgentWalksOverGrassAndStopsAlignedAtACrate()
        {
            // A readonly field cannot be passed by ref, so the ref calls use this local.
            World w = world;
            Clear(2, 1);
            Clear(3, 1);
            Put(4, 1, 1);
            Agent agent = NewAgent(32, 32);
            agent.Direction = new Dimension2D(1, 0);
            agent.Update(16.0f, ref w);
            // One 16 ms step moves speed * 16 / 1000 pixels. After 40 more steps the agent must
            // rest at (96, 32), cell (3, 1), on the grid and not partway into the crate.
            Assert.Equal(32.0f + agent.speed * 16.0f / 1000.0f, agent.GetPos().X, 3);
            for (int i = 0; i < 40; i++)
            {
                agent.Update(16.0f, ref w);
            }
            Assert.Equal(new Vector2(96, 32), agent.GetPos());
        }

        [Fact]
        public void BombGoesOffClearingCratesStoppedByStoneAndHurting()
        {
            World w = world;
            Bomb.Radius = 3;
            ClearAround(5, 5);
            Put(6, 5, 1);
            Put(7, 5, 1);
            Put(5, 6, 2);
            Put(5, 7, 1);
            // Pixel (170, 160) lies in cell (5, 5), so the bomb lands there and the agent stands
            // in its blast.
            Agent[] agents = { NewAgent(170, 160) };

            Assert.True(agents[0].PlaceBomb(ref w, 0));
            // A second bomb is refused while the first is still down.
            Assert.False(agents[0].PlaceBomb(ref w, 0));
            Assert.True(Blocked(5, 5));
            bool gameover = false;
            world.Update(3000.0f, ref agents, ref gameover);

            // The crate at (6, 5) is gone but it shields (7, 5), and the stone at (5, 6) survives
            // and shields the crate at (5, 7).
            Assert.False(Blocked(5, 5));
            Assert.False(Blocked(6, 5));
            Assert.True(Blocked(7, 5));
            Assert.False(world.CanWalkHere(new Dimension2D(5, 6)));
            Assert.True(Blocked(5, 7));
            // The agent starts at 100 health and loses Bomb.Damage once.
            Assert.Equal(100.0f - Bomb.Damage, agents[0].health);
            // The explosion hands the bomb back, so the count drops to 0 and a new bomb can be
            // placed.
            Assert.Equal(0, agents[0].bombsPlaced);
            Assert.True(agents[0].PlaceBomb(ref w, 0));
        }

        [Fact]
        public void ItemGivesItsEffectAndIsCleared()
        {
            Agent[] agents = { NewAgent(160, 160) };
            bool gameover = false;
            foreach (ItemEffect effect in new[] { ItemEffect.Speed, ItemEffect.ExtraBomb })
            {
                // The long required time keeps the item from spreading. The agent in cell (5, 5)
                // picks it up in the same Update, which leaves the cell empty.
                PutItem(5, 5, effect, 100000.0f);
                world.Update(16.0f, ref agents, ref gameover);
                Assert.False(Blocked(5, 5));
            }
            Assert.Equal(250.0f, agents[0].speed);
            Assert.Equal(2, agents[0].maxBombs);

            // At a speed of 500 a Speed item changes nothing.
            agents[0].speed = 500.0f;
            PutItem(5, 5, ItemEffect.Speed, 100000.0f);
            world.Update(16.0f, ref agents, ref gameover);
            Assert.Equal(500.0f, agents[0].speed);
        }

        [Fact]
        public void OpponentLeavesItsCornerAndBombsWhenItsPlanSaysSo()
        {
            World w = world;
            Agent[] agents = { null, NewAgent(22 * 32, 32), null, null };
            world.DoAi(ref agents, ref w);
            Assert.True(agents[1].ProcessingMoves);
            // 700 ms of movement along the plan from DoAi takes the opponent off its start cell.
            agents[1].Update(700.0f, ref w);
            Assert.False(agents[1].GetWorldPos().Equals(new Dimension2D(22, 1)));

            // With four free neighbours the first pick is a bombing plan: walk there, then bomb.
            ClearAround(5, 5);
            agents[2] = NewAgent(160, 160);
            agents[1] = null;
            world.DoAi(ref agents, ref w);
            agents[2].Update(700.0f, ref w);
            Dimension2D bombTile = agents[2].GetWorldPos();
            Assert.False(bombTile.Equals(new Dimension2D(5, 5)));
            // Once the agent has walked, the next DoAi call drops a bomb on its current cell and
            // gives it new moves.
            world.DoAi(ref agents, ref w);
            Assert.Equal(1, agents[2].bombsPlaced);
            Assert.True(Blocked(bombTile.X, bombTile.Y));
            Assert.True(agents[2].ProcessingMoves);

            // In the open: plan and bomb, go back and hide, wander three steps, plan, bomb again.
            for (int x = 1; x < World.SIZE - 1; x++)
            {
                for (int y = 1; y < World.SIZE - 1; y++)
                {
                    Clear(x, y);
                }
            }
            agents[2] = null;
            agents[3] = NewAgent(12 * 32, 12 * 32);
            // World.Update is never called here, so no bomb goes off and the second bombing needs
            // a second bomb slot.
            agents[3].maxBombs = 2;
            int calls = 0;
            while (agents[3].bombsPlaced < 2 && calls < 20)
            {
                Dimension2D at = agents[3].GetWorldPos();
                world.DoAi(ref agents, ref w);
                calls++;
                // Removes the bomb just dropped on the cell where the agent stood, so later paths
                // are not blocked; bombsPlaced keeps its count.
                Clear(at.X, at.Y);
                while (agents[3].ProcessingMoves)
                {
                    // Large steps finish each move list quickly, and the cap of 20 calls keeps a
                    // stuck plan from hanging the test.
                    agents[3].Update(2300.0f, ref w);
                }
            }
            Assert.Equal(8, calls);
        }

        [Fact]
        public void RoundEndsOnlyWhenThePlayerDies()
        {
            World w = world;
            bool gameover = false;
            ClearAround(5, 5);
            ClearAround(10, 10);
            Agent[] agents = { NewAgent(160, 160), NewAgent(320, 320), null, null };
            // Health equal to Bomb.Damage makes the agent's own blast lethal. Cells (5, 5) and
            // (10, 10) are far apart, so only this agent is hit.
            agents[1].health = Bomb.Damage;
            agents[1].PlaceBomb(ref w, 1);
            world.Update(3000.0f, ref agents, ref gameover);
            Assert.Null(agents[1]);
            Assert.NotNull(agents[0]);
            // The dead opponent's slot is emptied but the round goes on; only the death of slot 0
            // sets gameover.
            Assert.False(gameover);

            agents[0].health = Bomb.Damage;
            agents[0].PlaceBomb(ref w, 0);
            world.Update(3000.0f, ref agents, ref gameover);
            Assert.Null(agents[0]);
            Assert.True(gameover);
        }

        [Fact]
        public void KeyPressedFiresOncePerPress()
        {
            KeyPressed key = new KeyPressed();
            // Returns true only for a press that follows a release: holding the key gives false,
            // releasing it gives false, and a new press fires again.
            Assert.True(key.Pressed(true));
            Assert.False(key.Pressed(true));
            Assert.False(key.Pressed(false));
            Assert.True(key.Pressed(true));
        }

        [Fact]
        public void HurtReportsDeathOnlyAtZeroHealth()
        {
            Agent agent = NewAgent(32, 32);
            // From 100 health, 99 damage leaves 1 and the agent lives. The next 1 brings it to
            // exactly 0, which counts as death.
            Assert.False(agent.Hurt(99.0f));
            Assert.True(agent.Hurt(1.0f));
        }

        [Fact]
        public void BlastReachesRadiusLessOneTiles()
        {
            World w = world;
            Bomb.Radius = 3;
            ClearAround(5, 5);
            Clear(5, 4);
            Clear(5, 3);
            Put(5, 2, 1);
            Put(7, 5, 1);
            Agent[] agents = { NewAgent(160, 160) };
            agents[0].PlaceBomb(ref w, 0);
            bool gameover = false;
            world.Update(3000.0f, ref agents, ref gameover);
            Assert.False(Blocked(7, 5));
            // Radius 3 reaches two cells. The crate at (7, 5), two cells away, is cleared, but the
            // crate at (5, 2), three cells up past free cells, is not.
            Assert.True(Blocked(5, 2));
        }

        [Fact]
        public void ItemSpreadsIntoAFreeNeighbourAfterItsTime()
        {
            ClearAround(5, 5);
            PutItem(5, 5, ItemEffect.Heal, 1000.0f);
            // With no agents, nothing can pick the item up.
            Agent[] agents = new Agent[0];
            bool gameover = false;
            Dimension2D[] around = world.GetSurroundingBlocks(new Dimension2D(5, 5));

            // The two 500 ms steps add up to the item's 1000 ms. After the first step nothing has
            // spread; after the second exactly one neighbour holds a new block.
            world.Update(500.0f, ref agents, ref gameover);
            Assert.DoesNotContain(around, d => Blocked(d.X, d.Y));
            world.Update(500.0f, ref agents, ref gameover);
            Assert.Single(around, d => Blocked(d.X, d.Y));
        }
    }
}
