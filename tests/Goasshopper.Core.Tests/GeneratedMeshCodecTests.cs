/*
 * Checks the Base64 mesh codec. A generated mesh must round-trip exactly, and its decoded bytes
 * must start with a version header line. Null input, non-Base64 text and malformed plain text must
 * make TryDecode return false with an empty mesh.
 */
using System.Text;

namespace Goasshopper.Core.Tests;

public class GeneratedMeshCodecTests
{
    [Fact]
    public void EncodeThenTryDecode_RoundTripsEveryValue()
    {
        var mesh = GoasshopperGenerator.Generate(new GoasshopperOptions(Texture: GoasshopperTexture.Spiral, HeightSegments: 7, RadialSegments: 12));

        var text = GeneratedMeshCodec.Encode(mesh);

        // Decoding the Base64 to UTF-8 exposes the plain text format, whose first line is the
        // version header.
        Assert.StartsWith("goasshopper-mesh-v1\n", Encoding.UTF8.GetString(Convert.FromBase64String(text)));
        Assert.True(GeneratedMeshCodec.TryDecode(text, out var decoded));
        // Lists are compared element by element, so every double must survive the text form
        // exactly.
        Assert.Equal(mesh.Vertices, decoded.Vertices);
        Assert.Equal(mesh.Faces, decoded.Faces);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("@@ not base64 @@")]
    public void TryDecode_RefusesTextThatIsNoBase64(string? text)
    {
        Assert.False(GeneratedMeshCodec.TryDecode(text, out var mesh));
        // A failed decode still hands back a mesh with empty lists rather than null.
        Assert.Empty(mesh.Vertices);
    }

    [Theory]
    [InlineData("goasshopper-mesh-v2\n1\n1,2,3\n1\n0,0,0\n")]
    [InlineData("goasshopper-mesh-v1\none\n1,2,3\n1\n0,0,0\n")]
    [InlineData("goasshopper-mesh-v1\n1\n1,2\n1\n0,0,0\n")]
    [InlineData("goasshopper-mesh-v1\n1\n1,2,3\n-1\n0,0,0\n")]
    [InlineData("goasshopper-mesh-v1\n1\n1,2,3\n1\n0,0,x\n")]
    public void TryDecode_RefusesMalformedMeshText(string plain)
    {
        // The baseline is accepted first, so each refusal comes from one change: the header
        // version, a count written as a word, a triple with two values, a negative count, or a
        // non-numeric value.
        var valid = "goasshopper-mesh-v1\n1\n1,2,3\n1\n0,0,0\n";
        Assert.True(GeneratedMeshCodec.TryDecode(Convert.ToBase64String(Encoding.UTF8.GetBytes(valid)), out _));

        Assert.False(GeneratedMeshCodec.TryDecode(Convert.ToBase64String(Encoding.UTF8.GetBytes(plain)), out var mesh));
        Assert.Empty(mesh.Faces);
    }
}
