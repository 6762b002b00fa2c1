namespace LD31
{
    class KeyPressed
    {
        private bool d = false;

        /// <summary>
        /// Edge detector: true only on the first call where down is true, until a call with down
        /// false rearms it.
        /// </summary>
        public bool Pressed(bool down)
        {
            if (!d && down)
            {
                d = true;
                return true;
            }
            if (!down)
            {
                d = false;
            }
            return false;
        }
    }
}
