/*
 * Drives a pawn with random simulated input instead of a human. Each physics step it moves the
 * horizontal move value toward a target of -1, 0 or 1 that it picks at random, and now and then
 * holds jump for a random length. Once a rage time has passed, it also fires and reloads the
 * current weapon. The overridden Input properties expose this state to whatever reads a
 * PawnController; interact, alt fire and weapon switching always report false. Presses go through
 * the nested InputSimulator, whose Down and Up flags clear when read, so each press is seen once.
 */
using UnityEngine;

/// <summary>
/// Any other AI's should be based on the structure of this class,
/// largely, AIControllers check the status of their pawn and use
/// it's AI methods to control the player's character.
/// </summary>
public class RandomAIPlayer : PawnController
{
    /// <summary>
    /// Upper bound in seconds on how long a move target is kept before a new one is drawn.
    /// </summary>
    public float MovePhaseMax = 2f;
    /// <summary>
    /// Set as a change per second; Awake turns it into a change per physics step. For example, 1
    /// with a 0.02 s step becomes 0.02, so going from 0 to 1 takes 50 steps.
    /// </summary>
    public float TargetMoveDelta = 1f;

    /// <summary>
    /// Upper bound on the random pause after a jump ends before the next jump starts.
    /// </summary>
    public float JumpPhaseMax = 6f;
    public float JumpLengthMax = 1f;

    public float RageDelayMin;
    public float RageDelayMax = 1f;

    /// <summary>
    /// Minimum seconds between shots for weapons whose IsAuto is false.
    /// </summary>
    public float NonAutoFireDelay;

    private float _movePhaseEnd;
    private float _targetMove;

    private float _jumpPhaseEnd;

    /// <summary>
    /// A negative value means no rage is scheduled, and Rage returns at once.
    /// </summary>
    private float _rageStart = -1;

    private float _fireDelayEnd;

    private Vector2 _inputMove;
    private readonly InputSimulator _jump = new InputSimulator();
    private readonly InputSimulator _fire = new InputSimulator();
    private readonly InputSimulator _reload = new InputSimulator();

    /// <summary>
    /// Start raging after delay of RageDelayMin..RageDelayMax seconds.
    /// </summary>
    public void StartRage()
    {
        _rageStart = Time.time + Random.Range(RageDelayMin, RageDelayMax);
    }

    /// <summary>
    /// Start raging at the given time.
    /// </summary>
    public void StartRage(float time)
    {
        _rageStart = time;
    }

    public override InputSource Source
    {
        get { return InputSource.AI; }
    }

    #region Input

    public override Vector2 InputMove
    {
        get { return _inputMove; }
    }

    public override Vector2 InputAimPosition
    {
        get
        {
            // face forward when still
            if (Mathf.Approximately(_inputMove.x, 0)) return Pawn.Direction * Vector2.right;
            return _inputMove.x > 0f ? Vector2.right : -Vector2.right;
        }
    }

    public override bool InputJumpDown
    {
        get { return _jump.Down; }
    }

    public override bool InputJumpHeld
    {
        get { return _jump.Held; }
    }

    public override bool InputJumpUp
    {
        get { return _jump.Up; }
    }

    public override bool InputInteractDown
    {
        get { return false; }
    }

    public override bool InputInteractHeld
    {
        get { return false; }
    }

    public override bool InputInteractUp
    {
        get { return false; }
    }

    public override bool InputFireDown
    {
        get { return _fire.Down; }
    }

    public override bool InputFireHeld
    {
        get { return _fire.Held; }
    }

    public override bool InputFireUp
    {
        get { return _fire.Up; }
    }

    public override bool InputFireAltDown
    {
        get { return false; }
    }

    public override bool InputFireAltHeld
    {
        get { return false; }
    }

    public override bool InputFireAltUp
    {
        get { return false; }
    }

    public override bool InputQuickEquip
    {
        get { return false; }
    }

    public override bool InputWeaponNext
    {
        get { return false; }
    }

    public override bool InputWeaponPrev
    {
        get { return false; }
    }

    public override bool InputWeaponReload
    {
        // Only the Down edge is exposed, so each _reload.Press() asks for exactly one reload.
        get { return _reload.Down; }
    }

    #endregion

    private void Awake()
    {
        TargetMoveDelta *= Time.fixedDeltaTime;
        // The first jump comes at a random time up to JumpPhaseMax seconds after start.
        _jumpPhaseEnd = Time.time + Random.Range(0, JumpPhaseMax);
    }

    private void FixedUpdate()
    {
        // While the pawn is missing or dead nothing is updated, so _inputMove keeps its last value
        // until the next live step.
        if (!Pawn || !Pawn.IsAlive) return;

        Move();
        Jump();
        Rage();
    }

    private void Move()
    {
        var time = Time.fixedTime;

        // occasionally change target
        if (time > _movePhaseEnd)
        {
            _movePhaseEnd = time + Random.Range(0, MovePhaseMax);
            // The int overload of Random.Range excludes its maximum, so this gives 0, 1 or 2, each
            // about a third of the time.
            switch (Random.Range(0, 3))
            {
                case 0: _targetMove = -1;
                    break;
                case 1: _targetMove = 0;
                    break;
                case 2: _targetMove = 1;
                    break;
            }
        }

        // move towards target
        if (Mathf.Abs(_inputMove.x - _targetMove) <= TargetMoveDelta)
        {
            // Snap to the target once it is within one step, so the value does not overshoot and
            // bounce around it.
            _inputMove.x = _targetMove;
        }
        else
        {
            // Step by TargetMoveDelta toward the target. For example, at 0.5 with target -1 and
            // delta 0.02 the value becomes 0.48.
            _inputMove.x = Mathf.Clamp(_inputMove.x + Mathf.Sign(_targetMove - _inputMove.x) * TargetMoveDelta, -1f, 1);
        }
    }

    private void Jump()
    {
        var time = Time.fixedTime;

        // occasionally jump
        if (time <= _jumpPhaseEnd) return;

        var jumpLength = Random.Range(0, JumpLengthMax);
        // The next jump is timed from the end of this hold plus a random gap, so holds never
        // overlap.
        _jumpPhaseEnd = time + jumpLength + Random.Range(0, JumpPhaseMax);

        _jump.Hold(jumpLength);
    }

    private void Rage()
    {
        // Raging starts only after StartRage has set a time and that time has passed.
        if (_rageStart < 0 || Time.time < _rageStart) return;

        var weapon = Pawn.Inventory.CurrentWeapon;

        // Nothing is pressed while the weapon's WateredCount is non-zero.
        if (weapon.WateredCount != 0) return;

        // The as cast gives null for weapons that are not ShootingWeapon, and those take the
        // branch below.
        var shootingWeapon = weapon as ShootingWeapon;

        // fire held weapons
        if (!shootingWeapon)
        {
            // Weapons without ammo get a fire press on every physics step.
            _fire.Press();
            return;
        }

        // never run out of ammo
        if (shootingWeapon.Ammo == 0) shootingWeapon.RefillAmmo();

        // empty clip
        if (shootingWeapon.ClipAmmo == 0)
        {
            // Reload only when the clip is empty. The reserve was refilled just above, so a reload
            // always has ammo to draw from.
            _reload.Press();
        }
        // fire when possible
        else if (shootingWeapon.Ready())
        {
            var time = Time.fixedTime;
            // only fire automatic weapons when possible
            // if not automatic, then add a little delay between shots
            if (shootingWeapon.IsAuto || time > _fireDelayEnd)
            {
                _fire.Press();
                // The delay end is also stored for automatic weapons, but they ignore it in the
                // check above.
                _fireDelayEnd = time + NonAutoFireDelay;
            }
        }
    }

    /// <summary>
    /// Simulates one button. Press raises one-shot Down and Up edges. Hold also keeps Held true for
    /// the given number of seconds.
    /// </summary>
    private class InputSimulator
    {
        /// <summary>
        /// Held is true while Time.time is at or before this value. A bare Press leaves it
        /// unchanged, so it reports Held only if an earlier Hold still covers the current time.
        /// </summary>
        private float _endPress;
        private bool _down;
        private bool _up;

        public void Hold(float duration)
        {
            Press();
            _endPress = Time.time + duration;
        }

        public void Press()
        {
            _down = true;
            _up = true;
        }

        public bool Down
        {
            // Returns true once per Press and clears the flag, so a second read in the same frame
            // returns false.
            get
            {
                if (_down)
                {
                    _down = false;
                    return true;
                }

                return false;
            }
        }

        public bool Held
        {
            get { return Time.time <= _endPress; }
        }

        public bool Up
        {
            // Returns true once, after a press, as soon as the button is no longer held. After a
            // bare Press with an expired hold, this is the same frame as Down.
            get
            {
                if (_up && !Held)
                {
                    _up = false;
                    return true;
                }

                return false;
            }
        }
    }
}
