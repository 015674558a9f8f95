/*
 * Each method trims its text, strips the prefixes it accepts and looks the rest up in its own
 * table. Null, empty or unknown text gives Invalid. The methods share only the read-only tables
 * and keep no state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// Turns the ISO, aperture and shutter speed texts of CaptureSetting and LiveViewSetting ("400",
/// "ISO 400", "5.6", "f/5.6", "1/125", "2\"") into the EDSDK property codes. A text that names no
/// value gives 0xFFFFFFFF, which the camera refuses, so the property stays as it is.
/// </summary>
public static class CameraValues
{
    public const uint Invalid = 0xFFFFFFFF;

    /// <summary>
    /// Keys compare case-insensitively, so "auto" and "AUTO" both find the Auto entry.
    /// </summary>
    static readonly Dictionary<string, uint> ISOCodes = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase)
    {
        { "Auto", 0x00 }, { "50", 0x40 }, { "100", 0x48 }, { "125", 0x4b }, { "160", 0x4d }, { "200", 0x50 },
        { "250", 0x53 }, { "320", 0x55 }, { "400", 0x58 }, { "500", 0x5b }, { "640", 0x5d }, { "800", 0x60 },
        { "1000", 0x63 }, { "1250", 0x65 }, { "1600", 0x68 }, { "3200", 0x70 }, { "6400", 0x78 },
    };

    /// <summary>
    /// Keyed by f-number. AV matches keys within a tolerance instead of by exact lookup, since a
    /// parsed double such as 5.6 need not equal the stored key bit for bit.
    /// </summary>
    static readonly Dictionary<double, uint> AVCodes = new Dictionary<double, uint>
    {
        { 1.4, 0x10 }, { 1.6, 0x13 }, { 1.8, 0x15 }, { 2.0, 0x18 }, { 2.2, 0x1b }, { 2.5, 0x1d }, { 2.8, 0x20 },
        { 3.2, 0x23 }, { 3.5, 0x25 }, { 4.0, 0x28 }, { 4.5, 0x2b }, { 5.0, 0x2d }, { 5.6, 0x30 }, { 6.3, 0x33 },
        { 7.1, 0x35 }, { 8.0, 0x38 }, { 9.0, 0x3b }, { 10, 0x3d }, { 11, 0x40 }, { 13, 0x43 }, { 14, 0x45 },
        { 16, 0x48 }, { 18, 0x4b }, { 20, 0x4d }, { 22, 0x50 },
    };

    static readonly Dictionary<string, uint> TVCodes = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase)
    {
        { "Bulb", 0x0c }, { "30\"", 0x10 }, { "15\"", 0x18 }, { "8\"", 0x20 }, { "4\"", 0x28 }, { "2\"", 0x30 },
        { "1\"", 0x38 }, { "1/2", 0x40 }, { "1/4", 0x48 }, { "1/8", 0x50 }, { "1/15", 0x58 }, { "1/30", 0x60 },
        { "1/60", 0x68 }, { "1/80", 0x6b }, { "1/100", 0x6d }, { "1/125", 0x70 }, { "1/160", 0x73 },
        { "1/200", 0x75 }, { "1/250", 0x78 }, { "1/320", 0x7b }, { "1/400", 0x7d }, { "1/500", 0x80 },
        { "1/1000", 0x88 }, { "1/2000", 0x90 }, { "1/4000", 0x98 }, { "1/8000", 0xa0 },
    };

    public static uint ISO(string value)
    {
        uint code;
        var text = (value ?? "").Trim();
        if (text.StartsWith("ISO", StringComparison.OrdinalIgnoreCase)) text = text.Substring(3).Trim();
        return ISOCodes.TryGetValue(text, out code) ? code : Invalid;
    }

    public static uint AV(string value)
    {
        double f;
        // TrimStart drops any leading run of 'f', 'F' and '/', so "f/5.6", "F5.6" and "5.6" all
        // become "5.6".
        var text = (value ?? "").Trim().TrimStart('f', 'F', '/').Trim();
        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return Invalid;
        // Keys are at least 0.2 apart, so the 0.05 window holds at most one entry. For example,
        // "f/11.0" parses to 11 and matches the 11 key.
        var match = AVCodes.Where(pair => Math.Abs(pair.Key - f) < 0.05).ToList();
        return match.Count > 0 ? match[0].Value : Invalid;
    }

    public static uint TV(string value)
    {
        uint code;
        // "2''" written with two single quotes becomes "2\"", the form the table uses for whole
        // seconds. Lookup is otherwise exact, so "1/ 125" finds nothing.
        var text = (value ?? "").Trim().Replace("''", "\"");
        return TVCodes.TryGetValue(text, out code) ? code : Invalid;
    }
}
