/*
 * Base for controllable actors. Each frame it copies input from its PawnController, computes aim
 * and tracks drowning. Setters on the edge inputs call the weapon, inventory or interactive target
 * at the moment they are assigned, so ReadInput's assignments are what trigger actions. On death
 * the inventory is split into items that are destroyed and items packed into a crate. Lifecycle,
 * damage and death events go to the controller's PlayerInfo when there is one.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Pawn : SplashingActor
{
    #region Constants

    /// <summary>
    /// Handed to PawnInventory and read by Origin as the weapon position.
    /// </summary>
    [SerializeField]
    protected Transform WeaponSlot;
    public AudioEmitter ItemAudioEmitter;

    /// <summary>
    /// Local offset for packed drops; its x is mirrored by facing in OnInventoryDispose.
    /// </summary>
    [SerializeField]
    protected Vector2 InventoryDropPosition;

    #endregion

    #region Variables

    /// <summary>
    /// Backing fields for inputs whose setters trigger actions.
    /// </summary>
    private bool _inputInteractDown;

    private bool _inputFireDown;
    private bool _inputFireUp;
    private bool _inputFireAltUp;
    private bool _inputFireAltDown;
    private bool _inputWeaponNext;
    private bool _inputWeaponPrev;
    private bool _inputWeaponReload;
    private bool _inputQuickEquip;

    /// <summary>
    /// Seconds of breath before drowning ticks begin, and the height above Position that must be
    /// under water for Diving.
    /// </summary>
    [SerializeField]
    protected float DiveBreadthTime = 10.0f;
    [SerializeField]
    protected float DiveBreadthLevel = 1.0f;

    /// <summary>
    /// -1 when not diving. Otherwise the dive start time, moved forward by each drowning tick.
    /// </summary>
    [RestorableObject.Restore(RestoreCategory.Persistent)]
    private float _diveTime = -1.0f;

    #endregion

    #region Properties

    /// <summary>
    /// Drowning damage is applied in whole multiples of this interval.
    /// </summary>
    protected static float DiveUpdateDelta = 0.5f;

    public bool Diving
    {
        // Needs WateredCount above 2 and the point DiveBreadthLevel above Position under the water
        // surface.
        get { return WateredCount > 2 && Water.UnderWater(Position + new Vector2(0.0f, DiveBreadthLevel)); }
    }

    public float Breadth
    {
        // Remaining breath from 1 down to 0. For example, 4 s into a 10 s dive gives 0.6. Ticks
        // keep the elapsed time at or above DiveBreadthTime, so it stays 0 while drowning.
        get { return _diveTime < 0 ? 1 : 1 - Mathf.Clamp01((Time.time - _diveTime) / DiveBreadthTime); }
    }

    public PawnController PawnController
    {
        get;
        set;
    }

    public PawnInventory Inventory
    {
        get;
        private set;
    }

    /// <summary>
    /// Facing, +1 or -1, set from the aim in UpdateAimDirection.
    /// </summary>
    public int Direction
    {
        get;
        set;
    }

    public Vector2 Origin
    {
        get { return WeaponSlot.position; }
    }

    [RestorableObject.Restore(RestoreCategory.Persistent)]
    public InteractiveActor InteractiveTarget
    {
        get;
        protected set;
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public Vector2 InputMove
    {
        get;
        private set;
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public Vector2 InputAimPosition
    {
        get;
        private set;
    }

    /// <summary>
    /// True while alt fire is pressed or held; MovingPawn uses it for ForceWalk.
    /// </summary>
    public bool AltMode
    {
        get { return InputFireAltDown || InputFireAltHeld; }
    }

    public bool CanZoom
    {
        // Requires a current weapon with positive Zoom that reports Ready.
        get { return Inventory.CurrentWeapon && Inventory.CurrentWeapon.Zoom > 0.0f && Inventory.CurrentWeapon.Ready(); }
    }

    public Vector2 AimDirection
    {
        get;
        private set;
    }

    public Vector2 AimPosition
    {
        get;
        private set;
    }

    public float AimAngle
    {
        get;
        private set;
    }

    // Jump
    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public bool InputJumpDown
    {
        get;
        private set;
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public bool InputJumpHeld
    {
        get;
        private set;
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public bool InputJumpUp
    {
        get;
        private set;
    }

    // Interaction
    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public bool InputInteractDown
    {
        get { return _inputInteractDown; }
        // Interaction runs on every assignment of true while both this pawn and the target are
        // alive, then OnInteracted gets the target.
        private set
        {
            _inputInteractDown = value;

            if (_inputInteractDown && InteractiveTarget && IsAlive && InteractiveTarget.IsAlive)
            {
                InteractiveTarget.OnInteract(this);
                OnInteracted(InteractiveTarget);
            }
        }
    }

    /// <summary>
    /// Hook for subclasses, called after the target has handled the interaction.
    /// </summary>
    protected virtual void OnInteracted(InteractiveActor actor)
    {
        
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public bool InputInteractHeld
    {
        get;
        private set;
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public bool InputInteractUp
    {
        get;
        private set;
    }

    // Fire
    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public bool InputFireDown
    {
        get { return _inputFireDown; }
        // Each edge setter like this calls the current weapon only when set true and a weapon is
        // equipped.
        private set
        {
            _inputFireDown = value;

            if (_inputFireDown && Inventory.CurrentWeapon)
                Inventory.CurrentWeapon.FireDown();
        }
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public bool InputFireHeld
    {
        get;
        private set;
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public bool InputFireUp
    {
        get { return _inputFireUp; }
        private set
        {
            _inputFireUp = value;

            if (_inputFireUp && Inventory.CurrentWeapon)
                Inventory.CurrentWeapon.FireUp();
        }
    }

    // Alt Fire
    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public bool InputFireAltUp
    {
        get { return _inputFireAltUp; }
        private set
        {
            _inputFireAltUp = value;

            if (_inputFireAltUp && Inventory.CurrentWeapon)
                Inventory.CurrentWeapon.FireAltUp();
        }
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public bool InputFireAltHeld
    {
        get;
        private set;
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public bool InputFireAltDown
    {
        get { return _inputFireAltDown; }
        private set
        {
            _inputFireAltDown = value;

            if (_inputFireAltDown && Inventory.CurrentWeapon)
                Inventory.CurrentWeapon.FireAltDown();
        }
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public bool InputWeaponNext
    {
        get { return _inputWeaponNext; }
        private set
        {
            // Weapon cycling and quick equip go to the inventory whenever set true, even with
            // nothing equipped.
            _inputWeaponNext = value;

            if (_inputWeaponNext)
                Inventory.NextWeapon();
        }
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public bool InputWeaponPrev
    {
        get { return _inputWeaponPrev; }
        private set
        {
            _inputWeaponPrev = value;

            if (_inputWeaponPrev)
                Inventory.PrevWeapon();
        }
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public bool InputWeaponReload
    {
        get { return _inputWeaponReload; }
        private set
        {
            _inputWeaponReload = value;

            if (_inputWeaponReload && Inventory.CurrentWeapon)
                Inventory.CurrentWeapon.Reload();
        }
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public bool InputQuickEquip
    {
        get { return _inputQuickEquip; }
        private set
        {
            _inputQuickEquip = value;

            if (_inputQuickEquip)
                Inventory.QuickWeapon();
        }
    }

    protected Water2D Water
    {
        get;
        private set;
    }

    protected CrateSpawner CrateSpawner
    {
        get;
        private set;
    }

    #endregion

    #region Engine Events

    protected override void Awake()
    {
        base.Awake();

        // Either may be absent; Update skips drowning when Water is missing.
        Water = Singleton<Water2D>.Find();
        CrateSpawner = Singleton<CrateSpawner>.Find();

        // Inventory exists only after Awake, and the input setters and CanZoom use it.
        Inventory = new PawnInventory(this, WeaponSlot);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Refreshes facing and aim from the last stored aim input when the pawn is enabled.
        UpdateAimDirection();
    }

    public virtual void SetWeapon(Weapon weapon)
    {
    }

    protected override void Update()
    {
        base.Update();

        // Dead pawns take no input and do not drown further.
        if (!IsAlive)
            return;

        if (PawnController)
        {
            ReadInput();
            UpdateAimDirection();
        }

        if (Water)
            CalcDrowning();
    }

    /// <summary>
    /// Starts a dive timer, then after DiveBreadthTime applies DrownEffect ticks in whole
    /// DiveUpdateDelta steps. For example, with a 10 s breath and 0.5 s steps, at 11.2 s the delta
    /// is 1.2, two steps give t = 1.0, and _diveTime moves to 1.0, so the next tick waits for 11.5
    /// s.
    /// </summary>
    private void CalcDrowning()
    {
        if (Diving)
        {
            if (_diveTime < 0.0f)
                _diveTime = Time.time;
            else
            {
                float eventTime = _diveTime + DiveBreadthTime;
                float delta = Time.time - eventTime;

                if (delta >= DiveUpdateDelta)
                {
                    float interval = Mathf.Floor(delta/DiveUpdateDelta);
                    float t = interval*DiveUpdateDelta;

                    _diveTime += t;

                    DestructionManager.Apply(new DrownEffect
                    {
                        Player = PawnController ? PawnController.PlayerInfo : null, Pawn = this, EventTime = _diveTime, Duration = t
                    });
                }
            }
        }
        else
            _diveTime = -1.0f;
    }

    private void UpdateAimDirection()
    {
        // Calculate angle with up vector and constrained direction
        Direction = InputAimPosition.x > 0.0f ? 1 : -1;
        // Unsigned angle between the aim and the facing axis, signed by the up component and
        // negated. For example, aim (1, 1) gives Direction 1 and AimAngle -45, so AimDirection is
        // (1, 0) rotated by InterpRotation + 45, up and to the right.
        AimAngle = -Vector2.Angle(InputAimPosition, Direction*Vector2.right)*Mathf.Sign(Vector2.Dot(InputAimPosition, Vector2.up));

        AimDirection = Quaternion.Euler(0.0f, 0.0f, InterpRotation - Direction*AimAngle)*(Direction*Vector2.right);
        AimPosition = Quaternion.Euler(0.0f, 0.0f, InterpRotation)*InputAimPosition;
    }

    private void ReadInput()
    {
        // While the game is paused, inputs keep their last values and no edge setters fire.
        if (Time.timeScale == 0)
            return;

        // Each assignment below goes through a setter, so actions fire in this order: interact,
        // fire, alt fire, weapon next, previous, reload and quick equip.
        InputMove = PawnController.InputMove;
        InputAimPosition = PawnController.InputAimPosition;

        InputJumpDown = PawnController.InputJumpDown;
        InputJumpHeld = PawnController.InputJumpHeld;
        InputJumpUp = PawnController.InputJumpUp;

        InputInteractDown = PawnController.InputInteractDown;
        InputInteractHeld = PawnController.InputInteractHeld;
        InputInteractUp = PawnController.InputInteractUp;

        InputFireDown = PawnController.InputFireDown;
        InputFireHeld = PawnController.InputFireHeld;
        InputFireUp = PawnController.InputFireUp;

        InputFireAltDown = PawnController.InputFireAltDown;
        InputFireAltHeld = PawnController.InputFireAltHeld;
        InputFireAltUp = PawnController.InputFireAltUp;

        InputWeaponNext = PawnController.InputWeaponNext;
        InputWeaponPrev = PawnController.InputWeaponPrev;
        InputWeaponReload = PawnController.InputWeaponReload;
        InputQuickEquip = PawnController.InputQuickEquip;
    }

    public override void OnSpawn()
    {
        base.OnSpawn();

        if (PawnController && PawnController.PlayerInfo)
            PawnController.PlayerInfo.OnSpawn(this);
    }

    public virtual void OnTake(Weapon weapon)
    {
        if (PawnController && PawnController.PlayerInfo)
            PawnController.PlayerInfo.OnTake(weapon);
    }

    /// <summary>
    /// Equipables are taken out before Clear so they can be dropped or destroyed.
    /// </summary>
    protected override void OnDie()
    {
        base.OnDie();

        OnInventoryDispose();

        Inventory.Clear();

        if (PawnController && PawnController.PlayerInfo)
            PawnController.PlayerInfo.OnDie();
    }

    /// <summary>
    /// Removes in place, so i advances only when an item is kept. Items whose spawn probability is
    /// 0 or less are killed, and the rest are packed together at the drop offset mirrored behind
    /// the facing. For example, offset (0.5, 1) with Direction 1 gives local x of -0.5.
    /// </summary>
    protected virtual void OnInventoryDispose()
    {
        // Take away equipables from inventory
        List<Equipable> dropables = Inventory.TakeEquipables();

        // Decide what to do with each!
        for (int i = 0; i < dropables.Count;)
        {
            // Remove it
            Equipable drop = dropables[i];
            if (CrateSpawner.WeaponProbabilities[drop.Id] <= 0)
            {
                drop.Kill();
                dropables.RemoveAt(i);
            }
            // Check next in line
            else
                ++i;
        }

        // Pack them anyway!
        if (dropables.Count > 0)
        {
            Vector2 dropPosition = InventoryDropPosition;
            dropPosition.x *= -Direction;

            CrateSpawner.PackEquipables(dropables, (Vector2)transform.TransformPoint(dropPosition));
        }
    }

    public override void OnOutsideBounds()
    {
        base.OnOutsideBounds();

        // Reported only when the pawn is already dead.
        if (!IsAlive && PawnController && PawnController.PlayerInfo)
            PawnController.PlayerInfo.OnOutsideBoundsKill();
    }

    public virtual void OnDrowning(DrownEffect drownEffect, float damage)
    {
        // Damage is applied first so the death check below sees its result.
        ApplyDamage(damage);

        if (!IsAlive && PawnController && PawnController.PlayerInfo)
            PawnController.PlayerInfo.OnDrowned(drownEffect, damage);
    }

    public override void OnCrush(PhysicActor otherActor, Vector2 collisionPoint, float damage)
    {
        base.OnCrush(otherActor, collisionPoint, damage);

        if (!IsAlive && PawnController && PawnController.PlayerInfo)
            PawnController.PlayerInfo.OnTerminalCrush(otherActor, collisionPoint, damage);
    }

    public override void OnHit(HitActorEffect hitActorEffect, float damage)
    {
        base.OnHit(hitActorEffect, damage);

        if (!IsAlive && PawnController && PawnController.PlayerInfo)
            PawnController.PlayerInfo.OnTerminalHit(hitActorEffect, damage);
    }

    protected override void Hide()
    {
        base.Hide();

        if (PawnController && PawnController.PlayerInfo)
            PawnController.PlayerInfo.OnHide();
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        Gizmos.color = Color.blue;
        // Marks the height whose submersion counts as diving.
        Gizmos.DrawLine(new Vector3(Position.x - 1.0f, Position.y + DiveBreadthLevel), new Vector3(Position.x + 1.0f, Position.y + DiveBreadthLevel));
    }

    #endregion
}
