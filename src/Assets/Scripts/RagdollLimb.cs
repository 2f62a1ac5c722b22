/*
 * Moves one body limb between two modes. In raycast mode, its colliders sit under the pawn's
 * raycast container and track anchors fixed to an animated reference body part, while the limb
 * object itself is inactive. In ragdoll mode, the limb is parented to DestructionManager, its
 * colliders return to it, and its Rigidbody2D and optional HingeJoint2D take over. Awake saves the
 * reference body part's parent and local pose and creates anchor transforms under it, so poses can
 * be rebuilt later. RagdollPawn calls SetRagdoll once, then MakeRagdoll, SetupJoint and
 * AttachReferences to enter ragdoll mode, and MakeRaycast to leave it.
 */
using UnityEngine;

public class RagdollLimb : SplashingActor
{
    /// <summary>
    /// Animated transform the colliders follow in raycast mode; during ragdoll mode it is moved
    /// under the wrapper so it follows the physics body instead.
    /// </summary>
    [SerializeField] protected Transform ReferenceBodyPart;

    private RagdollPawn _owner;
    private Transform _parent;

    private Collider2D[] _colliders;
    private Transform[] _anchors;
    /// <summary>
    /// Limb position in the body part's local space, kept so it stays valid as the body part
    /// animates; MakeRagdoll turns it into the centre of mass.
    /// </summary>
    private Vector2 _referenceCenter;
    private HingeJoint2D _joint;
    private Transform _jointAnchor;

    private Transform _referenceParent;
    private Vector3 _referencePosition;
    private Quaternion _referenceRotation;
    private Vector3 _referenceScale;
    private Vector3 _initialPosition;
    private Quaternion _initialRotation;

    private Transform _referenceWrapper;

    public Transform ColliderContainer { get; private set; }

    public override Transform EffectAnchor
    {
        get { return ReferenceBodyPart; }
    }

    public bool IsRagdoll
    {
        // Derived from the parent rather than a flag, so it becomes true exactly when MakeRagdoll
        // reparents the limb.
        get { return transform.parent == DestructionManager.transform; }
    }

    public bool HasJoint
    {
        get { return _joint; }
    }

    public override int OverlapLayer
    {
        // Read from the first collider; the setter writes the same layer to all of them.
        get { return _colliders[0].gameObject.layer; }
        set
        {
            if (OverlapLayer == value)
            {
                return;
            }

            foreach (var col in _colliders)
            {
                col.gameObject.layer = value;
            }
        }
    }

    public override bool IgnoreOverlap
    {
        get { return OverlapLayer == PhysicManager.IgnoreRaycastLayer; }
        set
        {
            // When not ignoring, restores the limb's own layer in ragdoll mode or the container's
            // layer in raycast mode, matching what MakeRagdoll and MakeRaycast assign.
            OverlapLayer = value ? PhysicManager.IgnoreRaycastLayer : (IsRagdoll ? transform : ColliderContainer).gameObject.layer;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        _initialPosition = transform.localPosition;
        _initialRotation = transform.localRotation;

        _referenceParent = ReferenceBodyPart.parent;
        _referencePosition = ReferenceBodyPart.localPosition;
        _referenceRotation = ReferenceBodyPart.localRotation;
        _referenceScale = ReferenceBodyPart.localScale;

        _parent = transform.parent;
        _referenceCenter = ReferenceBodyPart.InverseTransformPoint(transform.position);
        _joint = GetComponent<HingeJoint2D>();
        if (_joint)
        {
            _jointAnchor = new GameObject("Joint Anchor").transform;
            _jointAnchor.parent = ReferenceBodyPart;
            // Placed under the body part so its world position follows the animation, letting
            // SetupJoint rebuild both anchors from the current pose.
            _jointAnchor.localPosition = _joint.anchor;
        }

        _colliders = GetComponentsInChildren<Collider2D>();
        _anchors = new Transform[_colliders.Length];
        for (int i = 0; i < _colliders.Length; i++)
        {
            // One anchor per collider records that collider's starting pose relative to the body
            // part.
            var anchor = new GameObject("Limb Anchor").transform;
            anchor.parent = ReferenceBodyPart;
            var collider = _colliders[i];
            anchor.position = collider.transform.position;
            anchor.rotation = collider.transform.rotation;
            _anchors[i] = anchor;
        }

        Interpolated = new GameObject("Interpolated " + name).transform;
        Interpolated.parent = transform;
        Interpolated.localPosition = Vector3.zero;

        _referenceWrapper = new GameObject("Wrapper").transform;
        _referenceWrapper.parent = Interpolated;
        _referenceWrapper.localPosition = Vector3.zero;
    }

    public void SetRagdoll(RagdollPawn owner, Transform container)
    {
        _owner = owner;
        HitColor = _owner.HitColor;
        ColliderContainer = container;

        // The main limb's audio emitter is borrowed only when this limb has none; each sound set
        // is likewise copied only when its own is not valid.
        if (!AudioEmitter)
        {
            AudioEmitter = owner.MainLimb.AudioEmitter;
        }
        CopySoundSettings(owner);

        // Every limb starts in raycast mode.
        MakeRaycast();
    }

    private void CopySoundSettings(PhysicActor actor)
    {
        if (!CrushedSounds.IsValid)
        {
            CrushedSounds = actor.CrushedSounds;
        }
        if (!SharpHitSounds.IsValid)
        {
            SharpHitSounds = actor.SharpHitSounds;
        }
        if (!BluntHitSounds.IsValid)
        {
            BluntHitSounds = actor.BluntHitSounds;
        }
        if (!ShotHitSounds.IsValid)
        {
            ShotHitSounds = actor.ShotHitSounds;
        }
        if (!CollisionSounds.IsValid)
        {
            CollisionSounds = actor.CollisionSounds;
            CollisionEnergyToVolume = actor.CollisionEnergyToVolume;
        }
    }

    public void AlignCollidersToBodyPart()
    {
        for (int i = 0; i < _colliders.Length; i++)
        {
            var collider = _colliders[i].transform;
            var anchor = _anchors[i];
            collider.position = anchor.position;
            // Forward is fixed to the Z axis, so the collider only turns about Z toward the
            // anchor's up direction, whatever tilt the anchor has.
            collider.rotation = Quaternion.LookRotation(Vector3.forward, anchor.TransformVector(Vector3.up));
        }
    }

    public void MakeRagdoll()
    {
        if (!_owner.Ragdoll)
        {
            Debug.LogWarning("Owner must be ragdoll");
            return;
        }

        // Reparenting here is what makes IsRagdoll true.
        transform.parent = DestructionManager.transform;
        transform.position = ReferenceBodyPart.position;
        transform.rotation = Quaternion.LookRotation(Vector3.forward, ReferenceBodyPart.TransformVector(Vector3.up));
        transform.localScale = Vector3.one;

        // Colliders leave the raycast container and take the limb's own layer.
        foreach (var col in _colliders)
        {
            col.transform.parent = transform;
            col.gameObject.layer = gameObject.layer;
        }

        gameObject.SetActive(true);

        // The saved centre is mapped through the body part's current pose into limb space;
        // velocity is inherited from the pawn, so the body keeps moving.
        Rigidbody2D.centerOfMass = transform.InverseTransformPoint(ReferenceBodyPart.TransformPoint(_referenceCenter));
        Rigidbody2D.inertia = Mathf.Abs(Rigidbody2D.inertia);
        Rigidbody2D.velocity = _owner.LastVelocity;
    }

    public void SetupJoint()
    {
        if (HasJoint)
        {
            if (!IsRagdoll)
            {
                Debug.LogWarning("Must be ragdoll");
                return;
            }

            // Both anchors are rebuilt from where the joint point is now, so the joint pins the
            // limbs where they currently meet. This relies on the connected limb having already
            // been moved by MakeRagdoll.
            _joint.anchor = transform.InverseTransformPoint(_jointAnchor.position);
            _joint.connectedAnchor = _joint.connectedBody.transform.InverseTransformPoint(_jointAnchor.position);
            _joint.enabled = true;
        }
    }

    public void AttachReferences()
    {
        Interpolated.localPosition = Vector3.zero;
        Interpolated.localRotation = Quaternion.identity;
        // Interpolated is detached from the limb and placed under DestructionManager.
        Interpolated.parent = DestructionManager.transform;

        // The wrapper copies the owner's BodyWrapper pose, so the body part keeps its world
        // placement when it is reparented under the wrapper.
        _referenceWrapper.localScale = _owner.BodyWrapper.localScale;
        _referenceWrapper.position = _owner.BodyWrapper.position;
        _referenceWrapper.rotation = _owner.BodyWrapper.rotation;
        ReferenceBodyPart.parent = _referenceWrapper;

        SyncInterpolation(_owner);
        UpdateInterpolated();
    }

    public void MakeRaycast()
    {
        // The body part's saved pose is restored before the mode check, so this step happens even
        // when the call is refused below.
        ReferenceBodyPart.parent = _referenceParent;
        ReferenceBodyPart.localPosition = _referencePosition;
        ReferenceBodyPart.localRotation = _referenceRotation;
        ReferenceBodyPart.localScale = _referenceScale;

        if (_owner.Ragdoll)
        {
            Debug.LogWarning("Owner must not be ragdoll");
            return;
        }
        foreach (var col in _colliders)
        {
            // Colliders return under the raycast container and take its layer, so the pawn's hits
            // find them there.
            col.gameObject.layer = ColliderContainer.gameObject.layer;
            col.transform.parent = ColliderContainer;
        }

        if (_joint)
        {
            _joint.enabled = false;
        }

        transform.parent = _parent;
        transform.localPosition = _initialPosition;
        transform.localRotation = _initialRotation;

        Interpolated.parent = transform;
        Interpolated.localPosition = Vector3.zero;

        // The limb object stays inactive in raycast mode; its colliders stay active because they
        // now live under the container.
        gameObject.SetActive(false);
    }
}
