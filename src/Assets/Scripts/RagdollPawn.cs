/*
 * A pawn built from RagdollLimb children whose colliders act either as animated hit targets or as
 * a physics ragdoll. Awake gathers the overlap colliders, creates a raycast container on the
 * "Actor Raycast" layer with one child per limb, and gives each limb its child. While the pawn is
 * alive and the game is unpaused, every Update runs the subclass body animation and then realigns
 * each limb's colliders. Death switches every limb to ragdoll through the Ragdoll setter; Hide
 * kills live limbs and switches back.
 */
using UnityEngine;

public abstract class RagdollPawn : Pawn
{
    [SerializeField] protected Transform RagdollLimbs;
    [SerializeField] protected Transform OverlapColliders;

    public Transform BodyWrapper;

    private bool _ragdoll;
    private Transform _raycastContainer;
    private Collider2D[] _overlapColliders;

    protected abstract void UpdateBodyAnimation();

    public override int OverlapLayer
    {
        // Read from the first overlap collider; the setter writes all of them.
        get { return _overlapColliders[0].gameObject.layer; }
        set
        {
            if (OverlapLayer == value)
            {
                return;
            }

            foreach (var col in _overlapColliders)
            {
                col.gameObject.layer = value;
            }
        }
    }

    public override int RaycastLayer
    {
        // Raycast settings live on the limbs and are read from the first one.
        get { return Limbs[0].RaycastLayer; }
        set
        {
            if (RaycastLayer == value)
            {
                return;
            }
            foreach (var limb in Limbs)
            {
                limb.RaycastLayer = value;
            }
        }
    }

    public override bool IgnoreOverlap
    {
        get { return OverlapLayer == PhysicManager.IgnoreRaycastLayer; }
        set
        {
            // Not ignoring restores the layer of the OverlapColliders root.
            OverlapLayer = value ? PhysicManager.IgnoreRaycastLayer : OverlapColliders.gameObject.layer;
        }
    }

    public override bool IgnoreRaycast
    {
        get { return Limbs[0].IgnoreRaycast; }
        set
        {
            if (IgnoreRaycast == value)
            {
                return;
            }
            foreach (var limb in Limbs)
            {
                limb.IgnoreRaycast = value;
            }
        }
    }

    public bool Ragdoll
    {
        get { return _ragdoll; }
        private set
        {
            if (_ragdoll == value)
            {
                return;
            }

            _ragdoll = value;
            // Overlap colliders are active only while the pawn is not a ragdoll.
            OverlapColliders.gameObject.SetActive(!_ragdoll);
            if (_ragdoll)
            {
                // Resetting Interpolated and realigning colliders first means the limbs copy the
                // latest animated pose.
                Interpolated.localPosition = Vector3.zero;
                Interpolated.localRotation = Quaternion.identity;
                AlignCollidersToBodyParts();
                // All limbs are reparented before any joint is set up, because SetupJoint reads
                // the connected limb's final transform; references are then attached starting from
                // the last limb.
                foreach (var limb in Limbs)
                {
                    limb.MakeRagdoll();
                }
                foreach (var limb in Limbs)
                {
                    limb.SetupJoint();
                }
                for (int i = Limbs.Length - 1; i >= 0; i--)
                {
                    Limbs[i].AttachReferences();
                }
            }
            else
            {
                foreach (var limb in Limbs)
                {
                    limb.MakeRaycast();
                }
            }
            // The pawn's own body is kinematic while the limbs simulate.
            Rigidbody2D.isKinematic = _ragdoll;
        }
    }

    public RagdollLimb[] Limbs { get; private set; }

    public RagdollLimb MainLimb { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        _overlapColliders = OverlapColliders.GetComponentsInChildren<Collider2D>();

        StayDeadTime = DestructionManager.RagdollStayDeadTime;
        FadeDeadTime = DestructionManager.RagdollFadeDeadTime;

        SetupLimbs();
    }

    private void SetupLimbs()
    {
        _raycastContainer = new GameObject("Raycast Colliders").transform;
        _raycastContainer.gameObject.layer = LayerMask.NameToLayer("Actor Raycast");
        _raycastContainer.parent = transform;
        _raycastContainer.localPosition = Vector3.zero;

        if (RagdollLimbs)
        {
            // Limbs is only assigned here, when RagdollLimbs is set.
            Limbs = RagdollLimbs.GetComponentsInChildren<RagdollLimb>();
            foreach (var limb in Limbs)
            {
                if (!limb.HasJoint)
                {
                    // The first limb without a joint becomes MainLimb. It has to be known before
                    // the next loop, because SetRagdoll reads MainLimb's audio emitter.
                    MainLimb = limb;
                    break;
                }
            }
            foreach (var limb in Limbs)
            {
                var col = new GameObject(limb.name).transform;
                col.gameObject.layer = _raycastContainer.gameObject.layer;
                col.parent = _raycastContainer;
                col.localPosition = Vector3.zero;
                limb.SetRagdoll(this, col);
            }
            // The template hierarchy is hidden; MakeRagdoll later moves limbs out of it to
            // DestructionManager.
            RagdollLimbs.gameObject.SetActive(false);

            AlignCollidersToBodyParts();
        }
    }

    public override void OnRecycle()
    {
        base.OnRecycle();
        foreach (var limb in Limbs)
        {
            limb.OnRecycle();
        }
    }

    public override float CalcDamage(Collider2D hitCollider, float damage)
    {
        if (!hitCollider)
        {
            // With no collider, absorption applies to the raw damage.
            return DamageAbsorption * damage;
        }

        // The limb is found by matching the hit collider's parent to a limb's container. For
        // example, absorption 0.5 and a limb result of 20 gives 10; an unmatched collider gives 0.
        var col = hitCollider.transform.parent;
        foreach (var limb in Limbs)
        {
            if (limb.ColliderContainer == col)
            {
                return DamageAbsorption * limb.CalcDamage(hitCollider, damage);
            }
        }

        Debug.LogWarning("Can't find hit collider");
        return 0.0f;
    }

    protected override void Update()
    {
        base.Update();

        // Paused frames skip the animation and alignment.
        if (Time.timeScale == 0.0f)
        {
            return;
        }

        UpdateRagdoll();
    }

    protected void UpdateRagdoll()
    {
        if (!IsAlive)
        {
            // After death the ragdoll physics drives the limbs, so animation stops.
            return;
        }

        UpdateBodyAnimation();
        AlignCollidersToBodyParts();
    }

    private void AlignCollidersToBodyParts()
    {
        foreach (var limb in Limbs)
        {
            limb.AlignCollidersToBodyPart();
        }
    }

    protected override void OnDie()
    {
        base.OnDie();
        // Death turns the pawn into a ragdoll.
        Ragdoll = true;
    }

    protected override void Hide()
    {
        base.Hide();
        // Live limbs are killed before the pawn switches back to raycast mode.
        foreach (var limb in Limbs)
        {
            if (limb.IsAlive)
            {
                limb.Kill();
            }
        }
        Ragdoll = false;
    }
}
