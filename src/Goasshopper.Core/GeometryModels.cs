/*
 * Value types for a triangle mesh: points, three-index faces, and their lists.
 */
namespace Goasshopper.Core;

public readonly record struct MeshPoint(double X, double Y, double Z);

public readonly record struct MeshFace(int A, int B, int C);

public sealed record GeneratedMesh(
    IReadOnlyList<MeshPoint> Vertices,
    IReadOnlyList<MeshFace> Faces);
