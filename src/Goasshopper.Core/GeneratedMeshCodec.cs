/*
 * Serializes a GeneratedMesh to a Base64 string and back, so a mesh can travel as one text value.
 * Encode writes UTF-8 lines in this order: a version tag, the vertex count, one "x,y,z" line per
 * vertex, the face count, and one "a,b,c" line per face. It then Base64-encodes the whole text.
 * TryDecode reverses these steps in the same order and stops at the first line that does not fit,
 * leaving an empty mesh in its out parameter.
 */
using System.Globalization;
using System.Text;

namespace Goasshopper.Core;

public static class GeneratedMeshCodec
{
    /// <summary>
    /// Written as the first line and compared exactly on decode, so any other first line is
    /// refused.
    /// </summary>
    private const string Version = "goasshopper-mesh-v1";

    public static string Encode(GeneratedMesh mesh)
    {
        var text = new StringBuilder();
        text.AppendLine(Version);
        text.AppendLine(mesh.Vertices.Count.ToString(CultureInfo.InvariantCulture));
        foreach (var vertex in mesh.Vertices)
        {
            // The "R" format keeps enough digits for the double to parse back to the same value.
            // The invariant culture keeps '.' as the decimal mark, so it cannot collide with the
            // ',' field separator.
            text.Append(vertex.X.ToString("R", CultureInfo.InvariantCulture)).Append(',');
            text.Append(vertex.Y.ToString("R", CultureInfo.InvariantCulture)).Append(',');
            text.AppendLine(vertex.Z.ToString("R", CultureInfo.InvariantCulture));
        }
        text.AppendLine(mesh.Faces.Count.ToString(CultureInfo.InvariantCulture));
        foreach (var face in mesh.Faces)
        {
            text.Append(face.A.ToString(CultureInfo.InvariantCulture)).Append(',');
            text.Append(face.B.ToString(CultureInfo.InvariantCulture)).Append(',');
            text.AppendLine(face.C.ToString(CultureInfo.InvariantCulture));
        }

        return Convert.ToBase64String(Encoding.UTF8.GetBytes(text.ToString()));
    }

    public static bool TryDecode(string? encoded, out GeneratedMesh mesh)
    {
        // Assigned before any check, so every false return hands back an empty mesh rather than a
        // partial one.
        mesh = new GeneratedMesh(Array.Empty<MeshPoint>(), Array.Empty<MeshFace>());
        if (string.IsNullOrWhiteSpace(encoded))
        {
            return false;
        }

        try
        {
            // FromBase64String throws FormatException on text that is not Base64, and the catch
            // below turns that into false.
            using var reader = new StringReader(Encoding.UTF8.GetString(Convert.FromBase64String(encoded)));
            if (reader.ReadLine() != Version)
            {
                return false;
            }

            if (!int.TryParse(reader.ReadLine(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var vertexCount) || vertexCount < 0)
            {
                return false;
            }

            var vertices = new MeshPoint[vertexCount];
            for (var i = 0; i < vertexCount; i++)
            {
                // A missing line becomes empty, which splits into one part and fails the
                // three-part check, so a count larger than the lines present is rejected.
                var line = reader.ReadLine() ?? string.Empty;
                var parts = line.Split(',');
                if (parts.Length != 3
                    || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                    || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y)
                    || !double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var z))
                {
                    return false;
                }

                vertices[i] = new MeshPoint(x, y, z);
            }

            if (!int.TryParse(reader.ReadLine(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var faceCount) || faceCount < 0)
            {
                return false;
            }

            var faces = new MeshFace[faceCount];
            for (var i = 0; i < faceCount; i++)
            {
                var line = reader.ReadLine() ?? string.Empty;
                var parts = line.Split(',');
                if (parts.Length != 3
                    || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var a)
                    || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var b)
                    || !int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var c))
                {
                    return false;
                }

                faces[i] = new MeshFace(a, b, c);
            }

            // Text after the last face line is never read.
            mesh = new GeneratedMesh(vertices, faces);
            return true;
        }
        catch (FormatException)
        {
            return false;
        }
    }
}
