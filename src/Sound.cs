/*
 * Loads two named sound effects into a static dictionary and plays them by name. LoadContent must
 * run before Play or PlayRandom, since lookups index the dictionary directly and an unknown name
 * throws. PlayRandom varies the pitch so repeated sounds differ slightly.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using System.Collections.Generic;

namespace LD31
{
    static class Sound
    {
        private sealed class SoundManager
        {
            private class Instance
            {
                private SoundEffect sound;

                public SoundEffect Sound { get { return sound; } }

                public Instance(SoundEffect s)
                {
                    sound = s;
                }
            }

            /// <summary>
            /// Filled only by Load; holds the keys "explosion" and "powerup".
            /// </summary>
            private static IDictionary<string, Instance> dict = new Dictionary<string, Instance>();

            public static SoundEffect Get(string name)
            {
                return dict[name].Sound;
            }

            public static void Load(ContentManager c)
            {
                dict["explosion"] = new Instance(c.Load<SoundEffect>("sound/explosion"));
                dict["powerup"] = new Instance(c.Load<SoundEffect>("sound/powerup"));
            }
        }

        private static readonly Random ran;

        static Sound()
        {
            ran = new Random();
        }

        public static void LoadContent(ContentManager c)
        {
            SoundManager.Load(c);
        }

        public static void PlayRandom(string name)
        {
            // Next(-20, 21) yields -20 to 20, so pitch lies in -0.2 to 0.2 in steps of 0.01.
            Play(name, ran.Next(-20, 21) / 100.0f);
        }
        
        public static void Play(string name, float pitch = 0.0f)
        {
            // Fire and forget: the framework keeps and releases an instance per call, so the same
            // effect can overlap itself.
            SoundManager.Get(name).Play(1.0f, pitch, 0.0f);
        }
    }
}
