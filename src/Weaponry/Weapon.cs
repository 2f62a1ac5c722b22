/*
 * Base for equipable weapons: runs the equip animation, tracks the primary and alternate triggers,
 * and turns presses into shots, auto fire and charged alternate fire. Each update while equipped
 * either advances the equip swing and fade or reports charge progress. Each fixed update refreshes
 * the underwater state and fires any scheduled auto shots. A primary press runs FireDown,
 * OnFireDown, OnFire and then Fire. An alternate press starts charging, and its release runs
 * OnChargeStop and FireAlt.
 */
using UnityEngine;

using Calbefen;

public abstract class Weapon : Equipable
{
    public enum Mode {
        Single,
        Auto
    }

    public const float DefaultZoom = 2.0F;
    
    /// <summary>
    /// Auto fire takes at most this many catch-up shots in one fixed step.
    /// </summary>
    private const int FirePerFrameLimit = 5;
    
    public Transform MainAnchor; // To set in editor
    public Transform SupportAnchor; // To set in editor

    [SerializeField] protected Transform WeaponMain = null;
    
    [SerializeField] protected Mode FireMode = Mode.Single;
    public bool IsAuto { get { return FireMode == Mode.Auto; } }

    public float Power = 1;
    public float PowerAlt = 0;

    [SerializeField] protected float CooldownTime = 1;
    /// <summary>
    /// Primary and alternate cooldowns each run from their own last fire time; the alternate has no
    /// cooldown by default.
    /// </summary>
    protected bool Cooled { get { return Time.time >= LastFireTime + CooldownTime; } }
    protected float CooldownAltTime = 0;
    protected bool CooledAlt { get { return Time.time >= LastFireAltTime + CooldownAltTime; } }

	bool _autoFire = false;

    [SerializeField] protected float ChargeTime = 0;
	[RestorableObject.Restore(2)] bool _charging = false;
	[RestorableObject.Restore(2)] protected float ChargeStartTime { get; private set; }
    /// <summary>
    /// Fraction of ChargeTime held so far, clamped to 0..1, and 0 when not charging.
    /// </summary>
    protected float ChargeProgress { get { return _charging ? Mathf.Clamp01((Time.time - ChargeStartTime) / ChargeTime) : 0; } }

    [SerializeField] protected float ChargeScale = 2;
    [RestorableObject.Restore(2)] protected float AccumulatedCharge { get; private set; }

	public bool AltForceWalk = true;

    public float Zoom = DefaultZoom;

    [SerializeField] protected float EquipTime = 0.5F;

    [SerializeField] protected Sound EquipSound = null;
    [RestorableObject.Restore(2)] private bool _equipSoundFired = false;

    protected float EquipFade = 0.7F;
    protected float EquipAngle = 30;
    protected float FadeScale = 0.01F;

    [RestorableObject.Restore(2)] bool _equipping = true;
	protected float EquipStartTime { get; private set; }
    /// <summary>
    /// Goes from 0 to 1 over EquipTime while equipping, and stays at 1 afterwards.
    /// </summary>
    private float EquipProgress { get { return _equipping ? Mathf.Clamp01((Time.time - EquipStartTime) / EquipTime) : 1; } }
    protected bool EquipReady { get { return !_equipping; } }
    
    [SerializeField] protected Sound FireSound = null;
    [SerializeField] protected Sound FireAltSound = null;
    [SerializeField] protected float FirePitch = 1.0F;
    [SerializeField] protected float FireAltChargeToPitch = 0.5F;

    [RestorableObject.Restore(0)] public float LastFireTime { get; private set; }
    [RestorableObject.Restore(0)] public float LastFireAltTime { get; private set; }

    public bool IsFirePressed { get; private set; }
    public bool IsFireAltPressed { get; private set; }

    /// <summary>
    /// Rest pose of each anchor's parent, cached in Awake and restored on every equip change.
    /// </summary>
    private Vector2 _mainWrapperPosition;
    private Quaternion _mainWrapperRotation;

    private Vector2 _supportWrapperPosition;
    private Quaternion _supportWrapperRotation;

    /// <summary>
    /// Null when there is no owner.
    /// </summary>
    protected AudioEmitter OwnerAudioEmitter { get { return Owner ? Owner.ItemAudioEmitter : null; } }

    protected Vector2 WeaponMainPosition { get; private set; }
    protected SpriteRenderer[] WeaponSprites { get; private set; }
    protected Animation WeaponAnimation { get; private set; }
    protected Water2D Water { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        Water = Singleton<Water2D>.Find();

        // Caches the rest pose of WeaponMain and of both anchors' parents so that OnEquip can
        // restore them.
        WeaponMainPosition = WeaponMain.localPosition;

        _mainWrapperPosition = MainAnchor.parent.localPosition;
        _mainWrapperRotation = MainAnchor.parent.localRotation;

        _supportWrapperPosition = SupportAnchor.parent.localPosition;
        _supportWrapperRotation = SupportAnchor.parent.localRotation;

        SpriteRenderer sprite = WeaponMain.GetComponent<SpriteRenderer>();
        // Uses WeaponMain's own sprite alone if it has one, otherwise all sprites below it; Fade
        // tints these.
        WeaponSprites = sprite ? new SpriteRenderer[]{ sprite } : WeaponMain.GetComponentsInChildren<SpriteRenderer>();

        WeaponAnimation = WeaponMain.GetComponent<Animation>();
        if (WeaponAnimation) {
            // The animation stays off until OnEquip enables it.
            WeaponAnimation.enabled = false;
        }
    }

    public float CalcZoom()
    {
        // Returns -1 to mean no zoom, when there is no owner or Zoom is not positive.
        if (!Owner || Zoom <= 0) {
            return -1;
        }

        Owner.IgnoreOverlap = true;
        RaycastHit2D hit = PhysicManager.Raycast(Owner.Origin, Owner.AimDirection, Zoom, false);
        Owner.IgnoreOverlap = false;

        // Returns the distance to the first hit along the aim within Zoom, or else Zoom itself.
        if (hit.collider) {
            return hit.distance;
        } else {
            return Zoom;
        }
    }

    private void ResetWeaponMain()
    {
        WeaponMain.localPosition = WeaponMainPosition;
        WeaponMain.localRotation = Quaternion.identity;
        WeaponMain.localScale = Vector3.one;

        Fade(1);
    }

    private void ResetAnchors()
    {
        SupportAnchor.localRotation = MainAnchor.localRotation = Quaternion.identity;
        SupportAnchor.localPosition = MainAnchor.localPosition = Vector3.zero;
        SupportAnchor.localScale = MainAnchor.localScale = Vector3.one;
    }

    private void RessetAnchorWrappers()
    {
        MainAnchor.parent.localPosition = _mainWrapperPosition;
        MainAnchor.parent.localRotation = _mainWrapperRotation;

        SupportAnchor.parent.localPosition = _supportWrapperPosition;
        SupportAnchor.parent.localRotation = _supportWrapperRotation;
    }

    protected override void OnEquip(bool equipped)
    {
        base.OnEquip(equipped);

        // Any animation is stopped, and it is left enabled only while equipped.
        if (WeaponAnimation) {
            WeaponAnimation.Stop();
            WeaponAnimation.enabled = equipped;
        }

        ResetWeaponMain();
        ResetAnchors();
        RessetAnchorWrappers();

        // Equipping restarts the swing-in and its sound; unequipping releases both triggers.
        if (equipped) {
            _equipping = true;
            _equipSoundFired = false;
            EquipStartTime = Time.time;
            UpdateEquip();
        } else {
            FireUp();
            FireAltUp();
        }
    }

	public virtual bool Ready()
    {
        // Triggers are refused until the equip swing finishes and while a charge is held.
        return EquipReady && !_charging;
    }

    private void UpdateEquip()
    {
        float progress = EquipProgress;

        // Swings from -EquipAngle up to 0 degrees as progress goes from 0 to 1.
        WeaponMain.localRotation = Quaternion.Euler(0, 0, (progress - 1) * EquipAngle);

        // Fully opaque once progress reaches EquipFade: with 0.7, a progress of 0.35 gives alpha
        // 0.5.
        float a = Mathf.Clamp01(progress / EquipFade);
        Fade(a);

        // Scale follows alpha but starts at FadeScale, so it is never exactly zero.
        float scale = Mathf.Clamp01(FadeScale + a);
        WeaponMain.localScale = new Vector3(scale, scale, 1);

        if (!_equipSoundFired) {
            // Starts the sound so that it ends with the swing. A 0.2 s clip with EquipTime 0.5
            // plays at progress 0.6, and a clip longer than EquipTime plays at once.
            float time = 1 - EquipSound.AudioClip.length / EquipTime;
            if (progress >= time) {
                AudioEmitter.Play(EquipSound, 1, 1);
                _equipSoundFired = true;
            }
        }

        if (progress >= 1) {
            _equipping = false;
        }
    }

    protected override void UpdateEquipped()
    {
        base.UpdateEquipped();

        // Nothing else runs until the swing ends; after that, charging subclasses get the progress
        // every frame.
        if (!EquipReady) {
            UpdateEquip();
            return;
        } else if (_charging) {
            OnChargeProgress(ChargeProgress);
        }
    }

    protected override void FixedUpdateEquipped()
    {
        base.FixedUpdateEquipped();

        // The weapon counts as wet only if the owner is wet and WeaponMain itself lies under
        // water; the owner's emitter copies the weapon's underwater state.
        WateredCount = (Owner.WateredCount > 0 && Water.UnderWater(WeaponMain.position)) ? 1 : 0;
        OwnerAudioEmitter.Underwater = AudioEmitter.Underwater;

		if (_autoFire) {
			AutoFireFixedUpdate();
		}
    }

    public virtual void Reload()
	{
		FireUp();
		FireAltUp();
	}

	public virtual bool CanFire()
	{
        return Owner && Equipped && (CanUseUnderwater || WateredCount == 0);
	}

	public virtual void FireDown()
	{
		// A primary press is ignored while it is already held, before Ready, or during the
		// alternate cooldown; FireAltDown mirrors this using the primary cooldown.
		if (IsFirePressed || !Ready() || !CooledAlt) {
            return;
        }

        IsFirePressed = true;

        OnFireDown();
	}

	public virtual void FireUp()
	{
		if (!IsFirePressed) {
            return;
        }

        IsFirePressed = false;

        OnFireUp();
	}

    protected virtual void OnFireDown()
    {
		if (CanFire()) {
			// The first shot fires only if the weapon has cooled, but auto mode still arms, so the
			// fixed-step loop fires once the cooldown runs out.
			if (Cooled) {
                // A looped fire sound starts on press and stops in OnFireUp; a one-shot sound
                // plays for each shot in OnFire.
                if (FireSound.Looped) {
                    PlayOwnerSound(FireSound, 1, FirePitch);
                }

                float time = Time.time;
                OnFire(time);
                LastFireTime = time;
			}
			
			if (IsAuto && CanFire()) {
				_autoFire = true;
			}
		} else {
            OnFireFail();
        }
    }

    protected virtual void OnFireUp()
    {
		_autoFire = false;

        if (FireSound.Looped) {
            StopOwnerSound();
        }
    }

	private void AutoFireFixedUpdate()
	{
		int n = 0;
		// Fires each missed shot at its scheduled time, LastFireTime plus CooldownTime, so the
		// rate holds whatever the frame timing. With cooldown 0.1, a last shot at 1.0 and fixed
		// time 1.25, shots fire at 1.1 and 1.2.
		while (CanFire() && LastFireTime + CooldownTime <= Time.fixedTime) {
			// The sixth attempt in one step stops the loop with a warning. LastFireTime is not
			// advanced for it, so the backlog carries over to the next step.
			if (++n > FirePerFrameLimit) {
				Debug.LogWarning("Max shots per frame (" + FirePerFrameLimit + ") reached !");
				break;
			}
			
			OnFire(LastFireTime + CooldownTime);
			LastFireTime += CooldownTime;
		}
	}

    protected virtual void OnFire(float time)
    {
        if (!FireSound.Looped) {
            PlayOwnerSound(FireSound, 1, FirePitch);
        }

		Fire(time);

        // If a shot leaves the weapon unable to fire, the trigger is released, which ends auto
        // fire.
        if (!CanFire()) {
            FireUp();
        }
    }

    protected virtual void OnFireFail()
    {
	}

    protected virtual bool CanCharge()
    {
        return ChargeTime > 0;
    }

	public virtual void FireAltDown()
	{
		if (IsFireAltPressed || !Ready() || !Cooled) {
            return;
        }

        IsFireAltPressed = true;

        OnFireAltDown();
	}

	public virtual void FireAltUp()
	{
		if (!IsFireAltPressed) {
            return;
        }

		IsFireAltPressed = false;

        OnFireAltUp();
	}

    protected virtual void OnFireAltDown()
    {
        // Charging starts only if ChargeTime is positive and the alternate cooldown has passed.
        // With no charge time OnChargeFail runs, and during the cooldown nothing happens.
        if (CanCharge()) {
            if (CooledAlt) {
                _charging = true;
                ChargeStartTime = Time.time;
                OnChargeStart();
            }
        } else {
            OnChargeFail();
        }
    }

    protected virtual void OnFireAltUp()
    {
        if (_charging && Equipped) {
            // Progress is read before _charging is cleared, since ChargeProgress returns 0 once it
            // is false.
            float progress = ChargeProgress;
            _charging = false;
            OnChargeStop(progress);
        }
    }

    protected virtual void OnChargeStart()
    {
        AccumulatedCharge = 0;
    }

    protected virtual void OnChargeProgress(float progress)
    {
    }

    protected virtual void OnChargeStop(float progress)
    {
        // Charge becomes a value from 0 to ChargeScale, and the alternate sound's pitch rises with
        // it: full charge with the defaults gives 1 + 0.5 × 2 = 2.
        AccumulatedCharge = ChargeScale * progress;
        PlayOwnerSound(FireAltSound, 1, FirePitch + FireAltChargeToPitch * AccumulatedCharge);

        float time = Time.time;
        FireAlt(time);
        LastFireAltTime = time;
    }

    protected void OnChargeFail()
    {
    }

	protected abstract void Fire(float time);

	protected virtual void FireAlt(float time)
	{
	}

    protected virtual void PlayOwnerSound(Sound sound, float volume, float speed)
    {
        OwnerAudioEmitter.Play(sound, volume, speed);
    }

    protected virtual void StopOwnerSound()
    {
        OwnerAudioEmitter.Stop();
    }

    protected override void Fade(float alpha)
    {
        base.Fade(alpha);

        // Only alpha changes; each sprite keeps its RGB.
        foreach (SpriteRenderer sprite in WeaponSprites) {
            Color c = sprite.color;
            c.a = alpha;
            sprite.color = c;
        }
    }
}
