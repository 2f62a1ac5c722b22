/*
 * Traces slash and shot rays through actors, terrain and water, and handles gravity, layer masks
 * and several helper casts for the rest of the game. A trace collects hit, perforation, trail and
 * ground-removal events into shared lists, and the Process*Effects methods then pass them to the
 * destruction manager in one batch. Colliders already hit are moved to the ignore-raycast layer so
 * the next cast in the same trace goes past them, and their layers are restored before the trace
 * ends. A shot switches between a step through open space and a step inside terrain, and each step
 * updates the remaining range, power, position and direction. Awake must run before any cast,
 * because it resolves the named layers and builds every mask.
 */
using System.Collections.Generic;
using UnityEngine;

public class PhysicManager : Singleton<PhysicManager>
{
    /// <summary>
    /// Creating an entry has a side effect: it saves the object's current layer and moves the
    /// object to the ignore-raycast layer. Unignore puts the saved layer back. Iteration is the
    /// last trace step during which the object stays ignored.
    /// </summary>
    private struct Ignored
    {
        public readonly int Iteration;
        private readonly GameObject _object;
        private readonly int _layer;
        public Ignored(GameObject obj, int iteration)
        {
            _object = obj;
            _layer = obj.layer;
            _object.layer = IgnoreRaycastLayer;
            Iteration = iteration;
        }
        public void Unignore()
        {
            _object.layer = _layer;
        }
    }
    public const int DefaultLayer = 0;
    public const int TransparentLayer = 1;
    public const int IgnoreRaycastLayer = 2;
    public const int WaterLayer = 4;
    public const int SpecialRaycastLayer = 8;

    public const string ActorOverlapLayer = "Actor Overlap";
    public const string ActorRaycastLayer = "Actor Raycast";
    public const string TerrainOverlapLayer = "Terrain Overlap";
    public const string TerrainRaycastLayer = "Terrain Raycast";
    public const string RagdollLayer = "Ragdoll";
    public const string ProjectileLayer = "Projectile";
    public const string InteractiveLayer = "Interactive";
    /// <summary>
    /// These are how many trace steps past the current one a hit stays ignored. Plain colliders get
    /// 1, actor parts get 1+2, and ragdoll parts get 1+10000, which lasts for the whole trace.
    /// Example: an actor hit at step 3 stays ignored through step 6.
    /// </summary>
    private const int NormalIgnoreIterations = 1;
    private const int ActorIgnoreIterations = 2;
    private const int RagdollIgnoreIterations = 10000;
    /// <summary>
    /// This is only a warning threshold; every child is still ignored.
    /// </summary>
    private const int MaxIgnoreChildren = 4;
    /// <summary>
    /// Small nudge that moves a ray past the point it just hit. A trace stops once its remaining
    /// range drops to this value or below.
    /// </summary>
    private const float DeltaStep = 0.02f;
    private readonly List<Ignored> _ignoreList = new List<Ignored>();
    private readonly List<Perforation> _perforations = new List<Perforation>();
    private readonly List<ShotTrail> _trails = new List<ShotTrail>();
    private readonly List<SlashHitActor> _slashHits = new List<SlashHitActor>();
    private readonly List<ShotHitActor> _shotHits = new List<ShotHitActor>();
    private readonly List<GroundChopOff> _groundChopOffs = new List<GroundChopOff>();

    [SerializeField]
    protected Vector2 Gravity = -9.81f * Vector2.up;
    [SerializeField]
    protected int MaxIterations = 20;
    [SerializeField]
    protected int MaxBounces = 10;
    private GravityAttractor[] _gravityAttractors;
    private int _actorRaycastLayer;
    private int _actorOverlapLayer;
    private int _terrainRaycastLayer;
    private int _terrainOverlapLayer;
    private int _ragdollLayer;
    private int _projectileLayer;
    private int _interactiveLayer;
    private int _waterMask;
    private int _singleColliderMask;
    private int _specialMask;
    private int _actorOverlapMask;
    private int _actorRaycastMask;
    private int _raycastMask;
    private int _externalMask;
    private int _terrainRaycastMask;
    private int _terrainOverlapMask;
    private int _projectileOverlapMask;
    private int _groundPlaceMask;
    private int _interactiveRaycastMask;
    private DestructionManager _destructionManager;
    private StageManager _stageManager;
    private Terrain2D _terrain2D;
    private Water2D _water2D;
    public bool IsCustomGravity { get; private set; }
    private RayEffect _debugRay;

    private void Awake()
    {
        _destructionManager = Singleton<DestructionManager>.Find();
        _stageManager = Singleton<StageManager>.Find();
        _terrain2D = Singleton<Terrain2D>.Find();
        _water2D = Singleton<Water2D>.Find();
        _actorRaycastLayer = LayerMask.NameToLayer(ActorRaycastLayer);
        _actorOverlapLayer = LayerMask.NameToLayer(ActorOverlapLayer);
        _terrainRaycastLayer = LayerMask.NameToLayer(TerrainRaycastLayer);
        _terrainOverlapLayer = LayerMask.NameToLayer(TerrainOverlapLayer);
        _ragdollLayer = LayerMask.NameToLayer(RagdollLayer);
        _projectileLayer = LayerMask.NameToLayer(ProjectileLayer);
        _interactiveLayer = LayerMask.NameToLayer(InteractiveLayer);
        // The layer constants are indices, so each mask shifts a 1 into that bit. For example,
        // water layer 4 gives mask 16.
        _waterMask = 1 << WaterLayer;
        _singleColliderMask = (1 << DefaultLayer) | (1 << _projectileLayer) | (1 << _interactiveLayer);
        _groundPlaceMask = _singleColliderMask | (1 << _actorOverlapLayer) | (1 << _terrainOverlapLayer);
        _actorOverlapMask = _singleColliderMask | (1 << _ragdollLayer) | (1 << _actorOverlapLayer);
        _actorRaycastMask = _singleColliderMask | (1 << _ragdollLayer) | (1 << _actorRaycastLayer);
        _terrainRaycastMask = 1 << _terrainRaycastLayer;
        _terrainOverlapMask = 1 << _terrainOverlapLayer;
        // Shots cast against terrain raycast colliders and water. Slashes use _externalMask, which
        // hits terrain overlap colliders and leaves water to the separate check in the slash
        // ExternalRay.
        _raycastMask = _actorRaycastMask | _terrainRaycastMask | _waterMask;
        _externalMask = _actorRaycastMask | _terrainOverlapMask;
        _projectileOverlapMask = (1 << DefaultLayer) | (1 << _interactiveLayer) | (1 << _actorOverlapLayer);
        _interactiveRaycastMask = (1 << _interactiveLayer) | _terrainRaycastMask;
        // The explosion line-of-sight cast uses this mask, so it can only reach terrain or the one
        // actor that was moved to the special layer.
        _specialMask = (1 << SpecialRaycastLayer) | _terrainRaycastMask;
        _gravityAttractors = FindObjectsOfType<GravityAttractor>();
        // With any attractor present, Unity's global gravity is set to zero and GetGravity adds up
        // the attractor pulls instead.
        IsCustomGravity = _gravityAttractors.Length > 0;
        Physics2D.gravity = IsCustomGravity ? Vector2.zero : Gravity;
    }

    public Vector2 GetGravity(Vector2 position)
    {
        if (IsCustomGravity)
        {
            var temp = Vector2.zero;

            foreach (var att in _gravityAttractors)
            {
                temp += att.CalcAcceleration(position);
            }

            return temp;
        }

        return Gravity;
    }

    /// <summary>
    /// Returns the direction opposite to gravity, without normalizing it. Where gravity cancels to
    /// zero, it points away from the stage centre under custom gravity, or straight up otherwise.
    /// </summary>
    public Vector2 GetGravityUp(Vector2 position)
    {
        var inv = -GetGravity(position);

        if (inv == Vector2.zero)
        {
            if (IsCustomGravity)
            {
                return position - _stageManager.WorldCenter;
            }

            return Vector2.up;
        }

        return inv;
    }

    /// <summary>
    /// Splits v into its part along n and the rest, then scales the rest by f and reverses the part
    /// along n scaled by r. With the defaults this is a mirror reflection: v=(1,-1) and n=(0,1)
    /// give (1,1). n must not be zero, because the code divides by its squared length.
    /// </summary>
    private Vector2 GetBounced(Vector2 v, Vector2 n, float f = 1, float r = 1)
    {
        var proj = (Vector2.Dot(v, n) / Vector2.Dot(n, n)) * n;
        var rej = v - proj;

        return f * rej - r * proj;
    }

    /// <summary>
    /// A collider on a single-collider layer is ignored by itself. Any other hit ignores every
    /// child of the collider's parent, so all sibling colliders of that actor part are skipped
    /// together. The collider must therefore have a parent.
    /// </summary>
    private void Ignore(Collider2D hitCollider, int iteration)
    {
        var hitObject = hitCollider.gameObject;
        var ignoreLayer = hitObject.layer;
        var ignoreIteration = iteration + NormalIgnoreIterations;

        if (((1 << ignoreLayer) & _singleColliderMask) != 0)
        {
            _ignoreList.Add(new Ignored(hitObject, ignoreIteration));
        }
        else
        {
            if (ignoreLayer == _ragdollLayer)
            {
                ignoreIteration += RagdollIgnoreIterations;
            }
            else
            {
                ignoreIteration += ActorIgnoreIterations;
            }

            var hit = hitCollider.transform.parent;

            if (hit.childCount > MaxIgnoreChildren)
            {
                Debug.LogWarning("Too many children: " + hit);
            }

            for (int i = 0; i < hit.childCount; i++)
            {
                _ignoreList.Add(new Ignored(hit.GetChild(i).gameObject, ignoreIteration));
            }
        }
    }

    /// <summary>
    /// Restores every remaining entry and empties the list, so no object is left on the
    /// ignore-raycast layer after a trace.
    /// </summary>
    private void Unignore()
    {
        if (_ignoreList.Count > 0)
        {
            foreach (var ignored in _ignoreList)
            {
                ignored.Unignore();
            }

            _ignoreList.Clear();
        }
    }

    private void ExternalRay(RaySlash ray, ref float range, ref Vector2 origin, int iteration)
    {
        // The water surface gets a splash only when the start and end of the remaining segment are
        // on different sides of it. The slash is not stopped by water.
        if (_water2D && _water2D.UnderWater(origin) != _water2D.UnderWater(origin +
            ray.Ray.direction * range))
        {
            var hit = Physics2D.Raycast(origin, ray.Ray.direction, range, _waterMask);

            if (hit.collider)
            {
                _perforations.Add(new Perforation
                {
                    EventTime = ray.EventTime,
                    StartPosition = hit.point,
                    Normal = Vector2.up,
                    Power = ray.Power,
                    Diameter = 0,
                    Strength = 1,
                    Color = _water2D.DefaultHitColor,
                    SoundSet = _water2D.HitSounds
                });
            }
        }

        var raycast = ray.Radius > 0 ?
            Physics2D.CircleCast(origin, ray.Radius, ray.Ray.direction, range, _externalMask) :
            Physics2D.Raycast(origin, ray.Ray.direction, range, _externalMask);
        var hitCollider = raycast.collider;
        // The result's distance is reset to the fraction of this cast's length.
        raycast.distance = raycast.fraction * range;

        // A circle cast does not report colliders the circle already overlaps at its start. The
        // overlap test catches those and treats them as a hit at the origin, with a normal that
        // faces back along the ray.
        if (!hitCollider && ray.Radius > 0)
        {
            hitCollider = Physics2D.OverlapCircle(origin, ray.Radius, _externalMask);

            if (hitCollider)
            {
                raycast.centroid = origin;
                raycast.point = origin;
                raycast.distance = 0;
                raycast.normal = -ray.Ray.direction;
            }
        }

        if (hitCollider)
        {
            // The origin moves to the circle's centre at contact, not to the contact point.
            range -= raycast.distance;
            origin = raycast.centroid;

            if (IsTerrainCollider(hitCollider))
            {
                if (ray.GroundRemove > 0)
                {
                    _groundChopOffs.Add(new GroundChopOff
                    {
                        EventTime = ray.EventTime,
                        Position = raycast.point,
                        Normal = raycast.normal,
                        GroundAmount = ray.GroundRemove,
                        SoundSet = _terrain2D.ChopSounds
                    });
                }
                else
                {
                    _perforations.Add(new Perforation
                    {
                        EventTime = ray.EventTime,
                        StartPosition = raycast.point,
                        Normal = raycast.normal,
                        Power = ray.Power,
                        Diameter = ray.Power,
                        Strength = 1,
                        Color = _terrain2D.GetColor(raycast.point),
                        SoundSet = _terrain2D.HitSounds
                    });
                }
            }
            else
            {
                var actor = GetActor(hitCollider);
                Ignore(hitCollider, iteration);

                if (actor)
                {
                    _slashHits.Add(new SlashHitActor
                    {
                        EventTime = ray.EventTime,
                        Player = ray.Player,
                        Owner = ray.Owner,
                        Actor = actor,
                        Collider = hitCollider,
                        Position = raycast.point,
                        Direction = ray.Ray.direction,
                        Normal = raycast.normal,
                        Power = ray.Power,
                        Edge = ray.Edge,
                        SoundSet = ray.Edge == MeleeWeapon.Edge.Sharp ? actor.SharpHitSounds : actor.BluntHitSounds
                    });

                    // A penetrable actor returns early and keeps the remaining range, so
                    // ProcessRay casts again past it; the hit actor is ignored by then. Every
                    // other hit falls through to range = 0 and ends the slash.
                    if (actor.Penetrable)
                    {
                        return;
                    }
                }
                else
                {
                    _perforations.Add(new Perforation
                    {
                        EventTime = ray.EventTime,
                        StartPosition = raycast.point,
                        Normal = raycast.normal,
                        Power = ray.Power,
                        Diameter = ray.Power,
                        Strength = 1,
                        Color = _terrain2D.DefaultHitColor,
                        SoundSet = _terrain2D.HitSounds
                    });
                }
            }
        }

        range = 0;
    }

    /// <summary>
    /// Returns false when the shot has entered terrain and the next step must run inside it through
    /// InternalRay. Otherwise it returns true and the shot keeps travelling through open space, or
    /// has stopped.
    /// </summary>
    private bool ExternalRay(RayShot ray, ref float range, ref float power, ref Vector2 origin,
        ref Vector2 direction, ref int bounces, int iteration)
    {
        // On the first step the trail starts at the muzzle, the barrel length ahead of the ray
        // origin.
        var startPos = iteration == 0 ? ray.Ray.origin + ray.BarrelLength * direction : origin;
        var startPower = power;
        // Power falls in a straight line with distance and reaches zero at full range. Example:
        // power 10 and range 100 lose 0.1 per unit, so a hit at 30 units leaves power 7.
        var powerRate = ray.Power / ray.Range;
        var raycast = Physics2D.Raycast(origin, direction, range, _raycastMask);
        raycast.distance = raycast.fraction * range;

        if (raycast.collider)
        {
            range -= raycast.distance;
            power -= powerRate * raycast.distance;
            origin = raycast.point;

            // On the first step a trail is drawn only if the hit lies ahead of the muzzle. A hit
            // inside the barrel length leaves no trail.
            if (iteration != 0 || Vector2.Dot(origin - startPos, direction) > 0)
            {
                _trails.Add(new ShotTrail
                {
                    EventTime = ray.EventTime,
                    Diameter = ray.Power,
                    StartPosition = startPos,
                    EndPosition = origin,
                    StartPower = startPower / ray.Power,
                    EndPower = power / ray.Power
                });
            }

            if (IsTerrainCollider(raycast.collider))
            {
                _perforations.Add(new Perforation
                {
                    EventTime = ray.EventTime,
                    StartPosition = raycast.point,
                    Normal = raycast.normal,
                    Power = power,
                    Diameter = ray.Power,
                    Strength = power / ray.Power,
                    Color = _terrain2D.GetColor(raycast.point),
                    SoundSet = _terrain2D.HitSounds
                });
                // Nudges the origin inside the terrain so that InternalRay starts from a point
                // within the solid.
                origin += DeltaStep * direction;

                return false;
            }

            if (IsWaterCollider(raycast.collider))
            {
                _perforations.Add(new Perforation
                {
                    EventTime = ray.EventTime,
                    StartPosition = raycast.point,
                    Normal = Vector2.up,
                    Power = power,
                    Diameter = 0,
                    Strength = power / ray.Power,
                    Color = _water2D.DefaultHitColor,
                    SoundSet = _water2D.HitSounds
                });
                // Water does not stop the shot. It scales down the remaining power and range and
                // lets the shot continue through open space.
                power *= _water2D.RayPenetration;
                range *= _water2D.RayPenetration;
                origin += DeltaStep * direction;
            }
            else
            {
                var actor = GetActor(raycast.collider);
                Ignore(raycast.collider, iteration);

                if (actor)
                {
                    _shotHits.Add(new ShotHitActor
                    {
                        EventTime = ray.EventTime,
                        Player = ray.Player,
                        Owner = ray.Owner,
                        Actor = actor,
                        Collider = raycast.collider,
                        Position = raycast.point,
                        Direction = direction,
                        Normal = raycast.normal,
                        Power = power,
                        SoundSet = actor.ShotHitSounds
                    });
                    // Penetration is applied before the bounce check, so a bounced shot also loses
                    // power and range.
                    power *= actor.RayPenetration;
                    range *= actor.RayPenetration;

                    if (!actor.Penetrable)
                    {
                        if (bounces < MaxBounces)
                        {
                            direction = GetBounced(direction, raycast.normal);
                            origin += DeltaStep * direction;
                            ++bounces;
                            // Clears the owner's flag so the shooter can be hit by its own bounced
                            // shot.
                            ray.Owner.IgnoreRaycast = false;
                        }
                        else
                        {
                            range = 0;
                            power = 0;
                        }
                    }
                }
                else
                {
                    _perforations.Add(new Perforation
                    {
                        EventTime = ray.EventTime,
                        StartPosition = raycast.point,
                        Normal = raycast.normal,
                        Power = power,
                        Diameter = 0,
                        Strength = power / ray.Power,
                        Color = _terrain2D.DefaultHitColor,
                        SoundSet = _terrain2D.HitSounds
                    });
                    range = 0;
                    power = 0;
                }
            }
        }
        else
        {
            // A miss uses up the whole remaining range: the trail runs to the far end and the shot
            // ends there.
            origin += range * direction;
            range = 0;
            power = 0;
            _trails.Add(new ShotTrail
            {
                EventTime = ray.EventTime,
                Diameter = ray.Power,
                StartPosition = startPos,
                EndPosition = origin,
                StartPower = startPower / ray.Power,
                EndPower = power / ray.Power
            });
        }

        return true;
    }

    /// <summary>
    /// Moves a shot through solid terrain. The terrain cost scales how far one cast can reach:
    /// extRange = range × rate. Example: range 50 and rate 0.2 cast 10 units; a boundary found
    /// after 4 units uses 4 / 0.2 = 20 range and the power for 20 units. The step returns true once
    /// the origin is outside terrain, and false while the shot is still inside or has stopped.
    /// </summary>
    private bool InternalRay(RayShot ray, ref float range, ref float power, ref Vector2 origin,
        ref Vector2 direction)
    {
        var powerRate = ray.Power / ray.Range;
        var penetrationRate = _terrain2D.RayPenetration * ray.Penetration;

        // With no terrain penetration, the shot stops at the entry point.
        if (penetrationRate <= 0)
        {
            range = 0;
            power = 0;

            return false;
        }

        var extRange = range * penetrationRate;
        var raycast = Physics2D.Raycast(origin, direction, extRange, _terrainRaycastMask);
        raycast.distance = raycast.fraction * extRange;
        var overlap = Physics2D.OverlapPoint(origin, _terrainOverlapMask);

        if (raycast.collider)
        {
            // When the origin itself is not inside an overlap collider, the point halfway to the
            // boundary is tested instead.
            if (!overlap)
            {
                overlap = Physics2D.OverlapPoint(origin + .5f *
                    raycast.distance * direction, _terrainOverlapMask);
            }

            if (overlap)
            {
                // The shot is still inside terrain at a boundary. The real distance is turned back
                // into range and power by dividing by the rate, and the origin moves just past the
                // boundary for the next internal step.
                range -= raycast.distance / penetrationRate;
                power -= powerRate * raycast.distance / penetrationRate;
                origin = raycast.point + DeltaStep * direction;

                return false;
            }
        }
        else
        {
            if (!overlap)
            {
                overlap = Physics2D.OverlapPoint(origin + .5f * extRange * direction,
                    _terrainOverlapMask);
            }

            if (overlap)
            {
                // No boundary lies within reach while the shot is still inside terrain, so it
                // stops there.
                range = 0;
                power = 0;

                return false;
            }
        }

        // The shot has left the terrain. An exit perforation is placed one nudge back from the
        // origin, and the power left at that point sets its strength.
        var mid = origin - DeltaStep * direction;

        _perforations.Add(new Perforation
        {
            EventTime = ray.EventTime,
            StartPosition = mid,
            Normal = raycast.normal,
            Power = power,
            Diameter = ray.Power,
            Strength = power / ray.Power,
            Color = _terrain2D.GetColor(mid),
            SoundSet = _terrain2D.HitSounds
        });

        if (_water2D && _water2D.UnderWater(mid))
        {
            power *= _water2D.RayPenetration;
            range *= _water2D.RayPenetration;
        }

        return true;
    }

    private void ProcessRay(RaySlash ray)
    {
        _debugRay = ray;
        var range = ray.Range;
        var origin = ray.Ray.origin;
        // The owner is flagged for the length of the trace, and the flag is cleared after
        // Unignore.
        ray.Owner.IgnoreRaycast = true;
        int iteration = 0;

        do
        {
            ExternalRay(ray, ref range, ref origin, iteration);

            // The check runs before the increment, so a trace makes at most MaxIterations + 2
            // casts: 22 with the default of 20. A slash never unignores objects in the middle of a
            // trace.
            if (iteration++ > MaxIterations)
            {
                break;
            }
        }
        while (range > DeltaStep);

        Unignore();
        ray.Owner.IgnoreRaycast = false;
    }

    private void ProcessRay(RayShot ray)
    {
        _debugRay = ray;
        var range = ray.Range;
        var power = ray.Power;
        var origin = ray.Ray.origin;
        var direction = ray.Ray.direction;
        var bounces = 0;
        var external = true;
        ray.Owner.IgnoreRaycast = true;
        int iteration = 0;

        do
        {
            // Entries whose last ignored step is over are restored first. The index only moves
            // forward when nothing is removed, because RemoveAt shifts the following entries down.
            for (int i = 0; i < _ignoreList.Count; )
            {
                var ignored = _ignoreList[i];

                if (iteration > ignored.Iteration)
                {
                    ignored.Unignore();
                    _ignoreList.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }

            // The result of each step chooses the next step: true stays external, false moves
            // inside terrain or back out again.
            external =
                external ? ExternalRay(ray, ref range, ref power, ref origin,
                    ref direction, ref bounces, iteration) :
                InternalRay(ray, ref range, ref power, ref origin, ref direction);

            if (iteration++ > MaxIterations)
            {
                break;
            }
        }
        while (range > DeltaStep);

        Unignore();
        ray.Owner.IgnoreRaycast = false;
    }

    /// <summary>
    /// Both slash and shot flushes send the lists collected since the last flush and then clear
    /// them. _perforations is shared by both ray kinds.
    /// </summary>
    private void ProcessSlashEffects()
    {
        if (_slashHits.Count > 0)
        {
            _destructionManager.Apply(_slashHits);
            _slashHits.Clear();
        }

        if (_perforations.Count > 0)
        {
            _destructionManager.Apply(_perforations);
            _perforations.Clear();
        }

        if (_groundChopOffs.Count > 0)
        {
            _destructionManager.Apply(_groundChopOffs);
            _groundChopOffs.Clear();
        }
    }

    private void ProcessShotEffects()
    {
        if (_trails.Count > 0)
        {
            _destructionManager.Apply(_trails);
            _trails.Clear();
        }

        if (_shotHits.Count > 0)
        {
            _destructionManager.Apply(_shotHits);
            _shotHits.Clear();
        }

        if (_perforations.Count > 0)
        {
            _destructionManager.Apply(_perforations);
            _perforations.Clear();
        }
    }

    public void Raytrace(RaySlash ray)
    {
        ProcessRay(ray);
        ProcessSlashEffects();
    }

    /// <summary>
    /// Events from all rays are gathered first and sent to the destruction manager in one batch.
    /// </summary>
    public void Raytrace(RaySlash[] rays)
    {
        foreach (var ray in rays)
        {
            ProcessRay(ray);
        }

        ProcessSlashEffects();
    }

    public void Raytrace(RayShot ray)
    {
        ProcessRay(ray);
        ProcessShotEffects();
    }

    public void Raytrace(RayShot[] rays)
    {
        foreach (var ray in rays)
        {
            ProcessRay(ray);
        }

        ProcessShotEffects();
    }

    private int GetActorMask(bool ignoreTerrain)
    {
        return ignoreTerrain ?
            _actorOverlapMask :
            (_actorOverlapMask | _terrainRaycastMask);
    }

    /// <summary>
    /// On a miss the hit point is the far end of the ray and null is returned. A hit can also
    /// return null when the collider belongs to no actor, such as terrain.
    /// </summary>
    public PhysicActor RaycastActor(Vector2 origin, Vector2 direction, float range, out Vector2 hitPoint,
        bool ignoreTerrain = false)
    {
        var raycast = Physics2D.Raycast(origin, direction, range, GetActorMask(ignoreTerrain));

        if (raycast.collider)
        {
            hitPoint = raycast.point;
            return GetActor(raycast.collider);
        }

        hitPoint = origin + direction * range;
        return null;
    }

    public bool RaycastHit(Vector2 origin, Vector2 direction, float range, bool ignoreTerrain = false)
    {
        var raycast = Physics2D.Raycast(origin, direction, range, GetActorMask(ignoreTerrain));
        return raycast.collider != null;
    }

    public RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float range, bool ignoreTerrain = false)
    {
        // The distance is reset to the fraction of this cast's length.
        var raycast = Physics2D.Raycast(origin, direction, range, GetActorMask(ignoreTerrain));
        raycast.distance = raycast.fraction * range;

        return raycast;
    }

    public RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float range, bool ignoreTerrain = false)
    {
        var raycast = Physics2D.CircleCast(origin, radius, direction, range, GetActorMask(ignoreTerrain));
        raycast.distance = raycast.fraction * range;

        return raycast;
    }

    public bool BoxCastOnGround(Vector2 origin, Vector2 size, float angle, Vector2 direction, float range, out Vector2 hitPoint)
    {
        var raycast = Physics2D.BoxCast(origin, size, angle, direction, range, _groundPlaceMask);

        if (raycast.collider)
        {
            // The hit point is the box's centre at contact, which suits placing an object on the
            // ground.
            hitPoint = raycast.centroid;
            return true;
        }

        hitPoint = origin + direction * range;
        return false;
    }

    public InteractiveActor TraceInteractive(Vector2 origin, Vector2 direction, float range)
    {
        var raycast = Physics2D.Raycast(origin, direction, range, _interactiveRaycastMask);

        if (raycast.collider)
        {
            return GetActor(raycast.collider) as InteractiveActor;
        }

        return null;
    }

    public PhysicActor[] OverlapProjectile(Vector2 position, float radius)
    {
        var colliders = Physics2D.OverlapCircleAll(position, radius, _projectileOverlapMask);
        var hitActors = new PhysicActor[colliders.Length];

        for (int i = 0; i < hitActors.Length; i++)
        {
            hitActors[i] = GetActor(colliders[i]);
        }

        return hitActors;
    }

    /// <summary>
    /// For each actor inside the radius, a ray from the blast centre tests line of sight. The
    /// target, or a ragdoll's main limb, is moved to the special layer for that one cast, so the
    /// cast can only hit that target or terrain. Terrain hit first blocks the damage.
    /// </summary>
    public void Overlap(Explosion explosion, float radius)
    {
        var damages = new List<ShockWaveHitActor>();
        var colliders = Physics2D.OverlapCircleAll(explosion.Position, radius, _actorOverlapMask);

        foreach (var collider in colliders)
        {
            var actor = GetActor(collider);

            if (!actor)
            {
                continue;
            }

            var vec = actor.WorldCenterOfMass - explosion.Position;
            vec.Normalize();
            var raycastTarget = actor;
            var ragdoll = actor as RagdollPawn;

            if (ragdoll)
            {
                raycastTarget = ragdoll.MainLimb;
            }

            var prevLayer = raycastTarget.RaycastLayer;
            raycastTarget.RaycastLayer = SpecialRaycastLayer;

            var raycast = Physics2D.Raycast(explosion.Position, vec, radius, _specialMask);
            raycast.distance = raycast.fraction * radius;
            raycastTarget.RaycastLayer = prevLayer;

            if (!raycast.collider || IsTerrainCollider(raycast.collider))
            {
                continue;
            }

            // Damage falls off in a straight line with distance: radius 10 and a hit at 4 units
            // give 0.6 of the explosion power.
            var factor = 1 - raycast.distance / radius;

            if (factor > 0)
            {
                damages.Add(new ShockWaveHitActor
                {
                    EventTime = Time.time,
                    Player = explosion.Player,
                    Owner = explosion.Owner,
                    Actor = actor,
                    Power = explosion.Power * factor,
                    Collider = raycast.collider,
                    Position = raycast.point,
                    Direction = vec,
                    Normal = raycast.normal
                });
            }
        }

        if (damages.Count > 0)
        {
            _destructionManager.Apply(damages);
        }
    }

    public static void CalcCollisionPoint(Collision2D collision, out Vector2 collisionPoint, out Vector2 collisionNormal)
    {
        collisionPoint = Vector2.zero;
        collisionNormal = Vector2.zero;

        // Averages the contact points and normalizes the sum of the normals. With no contacts,
        // both outputs stay zero.
        foreach (var rc in collision.contacts)
        {
            collisionPoint += rc.point;
            collisionNormal += rc.normal;
        }

        if (collision.contacts.Length > 0)
        {
            collisionPoint /= collision.contacts.Length;
            collisionNormal.Normalize();
        }
    }

    /// <summary>
    /// One-dimensional collision of two bodies. Elasticity 1 gives an elastic bounce, and 0 gives
    /// both bodies the shared momentum velocity. Example: m1 = m2 = 1, u1 = 2, u2 = 0 and
    /// elasticity 1 give v1 = 0 and v2 = 2, so the velocities swap. A mass sum of zero divides by
    /// zero.
    /// </summary>
    public static void CalcCollisionVelocity(float m1, float m2, float u1, float u2, out float v1,
        out float v2, float elasticy = 1)
    {
        var sum = m1 + m2;
        var temp = m1 * u1 + m2 * u2;
        v1 = (elasticy * m2 * (u2 - u1) + temp) / sum;
        v2 = (elasticy * m1 * (u1 - u2) + temp) / sum;
    }

    /// <summary>
    /// Finds the actor by walking up a fixed hierarchy depth for each layer: the collider itself on
    /// single-collider layers, one parent for ragdoll, two for actor overlap and three for actor
    /// raycast. Any other layer, such as terrain or water, returns null.
    /// </summary>
    public PhysicActor GetActor(Collider2D hitCollider)
    {
        var layer = hitCollider.gameObject.layer;

        if ((1 << layer & _singleColliderMask) != 0)
        {
            return hitCollider.transform.GetComponent<PhysicActor>();
        }

        if (layer == _actorRaycastLayer)
        {
            return hitCollider.transform.parent.parent.parent.GetComponent<PhysicActor>();
        }

        if (layer == _actorOverlapLayer)
        {
            return hitCollider.transform.parent.parent.GetComponent<PhysicActor>();
        }

        if (layer == _ragdollLayer)
        {
            return hitCollider.transform.parent.GetComponent<PhysicActor>();
        }

        return null;
    }

    private bool IsTerrainCollider(Collider2D hitCollider)
    {
        var layer = hitCollider.gameObject.layer;

        return layer == _terrainRaycastLayer || layer == _terrainOverlapLayer;
    }

    private bool IsWaterCollider(Collider2D hitCollider)
    {
        var layer = hitCollider.gameObject.layer;

        return layer == WaterLayer;
    }

    public Rect CalcOverlapBounds(PhysicActor actor)
    {
        // Bounds are measured relative to actor.Position. They cover the actor overlap colliders
        // but not ragdoll colliders. With no matching collider, the result is a zero-size rect at
        // the actor position.
        var colliders = actor.GetComponentsInChildren<Collider2D>();
        var min = Vector2.zero;
        var max = Vector2.zero;
        var first = true;

        foreach (var collider in colliders)
        {
            var layer = collider.gameObject.layer;

            if (layer == _ragdollLayer || ((1 << layer) & _actorOverlapMask) == 0)
            {
                continue;
            }

            var amin = (Vector2)collider.bounds.min - actor.Position;
            var amax = (Vector2)collider.bounds.max - actor.Position;

            if (first)
            {
                first = false;
                min = amin;
                max = amax;
            }

            if (min.x > amin.x)
            {
                min.x = amin.x;
            }

            if (min.y > amin.y)
            {
                min.y = amin.y;
            }

            if (max.x < amax.x)
            {
                max.x = amax.x;
            }

            if (max.y < amax.y)
            {
                max.y = amax.y;
            }
        }

        return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }

    private void OnDrawGizmos()
    {
        if (_debugRay == null)
            return;

        Gizmos.color = Color.gray;
        // Draws the last traced ray at its full nominal range, not along its bounced or shortened
        // path.
        Gizmos.DrawLine(_debugRay.Ray.origin, _debugRay.Ray.origin + _debugRay.Ray.direction * _debugRay.Range);
    }
}
