/*
 * Runs one player's split-screen view by tying a SplitCamera, HUD, crosshair and canvas to a
 * PlayerInfo and PawnController. Initialize comes first. OnSpawn, OnDie and OnHide switch between
 * following a live pawn, following its ragdoll's main limb, and following nothing. Update pushes
 * score, weapon, health, crosshair and zoom each frame; LateUpdate then refreshes the interaction
 * pointer and off-screen indicators.
 */
using UnityEngine;

/// <summary>
/// Class that represents a player's point of view. Contains and manages access to Hud and Camera objects.
/// </summary>
public class PlayerView : MonoBehaviour
{
    public SplitCamera SplitCamera = null;
    public HUD Hud = null;

    [SerializeField] protected Crosshair Crosshair = null;
    [SerializeField] protected Canvas Canvas = null;
    public GameObject Shop = null;

    private PlayerInfo _player;
    private PawnController _controller;
    private Pawn _currentPawn;
    private PhysicActor _currentTarget;
    private float _lastOrthographicSize;

    public bool HudVisible
    {
        get
        {
            return Canvas.enabled;
        }

        set
        {
            Canvas.enabled = value;
        }
    }

    void Awake()
    {
        // Baseline for detecting orthographic size changes in LateUpdate.
        _lastOrthographicSize = SplitCamera.Camera.orthographicSize;
    }

    public void Initialize(PlayerInfo player, PawnController controller)
    {
        Hud.Clear();
        _player = player;
        _controller = controller;
        name = "Player View " + player.PlayerNumber;
    }

    public void OnSpawn(Pawn pawn)
    {
        Crosshair.Clear();
        _currentPawn = pawn;
        _currentTarget = null;
        SplitCamera.ResetView(_currentPawn);
    }

    public void OnTake(Weapon weapon)
    {
        Hud.OnTakenWeapon(weapon);
        // Needs a current pawn, since its inventory is read.
        Hud.OnInventoryChange(_currentPawn.Inventory.Weapons);
    }

    public void OnDie()
    {
        Crosshair.Clear();
        Hud.OnInventoryChange(null);
        Hud.UpdatePointer(null);
        Hud.UpdateHealthGroup(null);
        Hud.UpdateWeapon(null, -1, 0);
        Hud.OnTakenWeapon(null);

        // After death the camera keeps following the ragdoll's main limb; a target takes priority
        // over the pawn in Update.
        RagdollPawn ragdoll = _currentPawn as RagdollPawn;

        if (ragdoll)
        {
            _currentTarget = ragdoll.MainLimb;
        }
    }

    public void OnHide()
    {
        _currentPawn = null;
        _currentTarget = null;
    }

    void Update()
    {
        Hud.UpdateScore(_player);

        if (_currentTarget)
        {
            SplitCamera.FollowTarget(_currentTarget);
        }
        else if (_currentPawn)
        {
            Weapon weapon = _currentPawn.Inventory.CurrentWeapon;
            Hud.UpdateWeapon(weapon, _currentPawn.Inventory.CurrentWeaponId, _currentPawn.Inventory.LastCycleOffset);
            Hud.UpdateHealthGroup(_currentPawn);

            ShootingWeapon shootingWeapon = weapon as ShootingWeapon;
            float spreadAngle = shootingWeapon ? shootingWeapon.SpreadAngle : 0f;

            // Zoom scales with how far the aim input is pushed: Zoom 2 with an input magnitude of
            // 0.5 gives 1. The aim marker is placed at the aim position times the weapon zoom.
            if (_controller.ZoomMode)
            {
                float factor = weapon.Zoom;
                float inputMagnitude = _controller.InputAimPosition.magnitude;
                float zoomFactor = factor * inputMagnitude;

                SplitCamera.UpdateZoom(zoomFactor);
                Crosshair.DrawAimAndSpread(_currentPawn.Origin,
                    _currentPawn.AimDirection, weapon.CalcZoom(), spreadAngle);
                Crosshair.DrawAimPosition(_currentPawn.Origin + _currentPawn.AimPosition * factor);
            }
            else
            {
                SplitCamera.UpdateZoom(0f);
                Crosshair.DrawAimAndSpread(_currentPawn.Origin, _currentPawn.AimDirection, Weapon.DefaultZoom, spreadAngle);
                Crosshair.DrawAimPosition(_currentPawn.Origin + _currentPawn.AimPosition * Weapon.DefaultZoom);
            }

            SplitCamera.FollowPawn(_currentPawn, false);
        }
    }

    void LateUpdate()
    {
        // When the camera size changes, toggling the render mode makes the screen-space canvas
        // rebuild against the camera's new size.
        if (!Mathf.Approximately(_lastOrthographicSize, SplitCamera.Camera.orthographicSize))
        {
            _lastOrthographicSize = SplitCamera.Camera.orthographicSize;

            if (Canvas.renderMode == RenderMode.ScreenSpaceCamera)
            {
                Canvas.renderMode = RenderMode.WorldSpace;
                Canvas.renderMode = RenderMode.ScreenSpaceCamera;
            }
        }

        if (_currentPawn)
        {
            Hud.UpdatePointer(_currentPawn.InteractiveTarget);
        }

        Hud.UpdateIndicators();
    }
}
