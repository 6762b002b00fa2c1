/*
 * Moves and animates one character on the tile grid in two modes. Free mode slides the sprite each
 * frame along Direction, probing the tiles ahead through World.CanWalkHere and snapping to tile
 * edges. Path mode, started by MoveTo, jumps one tile at a time through a queue of target tiles on
 * a timer. Update must run every frame with the elapsed time; it also plays the hurt pose and walk
 * cycle from one sprite strip whose last frame is the hurt pose. PlaceBomb writes a Bomb into the
 * world and counts it against maxBombs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace LD31
{
    class Agent
    {
        /// <summary>
        /// True while queued tile moves are being played; Update then skips the Direction-based
        /// sliding.
        /// </summary>
        private bool processing = false;
        private Dimension2D dir = new Dimension2D(0, 0);
        private Dimension2D movingTo = new Dimension2D(-1, -1);
        /// <summary>
        /// Target tiles, taken from the front; each one is reached by a jump, not by sliding.
        /// </summary>
        private List<Dimension2D> moves = new List<Dimension2D>();
        /// <summary>
        /// Time since the last path step; a step fires once this reaches 700 plus addWalkTime.
        /// </summary>
        private float walkTime = 0.0f;

        public bool ProcessingMoves { get { return processing; } }

        public float health;
        public float speed = 200.0f;
        public int maxBombs = 1;

        private Rectangle rect;
        private Vector2 pos;
        private Texture2D tex;
        private SpriteEffects effect = SpriteEffects.None;

        /// <summary>
        /// Shared by the hurt timer and the walk-cycle timer; Hurt and stopping both zero it.
        /// </summary>
        private float time = 0.0f;
        /// <summary>
        /// Frame index in the strip: 0 idle, 1 to frames-1 walking, frames the hurt pose.
        /// </summary>
        private byte anim;
        private byte frames;
        /// <summary>
        /// Extra delay for the next path step only; Update clears it once that step is taken.
        /// </summary>
        public float addWalkTime = 0.0f;

        /// <summary>
        /// Bombs of this agent still on the grid; World lowers it when one of them explodes.
        /// </summary>
        public int bombsPlaced = 0;

        public Dimension2D GetWorldPos()
        {
            // Tile under the sprite's top-left corner, found by truncating division.
            return World.ConvertToWorld(pos);
        }

        public Vector2 GetPos()
        {
            return pos;
        }
        
        public Dimension2D Direction
        {
            get { return dir; }
            set
            {
                dir = value;
                // Any nonzero axis counts as walking; going through the property starts or stops
                // the walk cycle.
                IsWalking = dir.X != 0 || dir.Y != 0;

                // Only horizontal input changes facing, so a purely vertical direction keeps the
                // last flip.
                if(IsWalking && dir.X != 0)
                {
                    effect = value.X < 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
                }
            }
        }

        private bool hurt = false;
        private bool isWalking = false;
        public bool IsWalking
        {
            get { return isWalking; }
            set
            {
                // Acts only on a real change, so setting the same value again does not restart the
                // animation.
                if (value != isWalking)
                {
                    if (value)
                    {
                        // Starting to walk shows the first walking frame at once instead of the
                        // idle frame.
                        anim = 1;
                        rect.X = rect.Width;
                    }
                    else
                    {
                        // Stopping returns to the idle frame and clears the timer.
                        time = 0.0f;
                        anim = 0;
                        rect.X = 0;
                    }

                    isWalking = value;
                }
            }
        }

        public Agent(Texture2D texture, Vector2 position, byte frameCount = 3)
        {
            tex = texture;
            pos = position;
            frames = frameCount;
            rect.X = 0;
            rect.Y = 0;
            // The strip holds frameCount frames plus the hurt frame; e.g. a 128-pixel-wide texture
            // with frameCount 3 gives 32-pixel frames and the hurt pose at x 96.
            rect.Width = tex.Width / (frameCount + 1);
            rect.Height = tex.Height;
            health = 100.0f;
        }

        public bool Hurt(float dmg)
        {
            time = 0.0f;
            // Shows the hurt frame; Update puts the normal frame back after 221 units.
            rect.X = frames * rect.Width;
            health -= dmg;
            hurt = true;
            // Health is not clamped and can drop below zero; true tells the caller this agent is
            // dead.
            if(health <= 0.0f)
            {
                return true;
            }
            return false;
        }

        public void Update(float delta, ref World world)
        {
            // Path mode: the sprite waits in place, then jumps all the way to the next queued
            // tile. E.g. at tile (3,4) with moves[0] at (4,4), dir becomes (1,0) and pos
            // (128,128).
            if (processing)
            {
                walkTime += delta;
                if (walkTime >= 700.0f + addWalkTime)
                {
                    Dimension2D currPos = GetWorldPos();
                    // dir is written directly, skipping the setter, so facing and IsWalking are
                    // left as they were.
                    dir.X = moves[0].X - currPos.X;
                    dir.Y = moves[0].Y - currPos.Y;
                    currPos.X += dir.X;
                    currPos.Y += dir.Y;
                    pos = new Vector2(currPos.X, currPos.Y) * World.BLOCK_SIZE;
                    walkTime = 0.0f;
                    addWalkTime = 0.0f;
                    removeLastMove();
                }
            }
            // The hurt pose holds for 221 units, then the next walk frame shows if walking, else
            // the idle frame.
            if (hurt)
            {
                time += delta;
                if (time >= 221.0f)
                {
                    hurt = false;
                    time = 0.0f;
                    if (isWalking)
                    {
                        if (anim < frames - 1)
                        {
                            anim++;
                        }
                        else
                        {
                            anim = 1;
                        }
                    }
                    else
                    {
                        anim = 0;
                    }
                    rect.X = anim * rect.Width;
                }
            }
            if (isWalking)
            {
                // The walk cycle pauses while the hurt pose shows. With frames 3 it runs 1, 2, 1,
                // 2, one step per 311 units, never back to 0.
                if (!hurt)
                {
                    time += delta;
                    if (time >= 311.0f)
                    {
                        time = 0.0f;
                        if (anim < frames - 1)
                        {
                            anim++;
                        }
                        else
                        {
                            anim = 1;
                        }
                        rect.X = anim * rect.Width;
                    }
                }
                if (!processing)
                {
                    // Free mode. speed is scaled by delta over 1000, so with delta in milliseconds
                    // it is pixels per second.
                    Vector2 movement = new Vector2(dir.X, dir.Y) * speed * delta / 1000.0f;
                    if (dir.X != 0)
                    {
                        // Probes the leading edge: the right edge, one tile width past pos, when
                        // moving right, else the left edge.
                        float newPosX = pos.X + movement.X + (dir.X > 0 ? World.BLOCK_SIZE : 0);
                        Vector2 testPos = new Vector2(newPosX, pos.Y);
                        Dimension2D testTile = World.ConvertToWorld(testPos);
                        if (world.CanWalkHere(testTile))
                        {
                            // A sprite at most 5 pixels below a row line snaps up onto it, so a
                            // nearly aligned sprite still fits a one-tile corridor; e.g. pos.Y 130
                            // gives mod 2 and pos.Y 128.
                            int mod = (int)pos.Y % World.BLOCK_SIZE;
                            if (mod != 0)
                            {
                                if (mod <= 5)
                                {
                                    mod = 0;
                                    pos.Y = GetWorldPos().Y * World.BLOCK_SIZE;
                                }
                            }
                            // Still off the row, the sprite spans two rows, so the tile under its
                            // lower edge must be walkable too.
                            if (mod == 0 || world.CanWalkHere(World.ConvertToWorld(new Vector2(newPosX, pos.Y + World.BLOCK_SIZE))))
                            {
                                pos.X += movement.X;
                            }
                        }
                        else
                        {
                            Dimension2D myPos = World.ConvertToWorld(pos);
                            // Blocked: the sprite is set flush against the wall. E.g. pos.X 100
                            // moving right into a blocked tile 4 gives pos.X 96, the tile before
                            // it.
                            pos.X = myPos.X == testTile.X ? myPos.X * World.BLOCK_SIZE : (testTile.X + (dir.X < 0 ? 1 : -1)) * World.BLOCK_SIZE;
                        }
                    }
                    // Same steps on the vertical axis, with horizontal alignment checked instead.
                    if (dir.Y != 0)
                    {
                        float newPosY = pos.Y + movement.Y + (dir.Y > 0 ? World.BLOCK_SIZE : 0);
                        Vector2 testPos = new Vector2(pos.X, newPosY);
                        Dimension2D testTile = World.ConvertToWorld(testPos);
                        if (world.CanWalkHere(testTile))
                        {
                            int mod = (int)pos.X % World.BLOCK_SIZE;
                            if (mod != 0)
                            {
                                if (mod <= 5)
                                {
                                    mod = 0;
                                    pos.X = GetWorldPos().X * World.BLOCK_SIZE;
                                }
                            }
                            if (mod == 0 || world.CanWalkHere(World.ConvertToWorld(new Vector2(pos.X + World.BLOCK_SIZE, newPosY))))
                            {
                                pos.Y += movement.Y;
                            }
                        }
                        else
                        {
                            Dimension2D myPos = World.ConvertToWorld(pos);
                            pos.Y = myPos.Y == testTile.Y ? myPos.Y * World.BLOCK_SIZE : (testTile.Y + (dir.Y < 0 ? 1 : -1)) * World.BLOCK_SIZE;
                        }
                    }
                }
            }
        }

        private void removeLastMove()
        {
            // Drops the move just completed, the front of the queue.
            moves.RemoveAt(0);
            // An empty queue ends path mode, and IsWalking false returns the sprite to its idle
            // frame.
            if (moves.Count == 0)
            {
                processing = false;
                IsWalking = false;
            }
        }

        public bool PlaceBomb(ref World world, byte index)
        {
            if (bombsPlaced < maxBombs)
            {
                Dimension2D currPos = World.ConvertToWorld(pos);
                // Both coordinates are one more, giving the next candidate tile on each axis.
                Dimension2D next = new Dimension2D(currPos.X + 1, currPos.Y + 1);
                Dimension2D resultPos = new Dimension2D(0, 0);
                // Each axis rounds to the nearer tile, a tie going to the higher one. E.g. pos.X
                // 112: tile 3 at 96 and tile 4 at 128 are both 16 away, so X becomes 4.
                if (difference(currPos.X * World.BLOCK_SIZE, pos.X) < difference(next.X * World.BLOCK_SIZE, pos.X))
                {
                    resultPos.X = currPos.X;
                }
                else
                {
                    resultPos.X = next.X;
                }
                if (difference(currPos.Y * World.BLOCK_SIZE, pos.Y) < difference(next.Y * World.BLOCK_SIZE, pos.Y))
                {
                    resultPos.Y = currPos.Y;
                }
                else
                {
                    resultPos.Y = next.Y;
                }

                // Set replaces whatever tile object was there; index records the owner so its
                // count can be lowered when the bomb goes off.
                world.Set(resultPos, new Bomb(new Vector2(resultPos.X * World.BLOCK_SIZE, resultPos.Y * World.BLOCK_SIZE), index));
                bombsPlaced++;
                return true;
            }

            // At the limit nothing is placed.
            return false;
        }

        public void Draw(SpriteBatch sb)
        {
            sb.Draw(tex, pos, rect, Color.White, 0.0f, Vector2.Zero, 1.0f, effect, 0.0f);
        }

        public void MoveTo(Dimension2D pos)
        {
            // Calling again before the path ends appends another stop.
            moves.Add(pos);
            processing = true;
            // Sets the field, not IsWalking, so the current frame is kept.
            isWalking = true;
        }

        private static float difference(float a, float b)
        {
            // Absolute difference of the two values.
            float d = b - a;
            if(d < 0.0f)
            {
                d *= -1.0f;
            }
            return d;
        }
    }
}
