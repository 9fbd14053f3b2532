/*
 * Names of badge colours and the inline CSS colour each one maps to, for turning a badge's colour
 * name into a style attribute.
 */
using System.Collections.Generic;

namespace BelraNo.Client.ViewModels.Interfaces;

public static class BadgeColorStyles
{
    public const string Gold = "Gold";
    public const string Silver = "Silver";
    public const string Bronze = "Bronze";
    public const string Red = "Red";
    public const string Orange = "Orange";
    public const string Yellow = "Yellow";
    public const string Green = "Green";
    public const string Teal = "Teal";
    

    /// <summary>
    /// Keys are exactly the eight constants above. Looking up any other name with the indexer
    /// throws KeyNotFoundException.
    /// </summary>
    public static readonly Dictionary<string, string> InlineStyles = new Dictionary<string, string>()
    {
        { Gold, "color: gold;" },
        { Silver, "color: silver;" },
        { Bronze, "color: #cd7f32;" },
        { Red, "color: red;" },
        { Orange, "color: orange;" },
        { Yellow, "color: yellow;" },
        { Green, "color: green;"},
        { Teal, "color: teal;" }
        // More on:
        // https://en.wikipedia.org/wiki/Web_colors
    };
}
