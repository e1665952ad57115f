/*
 * Builds a closed tube-shaped triangle mesh around the Z axis, or displaces the vertices of an
 * existing mesh, using a periodic surface pattern chosen in the options. Generate samples rings of
 * vertices from bottom to top; BaseRadius sets the profile, TextureOffset adds the pattern, and
 * the rings are stitched into side quads and capped. ApplyTexture pushes each vertex toward or
 * away from its bounding box's vertical centre line by the same TextureOffset, scaled to the mesh
 * size.
 */
namespace Goasshopper.Core;

public static class GoasshopperGenerator
{
    public static GeneratedMesh ApplyTexture(GeneratedMesh source, GoasshopperOptions options)
    {
        var opt = options.Normalize();
        // Empty input is returned as is, because BoundsFor would otherwise report infinite bounds.
        if (source.Vertices.Count == 0)
        {
            return source;
        }

        var bounds = BoundsFor(source.Vertices);
        var centerX = (bounds.MinX + bounds.MaxX) / 2;
        var centerY = (bounds.MinY + bounds.MaxY) / 2;
        // Floored so a flat mesh does not divide by zero. In that case every t is 0, the fade
        // below is sin(0) = 0, and no vertex moves.
        var zRange = Math.Max(0.0001, bounds.MaxZ - bounds.MinZ);
        var planSpanX = bounds.MaxX - bounds.MinX;
        var planSpanY = bounds.MaxY - bounds.MinY;
        // The smaller plan span sets the pattern size. A zero span is replaced by the other span,
        // so spans of 20 and 0 give 20, and the result never drops under 0.1.
        var basePlanSpan = Math.Max(0.1, Math.Min(
            planSpanX == 0 ? planSpanY : planSpanX,
            planSpanY == 0 ? planSpanX : planSpanY));
        // TextureOffset multiplies Strength by 7, so dividing by 7 here leaves an amplitude of
        // Strength × span × 0.035. With Strength 1 and span 40, a plain sine pattern swings up to
        // ±1.4 units.
        var displacementOptions = opt with
        {
            Strength = opt.Strength * basePlanSpan * 0.035 / 7.0,
        };
        var vertices = new List<MeshPoint>(source.Vertices.Count);
        foreach (var vertex in source.Vertices)
        {
            var dx = vertex.X - centerX;
            var dy = vertex.Y - centerY;
            var radius = Math.Sqrt(dx * dx + dy * dy);
            // Vertices on the centre line have no direction to move in, and they would make the
            // scale below divide by zero, so they stay where they are.
            if (radius < 0.0001)
            {
                vertices.Add(vertex);
                continue;
            }

            var t = Clamp01((vertex.Z - bounds.MinZ) / zRange);
            // sin(π·t) is 0 at the lowest and highest Z and 1 halfway up, so the top and bottom
            // edges keep their shape.
            var fade = Math.Sin(Math.PI * t);
            var angle = Math.Atan2(dy, dx);
            var offset = TextureOffset(opt.Texture, angle, t, displacementOptions) * fade;
            // Scaling dx and dy by (radius + offset) / radius moves the vertex along its own
            // radial line. The 0.01 floor stops a large inward offset from pushing it through the
            // centre line.
            var scale = Math.Max(0.01, (radius + offset) / radius);
            vertices.Add(new MeshPoint(
                centerX + dx * scale,
                centerY + dy * scale,
                vertex.Z));
        }

        // Only positions change, so the source face list is reused and its indices still match.
        return new GeneratedMesh(vertices, source.Faces);
    }

    public static GeneratedMesh Generate(GoasshopperOptions options)
    {
        var opt = options.Normalize();
        // Capacities are exact: (H+1)·R ring vertices plus two cap centres, and 2·R·H side
        // triangles plus R per cap. For example, R = 4 and H = 2 give 14 vertices and 24 faces.
        var vertices = new List<MeshPoint>((opt.HeightSegments + 1) * opt.RadialSegments + 2);
        var faces = new List<MeshFace>(
            opt.RadialSegments * opt.HeightSegments * 2 + opt.RadialSegments * 2);
        // Maps ring h and segment r to a vertex index. The grid is filled row by row, so rings[h,
        // r] equals h·R + r.
        var rings = new int[opt.HeightSegments + 1, opt.RadialSegments];

        for (var h = 0; h <= opt.HeightSegments; h++)
        {
            for (var r = 0; r < opt.RadialSegments; r++)
            {
                rings[h, r] = vertices.Count;
                vertices.Add(VertexFor(h, r, opt));
            }
        }

        for (var h = 0; h < opt.HeightSegments; h++)
        {
            for (var r = 0; r < opt.RadialSegments; r++)
            {
                var next = (r + 1) % opt.RadialSegments;
                // Each quad between rings h and h+1 is split along a diagonal into two triangles
                // that share the same winding; the modulo in next closes the last quad back onto
                // segment 0.
                faces.Add(new MeshFace(rings[h, r], rings[h, next], rings[h + 1, next]));
                faces.Add(new MeshFace(rings[h, r], rings[h + 1, next], rings[h + 1, r]));
            }
        }

        var bottom = vertices.Count;
        vertices.Add(new MeshPoint(0, 0, 0));
        var top = vertices.Count;
        vertices.Add(new MeshPoint(0, 0, opt.Height));
        for (var r = 0; r < opt.RadialSegments; r++)
        {
            var next = (r + 1) % opt.RadialSegments;
            // The bottom fan lists next before r while the top lists r before next, so the two
            // caps wind in opposite directions.
            faces.Add(new MeshFace(bottom, rings[0, next], rings[0, r]));
            faces.Add(new MeshFace(top, rings[opt.HeightSegments, r], rings[opt.HeightSegments, next]));
        }

        return new GeneratedMesh(vertices, faces);
    }

    private static MeshBounds BoundsFor(IReadOnlyList<MeshPoint> vertices)
    {
        // Starting from infinities lets the first vertex set every bound.
        var result = new MeshBounds(
            double.PositiveInfinity,
            double.NegativeInfinity,
            double.PositiveInfinity,
            double.NegativeInfinity,
            double.PositiveInfinity,
            double.NegativeInfinity);
        foreach (var vertex in vertices)
        {
            result = new MeshBounds(
                Math.Min(result.MinX, vertex.X),
                Math.Max(result.MaxX, vertex.X),
                Math.Min(result.MinY, vertex.Y),
                Math.Max(result.MaxY, vertex.Y),
                Math.Min(result.MinZ, vertex.Z),
                Math.Max(result.MaxZ, vertex.Z));
        }

        return result;
    }

    private static double Clamp01(double value)
    {
        return value < 0 ? 0 : value > 1 ? 1 : value;
    }

    private static MeshPoint VertexFor(int ring, int segment, GoasshopperOptions opt)
    {
        // t runs from 0 at the bottom ring to 1 at the top. The angle stops one step short of 2π
        // because segment R would repeat segment 0.
        var t = (double)ring / opt.HeightSegments;
        var angle = (double)segment / opt.RadialSegments * Math.PI * 2;
        var baseRadius = BaseRadius(opt.Shape, t, opt);
        // The radius never goes below 2.0, however deep the pattern cuts.
        var radius = Math.Max(
            2.0,
            baseRadius + TextureOffset(opt.Texture, angle, t, opt));
        return new MeshPoint(
            Math.Cos(angle) * radius,
            Math.Sin(angle) * radius,
            opt.Height * t);
    }

    private static double BaseRadius(GoasshopperShape shape, double t, GoasshopperOptions opt)
    {
        // Straight ignores t and uses the mean radius, while Bulged adds up to 22% of BottomRadius
        // at mid-height. For bottom 30, top 20 and t = 0.5, tapered is 25, Straight is 25, and
        // Bulged is 25 + 6.6 = 31.6.
        var tapered = opt.BottomRadius + (opt.TopRadius - opt.BottomRadius) * t;
        return shape switch
        {
            GoasshopperShape.Straight => (opt.BottomRadius + opt.TopRadius) * 0.5,
            GoasshopperShape.Bulged => tapered + Math.Sin(Math.PI * t) * opt.BottomRadius * 0.22,
            _ => tapered,
        };
    }

    private static double TextureOffset(GoasshopperTexture texture, double angle, double t, GoasshopperOptions opt)
    {
        // ApplyTexture divides Strength by 7 beforehand to cancel this factor.
        var strength = opt.Strength * 7.0;
        // The rib count is 3 plus Density·13 rounded. Math.Round rounds halves to even, so Density
        // 0.5 gives 3 + 6 = 9.
        var ribs = 3 + (int)Math.Round(opt.Density * 13.0);
        // Chevron ranges from −0.45 to +0.55 of strength. Scales and Dotted only push outward,
        // Pits only push inward, and any texture not listed returns 0, which leaves the surface
        // unpatterned.
        return texture switch
        {
            GoasshopperTexture.Vertical => Math.Sin(angle * ribs) * strength,
            GoasshopperTexture.Horizontal => Math.Sin(t * ribs * Math.PI * 2.0) * strength,
            GoasshopperTexture.Wave => Math.Sin(t * ribs * Math.PI * 2.0 + Math.Sin(angle * 2.0)) * strength,
            GoasshopperTexture.Spiral => Math.Sin(angle * ribs + t * Math.PI * 2.0 * (1 + opt.Density * 5.0)) * strength,
            GoasshopperTexture.Diagonal => Math.Sin(angle * ribs + t * ribs * Math.PI * 1.7) * strength,
            GoasshopperTexture.Chevron => Math.Abs(Math.Sin(angle * ribs + t * ribs * Math.PI * 2.0)) * strength - strength * 0.45,
            GoasshopperTexture.Pleat => Math.Sin(angle * (ribs * 2 + 8)) * strength * 0.65,
            GoasshopperTexture.Fluted => Math.Sign(Math.Sin(angle * Math.Max(4.0, ribs * 0.75))) * strength * 0.65,
            GoasshopperTexture.Grid => (Math.Sin(angle * ribs) + Math.Sin(t * ribs * Math.PI * 2.0)) * strength * 0.45,
            GoasshopperTexture.Woven => (Math.Sin(angle * ribs + t * Math.PI * 8.0) + Math.Sin(angle * -ribs + t * Math.PI * 7.0)) * strength * 0.5,
            GoasshopperTexture.Cellular => Math.Sin(angle * ribs * 1.7) * Math.Sin(t * ribs * Math.PI * 2.2) * strength,
            GoasshopperTexture.Scales => Math.Max(0.0, Math.Sin(angle * ribs + Math.Sin(t * Math.PI * ribs) * 2.0)) * strength * 0.8,
            GoasshopperTexture.Hex => (Math.Cos(angle * ribs) + Math.Cos((angle * 0.5 + t * Math.PI * 2.0) * ribs) + Math.Cos((-angle * 0.5 + t * Math.PI * 2.0) * ribs)) * strength * 0.26,
            GoasshopperTexture.Brick => (Math.Max(0.0, Math.Sin(t * ribs * Math.PI * 2.0)) + Math.Max(0.0, Math.Sin((angle + Math.Floor(t * ribs) * 0.45) * ribs))) * strength * 0.45,
            GoasshopperTexture.Diamond => (Math.Sin(angle * ribs + t * ribs * Math.PI * 2.0) + Math.Sin(-angle * ribs + t * ribs * Math.PI * 2.0)) * strength * 0.45,
            GoasshopperTexture.Dotted => Math.Pow(Math.Max(0.0, Math.Sin(angle * ribs) * Math.Sin(t * ribs * Math.PI * 2.0)), 2.0) * strength,
            GoasshopperTexture.Crackle => Math.Sign(Math.Sin(angle * ribs * 1.3 + Math.Sin(t * 19.0))) * Math.Max(0.0, Math.Sin(t * ribs * Math.PI * 2.0 + Math.Cos(angle * 5.0))) * strength * 0.45,
            GoasshopperTexture.Rosette => Math.Sin(angle * 6.0) * Math.Sin(t * ribs * Math.PI * 2.0) * strength * 0.7,
            GoasshopperTexture.Pebble => Math.Sin(angle * ribs * 1.1 + Math.Sin(t * 23.0)) * Math.Sin(t * ribs * Math.PI * 1.9 + Math.Cos(angle * 7.0)) * strength * 0.65,
            GoasshopperTexture.Basket => (Math.Sign(Math.Sin(angle * ribs)) + Math.Sign(Math.Sin(t * ribs * Math.PI * 2.0))) * strength * 0.28,
            GoasshopperTexture.Pits => -Math.Pow(Math.Max(0.0, Math.Sin(angle * ribs * 1.4) * Math.Sin(t * ribs * Math.PI * 2.4)), 2.0) * strength,
            GoasshopperTexture.Star => Math.Sin(angle * ribs * 2.0) * Math.Sin(t * ribs * Math.PI * 2.0) * Math.Cos(angle * 5.0) * strength * 0.55,
            GoasshopperTexture.Leaf => (Math.Sin(angle * ribs + t * Math.PI * 5.0) + Math.Sin(angle * 2.0 - t * ribs * Math.PI)) * strength * 0.35,
            GoasshopperTexture.Cloud => Math.Sin(Math.Sin(angle * 3.0) * ribs + t * ribs * Math.PI * 2.0) * strength * 0.55,
            GoasshopperTexture.Relief => Math.Sign(Math.Sin(angle * ribs)) * Math.Sign(Math.Sin(t * ribs * Math.PI * 2.0)) * strength * 0.45,
            _ => 0.0,
        };
    }

    private readonly record struct MeshBounds(
        double MinX,
        double MaxX,
        double MinY,
        double MaxY,
        double MinZ,
        double MaxZ);
}
