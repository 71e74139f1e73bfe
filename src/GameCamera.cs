/*
 * Moves a top-left-anchored camera each physics frame toward a target node, using a dead zone
 * around the screen center, a per-axis speed cap and, when a camera area is set, limits at that
 * area's rectangle edges. The viewport size is cached on ready and on every resize. SetTarget must
 * be called before tracking starts, and Freeze pauses tracking for a given time.
 */
using Godot;

public partial class GameCamera : Camera2D
{
	/// <summary>
	/// Dead-zone half-widths in pixels from the screen center.
	/// </summary>
	private int horzBorder = 5;
	private int vertBorder = 20;
	/// <summary>
	/// Per-axis step cap in pixels per 60 Hz frame, since steps are scaled by Entity.entDelta.
	/// </summary>
	private Vector2 maxSpeed = new Vector2(16, 9);
	private float smoothing = 50;
	private Timer freezeTimer = new Timer();
	public bool useVertBorder = true;
	private Node2D target;
	public CameraArea camArea;
	Vector2 screenSize;
	Vector2 center;

	public override void _Ready()
	{
		// Physics priority 2 runs this after lower-priority nodes in the same physics frame, so
		// targets have already moved when tracking reads them.
		ProcessPhysicsPriority = 2;
		AnchorMode = AnchorModeEnum.FixedTopLeft;

		freezeTimer.OneShot = true;
		AddChild(freezeTimer);

		GetViewport().SizeChanged += () => UpdateScreenSize();
		UpdateScreenSize();
	}

	private void UpdateScreenSize()
	{
		screenSize = GetViewportRect().Size;
		GD.Print(screenSize);
	}

	public override void _PhysicsProcess(double delta)
	{
		center = screenSize / 2.0f;
		if (target != null)
		{
			Track();
		}
	}

	private void Track()
	{
		if (!freezeTimer.IsStopped()) return;
		// With the top-left anchor, local space starts at the screen's top-left, so center is the
		// screen midpoint.
		Vector2 targetPos = ToLocal(target.GlobalPosition);

		float targetX = 0;
		Vector2 borderEdge = default;

		if (targetPos.X >= center.X + horzBorder)
		{
			borderEdge.X = center.X + horzBorder;
		}
		else if (targetPos.X <= center.X - horzBorder)
		{
			borderEdge.X = center.X - horzBorder;
		}

		// A nonzero edge marks the target as outside the dead zone. For example, a 320-wide screen
		// gives center.X 160: a target at 180 gives edge 165 and a step of 15, while a target at
		// 200 gives 35, clamped to 16.
		if (borderEdge.X != 0)
		{
			float horzOffset = targetPos.X - borderEdge.X;
			targetX = Mathf.Clamp(horzOffset, -maxSpeed.X, maxSpeed.X);
		}

		float targetY = 0;
		borderEdge = default;

		int vertBorder = this.vertBorder;
		// With the vertical border off, the vertical dead zone shrinks to 2 pixels.
		if (!useVertBorder) vertBorder = 2;
		if (targetPos.Y <= center.Y - vertBorder)
		{
			borderEdge.Y = center.Y - vertBorder;
		}
		else if (targetPos.Y >= center.Y + vertBorder)
		{
			borderEdge.Y = center.Y + vertBorder;
		}

		if (borderEdge.Y != 0)
		{
			float vertOffset = targetPos.Y - borderEdge.Y;
			targetY = Mathf.Clamp(vertOffset, -maxSpeed.Y, maxSpeed.Y);
		}

		// This provisional position is used only to test the area limits.
		Vector2 newPos = GlobalPosition + new Vector2(targetX, targetY) * Entity.entDelta;

		if (camArea != null)
		{
			// The area's first child must be a CollisionShape2D holding a RectangleShape2D, or the
			// cast fails.
			CollisionShape2D col = camArea.GetChild<CollisionShape2D>(0);
			RectangleShape2D rect = (RectangleShape2D)col.Shape;
			Vector2 pos = col.GlobalPosition;
			Vector2 halfSize = rect.Size / 2.0f;

			// If the step would carry an edge past the area, the step is replaced by the distance
			// to that edge, still capped by maxSpeed.
			if (camArea.lockLeft)
			{
				float cameraEnd = newPos.X; // left pos
				float edge = pos.X - halfSize.X; // left edge

				if (cameraEnd <= edge)
				{
					targetX = Mathf.Clamp(edge - GlobalPosition.X, -maxSpeed.X, maxSpeed.X);
				}
			}

			if (camArea.lockRight)
			{
				float cameraEnd = newPos.X + screenSize.X; // right pos
				float edge = pos.X + halfSize.X; // right edge

				if (cameraEnd >= edge)
				{
					targetX = Mathf.Clamp(edge - screenSize.X - GlobalPosition.X, -maxSpeed.X, maxSpeed.X);
				}
			}

			if (camArea.lockBottom)
			{
				float cameraEnd = newPos.Y + screenSize.Y; // bottom pos
				float edge = pos.Y + halfSize.Y; // bottom edge

				if (cameraEnd >= edge)
				{
					targetY = Mathf.Clamp(edge - screenSize.Y - GlobalPosition.Y, -maxSpeed.Y, maxSpeed.Y);
				}
			}

			if (camArea.lockTop)
			{
				float cameraEnd = newPos.Y; // top pos
				float edge = pos.Y - halfSize.Y; // top edge

				if (cameraEnd <= edge)
				{
					targetY = Mathf.Clamp(edge - GlobalPosition.Y, -maxSpeed.Y, maxSpeed.Y);
				}
			}
		}

		GlobalPosition += new Vector2(targetX, targetY) * Entity.entDelta;
	}

	public void Freeze(float time)
	{
		// While this timer runs, Track returns before moving.
		freezeTimer.Start(time);
	}

	public void SetTarget(Node2D newTarget)
	{
		target = newTarget;
		// The target is centered at once rather than reached gradually.
		GlobalPosition = target.GlobalPosition - screenSize / 2.0f;
	}
}
