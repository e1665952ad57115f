/*
 * Checks generation and re-texturing through geometry: counts, ring radii, closure and outward
 * winding. It also checks that every texture displaces the wall and that bad options are
 * normalized. ApplyTexture must work around the mesh's own axis, leaving the end rings and cap
 * centres in place. Radius and AssertClosedAndOutward are the shared helpers.
 */
namespace Goasshopper.Core.Tests;

public class GoasshopperGeneratorTests
{
    [Fact]
    public void Generate_BuildsClosedCappedVesselOfRequestedSize()
    {
        var options = new GoasshopperOptions(Height: 50.0, HeightSegments: 6, RadialSegments: 10);

        var mesh = GoasshopperGenerator.Generate(options);

        // There are HeightSegments+1 rings of RadialSegments vertices plus two cap centres: 7*10+2
        // = 72. The sides give two triangles per quad (2*10*6 = 120), and each cap adds one
        // triangle per segment (20).
        Assert.Equal(7 * 10 + 2, mesh.Vertices.Count);
        Assert.Equal(2 * 10 * 6 + 2 * 10, mesh.Faces.Count);
        AssertClosedAndOutward(mesh);
        // The first ring sits at Z 0, and ring 6 (indices 60..69) sits at the full height of 50.
        Assert.All(mesh.Vertices.Take(10), vertex => Assert.Equal(0.0, vertex.Z));
        Assert.All(mesh.Vertices.Skip(6 * 10).Take(10), vertex => Assert.Equal(50.0, vertex.Z));
    }

    [Fact]
    public void Generate_ShapesSetRingRadii()
    {
        var smooth = new GoasshopperOptions(Texture: GoasshopperTexture.None, BottomRadius: 30.0, TopRadius: 50.0, HeightSegments: 4, RadialSegments: 16);

        var tapered = GoasshopperGenerator.Generate(smooth);
        var straight = GoasshopperGenerator.Generate(smooth with { Shape = GoasshopperShape.Straight });
        var bulged = GoasshopperGenerator.Generate(smooth with { Shape = GoasshopperShape.Bulged });

        Assert.Equal(30.0, Radius(tapered.Vertices[0]), 9);
        // Ring 2 of 4 is halfway up, and the tapered radius runs 30 to 50, giving 40.
        Assert.Equal(40.0, Radius(tapered.Vertices[2 * 16]), 9);
        Assert.Equal(50.0, Radius(tapered.Vertices[4 * 16]), 9);
        // Take(5 * 16) covers all five rings but not the two cap centres; a straight wall uses the
        // mean radius, 40.
        Assert.All(straight.Vertices.Take(5 * 16), vertex => Assert.Equal(40.0, Radius(vertex), 9));
        Assert.True(Radius(bulged.Vertices[2 * 16]) > Radius(tapered.Vertices[2 * 16]) + 1.0);
    }

    [Fact]
    public void Generate_EveryTextureMovesTheWall()
    {
        // Strength 1 gives the largest relief, so each texture must shift some vertex radius by
        // more than 0.5 mm.
        var smooth = new GoasshopperOptions(Texture: GoasshopperTexture.None, Strength: 1.0, HeightSegments: 8, RadialSegments: 48);
        var plain = GoasshopperGenerator.Generate(smooth);

        // Skip(1) drops None, the first enum value.
        foreach (var texture in Enum.GetValues<GoasshopperTexture>().Skip(1))
        {
            var textured = GoasshopperGenerator.Generate(smooth with { Texture = texture });
            var moved = plain.Vertices.Zip(textured.Vertices).Max(pair => Math.Abs(Radius(pair.First) - Radius(pair.Second)));
            Assert.True(moved > 0.5, $"{texture} moved the wall by {moved} mm");
        }
    }

    [Fact]
    public void Generate_NormalizesOptionsOutOfRange()
    {
        var wild = new GoasshopperOptions(HeightSegments: 0, RadialSegments: 0, Strength: -1.0, Density: 5.0);

        var mesh = GoasshopperGenerator.Generate(wild);

        // After normalization there are 2 rings of 3 plus 2 centres, giving 8 vertices. Faces are
        // 6 on the side and 6 on the caps, giving 12.
        Assert.Equal(2 * 3 + 2, mesh.Vertices.Count);
        Assert.Equal(2 * 3 * 1 + 2 * 3, mesh.Faces.Count);
        AssertClosedAndOutward(mesh);
        var clamped = wild with { HeightSegments = 1, RadialSegments = 3, Strength = 0.0, Density = 1.0 };
        Assert.Equal(GoasshopperGenerator.Generate(clamped).Vertices, mesh.Vertices);
        // Strength 2 clamps to 1, so it must match an explicit Strength of 1.
        Assert.Equal(
            GoasshopperGenerator.Generate(clamped with { Strength = 1.0 }).Vertices,
            GoasshopperGenerator.Generate(wild with { Strength = 2.0 }).Vertices);
    }

    [Fact]
    public void ApplyTexture_PressesTextureAroundTheMeshOwnAxis()
    {
        var smooth = GoasshopperGenerator.Generate(new GoasshopperOptions(Texture: GoasshopperTexture.None, HeightSegments: 10, RadialSegments: 24));
        // Moving the vessel to centre (100, -40) shows that the texture follows the mesh's own
        // axis, not the world origin.
        var source = new GeneratedMesh(smooth.Vertices.Select(vertex => vertex with { X = vertex.X + 100.0, Y = vertex.Y - 40.0 }).ToList(), smooth.Faces);

        var result = GoasshopperGenerator.ApplyTexture(source, new GoasshopperOptions(Strength: 1.0));

        Assert.Equal(source.Faces, result.Faces);
        // Indices 0..23 are the bottom ring; 240..265 are the top ring plus the two cap centres.
        // All of these must keep their X and Y.
        foreach (var index in Enumerable.Range(0, 24).Concat(Enumerable.Range(10 * 24, 24 + 2)))
        {
            Assert.Equal(source.Vertices[index].X, result.Vertices[index].X, 9);
            Assert.Equal(source.Vertices[index].Y, result.Vertices[index].Y, 9);
        }

        var middle = Enumerable.Range(5 * 24, 24)
            .Max(index => Math.Abs(result.Vertices[index].X - source.Vertices[index].X) + Math.Abs(result.Vertices[index].Y - source.Vertices[index].Y));
        Assert.True(middle > 1.0);
        // A zero 2D cross product about (100, -40) means each middle vertex moved only along its
        // own radial direction.
        Assert.All(Enumerable.Range(5 * 24, 24), index => Assert.Equal(
            0.0,
            (source.Vertices[index].X - 100.0) * (result.Vertices[index].Y + 40.0) - (source.Vertices[index].Y + 40.0) * (result.Vertices[index].X - 100.0),
            6));
        var empty = new GeneratedMesh(Array.Empty<MeshPoint>(), Array.Empty<MeshFace>());
        // An empty mesh comes back as the same instance.
        Assert.Same(empty, GoasshopperGenerator.ApplyTexture(empty, new GoasshopperOptions()));
    }

    private static double Radius(MeshPoint vertex)
    {
        return Math.Sqrt(vertex.X * vertex.X + vertex.Y * vertex.Y);
    }

    private static void AssertClosedAndOutward(GeneratedMesh mesh)
    {
        var edges = new HashSet<(int, int)>();
        var volume = 0.0;
        foreach (var face in mesh.Faces)
        {
            Assert.All(new[] { face.A, face.B, face.C }, index => Assert.InRange(index, 0, mesh.Vertices.Count - 1));
            // The non-short-circuit & adds all three edges. A failed Add means two faces use one
            // directed edge with the same winding.
            Assert.True(edges.Add((face.A, face.B)) & edges.Add((face.B, face.C)) & edges.Add((face.C, face.A)));
            var (a, b, c) = (mesh.Vertices[face.A], mesh.Vertices[face.B], mesh.Vertices[face.C]);
            // The scalar triple product a·(b×c) sums to six times the signed volume, so a positive
            // total means the faces wind outward.
            volume += a.X * (b.Y * c.Z - b.Z * c.Y) - a.Y * (b.X * c.Z - b.Z * c.X) + a.Z * (b.X * c.Y - b.Y * c.X);
        }

        // Each directed edge must have its reverse, so every edge joins two oppositely wound faces
        // and the surface is closed.
        Assert.All(edges, edge => Assert.Contains((edge.Item2, edge.Item1), edges));
        Assert.True(volume > 0);
    }
}
