/*
 * Shared base for weapons that fire from a clip backed by a reserve of ammo. Each equipped frame
 * moves reload progress from 0 to 1. Spread is a fixed accuracy angle plus a stability angle: each
 * shot widens the stability angle, and fixed updates let it recover. OnFire spends a round, plays
 * the action animation, applies recoil force and muzzle flash, then picks a new stable angle that
 * GetShootDirection and UpdateRecoil both use. A reload either refills the clip at one threshold
 * or, with ProgressiveReload, loads rounds one by one while looping part of the reload animation.
 * A reload asked for too early is queued and retried once the weapon is Ready.
 */
using RestorableObject;
using UnityEngine;

public abstract class ShootingWeapon : Weapon
{
    #region constants
    /// <summary>
    /// Angles are in degrees: Accuracy 1 gives no random spread, and Accuracy 0 gives up to 15
    /// degrees either way.
    /// </summary>
    private const float MaxAccuracyAngle = 15;
    private const float MaxStabilityAngle = 45;
    /// <summary>
    /// Awake lowercases each clip name and looks for these words as substrings, so any clip whose
    /// name contains them matches.
    /// </summary>
    private const string AniReloadName = "reload";
    private const string AniActionName = "action";
    #endregion

    [SerializeField]
    protected Transform BarrelEndAnchor;
    [SerializeField]
    protected float RecoilForceEnergy = 100;
    [SerializeField]
    protected float RecoilForceDuration = 0.2f;
    [SerializeField]
    protected float RecoilAniKick = 0.1f;
    [SerializeField]
    protected float RecoilAniUplift = 5;
    /// <summary>
    /// Divisor in CalcRecoverTime; raising it shortens the recoil settle time.
    /// </summary>
    protected float RecoilRecover = 2f;
    [SerializeField]
    protected int ClipCapacity = 1;
    [SerializeField]
    protected int InitialAmmo = 10;
    [SerializeField]
    protected float ReloadTime = 1f;
    /// <summary>
    /// These are fractions of reload progress. The code treats progress and reload animation time
    /// as one scale, because the clip plays at 1/ReloadTime and progress grows by
    /// deltaTime/ReloadTime. A plain reload refills at 5/6. A progressive reload loops from 0.5 to
    /// 0.75, loads a round when it passes 7/12, and jumps to 5/6 to finish.
    /// </summary>
    protected float AniAmmoRefillThreshold = 5f / 6;
    protected float AniProgressiveLoopStart = 0.5f;
    protected float AniProgressiveLoopMiddle = 7f / 12;
    protected float AniProgressiveLoopEnd = 0.75f;
    protected float AniProgressiveFinalize = 5f / 6;
    [SerializeField]
    protected float Range = 1f;
    [SerializeField]
    protected float Accuracy = 1f;
    [SerializeField]
    protected float Stability = 1f;
    [SerializeField]
    protected float Recovery = 1f;
    [SerializeField]
    protected float Mobility = 1f;
    /// <summary>
    /// Stability lost per fixed step for each unit of the owner's acceleration change and jump
    /// energy, before dividing by Mobility.
    /// </summary>
    protected float AccDestabilization = 4e-6f;
    protected float JumpDestabilization = 2e-4f;
    /// <summary>
    /// 1 means no reload is under way; Reload sets it to 0 and UpdateReload brings it back up.
    /// </summary>
    [Restore(Cycle.Mission)]
    private float _reloadProgress = 1;
    /// <summary>
    /// Kept in 0..1; at 1 the weapon is fully steady and the stability angle is 0.
    /// </summary>
    [Restore(Cycle.Mission)]
    private float _currentStability = 1;

    #region special handling
    [SerializeField]
    protected bool ProgressiveReload;
    [SerializeField]
    protected Sound FailSound;
    [SerializeField]
    protected Sound ActionSound;
    [SerializeField]
    protected Sound ReloadStartSound;
    [SerializeField]
    protected Sound ReloadEndSound;

    private MuzzleFlash _muzzleFlash;
    private AnimationState _aniReload;
    private AnimationState _aniAction;
    /// <summary>
    /// Set when a reload is asked for but cannot start yet; UpdateEquipped retries it whenever the
    /// weapon is Ready.
    /// </summary>
    [Restore(Cycle.Mission)]
    private bool _reloadQueued;
    /// <summary>
    /// A random offset in degrees, picked on each shot. It is added to every later shot direction
    /// until the next shot, and it also drives the recoil tilt.
    /// </summary>
    [Restore(Cycle.Mission)]
    private float _lastStableAngle;
    /// <summary>
    /// Seconds after the last shot during which the recoil animation settles; CanReload also waits
    /// at least this long.
    /// </summary>
    [Restore(Cycle.Mission)]
    private float _recoverTime;
    [Restore]
    private bool _reloadEndSoundFired;
    [Restore]
    private bool _clipRefilled;
    /// <summary>
    /// Set by FireDown; a progressive reload then leaves its loop after the next round it loads.
    /// </summary>
    [Restore]
    private bool _reloadCancel;
    /// <summary>
    /// Time when the recocking action ends. ReloadReady stays false until then, and 0 means nothing
    /// is scheduled.
    /// </summary>
    [Restore]
    private float _finalReloadAction;
    #endregion

    public virtual Sprite FireModeIcon { get { return null; } }
    public int ClipAmmo { get; private set; }
    public int Ammo { get; private set; }

    public Vector2 BarrelEnd {
        get { return BarrelEndAnchor.position; }
    }

    public float BarrelLength { get; private set; }

    protected float AccuracyAngle
    {
        // Accuracy 0.8 gives (1 - 0.8) * 15 = 3 degrees.
        get { return (1 - Accuracy) * MaxAccuracyAngle; }
    }

    protected float CurrentStabilityAngle
    {
        // Stability 0.6 gives (1 - 0.6) * 45 = 18 degrees.
        get { return (1 - _currentStability) * MaxStabilityAngle; }
    }

    /// <summary>
    /// This is the widest possible spread. GetShootDirection randomises only the accuracy part,
    /// because the stability part is already fixed in _lastStableAngle.
    /// </summary>
    public float SpreadAngle { get { return AccuracyAngle + CurrentStabilityAngle; } }

    protected bool ReloadReady
    {
        // Progress must have reached 1 and any scheduled recocking must have finished.
        get { return _reloadProgress >= 1 && Time.time >= _finalReloadAction; }
    }

    protected override void Awake()
    {
        base.Awake();

        // Only the horizontal offset is measured, once in Awake, so later rotation of the weapon
        // does not change it.
        BarrelLength = Mathf.Abs(BarrelEndAnchor.position.x - transform.position.x);
        _muzzleFlash = GetComponentInChildren <MuzzleFlash>();

        // find out animation clips
        foreach (AnimationState anim in WeaponAnimation)
        {
            var name = anim.name.ToLower();
            if (name.Contains(AniReloadName))
            {
                _aniReload = anim;
            }
            else if (name.Contains(AniActionName))
            {
                _aniAction = anim;
            }
        }
    }

    /// <summary>
    /// Rotates the aim about z by the stable angle plus, when randAccuracy is true, a uniform
    /// random angle within ±AccuracyAngle. The recoil force passes false to get a direction without
    /// the random part.
    /// </summary>
    protected Vector2 GetShootDirection(bool randAccuracy = true)
    {
        return Quaternion.Euler(0, 0,
            _lastStableAngle + (randAccuracy ? AccuracyAngle * Random.Range(-1f, 1f) : 0f)) * new Vector3(Owner.AimDirection.x, Owner.AimDirection.y);
    }

    public override void OnRecycle()
    {
        base.OnRecycle();

        // Recycling restores a full reserve and a full clip.
        Ammo = InitialAmmo;
        ClipAmmo = ClipCapacity;
    }

    public void RefillAmmo(ShootingWeapon other = null)
    {
        // With no other weapon given, only the reserve is reset and the clip is left as it is.
        if (other == null)
        {
            Ammo = InitialAmmo;
        }
        else if (Id == other.Id)
        {
            // Takes no more than the reserve lacks, first from the other weapon's reserve and then
            // from its clip. Example: InitialAmmo 10, Ammo 4, other Ammo 2, other ClipAmmo 3 gives
            // diff min(6, 5) = 5. Ammo becomes 9, and the other weapon ends with an empty reserve
            // and clip.
            var diff = Mathf.Min(InitialAmmo - Ammo, other.Ammo + other.ClipAmmo);
            Ammo += diff;
            if (other.Ammo < diff)
            {
                other.ClipAmmo -= diff - other.Ammo;
                other.Ammo = 0;
            }
            else
            {
                other.Ammo -= diff;
            }
        }
        else
        {
            Debug.LogWarning("Weapons should be the same type");
        }
    }

    protected void PlayActionAni(float startTime = 0)
    {
        // falied if animation is not available or ammo empty
        if (!_aniAction || ClipAmmo == 0) return;

        _aniAction.time = startTime;
        // The action clip plays over one CooldownTime; startTime lets a late start skip ahead.
        _aniAction.speed = 1f / CooldownTime;

        // A fade length of 0 sets the clip's weight to 1 at once.
        WeaponAnimation.Blend(_aniAction.name, 1, 0);
        WeaponAnimation.Play();

        AudioEmitter.Play(ActionSound);
    }

    protected void PlayReloadAni()
    {
        // falied if animation is not available
        if (!_aniReload) return;

        _aniReload.time = 0;
        _aniReload.speed = 1f / ReloadTime;

        WeaponAnimation.Blend(_aniReload.name, 1, 0);
        WeaponAnimation.Play();
    }

    private int AmmoToLoad()
    {
        // Loads what the clip lacks, capped by the reserve: capacity 30, clip 12 and reserve 10
        // load 10.
        return Mathf.Clamp(ClipCapacity - ClipAmmo, 0, Ammo);
    }

    protected void RefillClip()
    {
        var diff = AmmoToLoad();
        Ammo -= diff;
        ClipAmmo += diff;
    }

    private bool CanReload()
    {
        // A reload needs a clip that is not full, some reserve, and no reload under way. It must
        // also wait after the last shot for the longer of the recoil recovery time and, unless the
        // clip is empty, the cooldown.
        return ClipAmmo != ClipCapacity && Ammo > 0 &&
               Time.time >= LastFireTime + Mathf.Max(_recoverTime, (ClipAmmo == 0 ? 0 : CooldownTime)) &&
               ReloadReady;
    }

    public override void Reload()
    {
        if (!CanReload())
        {
            // A request is queued only if a reload could happen later; a full clip or an empty
            // reserve drops it.
            if (ClipAmmo != ClipCapacity && Ammo > 0)
            {
                _reloadQueued = true;
            }
            return;
        }

        _reloadQueued = false;

        base.Reload();

        PlayReloadAni();

        if (ReloadStartSound.AudioClip)
        {
            AudioEmitter.Play(ReloadStartSound);
        }

        _reloadEndSoundFired = false;
        _clipRefilled = false;
        // Setting progress to 0 makes ReloadReady, and so Ready, false until UpdateReload brings
        // progress back to 1.
        _reloadProgress = 0;
        _reloadCancel = false;
        // 0 marks the recocking action as not yet scheduled.
        _finalReloadAction = 0;
    }

    public override bool Ready()
    {
        return base.Ready() && ReloadReady;
    }

    public override bool CanFire()
    {
        return base.CanFire() && ClipAmmo > 0;
    }

    protected override void UpdateEquipped()
    {
	    base.UpdateEquipped();

        // Progress grows at 1/ReloadTime per second, so ReloadTime 2 takes 2 seconds to reach 1.
        if (EquipReady && !ReloadReady)
        {
            UpdateReload(_reloadProgress + Time.deltaTime / ReloadTime);
        }

        // The recoil animation and a queued reload only run while nothing is cooling down or
        // reloading.
        if (Ready())
        {
            UpdateRecoil();

            if (_reloadQueued)
            {
                Reload();
            }
        }
    }

    protected override void Update()
    {
        base.Update();

        if (_muzzleFlash)
        {
            _muzzleFlash.UpdateMuzzle();
        }
    }

    protected override void FixedUpdateEquipped()
    {
        base.FixedUpdateEquipped();

        // Stability recovers at Recovery per second. Acceleration change and jump energy take some
        // of that away, less so with higher Mobility, and the result is clamped to 0..1.
        var recoverDelta = Time.fixedDeltaTime * Recovery;

        var mover = Owner as MovingPawn;

        // A Mobility of 0 skips the destabilising term, which also avoids dividing by it.
        if (mover && Mobility > 0f)
        {
            recoverDelta -= (AccDestabilization * mover.AccelerationDelta.magnitude + JumpDestabilization * mover.LastJumpEnergy) / Mobility;
        }

        _currentStability = Mathf.Clamp01(_currentStability + recoverDelta);
    }

    private float CalcRecoverTime(float stability) // linear model
    {
        // Linear model: from stability 0.5, with Recovery 1 and RecoilRecover 2, recovery takes
        // 0.5 / 2 = 0.25 seconds.
        return (1 - stability) / (Recovery * RecoilRecover);
    }

    private void UpdateRecoil()
    {
        // state is 1 right after a shot and falls to 0 once _recoverTime has passed. Halfway
        // through it is 0.5, and the kick offset uses its square, 0.25.
        var state = _recoverTime > 0f ? Mathf.Clamp01((LastFireTime + _recoverTime - Time.time) / _recoverTime) : 0f;
        var state2 = state * state;
        WeaponMain.localPosition = WeaponMainPosition + new Vector2(state2 * RecoilAniKick, 0);
        // The tilt follows the stable angle, mirrored by the owner's facing, plus an upward lift
        // that fades with state squared.
        WeaponMain.localRotation = Quaternion.Euler(0, 0, -Owner.Direction * state * _lastStableAngle - state2 * RecoilAniUplift);
    }

    private void UpdateReload(float state)
    {
        if (_aniReload)
            _aniReload.speed = 1f / ReloadTime;

        if (ProgressiveReload)
        {
            // Between the loop middle and the finalize point, crossing the middle loads one round
            // per pass.
            if (_reloadProgress < AniProgressiveFinalize && state >= AniProgressiveLoopMiddle)
            {
                var refillNow = false;
                if (!_clipRefilled && ClipAmmo < ClipCapacity && Ammo > 0)
                { // first ammo
                    --Ammo;
                    ++ClipAmmo;

                    // If a long frame skipped whole loop lengths, one extra round is loaded per
                    // skipped loop and state is moved back by that many loops. With clipTime 0.25
                    // and state 0.85, times is floor(0.267 / 0.25) = 1.
                    var clipTime = AniProgressiveLoopEnd - AniProgressiveLoopStart;
                    var times = Mathf.FloorToInt((state - AniProgressiveLoopMiddle) / clipTime);
                    var diff = Mathf.Min(Ammo, ClipCapacity - ClipAmmo, times);
                    Ammo -= diff;
                    ClipAmmo += diff;

                    state -= diff * clipTime;

                    _clipRefilled = refillNow = true;

                    // reload clip sound
                    if (ReloadEndSound.AudioClip)
                    {
                        AudioEmitter.Play(ReloadEndSound);
                    }
                }

                // The loop ends when fire cancelled it right after a round was loaded, when the
                // clip is full, or when the reserve is empty.
                if ((_reloadCancel && refillNow) || ClipAmmo == ClipCapacity || Ammo == 0)
                {
                    // Jumps to the finalize part and keeps the overshoot past the middle: state
                    // 0.6 becomes about 0.85.
                    state = AniProgressiveFinalize + (state - AniProgressiveLoopMiddle);
                    if (_aniReload)
                        _aniReload.time = state;
                }
                else if (state >= AniProgressiveLoopEnd)
                {
                    // Past the loop end, state wraps to the loop start, keeping the overshoot
                    // (0.77 becomes 0.52), and _clipRefilled is cleared so the next pass loads
                    // again.
                    state = AniProgressiveLoopStart + (state - AniProgressiveLoopEnd);
                    if (_aniReload)
                        _aniReload.time = state;
                    _clipRefilled = false;
                }
            }

            // schedule recocking animation
            if (state >= 1 && _finalReloadAction == 0)
            {
                // Runs once per reload. The action starts as far in as progress overshot 1 and
                // ends CooldownTime minus that overshoot from now; an overshoot of at least
                // CooldownTime schedules nothing.
                var diff = state - 1;
                if (CooldownTime > diff)
                {
                    _finalReloadAction = Time.time + (CooldownTime - diff);
                    PlayActionAni(diff);
                }
            }
        }
        else
        {
            // magazine in sound
            if (!_reloadEndSoundFired && ReloadEndSound.AudioClip)
            {
                // The sound is timed to end with the reload: a 0.5 second clip with ReloadTime 2
                // starts at progress 0.75.
                var soundStart = 1 - ReloadEndSound.AudioClip.length / ReloadTime;
                if (state >= soundStart)
                {
                    // reload clip sound
                    if (ReloadEndSound.AudioClip)
                    {
                        AudioEmitter.Play(ReloadEndSound);
                    }

                    _reloadEndSoundFired = true;
                }
            }

            // effectively refill in animation
            if (!_clipRefilled && state >= AniAmmoRefillThreshold)
            {
                // A plain reload moves all loadable ammo at once, at the threshold, and only once
                // per reload.
                RefillClip();
                _clipRefilled = true;
            }
        }

        // Clamping stores exactly 1 when the reload ends, so only the recocking timer can still
        // hold back ReloadReady.
        _reloadProgress = Mathf.Clamp01(state);
    }

    public override void FireDown()
    {
        // Pressing fire with an empty clip and no reload under way queues one; any other press
        // clears a queued reload.
        _reloadQueued = ClipAmmo == 0 && ReloadReady; // reloads only if firing with empty clip
        // Also tells a progressive reload to stop after its next round.
        _reloadCancel = true;

        base.FireDown();
    }

    protected override void OnFire(float time)
    {
        if (ClipAmmo > 0)
        {
            --ClipAmmo;
        }

        PlayActionAni();

        if (RecoilForceEnergy > 0f && RecoilForceDuration > 0f)
        {
            // Recoil pushes the owner against the shot direction without its random accuracy part.
            Owner.ApplyForce(-GetShootDirection(false), DestructionManager.ShotRecoilScale * RecoilForceEnergy, RecoilForceDuration, EnergyEmitter.EmitMode.Linear);
        }

        if (_muzzleFlash)
        {
            _muzzleFlash.FireMuzzle(time, DestructionManager.MuzzleTimeToLive, DestructionManager.MuzzleTimeDev, DestructionManager.MuzzleSizeDev);
        }

        // The new offset is drawn from the stability angle before this shot's loss. Stability then
        // shrinks by the factor Stability (1 * 0.8 = 0.8), and the recovery time is recomputed
        // from the new value.
        _lastStableAngle = CurrentStabilityAngle * Random.Range(-1f, 1f);
        _currentStability *= Stability;
        _recoverTime = CalcRecoverTime(_currentStability);

        base.OnFire(time);
    }

    protected override void OnFireFail()
    {
        base.OnFireFail();

        // The fail sound plays only once the cooldown since the last shot has passed.
        if (LastFireTime + CooldownTime <= Time.time)
        {
            AudioEmitter.Play(FailSound);
        }
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        if (!Owner) return;

        // The gizmo starts at the barrel length along the aim and runs one unit further.
        var end = Owner.Origin + BarrelLength * Owner.AimDirection;

        Gizmos.color = Color.red;
        Gizmos.DrawLine(end, end + Owner.AimDirection);
    }
}
