/*
 * Generates a bulged, spiral-textured vessel, encodes it to Base64 text and decodes it again. It
 * then re-textures the decoded mesh with Hex and counts how many vertices changed X or Y. Finally
 * it shows TryDecode refusing plain text.
 */
using Goasshopper.Core;

var options = new GoasshopperOptions(
    Shape: GoasshopperShape.Bulged,
    Texture: GoasshopperTexture.Spiral,
    Height: 90.0,
    HeightSegments: 60,
    RadialSegments: 96,
    Strength: 0.6);
var vessel = GoasshopperGenerator.Generate(options);
var text = GeneratedMeshCodec.Encode(vessel);
Console.WriteLine($"Generated: {vessel.Vertices.Count} vertices, {vessel.Faces.Count} faces; Base64 text: {text.Length} characters");

var decoded = GeneratedMeshCodec.TryDecode(text, out var mesh);
Console.WriteLine($"Decoded: {decoded}, {mesh.Vertices.Count} vertices, {mesh.Faces.Count} faces");

// The with expression changes only Texture, so shape, sizes and segment counts match the first
// generation.
var textured = GoasshopperGenerator.ApplyTexture(mesh, options with { Texture = GoasshopperTexture.Hex });
// A vertex counts as moved when the sum of its X and Y differences exceeds 1e-9. Z is not
// compared, and textured is indexed in step with mesh.
var moved = mesh.Vertices.Where((vertex, i) =>
    Math.Abs(vertex.X - textured.Vertices[i].X) + Math.Abs(vertex.Y - textured.Vertices[i].Y) > 1e-9).Count();
Console.WriteLine($"ApplyTexture (Hex): {moved} of {mesh.Vertices.Count} vertices moved (the top and bottom rings stay)");

Console.WriteLine($"TryDecode(\"not a mesh\"): {GeneratedMeshCodec.TryDecode("not a mesh", out _)}");
