/*
 * Three sticker sizes, numbered upward from zero.
 */
using System;

namespace Agens.Stickers
{
    [Serializable]
    public enum StickerSize
    {
        Small = 0,
        Medium = 1,
        Large = 2,
    }
}
