/*
 * One grid cell; id selects the texture and behaviour World gives it, 0 being empty grass.
 * hurtTime counts up to 255 for the tint that World runs after a hit, and is reused as a timer by
 * bombs and items.
 */
using Microsoft.Xna.Framework;

namespace LD31
{
    class Tile
    {
        public byte id;
        public Vector2 pos;
        public Color color;
        public float hurtTime = 255.0f;
        public bool canBeDestroyed;

        /// <summary>
        /// Turns the cell into destroyable grass, keeping the same object and pos.
        /// </summary>
        public void Reset()
        {
            color = Color.White;
            canBeDestroyed = true;
            hurtTime = 255.0f;
            id = 0;
        }

        public Tile(byte identifier, Vector2 position, bool canbeDestroyed = false)
        {
            id = identifier;
            pos = position;
            color = Color.White;
            canBeDestroyed = canbeDestroyed;
        }
    }
}
