/*
 * Converts colours to and from hex text and keeps the last character colour in a shared static.
 * ColorToString writes RRGGBBAA, which StringToColor reads back; StringToColor also accepts RRGGBB
 * and the RGBA and RGB shorthands, which use one digit per channel.
 */
using System;
using UnityEngine;

public static class CommonColorBuffer
{
    // The color that the prior character was set to
    public static Color value = Color.white;

    public static string ColorToString(Color32 color)
    {
        // Each byte becomes two uppercase hex digits, so (255,128,0,255) gives FF8000FF.
        return color.r.ToString("X2") + color.g.ToString("X2") +
                color.b.ToString("X2") + color.a.ToString("X2");
    }

    public static Color32 StringToColor(string colorString)
    {
        // The text is parsed as one hex number first, so a non-hex character throws before the
        // length is checked; the length then picks how the bits are split.
        int color = int.Parse(colorString,
                    System.Globalization.NumberStyles.HexNumber);

        Color32 colour32;

        // RRGGBBAA
        if (colorString.Length == 8)
        {
            colour32 = new Color32(
                       (byte)((color & 0xFF000000) >> 24),
                       (byte)((color & 0x00FF0000) >> 16),
                       (byte)((color & 0x0000FF00) >> 8),
                       (byte)(color & 0x000000FF));
        }
        // RRGGBB
        else if (colorString.Length == 6)
        {
            // Six digits carry no alpha, so 255 is used.
            colour32 = new Color32(
                       (byte)((color & 0xFF0000) >> 16),
                       (byte)((color & 0x00FF00) >> 8),
                       (byte)(color & 0x0000FF),
                       255);
        }
        // RGBA
        else if (colorString.Length == 4)
        {
            colour32 = new Color32(
                       (byte)(((color & 0xF000) >> 12) * 16 + ((color & 0xF000) >> 12)),
                       (byte)(((color & 0x0F00) >> 8) * 16 + ((color & 0x0F00) >> 8)),
                       (byte)(((color & 0x00F0) >> 4) * 16 + ((color & 0x00F0) >> 4)),
                       (byte)(((color & 0x000F) >> 0) * 16 + ((color & 0x000F) >> 0)));
        }
        // RGB
        else if (colorString.Length == 3)
        {
            // Each digit is repeated to fill a byte (n*16+n): F80 gives 255, 136, 0, with alpha
            // 255.
            colour32 = new Color32(
                       (byte)(((color & 0xF00) >> 8) * 16 + ((color & 0xF00) >> 8)),
                       (byte)(((color & 0x0F0) >> 4) * 16 + ((color & 0x0F0) >> 4)),
                       (byte)(((color & 0x00F) >> 0) * 16 + ((color & 0x00F) >> 0)),
                       255);
        }
        else
        {
            throw new FormatException("Support only RRGGBBAA, RRGGBB, RGBA, RGB formats");
        }
        return colour32;
    }
}
