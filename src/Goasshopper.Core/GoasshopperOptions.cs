/*
 * Defines the vessel profile and texture choices, plus the settings record with its defaults.
 * Normalize returns a copy whose sizes and counts are raised to minimums and whose sliders are
 * clamped to 0..1; Shape and Texture pass through unchanged.
 */
namespace Goasshopper.Core;

public enum GoasshopperShape
{
    Tapered,
    Straight,
    Bulged,
}

public enum GoasshopperTexture
{
    /// <summary>
    /// None must stay first: the generator tests skip the first enum value as the untextured one.
    /// </summary>
    None,
    Vertical,
    Horizontal,
    Wave,
    Spiral,
    Diagonal,
    Chevron,
    Pleat,
    Fluted,
    Grid,
    Woven,
    Cellular,
    Scales,
    Hex,
    Brick,
    Diamond,
    Dotted,
    Crackle,
    Rosette,
    Pebble,
    Basket,
    Pits,
    Star,
    Leaf,
    Cloud,
    Relief,
}

// Lengths in millimetres; Strength and Density are 0..1 sliders (up to 7 mm of relief, 3 to 16 ribs).
public sealed record GoasshopperOptions(
    GoasshopperShape Shape = GoasshopperShape.Tapered,
    GoasshopperTexture Texture = GoasshopperTexture.Vertical,
    double Height = 120.0,
    double BottomRadius = 35.0,
    double TopRadius = 45.0,
    int HeightSegments = 96,
    int RadialSegments = 128,
    double Strength = 0.5,
    double Density = 0.5)
{
    /// <summary>
    /// This keeps at least one height band, a three-segment ring and 2 mm radii. For example,
    /// RadialSegments 0 becomes 3, Strength -1 becomes 0 and Density 5 becomes 1, as the generator
    /// tests check.
    /// </summary>
    public GoasshopperOptions Normalize()
    {
        return this with
        {
            Height = Math.Max(1.0, Height),
            BottomRadius = Math.Max(2.0, BottomRadius),
            TopRadius = Math.Max(2.0, TopRadius),
            HeightSegments = Math.Max(1, HeightSegments),
            RadialSegments = Math.Max(3, RadialSegments),
            Strength = Math.Clamp(Strength, 0.0, 1.0),
            Density = Math.Clamp(Density, 0.0, 1.0),
        };
    }
}
