/*
 * Holds the 24 by 24 tile grid and runs everything on it. LoadContent must run first: it creates
 * the grid, textures, AI state and random source, then builds a random map with a stone ring,
 * cleared corners and four items. Update ticks bomb fuses, item spreading, hit tints, item pickups
 * and fire particles; DoAi queues tile moves for computer agents; Draw paints tiles, fire and the
 * message. The agents array is shared with the caller: index 0 is the player, computer agents
 * follow, and dead agents are set to null.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace LD31
{
    class World
    {
        /// <summary>
        /// Plan of one computer agent. A bomb action has three legs, to bombplaceTile, back to
        /// startingTile, then to coverTile; each field is set to null once its leg is done, and the
        /// nulls mark the phase. Wandering steps along dir.
        /// </summary>
        private class Aiproc
        {
            public bool bombAction = false;
            public bool wandering = false;
            public byte wanderSteps = 0;
            public Dimension2D dir;
            public Dimension2D bombplaceTile;
            public Dimension2D startingTile;
            public Dimension2D coverTile;
        }

        /// <summary>
        /// Grid cells per side; BLOCK_SIZE is pixels per cell, so the grid covers 768 by 768
        /// pixels.
        /// </summary>
        public const byte SIZE = 24;
        public const byte BLOCK_SIZE = 32;
        private Tile[,] blocks;
        /// <summary>
        /// Indexed by tile id; slot 0 is null because grass is never drawn, slot 5 is the fire
        /// texture.
        /// </summary>
        private Texture2D[] textures;
        /// <summary>
        /// Indexed by agent index; slot 0 stays null because the player gets no AI.
        /// </summary>
        private Aiproc[] procs;
        /// <summary>
        /// Live fire particles from every explosion, faded and removed in Update.
        /// </summary>
        private List<FireParticle> fires = new List<FireParticle>();
        private Random ran;
        private TextManager textManager;
        
        public void Reset(Dimension2D pos)
        {
            blocks[pos.X, pos.Y].Reset();
        }

        /// <summary>
        /// Replaces the tile object itself, which is how bombs enter the grid.
        /// </summary>
        public void Set(Dimension2D pos, Tile b)
        {
            blocks[pos.X, pos.Y] = b;
        }

        public bool CanWalkHere(Dimension2D pos)
        {
            // Grass and every id above 2, items and bombs, can be walked on; crates and stone
            // cannot.
            return blocks[pos.X, pos.Y].id == 0 || blocks[pos.X, pos.Y].id > 2;
        }

        public bool IsThereBlockAt(Dimension2D pos)
        {
            // Any non-grass id counts, items and bombs included.
            return blocks[pos.X, pos.Y].id != 0;
        }

        public Dimension2D GetBlockPos(Dimension2D pos, Dimension2D dir)
        {
            return new Dimension2D(pos.X + dir.X, pos.Y + dir.Y);
        }

        //First north then the blocks east, then south, then west
        public Dimension2D[] GetSurroundingBlocks(Dimension2D pos)
        {
            Dimension2D[] surround = new Dimension2D[4];
            surround[0] = new Dimension2D(pos.X, pos.Y - 1);
            surround[1] = new Dimension2D(pos.X + 1, pos.Y);
            surround[2] = new Dimension2D(pos.X, pos.Y + 1);
            surround[3] = new Dimension2D(pos.X - 1, pos.Y);
            return surround;
        }

        public static Dimension2D ConvertToWorld(Vector2 pos)
        {
            // Truncating division; e.g. (100, 40) becomes tile (3, 1).
            return new Dimension2D((int)(pos.X / BLOCK_SIZE), (int)(pos.Y / BLOCK_SIZE));
        }

        public void Hurt(Dimension2D pos, float dmg)
        {
            // Restarts the tint on any tile, but clears only destroyable ones.
            blocks[pos.X, pos.Y].hurtTime = 0.0f;
            if (blocks[pos.X, pos.Y].canBeDestroyed)
            {
                blocks[pos.X, pos.Y].Reset();
            }
        }

        public void LoadContent(ContentManager c)
        {
            ran = new Random();
            textures = new Texture2D[]{
                null, //Grass
                c.Load<Texture2D>("tex/crate"),
                c.Load<Texture2D>("tex/stone"),
                c.Load<Texture2D>("tex/item"),
                c.Load<Texture2D>("tex/bomb"),
                c.Load<Texture2D>("tex/fire")
            };
            procs = new Aiproc[]
            {
                null,
                new Aiproc(),
                new Aiproc(),
                new Aiproc()
            };
            textManager = new TextManager(c.Load<SpriteFont>("font"));
            blocks = new Tile[SIZE, SIZE];
            // Each cell gets its own Tile whose pos is fixed at its pixel corner.
            for (byte i = 0; i < SIZE; i++)
            {
                for (byte j = 0; j < SIZE; j++)
                {
                    blocks[i, j] = new Tile(0, new Vector2(i * BLOCK_SIZE, j * BLOCK_SIZE), false); //Starting zero for grass
                }
            }

            // The outer ring is stone with canBeDestroyed false, so blast arms, walking probes and
            // item spreading never leave the array.
            for (byte j = 0; j < SIZE; j++) //Add the boarders
            {
                if (j == 0 || j == SIZE - 1)
                {
                    for (byte i = 0; i < SIZE; i++)
                    {
                        blocks[i, j].id = 2;
                    }
                }
                else
                {
                    blocks[0, j].id = 2;
                    blocks[SIZE - 1, j].id = 2;
                }
            }
            for (byte j = 1; j < SIZE - 1; j++) //1 is left the boarder
            {
                for (byte i = 1; i < SIZE - 1; i++)
                {
                    // Next(0, 12) > 2 hits 9 of 12 values, so about three quarters of inner cells
                    // become crates; a 1 in 40 roll then turns the cell to stone.
                    if (ran.Next(0, 12) > 2)
                    {
                        blocks[i, j].id = 1;
                        blocks[i, j].canBeDestroyed = true;
                    }
                    if (ran.Next(0, 40) == 0)
                    {
                        blocks[i, j].id = 2;
                        blocks[i, j].canBeDestroyed = false;
                    }
                }
            }
            // Clears the corner cell and its two inner neighbours at each of the four inner
            // corners.
            blocks[1,1].id = 0;
            blocks[2,1].id = 0;
            blocks[1,2].id = 0;
            blocks[22,1].id = 0;
            blocks[21,1].id = 0;
            blocks[22,2].id = 0;
            blocks[22,22].id = 0;
            blocks[21,22].id = 0;
            blocks[22,21].id = 0;
            blocks[1,22].id = 0;
            blocks[2,22].id = 0;
            blocks[1,21].id = 0;

            for (byte i = 0; i < 4; i++) //Create 4 items
            {
                Dimension2D pos = new Dimension2D(0, 0);
                // Retries until a grass cell is drawn; row and column 23 are stone and earlier
                // items count as blocks, so no two items share a cell.
                do
                {
                    pos.X = ran.Next(1, SIZE);
                    pos.Y = ran.Next(1, SIZE);
                }
                while (IsThereBlockAt(pos));
                CreateItem(pos);
            }
        }

        private void CreateItem(Dimension2D pos)
        {
            Item item = new Item(new Vector2(pos.X * BLOCK_SIZE, pos.Y * BLOCK_SIZE));
            // Next(1000, 1600) * 10 gives 10000 to 15990 in steps of 10.
            item.requiredTime = ran.Next(1000, 1600) * 10;
            // Picks one of the first five ItemEffect values.
            item.effect = (ItemEffect)ran.Next(0, 5);
            item.color = new Color(ran.Next(0, 256), ran.Next(0, 256), ran.Next(0, 256));
            blocks[pos.X, pos.Y] = item;
        }

        /// <summary>
        /// Sends four arms from the bomb, east, south, west and north, each covering Radius minus
        /// one tiles; e.g. Radius 2 reaches one tile per arm. The first non-grass tile stops an
        /// arm: a destroyable one is cleared and gets fire, anything else only has hurtTime zeroed,
        /// which for a bomb restarts its 3000-unit fuse. Every agent overlapping a fire cell is
        /// hurt once. Returns true only when the player dies.
        /// </summary>
        private bool MakeExplosion(Vector2 pos, Dimension2D dim, ref Agent[] agents)
        {
            List<FireParticle> result = new List<FireParticle>();
            byte i;
            Dimension2D current;
            for (i = 1; i < Bomb.Radius; i++)
            {
                current = new Dimension2D(dim.X + i, dim.Y);
                if (IsThereBlockAt(current))
                {
                    if (blocks[current.X, current.Y].canBeDestroyed)
                    {
                        blocks[current.X, current.Y].Reset();
                        result.Add(new FireParticle(new Vector2(pos.X + i * BLOCK_SIZE, pos.Y)));
                    }
                    else
                    {
                        blocks[current.X, current.Y].hurtTime = 0.0f;
                    }
                    break;
                }

                result.Add(new FireParticle(new Vector2(pos.X + i * BLOCK_SIZE, pos.Y)));
            }
            for (i = 1; i < Bomb.Radius; i++)
            {
                current = new Dimension2D(dim.X, dim.Y + i);
                if (IsThereBlockAt(current))
                {
                    if (blocks[current.X, current.Y].canBeDestroyed)
                    {
                        blocks[current.X, current.Y].Reset();
                        result.Add(new FireParticle(new Vector2(pos.X, pos.Y + i * BLOCK_SIZE)));
                    }
                    else
                    {
                        blocks[current.X, current.Y].hurtTime = 0.0f;
                    }
                    break;
                }
                result.Add(new FireParticle(new Vector2(pos.X, pos.Y + i * BLOCK_SIZE)));
            }
            for (i = 1; i < Bomb.Radius; i++)
            {
                current = new Dimension2D(dim.X - i, dim.Y);
                if (IsThereBlockAt(current))
                {
                    if (blocks[current.X, current.Y].canBeDestroyed)
                    {
                        blocks[current.X, current.Y].Reset();
                        result.Add(new FireParticle(new Vector2(pos.X - i * BLOCK_SIZE, pos.Y)));
                    }
                    else
                    {
                        blocks[current.X, current.Y].hurtTime = 0.0f;
                    }
                    break;
                }
                result.Add(new FireParticle(new Vector2(pos.X - i * BLOCK_SIZE, pos.Y)));
            }
            for (i = 1; i < Bomb.Radius; i++)
            {
                current = new Dimension2D(dim.X, dim.Y - i);
                if (IsThereBlockAt(current))
                {
                    if (blocks[current.X, current.Y].canBeDestroyed)
                    {
                        blocks[current.X, current.Y].Reset();
                        result.Add(new FireParticle(new Vector2(pos.X, pos.Y - i * BLOCK_SIZE)));
                    }
                    else
                    {
                        blocks[current.X, current.Y].hurtTime = 0.0f;
                    }
                    break;
                }
                result.Add(new FireParticle(new Vector2(pos.X, pos.Y - i * BLOCK_SIZE)));
            }
            // The bomb's own cell always burns.
            result.Add(new FireParticle(pos));
            bool playerDied = false;
            for (i = 0; i < agents.Length; i++)
            {
                if (agents[i] != null)
                {
                    Vector2 agentPos = agents[i].GetPos();
                    for (int j = 0; j < result.Count; j++)
                    {
                        Vector2 firePos = result[j].GetPos();
                        // Strict comparisons: boxes that only touch at an edge do not overlap.
                        if (agentPos.X + BLOCK_SIZE > firePos.X && agentPos.X < firePos.X + BLOCK_SIZE
                            && agentPos.Y + BLOCK_SIZE > firePos.Y && agentPos.Y < firePos.Y + BLOCK_SIZE)
                        {
                            if (!agents[i].Hurt(Bomb.Damage))
                            {
                                // An agent is hurt at most once per explosion; the break also ends
                                // its check after a death.
                                break;
                            }
                            else
                            {
                                if (i == 0)
                                {
                                    playerDied = true;
                                    textManager.Set("You lost!");
                                    agents[0] = null;
                                    break;
                                }
                                else
                                {
                                    agents[i] = null;
                                    // The player wins only while alive with every computer slot
                                    // null.
                                    bool playerWon = agents[0] != null;
                                    if (playerWon)
                                    {
                                        for (byte f = 1; f < agents.Length; f++)
                                        {
                                            if (agents[f] != null)
                                            {
                                                playerWon = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (playerWon)
                                    {
                                        textManager.Set("You won!");
                                        break;
                                    }
                                    else
                                    {
                                        // The index is shown counting from one.
                                        textManager.Set("Player " + (i + 1) + " has been molten!");
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Particles join the shared list only after the hit test.
            fires.AddRange(result);
            return playerDied;
        }

        public void DoAi(ref Agent[] agents, ref World world)
        {
            // Agents still walking a queued path are left alone, so each decision waits for the
            // last move to finish.
            for (byte i = 1; i < agents.Length; i++)
            {
                if (agents[i] != null)
                {
                    if (!agents[i].ProcessingMoves)
                    {
                        Dimension2D currPos = agents[i].GetWorldPos();
                        if (procs[i].bombAction)
                        {
                            // At the bomb tile: place the bomb, then head back to the starting
                            // tile.
                            if (procs[i].bombplaceTile != null)
                            {
                                agents[i].PlaceBomb(ref world, i);
                                procs[i].bombplaceTile = null;
                                agents[i].MoveTo(procs[i].startingTile);
                            }
                            else
                            {
                                // Back at the start: go on to the cover tile.
                                if (procs[i].startingTile != null)
                                {
                                    procs[i].startingTile = null;
                                    agents[i].MoveTo(procs[i].coverTile);
                                }
                                else
                                {
                                    // At cover: the plan is over; the next step waits an extra
                                    // 1600 units and three wander steps follow.
                                    agents[i].addWalkTime = 1600.0f;
                                    procs[i].coverTile = null;
                                    procs[i].bombAction = false;
                                    procs[i].wandering = true;
                                    procs[i].wanderSteps = 3;
                                }
                            }
                        }
                        else
                        {
                            if (procs[i].wandering)
                            {
                                bool moved = false;
                                // Two attempts: if the tile ahead is blocked, one axis of dir is
                                // set at random to -1 or 1 and the step is tried again.
                                for (byte j = 0; j < 2; j++)
                                {
                                    Dimension2D next = new Dimension2D(currPos.X + procs[i].dir.X, currPos.Y + procs[i].dir.Y);
                                    if (CanWalkHere(next))
                                    {
                                        if (procs[i].wanderSteps > 0)
                                        {
                                            procs[i].wanderSteps--;
                                        }
                                        agents[i].MoveTo(next);
                                        moved = true;
                                        break;
                                    }
                                    else
                                    {
                                        if (ran.Next(2) == 0)
                                        {
                                            procs[i].dir.X = ran.Next(2) == 0 ? -1 : 1;
                                        }
                                        else
                                        {
                                            procs[i].dir.Y = ran.Next(2) == 0 ? -1 : 1;
                                        }
                                    }
                                }
                                // No move found ends wandering and clears its direction.
                                if (!moved)
                                {
                                    procs[i].wanderSteps = 0;
                                    procs[i].wandering = false;
                                    procs[i].dir = null;
                                }
                            }
                        }
                        // This also runs after a wander step, so once wanderSteps is 0 a second
                        // move can join the queue in the same call.
                        if(!procs[i].bombAction)
                        {
                            Dimension2D[] neighbours = GetSurroundingBlocks(currPos);
                            bool moveSomewhere = false;
                            if (procs[i].wanderSteps == 0)
                            {
                                byte c = 0;
                                do
                                {
                                    // Neighbours are north, east, south, west, so index and
                                    // nextIndex are two directions at right angles, wrapping from
                                    // 3 to 0. The cover tile therefore lies diagonal to the bomb,
                                    // off its straight arms; e.g. at (5,5) the bomb goes to (6,5)
                                    // and cover is (5,6).
                                    byte index = (byte)ran.Next(0, neighbours.Length);
                                    int nextIndex = index + 1 == neighbours.Length ? 0 : index + 1;
                                    if (CanWalkHere(neighbours[index]) && CanWalkHere(neighbours[nextIndex]))
                                    {
                                        // An item there is simply walked to, which makes Update
                                        // pick it up.
                                        if (blocks[neighbours[nextIndex].X, neighbours[nextIndex].Y].id == 3) //3 is item
                                        {
                                            agents[i].MoveTo(neighbours[nextIndex]);
                                        }
                                        else
                                        {
                                            procs[i].startingTile = currPos;
                                            procs[i].coverTile = neighbours[nextIndex];
                                            procs[i].bombplaceTile = neighbours[index];
                                            procs[i].bombAction = true;
                                            agents[i].MoveTo(procs[i].bombplaceTile);
                                        }
                                        moveSomewhere = true;
                                        break;
                                    }
                                    c++;
                                }
                                while (c < 8);
                            }
                            if (!moveSomewhere)
                            {
                                Dimension2D step;
                                do
                                {
                                    // Keeps drawing until a walkable neighbour comes up.
                                    step = neighbours[ran.Next(0, neighbours.Length)]; //Random movement
                                }
                                while (!CanWalkHere(step));
                                agents[i].MoveTo(step);

                                procs[i].wandering = true;
                                // Stored away from step, so the wander path heads back the way it
                                // came.
                                procs[i].dir = new Dimension2D(currPos.X - step.X, currPos.Y - step.Y);
                            }
                        }
                    }
                }
            }
        }

        public void Update(float delta, ref Agent[] agents, ref bool gameover)
        {
            for (byte i = 0; i < SIZE; i++)
            {
                for (byte j = 0; j < SIZE; j++)
                {
                    switch (blocks[i, j].id)
                    {
                        // Grass has no timers, so it skips the tint code too.
                        case 0:
                            {
                                continue;
                            }
                        case 4: //4 is bomb
                            {
                                Bomb bomb = (Bomb)blocks[i, j];
                                bomb.hurtTime += delta;
                                // Fuse: the bomb goes off once hurtTime reaches 3000 units after
                                // it was placed or last hit.
                                if (bomb.hurtTime >= 3000.0f)
                                {
                                    if (MakeExplosion(bomb.pos, new Dimension2D(i, j), ref agents))
                                    {
                                        gameover = true;
                                    }
                                    Sound.PlayRandom("explosion");
                                    byte index = bomb.GetOwnerIndex();
                                    // The owner may have died meanwhile; otherwise it gets the
                                    // bomb back.
                                    if (agents[index] != null)
                                    {
                                        agents[index].bombsPlaced--;
                                    }
                                    // Reset keeps the Bomb object in place but turns its id to
                                    // grass.
                                    blocks[i, j].Reset();
                                }
                                continue;
                            }
                        case 3: //3 is item
                            {
                                Item it = (Item)blocks[i, j];
                                it.hurtTime += delta;
                                if (it.hurtTime >= it.requiredTime)
                                {
                                    it.hurtTime = 0.0f;
                                    // Spreads to a random neighbour only if it is grass; the timer
                                    // restarts either way.
                                    Dimension2D pos = GetSurroundingBlocks(new Dimension2D(i, j))[ran.Next(0, 4)]; //4 is length for surround blocks
                                    if (!IsThereBlockAt(pos))
                                    {
                                        CreateItem(pos);
                                    }
                                }
                                continue;
                            }
                    }
                    // Hit tint for crates and stone: red rises from 0 back to 255, then the colour
                    // returns to white.
                    if (blocks[i, j].hurtTime < 255.0f)
                    {
                        blocks[i, j].hurtTime += delta;
                        if (blocks[i, j].hurtTime >= 255.0f)
                        {
                            blocks[i, j].color = Color.White;
                        }
                        else
                        {
                            blocks[i, j].color.R = (byte)blocks[i, j].hurtTime;
                        }
                    }
                }
            }
            for (byte i = 0; i < agents.Length; i++)
            {
                if (agents[i] != null)
                {
                    Dimension2D pos = agents[i].GetWorldPos();
                    // Uses the tile under the agent's top-left corner.
                    Tile t = blocks[pos.X, pos.Y];
                    if (t.id == 3)
                    {
                        Item item = (Item)t;
                        switch (item.effect)
                        {
                            // Radius and Damage are static on Bomb, so a pickup by any agent
                            // changes every bomb.
                            case ItemEffect.IncreaseExplosion:
                                {
                                    Bomb.IncreaseRadius();
                                    textManager.Set("Explosion radius increased!");
                                    break;
                                }
                            case ItemEffect.IncreaseDamage:
                                {
                                    Bomb.IncreaseDamage();
                                    textManager.Set("Explosion damage increased!");
                                    break;
                                }
                            case ItemEffect.Speed:
                                {
                                    // Raised only while at most 450, so speed tops out at 500.
                                    if (agents[i].speed <= 450.0f)
                                    {
                                        agents[i].speed += 50.0f;
                                        if (i == 0)
                                        {
                                            textManager.Set("You now have more speed!");
                                        }
                                    }
                                    else
                                    {
                                        if (i == 0)
                                        {
                                            textManager.Set("Can't go faster!");
                                        }
                                    }
                                    break;
                                }
                            case ItemEffect.ExtraBomb:
                                {
                                    agents[i].maxBombs++;
                                    if (i == 0)
                                    {
                                        textManager.Set("You have an extra bomb!");
                                    }
                                    break;
                                }
                            case ItemEffect.Heal:
                                {
                                    // Not capped.
                                    agents[i].health += 25.0f;
                                    if (i == 0)
                                    {
                                        textManager.Set("You just got healed!");
                                    }
                                    break;
                                }
                        }
                        Sound.PlayRandom("powerup");
                        // The item is used up and the cell becomes grass.
                        blocks[pos.X, pos.Y].Reset();
                    }
                }
            }
            for (int i = 0; i < fires.Count; i++)
            {
                if (fires[i].Update(delta))
                {
                    fires.RemoveAt(i);
                    // Step back so the element shifted into slot i is not skipped.
                    i--;
                }
            }
            textManager.Update(delta);
        }

        public void Draw(SpriteBatch sb)
        {
            for (byte i = 0; i < SIZE; i++)
            {
                for (byte j = 0; j < SIZE; j++)
                {
                    // Grass is not drawn, so the background shows through.
                    if (blocks[i, j].id != 0)
                    {
                        sb.Draw(textures[blocks[i, j].id], blocks[i, j].pos, blocks[i, j].color);
                    }
                }
            }
            // Drawn after the tiles and before the text, so fire lies over tiles and the message
            // over both.
            for (int i = 0; i < fires.Count; i++)
            {
                fires[i].Draw(sb, textures[5]);
            }
            textManager.Draw(sb);
        }
    }

    /// <summary>
    /// Mutable tile coordinate, a reference type compared by value; World's AI uses null for an
    /// unset tile.
    /// </summary>
    class Dimension2D
    {
        public int X;
        public int Y;

        public Dimension2D(int x = 0, int y = 0)
        {
            X = x;
            Y = y;
        }

        public override bool Equals(object obj)
        {
            if (obj is Dimension2D)
            {
                Dimension2D obj2 = (Dimension2D)obj;
                return obj2.X == X && obj2.Y == Y;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Every instance hashes alike, so equal values always share a hash as Equals requires.
            return 4;
        }
    }

}
