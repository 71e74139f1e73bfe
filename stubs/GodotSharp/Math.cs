// Stand-in for Godot's math types (Vector2, Vector2I, Vector3, Quaternion, Rect2, Transform2D, Mathf),
// written from Godot's documentation; only what the game, the stand-in scenes and the tests use.
using System;

namespace Godot;

public struct Vector2 : IEquatable<Vector2>
{
    public float X, Y;
    public Vector2(float x, float y) { X = x; Y = y; }
    public static readonly Vector2 Zero = new(0, 0), One = new(1, 1), Up = new(0, -1), Down = new(0, 1);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
    public static Vector2 operator -(Vector2 a) => new(-a.X, -a.Y);
    public static Vector2 operator *(Vector2 a, Vector2 b) => new(a.X * b.X, a.Y * b.Y);
    public static Vector2 operator *(Vector2 a, float s) => new(a.X * s, a.Y * s);
    public static Vector2 operator *(float s, Vector2 a) => a * s;
    public static Vector2 operator /(Vector2 a, Vector2 b) => new(a.X / b.X, a.Y / b.Y);
    public static Vector2 operator /(Vector2 a, float s) => new(a.X / s, a.Y / s);
    public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
    public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
    public float Length() => MathF.Sqrt(X * X + Y * Y);
    public float Dot(Vector2 b) => X * b.X + Y * b.Y;
    public float DistanceTo(Vector2 b) => (b - this).Length();
    public Vector2 Normalized() { float l = Length(); return l == 0 ? this : this / l; }
    public Vector2 Round() => new(MathF.Round(X, MidpointRounding.AwayFromZero), MathF.Round(Y, MidpointRounding.AwayFromZero));
    public Vector2 Rotated(float angle)
    {
        float c = MathF.Cos(angle), s = MathF.Sin(angle);
        return new(X * c - Y * s, X * s + Y * c);
    }
    public bool Equals(Vector2 b) => this == b;
    public override bool Equals(object obj) => obj is Vector2 v && this == v;
    public override int GetHashCode() => HashCode.Combine(X, Y);
    public override string ToString() => $"({X}, {Y})";
}

public struct Vector2I
{
    public int X, Y;
    public Vector2I(int x, int y) { X = x; Y = y; }
    public static implicit operator Vector2(Vector2I v) => new(v.X, v.Y);
    public override string ToString() => $"({X}, {Y})";
}

public struct Vector3
{
    public float X, Y, Z;
    public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
    public static readonly Vector3 Up = new(0, 1, 0);
    public float Dot(Vector3 b) => X * b.X + Y * b.Y + Z * b.Z;
    public Vector3 Cross(Vector3 b) => new(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
    public override string ToString() => $"({X}, {Y}, {Z})";
}

public enum EulerOrder { Xyz, Xzy, Yxz, Yzx, Zxy, Zyx }

public struct Quaternion
{
    public float X, Y, Z, W;
    public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

    /// <summary>The shortest rotation from arcFrom to arcTo; opposite vectors turn half a turn about Y.</summary>
    public Quaternion(Vector3 arcFrom, Vector3 arcTo)
    {
        float d = arcFrom.Dot(arcTo);
        if (d < -1 + 1e-6f) { X = 0; Y = 1; Z = 0; W = 0; return; }
        Vector3 c = arcFrom.Cross(arcTo);
        float s = MathF.Sqrt((1 + d) * 2);
        X = c.X / s; Y = c.Y / s; Z = c.Z / s; W = s / 2;
    }

    public Quaternion Normalized()
    {
        float l = MathF.Sqrt(X * X + Y * Y + Z * Z + W * W);
        return new(X / l, Y / l, Z / l, W / l);
    }

    /// <summary>Euler angles of the rotation matrix; only the YXZ order is used.</summary>
    public Vector3 GetEuler(EulerOrder order = EulerOrder.Yxz)
    {
        // Rotation matrix rows (m[row, column]) of the unit quaternion.
        float m01 = 2 * (X * Y - Z * W), m02 = 2 * (X * Z + Y * W);
        float m10 = 2 * (X * Y + Z * W), m11 = 1 - 2 * (X * X + Z * Z), m12 = 2 * (Y * Z - X * W);
        float m00 = 1 - 2 * (Y * Y + Z * Z), m22 = 1 - 2 * (X * X + Y * Y);
        if (m12 >= 1 - 1e-6f) return new(-MathF.PI / 2, -MathF.Atan2(m01, m00), 0);
        if (m12 <= -(1 - 1e-6f)) return new(MathF.PI / 2, MathF.Atan2(m01, m00), 0);
        return new(MathF.Asin(-m12), MathF.Atan2(m02, m22), MathF.Atan2(m10, m11));
    }
}

public struct Rect2
{
    public Vector2 Position, Size;
    public Rect2(Vector2 position, Vector2 size) { Position = position; Size = size; }
    public Rect2(float x, float y, float w, float h) : this(new(x, y), new(w, h)) { }
    public Vector2 End => Position + Size;
    public bool Intersects(Rect2 b) => Position.X < b.End.X && b.Position.X < End.X && Position.Y < b.End.Y && b.Position.Y < End.Y;
}

/// <summary>A 2D affine transform: X and Y are the basis columns, Origin the translation.</summary>
public struct Transform2D
{
    public Vector2 X, Y, Origin;
    /// <summary>
    /// Godot's constructor that takes a scale also takes a skew before the origin; this one has no
    /// skew, so the two basis columns it builds are always perpendicular.
    /// </summary>
    public Transform2D(float rotation, Vector2 scale, Vector2 origin)
    {
        X = new Vector2(MathF.Cos(rotation), MathF.Sin(rotation)) * scale.X;
        Y = new Vector2(-MathF.Sin(rotation), MathF.Cos(rotation)) * scale.Y;
        Origin = origin;
    }
    public static readonly Transform2D Identity = new(0, Vector2.One, Vector2.Zero);
    public Vector2 BasisXform(Vector2 v) => X * v.X + Y * v.Y;
    public static Vector2 operator *(Transform2D t, Vector2 v) => t.BasisXform(v) + t.Origin;
    public static Transform2D operator *(Transform2D a, Transform2D b) =>
        new() { X = a.BasisXform(b.X), Y = a.BasisXform(b.Y), Origin = a * b.Origin };
    public Transform2D AffineInverse()
    {
        float det = X.X * Y.Y - Y.X * X.Y;
        var inv = new Transform2D { X = new Vector2(Y.Y, -X.Y) / det, Y = new Vector2(-Y.X, X.X) / det };
        inv.Origin = -inv.BasisXform(Origin);
        return inv;
    }
}

public static class Mathf
{
    public static int Sign(float v) => v > 0 ? 1 : v < 0 ? -1 : 0;
    public static float Abs(float v) => MathF.Abs(v);
    public static float Sin(float v) => MathF.Sin(v);
    public static float DegToRad(float deg) => deg * MathF.PI / 180;
    public static int CeilToInt(float v) => (int)MathF.Ceiling(v);
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static float Lerp(float from, float to, float weight) => from + (to - from) * weight;
    public static float MoveToward(float from, float to, float delta) =>
        MathF.Abs(to - from) <= delta ? to : from + MathF.Sign(to - from) * delta;
}
