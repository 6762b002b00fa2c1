/*
 * One fading fire cell left by an explosion; its alpha falls from 255 and Update reports when it
 * is gone.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LD31
{
    class FireParticle
    {
        private Vector2 pos;
        private float time = 255.0f;
        private Color clr = Color.White;

        public Vector2 GetPos() { return pos; }

        public FireParticle(Vector2 position)
        {
            pos = position;
        }

        public bool Update(float delta)
        {
            // Fading speeds up as it goes: the second term grows as time drops. E.g. with delta 16
            // the first step takes time from 255 to 253.4.
            time -= delta / 10.0f + (255.0f - time) / delta / 1000.0f;
            if(time <= 0.0f)
            {
                // True tells the owner to remove this particle.
                return true;
            }
            clr.A = (byte)time;
            return false;
        }

        public void Draw(SpriteBatch sb, Texture2D tex)
        {
            sb.Draw(tex, pos, clr);
        }
    }
}
