using System;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Which kinds of components a draw pass renders; values combine as flags.
    /// </summary>
    [Flags]
    public enum ComponentType
    {
        Opaque = 1,
        Transparent = 2,
        Sprite = 4,
        Menu = 8,
        RegionComponent = 16,

        // Both blend modes: the blended (transparent) and the do-not-blend (opaque) objects.
        Both = Opaque | Transparent,
        BOTH = Both,
        BLENDED_OR_DONOTBLEND = Both,

        T_2D = Sprite,

        All = Opaque | Transparent | Sprite | Menu | RegionComponent,
        DrawAlways = All
    }
}
