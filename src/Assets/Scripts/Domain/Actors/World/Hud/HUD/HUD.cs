/*
 * Draws one player's screen-space overlay: health and breadth bars, score, countdown timer, info
 * text, the current weapon with its ammo and fire mode, a pulsing pointer over an interactive
 * actor, edge markers for off-screen players, and a fading icon for picked-up weapons. Callers
 * push state each frame through the Update and Set methods. Most of them keep the last value drawn
 * and touch UI components only when that value changes, and they activate their group the first
 * time they are used. The Clear methods reset those caches and hide the groups. Awake must run
 * before any of this, because it fetches the canvas, scaler and game info and copies the bar
 * materials; Update then animates the health outline and works through the queue of picked-up
 * weapons.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class that represents a player' Heads Up Display.
/// </summary>
public class HUD : MonoBehaviour
{
    public const string HudSortingLayer = "HUD";

    public const float MaxSize = 3.5f; public const float MinSize = 0.0f;

    [SerializeField] protected RectTransform HealthGroup = null;
    [SerializeField] protected Image HealthMasked = null;
    [SerializeField] protected Outline HealthOutline = null;
    [SerializeField] protected Image BreadthMasked = null;

    [SerializeField] protected RectTransform ScoreGroup = null;
    [SerializeField] protected Text CarrotCount = null;
    [SerializeField] protected Text DeathCount = null;

    [SerializeField] protected RectTransform TimerGroup = null;
    [SerializeField] protected Text TimerMinutes = null;
    [SerializeField] protected Text TimerSeconds = null;

    [SerializeField] protected RectTransform InfoGroup = null;
    [SerializeField] protected Text Info = null;

    [SerializeField] protected Image Melee = null;
    [SerializeField] protected Image Firearm = null;
    [SerializeField] protected Image FireMode = null;
    [SerializeField] protected Image TakenHorizontal = null;     [SerializeField] protected Image TakenVertical = null;

    [SerializeField] protected RectTransform AmmoGroup = null;
    [SerializeField] protected Text ClipAmmo = null;
    [SerializeField] protected Text TotalAmmo = null;

    [SerializeField] protected Image Pointer = null;
    [SerializeField] protected Image Indicator = null;

    [SerializeField] protected WeaponList WeaponList = null;

    [SerializeField] protected float OutlineThickness = 1f;
    [SerializeField] protected float HealthOutlineScale = 8f;
    [SerializeField] protected float HealthOutlineMaxDist = 6f;
    [SerializeField] protected float HealthOutlineTime = 1f;
    [SerializeField] protected Color DamageOutlineColor = Color.red;
    [SerializeField] protected Color HealOutlineColor = Color.green;

    [SerializeField] protected float WeaponScale = 0.25f;
    [SerializeField] protected float WeaponMaxHeight = 100f;

    [SerializeField] protected float TakenShowTime = 0.3f;
    [SerializeField] protected float TakenFadeTime = 0.5f;

    [SerializeField] protected float PointerPulseScale = 0.25f;
    [SerializeField] protected float PointerPulseSpeed = 1f;

    [System.NonSerialized] public bool DisplayWeaponOnPickup = true;

    /// <summary>
    /// Weapons picked up while another pickup icon is still showing; Update dequeues the next one
    /// once the current icon has been visible for TakenShowTime.
    /// </summary>
    private readonly Queue<Weapon> _takenWeapons = new Queue<Weapon>();

    private Canvas _canvas;
    private RectTransform _rootRectTransform;
    private CanvasScaler _canvasScaler;

    private Pawn _lastPawn;
    private Weapon _lastWeapon;
    private ShootingWeapon _shootingWeapon;
    /// <summary>
    /// Last drawn fractions, starting at 1, so a first call with a full-health pawn skips the
    /// material write.
    /// </summary>
    private float _health = 1f;
    private float _breadth = 1f;
    /// <summary>
    /// Prefab outline colour, used as the resting colour and as the start of the flash lerp.
    /// </summary>
    private Color _outlineColor;
    private InteractiveActor _lastActor;
    /// <summary>
    /// Unscaled pointer size from the prefab; the pulse always scales from this, so it never
    /// compounds frame to frame.
    /// </summary>
    private Vector2 _pointerSize;

    private int _carrotCount;
    private int _deathCount;
    private string _info;
    private float _timer;

    /// <summary>
    /// _takenImage is non-null only while a pickup icon is visible; _takenTime is when that icon
    /// was shown.
    /// </summary>
    private float _takenTime;
    private Image _takenImage;

    /// <summary>
    /// A nonzero delta means the outline animation is running; Update keeps calling
    /// UpdateHealthOutline until it is zeroed.
    /// </summary>
    private float _healthDelta;
    private float _healthDeltaTime;

    private int _clipAmmo;
    private int _totalAmmo;
    
    /// <summary>
    /// Parallel arrays: _indicators[i] marks _otherPlayers[i].
    /// </summary>
    private Image[] _indicators;
    private PlayerInfo[] _otherPlayers;

    private GameInfo _gameInfo;
    
    public float ScaleFactor
    {
        get
        {
            return _canvasScaler.scaleFactor;
        }

        set
        {
            // Skips redundant writes to the scaler, which also drives OutlineDistance.
            if (Mathf.Approximately(_canvasScaler.scaleFactor, value))
            {
                return;
            }

            _canvasScaler.scaleFactor = value;
        }
    }

    private float OutlineDistance
    {
        get
        {
            // Keeps the outline the same on-screen thickness at any HUD scale: a thickness of 1 at
            // scale factor 2 gives a local distance of 0.5.
            return OutlineThickness / _canvasScaler.scaleFactor;
        }
    }

    void Awake()
    {
        _canvas = GetComponent<Canvas>();
        _rootRectTransform = _canvas.GetComponent<RectTransform>();
        _canvasScaler = GetComponent<CanvasScaler>();
        _gameInfo = GameInfo.Find();
        _outlineColor = HealthOutline.effectColor;
        // Each bar gets its own material copy, so writing _Mask below does not change other images
        // that share the asset, such as another player's HUD.
        HealthMasked.material = new Material(HealthMasked.material);
        BreadthMasked.material = new Material(BreadthMasked.material);
        _pointerSize = Pointer.rectTransform.sizeDelta;

        // Hides the optional groups and writes default text before the first frame.
        ClearInfo();
        ClearScore();
        ClearTimer();

        ClipAmmo.text = _clipAmmo.ToString();
        TotalAmmo.text = _totalAmmo.ToString();

        // The HUD size setting feeds the canvas scale factor.
        Settings.Subscribe(OnSettingsChanged);
    }

    private void OnSettingsChanged(Settings settings, BaseSetting changed)
    {
        ScaleFactor = settings.HudSize.Get();
    }

	/// <summary>
	/// The template Indicator becomes slot 0 and the clones fill the rest; clones are parented with
	/// worldPositionStays false so they keep the template's local layout. An empty array leaves the
	/// arrays unset, so UpdateIndicators does nothing. Every marker starts hidden until
	/// UpdateIndicators places it.
	/// </summary>
	public void InitializeIndicators(PlayerInfo[] otherPlayers)
    {
        Indicator.enabled = false;

        if (otherPlayers.Length > 0)
        {
            _otherPlayers = otherPlayers;
            _indicators = new Image[_otherPlayers.Length];
            _indicators[0] = Indicator;

            for (int ii = 1; ii < _indicators.Length; ii++)
            {
                Image clone = Instantiate(Indicator);
                clone.transform.SetParent(Indicator.transform.parent, false);
                _indicators[ii] = clone.GetComponent<Image>();
            }
        }
	}

    /// <summary>
    /// Projects each living remote pawn into canvas-local space and treats the canvas as a rect
    /// centred on the local origin. Targets inside it get no marker. For targets outside, the rect
    /// is shrunk by the marker size so the marker stays fully on screen, and the marker is placed
    /// where the line from the centre to the target crosses that border. Example: with a 1920x1080
    /// canvas and a 40x40 marker, the inner rect spans ±940 by ±520, so a target at (2000, 0) puts
    /// its marker at (940, 0).
    /// </summary>
    public void UpdateIndicators()
    {
        if (_indicators != null)
        {
            for (int ii = 0; ii < _indicators.Length; ii++)
            {
                Image indicator = _indicators[ii];
                Pawn target = _otherPlayers[ii].PawnController.Pawn;
                bool enabled = false;

                if (target && target.IsAlive)
                {
                    Vector2 position = WorldToAnchoredPosition(target.Origin);
                    Vector2 size = _rootRectTransform.sizeDelta;
                    Rect rect = new Rect(-size.x / 2f, -size.y / 2f, size.x, size.y);

                    if (!rect.Contains(position))
                    {
                        enabled = true;
                        size -= Indicator.rectTransform.sizeDelta;
                        rect = new Rect(-size.x / 2f, -size.y / 2f, size.x, size.y);
                        indicator.rectTransform.anchoredPosition = GetPointOnEdge(rect, position);
                    }
                }

                indicator.enabled = enabled;
            }
        }
    }

    /// <summary>
    /// Tests the segment from the centre to the point against the left, right, top and bottom
    /// edges, in that order, and returns the first crossing that Vector2Ext.IntersectSegments
    /// reports. A hit exactly at a corner therefore resolves to a side edge. If no edge is crossed
    /// it logs and returns the centre.
    /// </summary>
    private Vector2 GetPointOnEdge(Rect rect, Vector2 vector)
    {
        Vector2 v1 = new Vector2(rect.xMin, rect.yMin);
        Vector2 v2 = new Vector2(rect.xMin, rect.yMax);
        Vector2 v3 = new Vector2(rect.xMax, rect.yMax);
        Vector2 v4 = new Vector2(rect.xMax, rect.yMin);

        Vector2 point;

        if (Vector2Ext.IntersectSegments(Vector2.zero, vector, v1, v2, out point))
        {
            return point;
        }

        if (Vector2Ext.IntersectSegments(Vector2.zero, vector, v4, v3, out point))
        {
            return point;
        }

        if (Vector2Ext.IntersectSegments(Vector2.zero, vector, v2, v3, out point))
        {
            return point;
        }

        if (Vector2Ext.IntersectSegments(Vector2.zero, vector, v1, v4, out point))
        {
            return point;
        }

        Debug.Log("No intersection");
        return Vector2.zero;
    }

    /// <summary>
    /// Full reset, including the weapon list.
    /// </summary>
    public void Clear()
    {
        ClearTaken();
        ClearScore();
        ClearHealth();
        ClearWeapon();
        ClearPointer();

        ClearTimer();
        ClearInfo();

        WeaponList.Clear();
    }

    public void ClearTaken()
    {
        TakenHorizontal.enabled = false;
        TakenVertical.enabled = false;

        _takenWeapons.Clear();
        _takenImage = null;
    }

    public void ClearScore()
    {
        _carrotCount = 0;
        _deathCount = 0;
        CarrotCount.text = DeathCount.text = "0";

        if (ScoreGroup.gameObject.activeSelf)
        {
            ScoreGroup.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Nulling _lastPawn makes the next pawn count as new, so its first health value is applied
    /// without an outline flash.
    /// </summary>
    private void ClearHealth()
    {
        _lastPawn = null;

        _healthDelta = 0f;
        _healthDeltaTime = 0f;
        HealthOutline.effectColor = _outlineColor;
        HealthOutline.effectDistance = new Vector2(OutlineDistance, OutlineDistance);

        if (HealthGroup.gameObject.activeSelf)
        {
            HealthGroup.gameObject.SetActive(false);
        }
    }

    private void ClearWeapon()
    {
        _lastWeapon = null;
        _shootingWeapon = null;

        Melee.enabled = false;
        Firearm.enabled = false;
        FireMode.enabled = false;
        FireMode.sprite = null;

        if (AmmoGroup.gameObject.activeSelf)
        {
            AmmoGroup.gameObject.SetActive(false);
        }
    }

    private void ClearPointer()
    {
        _lastActor = null;
        Pointer.enabled = false;
    }

    public void ClearTimer()
    {
        _timer = 0f;
        TimerMinutes.text = TimerSeconds.text = "00";

        if (TimerGroup.gameObject.activeSelf)
        {
            TimerGroup.gameObject.SetActive(false);
        }
    }

    public void ClearInfo()
    {
        Info.text = _info = string.Empty;

        if (InfoGroup.gameObject.activeSelf)
        {
            InfoGroup.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// With a player, passes this HUD to the current game mode's UpdateHud and leaves what to show
    /// up to the mode; with no mode nothing changes. A null player hides the score.
    /// </summary>
    public void UpdateScore(PlayerInfo player)
    {
        if (player)
        {
            GameMode gameMode = _gameInfo.CurrentMode;

            if (gameMode)
            {
                gameMode.UpdateHud(this, player);
            }
        }
        else
        {
            ClearScore();
        }
    }

    public void SetScore(int carrotCount, int deathCount)
    {
        if (!ScoreGroup.gameObject.activeSelf)
        {
            ScoreGroup.gameObject.SetActive(true);
        }

        if (_carrotCount != carrotCount)
        {
            _carrotCount = carrotCount;
            CarrotCount.text = _carrotCount.ToString();
        }

        if (_deathCount != deathCount)
        {
            _deathCount = deathCount;
            DeathCount.text = _deathCount.ToString();
        }
    }

    /// <summary>
    /// Rounds to the nearest second, clamps negatives to zero and splits the result into two-digit
    /// fields: 125.6 becomes 126, shown as 02 and 06. From 100 minutes upward the minutes field
    /// shows three digits.
    /// </summary>
    public void SetTimer(float timer)
    {
        if (!TimerGroup.gameObject.activeSelf)
        {
            TimerGroup.gameObject.SetActive(true);
        }

        if (!Mathf.Approximately(_timer, timer))
        {
            _timer = timer;

            int seconds = Mathf.RoundToInt(timer);
            if (seconds < 0) seconds = 0;

            int minutes = seconds / 60;
            seconds %= 60;

            TimerMinutes.text = minutes.ToString("00");
            TimerSeconds.text = seconds.ToString("00");
        }
    }

    public void SetInfo(string info)
    {
        if (!InfoGroup.gameObject.activeSelf)
        {
            InfoGroup.gameObject.SetActive(true);
        }

        if (_info != info)
        {
            _info = Info.text = info;
        }
    }

    /// <summary>
    /// On a weapon switch, sets the icon, shows the ammo group only for shooting weapons, and tells
    /// WeaponList the new index and cycle offset. Ammo and fire mode are refreshed on every call
    /// because they change without a switch. A null weapon clears the display once, and later null
    /// calls do nothing.
    /// </summary>
    public void UpdateWeapon(Weapon weapon, int currentWeapon, int lastCycleOffset)
    {
        if (weapon)
        {
            if (_lastWeapon != weapon)
            {
                SetWeaponImage(weapon);

                _shootingWeapon = weapon as ShootingWeapon;

                // Uses UnityEngine.Object's bool conversion, so this is true for a non-null
                // shooting weapon.
                if (AmmoGroup.gameObject.activeSelf != _shootingWeapon)
                {
                    AmmoGroup.gameObject.SetActive(_shootingWeapon);
                }

                WeaponList.SetCurrentWeapon(currentWeapon, lastCycleOffset);
                _lastWeapon = weapon;
            }

            if (_shootingWeapon != null)
            {
                SetWeaponAmmo(_shootingWeapon.ClipAmmo, _shootingWeapon.Ammo);
                UpdateFireModeImage(_shootingWeapon.FireModeIcon);
            }
            else
            {
                UpdateFireModeImage(null);
            }
        }
        else if (_lastWeapon != weapon)
        {
            ClearWeapon();
        }
    }

    /// <summary>
    /// Melee and special weapons share the Melee slot. Height is the sprite height times
    /// WeaponScale, capped at WeaponMaxHeight, and width keeps the aspect ratio: a 512x256 sprite
    /// at scale 0.25 becomes 128x64, and an 800-tall sprite is capped at 100.
    /// </summary>
    private void SetWeaponImage(Weapon weapon)
    {
        Image icon = weapon is MeleeWeapon || weapon is SpecialWeapon ? Melee : Firearm;

        Melee.enabled = icon == Melee;
        Firearm.enabled = icon == Firearm;

        float height = Mathf.Min(WeaponScale * weapon.Icon.rect.height, WeaponMaxHeight);
        float width = height * weapon.Icon.rect.width / weapon.Icon.rect.height;

        icon.sprite = weapon.Icon;
        icon.rectTransform.sizeDelta = new Vector2(width, height);
    }

    private void UpdateFireModeImage(Sprite icon)
    {
        if (FireMode.sprite != icon)
        {
            FireMode.sprite = icon;
            // A null sprite hides the image.
            FireMode.enabled = icon;
        }
    }

    private void SetWeaponAmmo(int clipAmmo, int totalAmmo)
    {
        if (_clipAmmo != clipAmmo)
        {
            _clipAmmo = clipAmmo;
            ClipAmmo.text = _clipAmmo.ToString();
        }

        if (_totalAmmo != totalAmmo)
        {
            _totalAmmo = totalAmmo;
            TotalAmmo.text = _totalAmmo.ToString();
        }
    }

    /// <summary>
    /// Enabled only when the actor changes. The position is updated on every call because the actor
    /// moves, and it uses the interpolated transform.
    /// </summary>
    public void UpdatePointer(InteractiveActor actor)
    {
        if (actor)
        {
            if (_lastActor != actor)
            {
                Pointer.enabled = true;
                _lastActor = actor;
            }

            SetPointerPosition(_lastActor.Interpolated.position);
        }
        else if (_lastActor != actor)
        {
            ClearPointer();
        }
    }

    private void SetPointerPosition(Vector3 position)
    {
        // Oscillates between (1 - PointerPulseScale) and (1 + PointerPulseScale) times the base
        // size; 0.25 gives 75% to 125%.
        Pointer.rectTransform.sizeDelta =
            (1 + PointerPulseScale * Mathf.Sin(Time.time * PointerPulseSpeed)) * _pointerSize;

        Pointer.rectTransform.anchoredPosition = WorldToAnchoredPosition(position);
    }

    /// <summary>
    /// Goes from world to screen through the canvas camera and then into the root rect's local
    /// space, so the result is relative to the root pivot. It needs the canvas to have a
    /// worldCamera.
    /// </summary>
    private Vector2 WorldToAnchoredPosition(Vector3 worldPos)
    {
        Vector2 vector;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_rootRectTransform,
            _canvas.worldCamera.WorldToScreenPoint(worldPos),
            _canvas.worldCamera,
            out vector);

        return vector;
    }

    /// <summary>
    /// Health is drawn as Health / InitialHealth. On the first call for a new pawn, the outline
    /// flash is suppressed, so switching pawns does not look like damage.
    /// </summary>
    public void UpdateHealthGroup(Pawn pawn)
    {
        if (pawn)
        {
            bool changed = _lastPawn != pawn;

            if (changed)
            {
                if (!HealthGroup.gameObject.activeSelf)
                {
                    HealthGroup.gameObject.SetActive(true);
                }

                _lastPawn = pawn;
            }

            SetHealth(_lastPawn.Health / _lastPawn.InitialHealth, !changed);
            SetBreadth(_lastPawn.Breadth);
        }
        else if (_lastPawn != pawn)
        {
            ClearHealth();
        }
    }

    private void SetHealth(float health, bool affectOutline)
    {
        if (_health != health)
        {
            // Mask is the missing fraction: 0.75 health gives a mask of 0.25.
            HealthMasked.material.SetFloat("_Mask", 1f - health);

            if (affectOutline)
            {
                _healthDeltaTime = Time.time;
                // Signed change: positive selects the heal colour and negative the damage colour.
                _healthDelta = health - _health;
                UpdateHealthOutline();
            }

            _health = health;
        }
    }

    private void SetBreadth(float breadth)
    {
        if (_breadth != breadth)
        {
            BreadthMasked.material.SetFloat("_Mask", 1f - breadth);
            _breadth = breadth;
        }
    }

    /// <summary>
    /// The flash lasts |delta| × HealthOutlineTime seconds while t falls from 1 to 0. Colour fades
    /// from the flash colour back to the resting one. Each axis jitters by Perlin noise times
    /// |delta| × HealthOutlineScale, capped at HealthOutlineMaxDist. Example: a delta of -0.5 with
    /// time 1, scale 8 and max 6 lasts 0.5 s with a peak distance of 4. At t = 0 the outline is
    /// back at its rest state, and zeroing _healthDelta then stops the calls from Update.
    /// </summary>
    private void UpdateHealthOutline()
    {
        float healthDiff = Mathf.Abs(_healthDelta);
        float deltaTime = healthDiff * HealthOutlineTime;
        float endTime = _healthDeltaTime + deltaTime;
        float t = Mathf.Clamp01((endTime - Time.time) / deltaTime);

        HealthOutline.effectColor = Color.Lerp(
            _outlineColor, _healthDelta > 0f ? HealOutlineColor : DamageOutlineColor, t);

        float dist = healthDiff * HealthOutlineScale;

        if (dist > HealthOutlineMaxDist)
        {
            dist = HealthOutlineMaxDist;
        }

        float initialDistance = OutlineDistance;

        float distX = Mathf.Lerp(initialDistance,
            dist * Mathf.PerlinNoise(50f * Time.time, 0f), t);

        float distY = Mathf.Lerp(initialDistance,
            dist * Mathf.PerlinNoise(0f, 50f * Time.time), t);

        HealthOutline.effectDistance = new Vector2(distX, distY);

        if (Time.time >= endTime)
        {
            _healthDelta = 0f;
        }
    }

    /// <summary>
    /// Ignored when pickups are not displayed. A null weapon drops the queue and hides the icon. A
    /// pickup that arrives while an icon is showing waits in the queue.
    /// </summary>
    public void OnTakenWeapon(Weapon weapon)
    {
	    if (!DisplayWeaponOnPickup)
	    {
		    return;
	    }
		
        if (weapon)
        {
            if (!_takenImage)
            {
                SetTakenWeapon(weapon);
            }
            else
            {
                _takenWeapons.Enqueue(weapon);
            }
        }
        else
        {
            ClearTaken();
        }
    }

    private void SetTakenWeapon(Weapon weapon)
    {
        SetTakenWeapon(weapon.Icon, weapon.Icon.rect.width >= weapon.Icon.rect.height);
    }

    /// <summary>
    /// Wide or square sprites use the horizontal slot and tall ones the vertical slot. Alpha is
    /// reset to opaque and the show timer restarts. Sizing matches SetWeaponImage.
    /// </summary>
    public void SetTakenWeapon(Sprite icon, bool isHorizontal)
    {
        _takenImage = isHorizontal ? TakenHorizontal : TakenVertical;

        TakenHorizontal.enabled = _takenImage == TakenHorizontal;
        TakenVertical.enabled = _takenImage == TakenVertical;

        _takenImage.sprite = icon;
        _takenImage.color = Color.white;

        float height = Mathf.Min(WeaponScale * icon.rect.height, WeaponMaxHeight);
        float width = height * icon.rect.width / icon.rect.height;

        _takenImage.rectTransform.sizeDelta = new Vector2(width, height);

        _takenTime = Time.time;
    }

    public void OnInventoryChange(ReadOnlyCollection<Weapon> weapons)
    {
        if (weapons != null)
        {
            WeaponList.SetWeapons(weapons);
        }
        else
        {
            WeaponList.Clear();
        }
    }

    /// <summary>
    /// Alpha stays at 1 for TakenShowTime and then falls linearly to 0 over TakenFadeTime. With 0.3
    /// and 0.5, it is 0.5 at 0.55 s after showing. At zero the icon is hidden and released, so the
    /// next pickup shows at once.
    /// </summary>
    private void UpdateTakenWeaponFade()
    {
        float alpha = Mathf.Clamp01((_takenTime + TakenShowTime + TakenFadeTime - Time.time) / TakenFadeTime);

        if (alpha > 0f)
        {
            Color takenColor = _takenImage.color;

            if (!Mathf.Approximately(alpha, takenColor.a))
            {
                takenColor.a = alpha;
                _takenImage.color = takenColor;
            }
        }
        else
        {
            _takenImage.enabled = false;
            _takenImage = null;
        }
    }

    void Update()
    {
        if (_healthDelta != 0f)
        {
            UpdateHealthOutline();
        }

        if (DisplayWeaponOnPickup)
        {
            // A queued pickup replaces the current icon as soon as its show time has passed, which
            // cuts the fade short.
            if (_takenWeapons.Count > 0 && Time.time > _takenTime + TakenShowTime)
            {
                SetTakenWeapon(_takenWeapons.Dequeue());
            }
            else if (_takenImage)
            {
                UpdateTakenWeaponFade();
            }
        }
    }
}
