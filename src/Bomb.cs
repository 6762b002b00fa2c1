/*
 * A grid tile with id 4 whose owner index lets World give the bomb back to its agent after the
 * blast.
 */
using Microsoft.Xna.Framework;

namespace LD31
{
    class Bomb : Tile
    {
        /// <summary>
        /// Static, so every bomb of every agent shares it; blast arms reach Radius minus one tiles.
        /// </summary>
        public static byte Radius = 2;
        public static float Damage = 10.0f;
        private byte owner;

        public static void IncreaseRadius()
        {
            Radius++;
        }
        public static void IncreaseDamage()
        {
            Damage += 5.0f;
        }
        
        public byte GetOwnerIndex()
        {
            return owner;
        }

        public Bomb(Vector2 pos, byte ownerIndex) : base(4, pos) {
            owner = ownerIndex;
        }
    }
}
