/*
 * Turns a held-down key into a single press: true only on the first call with down set after a
 * call where it was not.
 */
namespace LD31
{
    class KeyPressed
    {
        private bool held = false;

        public bool Pressed(bool down)
        {
            if (!held && down)
            {
                held = true;
                return true;
            }
            if (!down)
            {
                held = false;
            }
            return false;
        }
    }
}
