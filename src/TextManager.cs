/*
 * Shows one message at a time, centred around x 384, fading out until its duration is reached. Set
 * replaces any current message and restarts the fade; Update must run each frame; Draw shows
 * nothing until Set is called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LD31
{
    class TextManager
    {
        private SpriteFont font;
        private float time;
        private float targetTime;
        private string text;
        private Vector2 pos;
        private Color color;
        private bool shouldDraw;

        public TextManager(SpriteFont f)
        {
            font = f;
            time = 0.0f;
        }

        public void Update(float delta)
        {
            time += delta;
            // Time runs faster the longer the message is up, so the fade ends before duration real
            // units pass.
            time += (time / 600.0f) * delta;
            if (time < targetTime)
            {
                // Alpha falls linearly from 255 to 0 over the accelerated time.
                color.A = (byte)((targetTime - time) * 255 / targetTime);
            }
            else
            {
                shouldDraw = false;
                color = new Color(0, 0, 0, 0);
            }
        }

        public void Set(string txt, float duration = 3100.0f, byte textWidth = 21)
        {
            text = txt;
            targetTime = duration;
            time = 0.0f;
            // Centres by an assumed width per character; e.g. "You lost!" has 9 characters, 9*21/2
            // = 94, so x is 290.
            pos = new Vector2(384 - text.Length * textWidth / 2, 284);
            color = Color.White;
            shouldDraw = true;
        }

        public void Draw(SpriteBatch sb)
        {
            if(shouldDraw)
            {
                sb.DrawString(font, text, pos, color);
            }
        }
    }
}
