/*
 * Declares a static, getter-only ItemDef list under ShrineClamper.Utils.
 */
using System.Collections.Generic;
using RoR2;

namespace ShrineClamper.Utils
{
    public static class ListHandlers
    {
        public static List<ItemDef> ItemDefList { get; }
    }
}
