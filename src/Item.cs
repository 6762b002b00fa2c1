/*
 * A tile with id 3 that agents may walk over and explosions may destroy, carrying a spread timer
 * and an effect.
 */
using Microsoft.Xna.Framework;

namespace LD31
{
    class Item : Tile
    {
        public float requiredTime;
        public ItemEffect effect;

        public Item(Vector2 pos) : base(3, pos, true) { }
    }
}
