/*
 * Carries one collision result: whether it hit, the surface normal and hit position.
 */
using Godot;

public class CollisionData
{
	public bool Hit { get; set; }
	public Vector2 Normal { get; set; }
	public Vector2 HitPos { get; set; }

	public CollisionData(bool hit, Vector2 normal, Vector2 hitPos)
	{
		Hit = hit;
		Normal = normal;
		HitPos = hitPos;
	}
}
