/*
 * Drives the player character on top of Entity's movement. Input sets the horizontal axis and jump
 * presses, and EntProcess turns them into groundSpeed with walk or run rates, picks gravity, locks
 * onto the nearest homing area and picks the animation. A jump press either launches from the
 * ground, with force scaled by speed, or tweens the player onto the locked target; while that
 * runs, the homing flag blocks input and movement. canHoming also acts as a one-hit shield in
 * Hurt. The static coin count persists across map reloads until death resets it.
 */
using Godot;
using System;

public partial class PlayerController : Entity{
	[Export]
	private float walkSpeed = 3;
	[Export]
	private float walkAccel = .4f;
	[Export]
	private float walkDeccel = 2f;

	[Export]
	private float runSpeed = 6;
	[Export]
	private float runAccel = 6f;
	[Export]
	private float runDeccel = 12f;

	[Export]
	private float minJumpForce = 3;
	[Export]
	private float maxJumpForce = 4.5f;

	[Export]
	private Curve jumpSpeedCurve;

	[Export]
	private float upGrav = 3f;
	[Export]
	private float downGrav = 4f;

	[Export]
	private float minBounceVelocity = 1f;
	[Export]
	private float maxBounceVelocity = 3f;

	[Export]
	private float slopeFactorUp = 1f;
	[Export]
	private float slopeFactorDown = 3f;

	[Export]
	private float iFrameLength = 0.7f;
	private float horzInput;
	private bool isJumping;
	private bool dead;

	private AnimatedSprite2D sprite;
	private AudioHandler sound;

	private Area2D homingArea;
	private Node2D homingTarget = null;
	private AnimatedSprite2D reticle;
	private bool homing;
	public bool canHoming;
	private Timer iFrameTimer;
	private Area2D hurtBox;

	private static int coins;
	private HUD hud;

	public override void EntReady(){
		base.EntReady();
		sprite = GetNode<AnimatedSprite2D>("Sprite");
		sound = GetNode<AudioHandler>("Sounds");
		homingArea = GetNode<Area2D>("HomingArea");
		reticle = GetNode<AnimatedSprite2D>("Reticle");
		iFrameTimer = GetNode<Timer>("IFrameTimer");
		hurtBox = GetNode<Area2D>("Hurtbox");

		useGroundSpeed = true;

		hud = GetNode<HUD>("%HUD");
		hud.UpdateCoinCounter(coins);
	}

	public override void _Input(InputEvent @event){
		if(homing) return;
		
		if(@event.IsActionPressed("play_jump")){
			Jump();
		}
		else if(@event.IsActionReleased("play_jump")){
			ReleaseJump();
		}
	}
	

	public override void _Process(double delta){
		base._Process(delta);

		horzInput = Input.GetAxis("play_left", "play_right");
	}

	public override void EntProcess(){
		base.EntProcess();

		if(homing) return;

		// The run speed applies while "play_run" is pressed; otherwise the player walks.
		bool run = Input.IsActionPressed("play_run");
		float _speed = run ? runSpeed : walkSpeed;
		float _accel = run ? runAccel : walkAccel;
		float _deccel = run ? runDeccel : walkDeccel;
		// Acceleration applies only while input is held, speed is within the cap, and input
		// matches the motion or the player is at rest; otherwise the deceleration rate applies.
		// For example, running at groundSpeed -4 while holding right uses runDeccel 12, so turning
		// around is fast. Letting go of run at speed 5 uses walkDeccel 2 to pull back to the walk
		// cap of 3.
		float _appliedAccel = horzInput != 0 && (Mathf.Abs(groundSpeed) <= _speed) &&
			(Mathf.Sign(groundSpeed) == Mathf.Sign(horzInput) || groundSpeed == 0) ? _accel : _deccel;
		// MoveToward never overshoots the target speed, so speed settles exactly at the cap or at
		// zero.
		groundSpeed = Mathf.MoveToward(groundSpeed, horzInput * _speed, _appliedAccel * entDelta);

		DoSlopePhysics(run);

		// Positive Y points down in Godot, so falling uses the heavier downGrav.
		gravity = velocity.Y > 0 ? downGrav : upGrav;

		// Once upward motion ends, releasing jump can no longer cut the jump short.
		if(isJumping && velocity.Y >= 0) isJumping = false;

		var hitAreas = homingArea.GetOverlappingAreas();
		// The scan starts from index 0 and uses <=, so on equal distances the later area wins.
		int closest = 0;
		if(hitAreas.Count > 0 && canHoming){
			for(int i = 0; i < hitAreas.Count; i++){
				if(GlobalPosition.DistanceTo(hitAreas[i].GlobalPosition) <= 
					GlobalPosition.DistanceTo(hitAreas[closest].GlobalPosition)){
						closest = i;
					}
			}

			// Lock-on effects play only when the target changes, not on every frame.
			if(homingTarget != hitAreas[closest]){
				homingTarget = hitAreas[closest];
				reticle.Visible = true;
				reticle.Stop();
				reticle.Play("Lock On");
				sound.PlaySound("LockOn");
			}

			reticle.GlobalPosition = homingTarget.GlobalPosition;
		}
		else{
			homingTarget = null;
			reticle.Visible = false;
		}

		// Falling below Y 200 kills instantly, and dead stops this from firing again during the
		// death sequence.
		if(!dead && GlobalPosition.Y > 200){
			Hurt(null, true);
		}

		HandleAnimation();
	}

	public void CollectedCoin(){
		coins++;
		hud.UpdateCoinCounter(coins);
	}

	private async void Jump(){
		if(HitGround()){
			sound.PlaySound("Jump");
			isJumping = true;
			doMagnetThisFrame = false;
			Position += Vector2.Up;
			// Speed as a fraction of runSpeed is sampled through the curve, clamped to 0..1, and
			// blended between the min and max forces. If the curve returns its input, groundSpeed
			// 3 gives 0.5 and a force of 3.75.
			float interp = Mathf.Clamp(jumpSpeedCurve.Sample(Mathf.Abs(groundSpeed) / runSpeed), 0, 1);
			float jumpForce = Mathf.Lerp(minJumpForce, maxJumpForce, interp);
			GD.Print(jumpForce);
			velocity.Y = -jumpForce;
		}
		else if(homingTarget != null){
			sound.PlaySound("Homing");

			homing = true;
			reticle.Visible = false;
			Tween homingTween = CreateTween();
			homingTween.SetEase(Tween.EaseType.Out);
			homingTween.SetTrans(Tween.TransitionType.Bounce);
			homingTween.TweenProperty(this, "global_position",
				homingTarget.GlobalPosition, 1);
			// The loop steps once per physics frame for the one-second tween, spinning the sprite
			// until it finishes.
			while(homingTween.IsRunning()){
				sprite.Rotation += 0.1f * entDelta;
				await ToSignal(GetTree(), SceneTree.SignalName.PhysicsFrame);
				
			}
			sprite.Rotation = 0;
			homingTarget = null;
			homing = false;
		}
	}

	private void ReleaseJump(){
		// This gives a variable jump height: upward velocity is zeroed only while the jump is
		// still rising.
		if(isJumping){
			isJumping = false;
			velocity.Y = 0;
		}
	}

	private void HandleAnimation(){
		if(HitGround() && groundSpeed != 0){
			sprite.Play("Run");
			// Flipping the X scale mirrors the whole node to face the direction of motion.
			Scale = new Vector2(Mathf.Sign(groundSpeed), 1);
		}
		else if(HitGround()){
			sprite.Play("Idle");
		}
		else{
			sprite.Play("Jump");
		}
	}

	public async void Hurt(Area2D area, bool instaKill = false){
		// With the shield up and no instaKill, a hit only removes the shield and grants
		// invincibility frames. Any other hit kills.
		if(canHoming == true && instaKill == false){
			canHoming = false;
			sound.PlaySound("Hurt");

			DoIFrames();
		}
		else{
			dead = true;
			await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
			Crumble crumble = new Crumble();
			GameManager.currentMap.AddChild(crumble);
			crumble.GlobalPosition = sprite.GlobalPosition;
			crumble.Scale = Scale;
			crumble.CrumbleSprite(sprite.SpriteFrames.GetFrameTexture(sprite.Animation, sprite.Frame),
				new Vector2I(8, 8), 0.5f, 0.016f);
			GameManager.currentMap.music.Call("stop");
			sound.PlaySound("Death");
			sound.PlaySound("Crumble");
			Visible = false;
			// Processing stops and coins reset before the map reloads; the reload waits for the
			// crumble effect to finish.
			ProcessMode = ProcessModeEnum.Disabled;
			coins = 0;
			await ToSignal(crumble, Crumble.SignalName.CrumbleComplete);
			GameManager.instance.LoadMap(GameManager.mapName);
		}
	}

	public override void JustHitGround(Node hit = null){
		isJumping = false;
		if(hit.GetOwner() is Enemy enemy){
			// Landing on an enemy clears the ground hit, so the player bounces instead of landing.
			collisionData["Ground"].Hit = false;
			bool hasJump = Input.IsActionPressed("play_jump");
			enemy.Stomped(GlobalPosition);
			// Falling at 5 with jump held reflects to -5 and is clamped to -3. Falling at 0.5
			// becomes -1 through the same clamp.
			if(velocity.Y > 0 && hasJump)
				velocity.Y = -velocity.Y;
			else
				velocity.Y = -minBounceVelocity;
			velocity.Y = Mathf.Clamp(velocity.Y, -maxBounceVelocity, -minBounceVelocity);
			// Marking the bounce as a jump lets releasing jump cut it short.
			if(hasJump) isJumping = true;

			GameManager.PlayTempSound("2144_boing.mp3", GlobalPosition);

		}
		else{
			base.JustHitGround();
		}
	}

	public async void DoIFrames(){
		iFrameTimer.Start(iFrameLength);

		// Monitoring is turned off deferred because it cannot be changed during physics callbacks.
		// The sprite then flickers each physics frame until the timer stops.
		hurtBox.SetDeferred("monitoring", false);

		while(!iFrameTimer.IsStopped()){
			sprite.Visible = !sprite.Visible;
			await ToSignal(GetTree(), SceneTree.SignalName.PhysicsFrame);
		}
		hurtBox.Monitoring = true;
		sprite.Visible = true;
	}

	public override void JustHitWall(){
		GD.Print("hit wall");
	}

	public override void JustHitCeiling(Node hit = null){
		base.JustHitCeiling(hit);
		if(hit is BumpTile tile){
			tile.Bump();
		}
	}

	public void DoSlopePhysics(bool running){
		// When airborne or stopped, slopeFactor keeps its previous value. Walking clears it to 0.
		if(HitGround() && groundSpeed != 0){
			if(!running){
				slopeFactor = 0;
				return;
			}
			float _slopeWeight = Mathf.Sin(groundAngle);
			if(Mathf.Sign(_slopeWeight) == Mathf.Sign(groundSpeed))
				slopeFactor = slopeFactorUp;
			else
				slopeFactor = slopeFactorDown;
		}
	}
}
