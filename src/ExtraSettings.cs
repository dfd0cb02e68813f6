/*
 * Holds nested, mutable settings objects for nail zip mover bloom, with three preset options that
 * can be reached by field or by an integer indexer.
 */
using Monocle;
using Microsoft.Xna.Framework.Input;

namespace Celeste.Mod.Ixsalia 
{
    public class ExtraSettings 
    {
        #region NailZipMover

        public class NailZipMoverSettings
        {
            public class BloomSettings
            {
                public class BloomOption 
                {
                    public bool Enabled;
                    public int Y, X;
                }

                /// <summary>
                /// Maps 1, 2 and 3 to Red, Yellow and Green; any other index, such as 0 or 4, falls
                /// back to Red.
                /// </summary>
                public BloomOption this[int i]
                {
                    get
                    {
                        return i switch
                        {
                            1 => Red,
                            2 => Yellow,
                            3 => Green,
                            _ => Red
                        };
                    }
                }

                /// <summary>
                /// The three defaults differ only in Y, which steps 3, 6, 9.
                /// </summary>
                public BloomOption Red = new() { Enabled = true, Y = 3, X = 0 }; 
                public BloomOption Yellow = new() { Enabled = true, Y = 6, X = 0 };
                public BloomOption Green = new() { Enabled = true, Y = 9, X = 0 };
            }

            public BloomSettings Bloom = new();
        }

        #endregion
    }
}
