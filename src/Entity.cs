using Godot;
using System.Collections.Generic;

/// <summary>
/// This class functions as a movement solver for basic entities.
/// </summary>
public partial class Entity : Node2D
{
    [Export]
    public bool doGravity = true;

    /// <summary>
    /// The downward acceleration of this entity when not on the ground.
    /// </summary>
    [Export]
    public float gravity;

    /// <summary>
    /// the movement velocity of this entity. Due to the limitations of this engine, we can't apply this velocity 
    /// independently of the rest of the entity's transform, so don't modify this value if this entity isn't planning
    /// on handling velocity on it's own. If that is the case, leave this at (0, 0), let this entity deal with velocity for you, 
    /// and make individual entities extend this one instead of make this one do all of the work.
    /// </summary>
    [Export]
    public Vector2 velocity;

    /// <summary>
    /// How fast this entity falls when gravity is applied to it, in units persecond
    /// </summary>
    [Export]
    public float maxFallSpeed = 12f;

    /// <summary>
    /// Whether groundSpeed is adjusted by slopeFactor when this entity walks up or down a slope.
    /// </summary>
    [Export]
    public bool slopePhys;
    public bool doMagnetThisFrame = true;

    /// <summary>
    /// if true, the entity will try to accelerate at its max groundSpeed in the horizontal dimension.
    /// </summary>
    public bool useGroundSpeed;

    /// <summary>
    /// Due to the limitations of this engine's algorithms, we cannot apply ground speed on it's own.
    /// Like with velocity, this property will only be applied in global space when isGrounded = false.
    /// locked on the instant of perserving momentum, which for Entity means as soon as it walks off a platform.
    /// </summary>
    public float groundSpeed;

    /// <summary>
    /// The degree to which groundSpeed compensates when slopePhys is active and this entity walks up or down a slope.
    /// </summary>
    public float slopeFactor = 0.7f;

    /// <summary>
    /// The length by which the ground raycasts are extended to keep this entity on the ground when walking forward off a ledge
    /// </summary>
    [Export]
    private float floorMagnetLength = 6f;

    /// <summary>
    /// The parent of all the raycasts. Used to store a list of raycasts at the start so we don't have
    /// to find them again.
    /// </summary>
    public Node2D raycastParent;

    /// <summary>
    /// What layers this entity counts the world as.
    /// </summary>
    [Export(PropertyHint.Layers2DPhysics)]
    private uint worldLayer = 1; // Bit 0; A More human view of the layers
    /// <summary>
    /// What layers this entity counts the world floors as.
    /// </summary>
    [Export(PropertyHint.Layers2DPhysics)]
    private uint groundLayer = 3; // Includes world
    /// <summary>
    /// What layers this entity counts the world left walls as.
    /// </summary>
    [Export(PropertyHint.Layers2DPhysics)]
    private uint leftWallLayer = 17; // Includes world
    /// <summary>
    /// What layers this entity counts the world right walls as.
    /// </summary>
    [Export(PropertyHint.Layers2DPhysics)]
    private uint rightWallLayer = 9; // Includes world
    /// <summary>
    /// What layers this entity counts the world ceilings as.
    /// </summary>
    [Export(PropertyHint.Layers2DPhysics)]
    private uint ceilingLayer = 5; // Includes world

    /// <summary>
    /// The angle of the this entity's feet in regard to relative up.
    /// Only calculates angle on floors, not walls or ceilings.
    /// </summary>
    public float groundAngle;

    private List<RayCast2D> hCasts = new List<RayCast2D>();
    private List<RayCast2D> vCasts = new List<RayCast2D>();
    protected Dictionary<string, CollisionData> collisionData = new Dictionary<string, CollisionData>()
    {
        { "Ground", new CollisionData(false, Vector2.Zero, Vector2.Zero) },
        { "WallR", new CollisionData(false, Vector2.Zero, Vector2.Zero) },
        { "WallL", new CollisionData(false, Vector2.Zero, Vector2.Zero) },
        { "Ceiling", new CollisionData(false, Vector2.Zero, Vector2.Zero) }
    };
    private Dictionary<string, float> groundCastLengths = new Dictionary<string, float>();
    public bool noclip;
    public static float entDelta;

    public override void _Ready()
    {
        raycastParent = GetNode<Node2D>("Raycasts");
        foreach (var current in raycastParent.GetChildren())
        {
            if (current is RayCast2D cast)
            {
                // if this cast has an x of 0, it's always oriented vertically, 
                // so it can't be a wall raycast and instead must be a ground or ceiling raycast
                if (cast.TargetPosition.X == 0)
                {
                    // Only probes pointing down, with a positive Y, are stored as ground lengths.
                    // Probes pointing up are treated as ceiling probes.
                    vCasts.Add(cast);
                    // A probe with a target of exactly zero has sign 0, so it lands in vCasts with
                    // no stored ground length.
                    if (Mathf.Sign(cast.TargetPosition.Y) == 1)
                        groundCastLengths.Add(cast.Name, cast.TargetPosition.Y);
                }
                else
                    hCasts.Add(cast);
            }
        }
        // A priority of 1 runs this after nodes at the default priority of 0 in each processing
        // pass.
        ProcessPriority = 1;
        EntReady();
    }

    public virtual void EntReady() { }

    /// <summary>
    /// The order matters: subclasses set intent in EntPreProcess, movement resolves it, then
    /// gravity and groundSpeed write the velocity used by the next frame's movement.
    /// </summary>
    public override void _PhysicsProcess(double delta)
    {
        EntPreProcess();
        // Movement uses the static entDelta, not delta, so whatever sets entDelta controls the
        // time step for every Entity.
        ProcessMovement();
        EntProcess();
        if (doGravity)
            ProcessGravity();
        if (useGroundSpeed)
            ProcessGroundSpeed();
    }

    public virtual void EntPreProcess() { }

    public virtual void EntProcess() { }

    private void ProcessGravity()
    {
        if (!collisionData["Ground"].Hit)
        {
            // Gravity is added only while airborne. Y is capped at maxFallSpeed for downward
            // motion only, with no limit on upward speed.
            velocity += Vector2.Down * gravity * entDelta;
            velocity.Y = Mathf.Clamp(velocity.Y, float.NegativeInfinity, maxFallSpeed);
        }
    }

    private void ProcessGroundSpeed()
    {
        if (collisionData["Ground"].Hit)
        {
            if (groundSpeed != 0 && slopePhys)
            {
                // Going uphill reduces groundSpeed by slopeFactor times the sine of the slope
                // angle for each second of delta. Going downhill increases it.
                groundSpeed -= (slopeFactor * Mathf.Sin(groundAngle)) * entDelta; // implementation of slope physics. USE VELOCITY X ON GROUND, FOR SOME REASON GROUND SPEED ACTS WEIRDLY.
                                                                                  //I.E. WALKING UPWARD ON A SLOPE STEEP ENOUGH TO TURN YOU AROUND
            }
            // On ground, velocity follows the floor tangent, which is the normal turned 90
            // degrees, scaled by groundSpeed. The tangent is rounded to two decimals so a flat
            // floor gives exactly (1, 0) with no tiny vertical drift.
            velocity = (collisionData["Ground"].Normal.Rotated(Mathf.DegToRad(90)).Normalized() * 100).Round() / 100 * groundSpeed;
        }
        else
        {
            // In the air, only the horizontal part is driven by groundSpeed, and gravity keeps
            // control of Y.
            velocity.X = groundSpeed;
        }
    }

    private void ProcessMovement()
    {
        if (noclip)
        {
            // In noclip, every contact flag is cleared and no callbacks fire, so leaving noclip
            // never produces a Just* event for the states that were dropped.
            collisionData["Ground"].Hit = false;
            collisionData["WallL"].Hit = false;
            collisionData["WallR"].Hit = false;
            collisionData["Ceiling"].Hit = false;
            GlobalPosition += velocity * entDelta;
        }
        else
        {
            var wasGrounded = HitGround();
            var wasCeilinged = HitCeiling();
            var wasWalled = HitWall();
            var motion = velocity * entDelta;
            Node ground = null;
            Node ceiling = null;
            // Motion is split into steps of at most one unit of length so a fast entity cannot
            // pass through thin geometry between probes. Example: motion (3.2, 0) gives 4 steps of
            // (0.8, 0).
            var safeMarginInterval = Mathf.CeilToInt(GlobalPosition.DistanceTo(GlobalPosition + motion));
            // Zero motion still runs one step, so contacts are re-probed and contact flags refresh
            // even when standing still.
            if (safeMarginInterval == 0) safeMarginInterval = 1; // i am not reworking all this stupid ass logic
            for (int q = 0; q < safeMarginInterval; q++)
            {
                // Wall probes are chosen afresh in each step, as the floor and ceiling probes are, so
                // a wall left behind in an earlier step does not hold the entity.
                RayCast2D rightmost = null;
                RayCast2D leftmost = null;
                Vector2 stepMotion = motion / safeMarginInterval;
                GlobalPosition += stepMotion;
                var pos = GlobalPosition;
                foreach (var cast in hCasts)
                {
                    // The probe direction is multiplied by the node's X scale, so a mirrored
                    // entity swaps which probes act as right and left. This only matches when the
                    // scale is exactly plus or minus 1.
                    var flippedScale = Mathf.Sign(cast.TargetPosition.X) * Scale.X;
                    var isHorizontalRight = flippedScale == 1f;
                    // The wall-specific layer is used only when moving toward that side or
                    // standing still. A probe facing away from the motion sees only the world
                    // layer, so one-sided walls block from one direction only.
                    if (isHorizontalRight && velocity.X >= 0)
                    {
                        cast.CollisionMask = rightWallLayer;
                    }
                    else if (!isHorizontalRight && velocity.X <= 0)
                    {
                        cast.CollisionMask = leftWallLayer;
                    }
                    else cast.CollisionMask = worldLayer;
                    cast.ForceRaycastUpdate(); // i realize theres major room optimizatiio here since every ground raycast will force an update in the calculation of every other ground raycast, but 
                                               // it has to be done unless the order of the raycasts matters for positioning
                    if (!cast.IsColliding())
                        continue;

                    // On the right side, the nearest hit, with the smallest X, wins. On the left
                    // side, the largest X wins. The entity is then snapped flush against the
                    // closest wall.
                    if (isHorizontalRight && (rightmost == null || cast.GetCollisionPoint().X < rightmost.GetCollisionPoint().X))
                    {
                        rightmost = cast;
                    }
                    else if (!isHorizontalRight && (leftmost == null || cast.GetCollisionPoint().X > leftmost.GetCollisionPoint().X))
                    {
                        leftmost = cast;
                    }

                    if (flippedScale == -1)
                    {
                        // Any motion into a touching wall is cancelled, including groundSpeed, so
                        // ProcessGroundSpeed does not push the entity back into the wall on the
                        // next frame.
                        if (velocity.X < 0 || groundSpeed < 0)
                        {
                            velocity.X = 0; // wal
                            groundSpeed = 0;
                        }
                    }
                    else if (flippedScale == 1 && (velocity.X > 0 || groundSpeed > 0))
                    {
                        velocity.X = 0; // we just stuck ourselves to a wall so we need to do this
                        groundSpeed = 0;
                    }
                }

                if (rightmost != null)
                {
                    var rightHitData = collisionData["WallR"];
                    rightHitData.Hit = true;
                    rightHitData.Normal = rightmost.GetCollisionNormal();
                    rightHitData.HitPos = rightmost.GetCollisionPoint();
                    pos.X = rightmost.GetCollisionPoint().X - ((rightmost.TargetPosition.X + rightmost.Position.X) * Scale.X); //repositions player to be flush with a wall if the player walks into more than one wall in the same frame, the "flush" will ideally be to the wall the player contacted first.
                }
                else
                    collisionData["WallR"].Hit = false;

                if (leftmost != null)
                {
                    var leftHitData = collisionData["WallL"];
                    leftHitData.Hit = true;
                    leftHitData.Normal = leftmost.GetCollisionNormal();
                    leftHitData.HitPos = leftmost.GetCollisionPoint();
                    pos.X = leftmost.GetCollisionPoint().X - ((leftmost.TargetPosition.X + leftmost.Position.X) * Scale.X);
                }
                else
                    collisionData["WallL"].Hit = false;

                // The horizontal correction is applied before the vertical probes run, so floor
                // and ceiling probes cast from the corrected position.
                GlobalPosition = pos;
                RayCast2D bottommost = null;
                RayCast2D topmost = null;
                foreach (var cast in vCasts)
                {
                    var isBottom = Mathf.Sign(cast.TargetPosition.Y) == 1;
                    if (isBottom)
                    {
                        var groundYPos = groundCastLengths[cast.Name];
                        // While grounded, the floor probes are lengthened by floorMagnetLength so
                        // a small drop or a downward slope keeps the entity snapped to the floor.
                        // A subclass clears doMagnetThisFrame for a frame to leave the floor, for
                        // example when jumping.
                        if (HitGround() && doMagnetThisFrame)
                            cast.TargetPosition = new Vector2(0, groundYPos + floorMagnetLength);
                        else
                            cast.TargetPosition = new Vector2(0, groundYPos);
                    }
                    // Floors are tested against groundLayer only while falling or still, so
                    // one-way platforms let a rising entity pass through from below.
                    if (isBottom && velocity.Y >= 0)
                    {
                        cast.CollisionMask = groundLayer;
                    }
                    else if (!isBottom && velocity.Y <= 0)
                    {
                        cast.CollisionMask = ceilingLayer;
                    }
                    else cast.CollisionMask = worldLayer;
                    cast.ForceRaycastUpdate();
                    if (!cast.IsColliding())
                        continue;

                    // The highest floor hit, with the smallest Y, is used so the entity rests on
                    // the tallest surface under any of its feet.
                    if (isBottom && (bottommost == null || cast.GetCollisionPoint().Y < bottommost.GetCollisionPoint().Y))
                    {
                        bottommost = cast;
                    }
                    else if (!isBottom && (topmost == null || cast.GetCollisionPoint().Y > topmost.GetCollisionPoint().Y))
                    {
                        topmost = cast;
                    }
                }
                if (bottommost != null)
                {
                    var hitData = collisionData["Ground"];
                    hitData.Hit = true;
                    hitData.Normal = bottommost.GetCollisionNormal();
                    hitData.HitPos = bottommost.GetCollisionPoint();
                    // Places the entity so the ground probe's full downward length ends exactly at
                    // the hit point, using the stored length and not the current TargetPosition,
                    // which may include the magnet extension.
                    pos.Y = bottommost.GetCollisionPoint().Y - (groundCastLengths[bottommost.Name] + bottommost.Position.Y); // 1000 iq collision code
                    // groundAngle is the rotation from world up to the floor normal, taken as the
                    // Z Euler angle. ProcessGroundSpeed feeds it to Sin, so a flat floor gives 0
                    // and no slope adjustment.
                    groundAngle = new Quaternion(Vector3.Up, new Vector3(hitData.Normal.X, hitData.Normal.Y, 0)).Normalized().GetEuler(EulerOrder.Yxz).Z;
                    if (bottommost.GetCollider() is Node g) ground = g;
                    // A CrumblePlatform is notified on every movement step while it is stood on,
                    // not once per landing.
                    if (ground is CrumblePlatform plat) plat.StoodOn();
                }
                else
                {
                    collisionData["Ground"].Hit = false;
                }

                if (topmost != null)
                {
                    var hitData = collisionData["Ceiling"];
                    hitData.Hit = true;
                    hitData.Normal = topmost.GetCollisionNormal();
                    hitData.HitPos = topmost.GetCollisionPoint();
                    pos.Y = topmost.GetCollisionPoint().Y - (topmost.TargetPosition.Y + topmost.Position.Y);
                    if (topmost.GetCollider() is Node t) ceiling = t;
                }
                else
                    collisionData["Ceiling"].Hit = false;

                GlobalPosition = pos;
            }

            // Enter and leave callbacks fire only on a change between the state before this
            // frame's movement and the state after it. ground and ceiling hold the last collider
            // found in any step.
            if (HitGround() != wasGrounded)
            {
                if (wasGrounded)
                    JustLeftGround();
                else JustHitGround(ground);
            }
            if (HitCeiling() != wasCeilinged)
            {
                if (wasCeilinged)
                    JustLeftCeiling();
                else JustHitCeiling(ceiling);
            }
            if (HitWall() != wasWalled)
            {
                if (wasWalled)
                    JustLeftWall();
                else JustHitWall();
            }
            // The magnet opt-out lasts one physics frame only and is re-armed here after movement
            // has run.
            if (!doMagnetThisFrame)
                doMagnetThisFrame = true;
        }
    }

    public bool HitGround()
    {
        return collisionData["Ground"].Hit;
    }

    public bool HitCeiling()
    {
        return collisionData["Ceiling"].Hit;
    }

    public bool HitWall()
    {
        return collisionData["WallL"].Hit || collisionData["WallR"].Hit;
    }

    public bool HitLeftWall()
    {
        return collisionData["WallL"].Hit;
    }

    public bool HitRightWall()
    {
        return collisionData["WallR"].Hit;
    }

    public virtual void JustHitGround(Node hit = null)
    {
        velocity.Y = 0;
    }

    public virtual void JustLeftGround()
    {
    }

    public virtual void JustHitWall()
    {
        velocity.X = 0;
    }

    public virtual void JustLeftWall()
    {
    }

    public virtual void JustHitCeiling(Node hit = null)
    {
        velocity.Y = 0;
    }

    public virtual void JustLeftCeiling()
    {
    }

    /// <summary>
    /// Changes the parent of this entity; do this instead of the Reparent call to avoid derailing collision
    /// </summary>
    /// <param name="newParent">the new parent of this node</param>
    public void ChangeParent(Node newParent, Vector2 pos)
    {
        GD.Print("Changing Parent");
        var oldParent = GetParent();
        // Reparenting to the same parent does nothing, and pos is not applied in that case.
        if (oldParent == newParent)
            return;
        // The node is detached and re-added by hand, then GlobalPosition is set after AddChild so
        // the position is resolved against the new parent's transform.
        oldParent.RemoveChild(this);
        newParent.AddChild(this);
        GlobalPosition = pos;
    }
}
