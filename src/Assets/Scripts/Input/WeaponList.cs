/*
 * Shows the player's weapons as a horizontal strip of tiles centred on the current weapon, with a
 * separator tile where the list wraps from last to first. SetWeapons sizes the pool of images.
 * SetCurrentWeapon starts or extends a fade-in, stay and fade-out cycle plus a slide animation.
 * UpdateTiles runs from those calls and every frame, setting positions, scales, sprites and the
 * shared alpha. Clear hides everything and resets the state, so nothing draws until SetWeapons and
 * SetCurrentWeapon are called again.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.UI;

public class WeaponList : MonoBehaviour
{
    [SerializeField] protected UnityEngine.UI.Image WeaponImagePrefab;
    [SerializeField] protected UnityEngine.UI.Image LoopSeparator;
    [SerializeField] protected float DefaultSpacing = 4f;
    [SerializeField] protected float CurrentSpacing = 20f;
    [SerializeField] protected float CurrentScale = 1.5f;
    [SerializeField] protected float CycleAnimationSpeed = 0.1f;
    [SerializeField] protected float ShowTime = 0.1f;
    [SerializeField] protected float StayTime = 2f;
    [SerializeField] protected float HideTime = 0.5f;
    [SerializeField] protected float AlphaToY = 0.5f;

    private readonly List<UnityEngine.UI.Image> _weaponImages = new List<UnityEngine.UI.Image>();
    private int _usedImagesCount;
    private int _currentWeapon = -1;
    private ReadOnlyCollection<Weapon> _currentWeapons;
    /// <summary>
    /// Time the current show cycle began; GetAlpha measures the fade-in, stay and fade-out from it.
    /// </summary>
    private float _cycleStartTime = -1;
    /// <summary>
    /// Slide offset in tile units, set to ±1 when the current weapon changes and eased toward 0 on
    /// each UpdateTiles call.
    /// </summary>
    private float _cycleAnimation;
    private Vector2 tileSizeH;
    private Vector2 tileSizeV;
    private Quaternion tileRotH;
    private Quaternion tileRotV;

    /// <summary>
    /// Wider-than-tall sprites use the prefab size with width and height swapped, and the two
    /// orientations get opposite 45-degree rotations.
    /// </summary>
    private void Awake()
    {
        tileSizeH = tileSizeV = WeaponImagePrefab.rectTransform.sizeDelta;
        Common.Swap(ref tileSizeH.x, ref tileSizeH.y);
        tileRotV = Quaternion.Euler(0, 0, 45);
        tileRotH = Quaternion.Euler(0, 0, -45);
    }

    public void Clear()
    {

        if (LoopSeparator.gameObject.activeSelf)
            LoopSeparator.gameObject.SetActive(false);
        // The separator's alpha is the reference for every tile: UpdateTiles writes tile alpha
        // only when the new alpha differs from the separator's.
        Color color = LoopSeparator.color;
        color.a = 0f;
        LoopSeparator.color = color;
        foreach (Image weaponImage in _weaponImages)
        {
            if (weaponImage.gameObject.activeSelf)
                weaponImage.gameObject.SetActive(false);
        }
        _usedImagesCount = 0;
        _currentWeapons = null;
        _currentWeapon = -1;
        _cycleAnimation = 0f;
        _cycleStartTime = -1f;
    }

    private Image CreateWeaponImage()
    {
        Image image = Instantiate(WeaponImagePrefab);
        image.transform.SetParent(transform, false);
        return image.GetComponent<Image>();
    }

    public void SetWeapons(ReadOnlyCollection<Weapon> weapons)
    {
        // The image count is kept odd so one tile sits exactly in the middle: 4 weapons use 5
        // images, 3 use 3, and 0 use none.
        _usedImagesCount = weapons.Count % 2 != 0 || weapons.Count == 0 ? weapons.Count : weapons.Count + 1;
        _currentWeapons = weapons;

        while (_weaponImages.Count < _usedImagesCount)
            _weaponImages.Add(CreateWeaponImage());

        for (int i = 0; i < _weaponImages.Count; i++)
        {
            bool active = i < _usedImagesCount;
            if (_weaponImages[i].gameObject.activeSelf != active)
                _weaponImages[i].gameObject.SetActive(active);
            // Active tiles take the separator's colour, alpha included, so they match the alpha
            // that UpdateTiles compares against.
            if (active)
                _weaponImages[i].color = LoopSeparator.color;
        }
        if (_usedImagesCount > 0)
        {
            if (!LoopSeparator.gameObject.activeSelf)
                LoopSeparator.gameObject.SetActive(true);
            UpdateTiles();
        }
    }

    public void SetCurrentWeapon(int currentWeapon, int lastCycleOffset)
    {
        if (_currentWeapon == currentWeapon)
            return;

        // A first selection, or a change with a zero offset, appears in place. Otherwise the strip
        // starts shifted one tile step in the direction of the offset's sign and eases back.
        if (_currentWeapon < 0 || lastCycleOffset == 0)
            _cycleAnimation = 0f;
        else
            _cycleAnimation = lastCycleOffset > 0 ? 1 : -1;
        _currentWeapon = currentWeapon;
        if (_currentWeapon < 0)
            return;

        // Retimes the cycle so the list stays visible. During fade-in nothing changes, and during
        // the stay the stay restarts. During fade-out the start moves so that fade-in resumes at
        // the current alpha: with ShowTime 0.1, StayTime 2 and HideTime 0.5, at 2.35 s alpha is
        // 0.5, the start becomes t - 0.05, and GetAlpha again gives 0.05 / 0.1 = 0.5. Once the
        // list is hidden, the cycle starts from zero.
        float t = Time.time;
        float sinceStart = t - _cycleStartTime;
        if (sinceStart < ShowTime)
        {
        }
        else if (sinceStart < ShowTime + StayTime)
            _cycleStartTime = t - ShowTime;
        else if (sinceStart < ShowTime + StayTime + HideTime)
            _cycleStartTime = t - ShowTime * (1f - (sinceStart - ShowTime - StayTime) / HideTime);
        else
            _cycleStartTime = t;
        UpdateTiles();
    }

    private void Update()
    {
        UpdateTiles();
    }

    private void UpdateTiles()
    {
        if (_usedImagesCount <= 0 || _currentWeapon < 0)
            return;

        float alpha = GetAlpha();
        // The slide decays linearly at CycleAnimationSpeed units per second and snaps to 0 rather
        // than overshooting.
        float animationDiff = CycleAnimationSpeed * Time.deltaTime;
        if (Mathf.Abs(_cycleAnimation) <= animationDiff)
            _cycleAnimation = 0f;
        else
            _cycleAnimation -= Mathf.Sign(_cycleAnimation) * animationDiff;

        // Middle index of the odd image count, where the current weapon is drawn: 5 images give 2.
        int selected = (_usedImagesCount - 1) / 2;
        int separator = GetSeparator(selected, _currentWeapon);
        Vector2 separatorPosition = GetSeparatorPosition(selected, separator);

        float unitSpacing = tileSizeV.x + DefaultSpacing;
        // When the new weapon is the first after a positive step or the last after a negative one,
        // the slide distance doubles and gains extra CurrentSpacing.
        bool plusOfs = _cycleAnimation > 0 && _currentWeapon == 0 ||
                       _cycleAnimation < 0 && _currentWeapon == _currentWeapons.Count - 1;
        if (_cycleAnimation != 0)
        {
            separatorPosition.x += _cycleAnimation * ((plusOfs ? 2 : 1) * unitSpacing +
                                                 (plusOfs ? 2f * CurrentSpacing : 0f));
        }
        if (LoopSeparator.rectTransform.anchoredPosition != separatorPosition)
            LoopSeparator.rectTransform.anchoredPosition = separatorPosition;

        bool changeAlpha = LoopSeparator.color.a != alpha;
        if (changeAlpha)
        {
            Color color = LoopSeparator.color;
            color.a = alpha;
            LoopSeparator.color = color;
        }

        // A fully hidden list whose alpha did not change this frame skips the tile layout.
        if (!changeAlpha && Mathf.Approximately(alpha, 0f))
            return;

        for (int i = 0; i < _usedImagesCount; i++)
        {
            int offset = i - selected;
            // Mod wraps the offset into the weapon list, so with 4 weapons and current 0, the tile
            // left of centre shows weapon 3.
            int weaponId = MathExt.Mod(_currentWeapon + offset, _currentWeapons.Count);
            Image weaponImage = _weaponImages[i];

            if (changeAlpha)
            {
                Color color = weaponImage.color;
                color.a = alpha;
                weaponImage.color = color;
            }

            SetWeaponImage(weaponImage, _currentWeapons[weaponId].Icon);

            Vector2 tilePosition = GetTilePosition(i, selected, separator);
            Vector3 tileScale = offset == 0
                                ? Vector3.one * CurrentScale
                                : Vector3.one;

            float yOffset = (1f - alpha) * AlphaToY;
            tilePosition.y += i == selected ? yOffset : -yOffset;

            if (_cycleAnimation != 0)
            {
                bool plusOffset = i + (_cycleAnimation > 0 ? 1 : -1) == selected;
                tilePosition.x += _cycleAnimation * ((plusOfs ? 2 : 1) * unitSpacing +
                                                       (i == selected || plusOffset ? CurrentSpacing : 0f));
                // At the start of the slide, the tile one step from centre against the slide's
                // sign is enlarged and the others are normal size; both ease to their final scale
                // as the slide decays.
                tileScale = Vector3.Lerp(tileScale, (plusOffset ? CurrentScale : 1f) * Vector3.one, Mathf.Abs(_cycleAnimation));
            }

            if (weaponImage.rectTransform.anchoredPosition != tilePosition)
                weaponImage.rectTransform.anchoredPosition = tilePosition;
            if (weaponImage.rectTransform.localScale != tileScale)
                weaponImage.rectTransform.localScale = tileScale;
        }
    }

    /// <summary>
    /// Alpha ramps from 0 to 1 over ShowTime, holds at 1 for StayTime, ramps back to 0 over
    /// HideTime, and is 0 afterwards.
    /// </summary>
    private float GetAlpha()
    {
        float sinceStart = Time.time - _cycleStartTime;
        if (sinceStart < ShowTime)
            return sinceStart / ShowTime;
        if (sinceStart < ShowTime + StayTime)
            return 1f;
        if (sinceStart < ShowTime + StayTime + HideTime)
            return 1f - (sinceStart - ShowTime - StayTime) / HideTime;
        return 0f;
    }

    /// <summary>
    /// Slot where the wrap from the last to the first weapon is drawn. For 4 weapons, 5 images and
    /// current 0: Mod(2 + 4 - 0, 5) = 1. When every image shows a distinct weapon, a result at or
    /// left of centre moves one slot further left: 3 weapons with current 0 give 1, then 0.
    /// </summary>
    private int GetSeparator(int selected, int currentWeapon)
    {
        int separator = MathExt.Mod(selected + _currentWeapons.Count - currentWeapon, _usedImagesCount);
        if (_currentWeapons.Count == _usedImagesCount && separator <= selected)
            --separator;
        return separator;
    }

    /// <summary>
    /// One tile unit per slot from the centre, plus CurrentSpacing on the side the separator lies,
    /// matching the gap that GetTilePosition leaves around the enlarged current tile.
    /// </summary>
    private Vector2 GetSeparatorPosition(int selected, int separator)
    {
        Vector2 position = Vector2.zero;
        position.x = (tileSizeV.x + DefaultSpacing) * (separator - selected);
        if (separator < selected)
            position.x -= CurrentSpacing;
        else
            position.x += CurrentSpacing;
        return position;
    }

    /// <summary>
    /// Tiles on the separator's side, at or beyond its slot, move one more unit outward to leave
    /// room for it.
    /// </summary>
    private Vector2 GetTilePosition(int i, int selected, int separator)
    {
        int offset = i - selected;
        Vector2 position = Vector2.zero;
        position.x = (tileSizeV.x + DefaultSpacing) * offset;

        if (offset < 0)
            position.x -= CurrentSpacing;
        else if (offset > 0)
            position.x += CurrentSpacing;

        if (separator < selected)
        {
            if (i <= separator)
                position.x -= tileSizeV.x + DefaultSpacing;
        }
        else
        {
            if (i >= separator)
                position.x += tileSizeV.x + DefaultSpacing;
        }

        return position;
    }

    /// <summary>
    /// Size and rotation are reset only when the sprite changes; a sprite as wide as it is tall
    /// counts as horizontal.
    /// </summary>
    private void SetWeaponImage(Image image, Sprite sprite)
    {
        if (image.sprite != sprite)
        {
            image.sprite = sprite;
            bool horizontal = sprite.rect.width >= sprite.rect.height;
            image.rectTransform.sizeDelta = horizontal ? tileSizeH : tileSizeV;
            image.rectTransform.localRotation = horizontal ? tileRotH : tileRotV;
        }
    }
}
