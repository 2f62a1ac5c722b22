/*
 * Moves the menu backdrop between AniState values by setting the animator's "StateId" integer.
 * Each frame it polls animator layer 0 until a state named like the target is playing. It then
 * clears IsChangingState and tells the parent MainCanvas, which uses that flag to hold back input.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuBackground : MonoBehaviour {
    /// <summary>
    /// Names must match the animator state names, because Update compares against
    /// GotoState.ToString(); the numbers are sent as StateId.
    /// </summary>
    public enum AniState
    {
        FarWriggle = 0,
        Near = 1,
        Closeup = 2,
        FarStatic = 3,
        Clear = 4,
        NoSplash,
    }

    [SerializeField] protected GameObject SkyContainer;
    [SerializeField] protected GameObject PlanetContainer;
    [SerializeField] protected Image PlanetNear;
    [SerializeField] protected Sprite PlanetNearFull;
    [SerializeField] protected GameObject FallbackBackground;
    public bool ShowFallbackBackground = true;
    AniState _gotoState;

    public bool IsChangingState { get; private set; }

    public AniState GotoState {
        get {
	        return _gotoState;
	    }
        // _gotoState starts at FarWriggle, the enum default 0, and this setter refuses to return
        // to it. The planet container is reactivated because reaching Clear hides it.
        set {
            if (_gotoState == value) {
	            return;
	        }
            if (value == AniState.FarWriggle) {
                Debug.LogWarning("No way back to " + value);
                return;
            }
            _gotoState = value;
            IsChangingState = true;
            if (!PlanetContainer.activeSelf) {
	            PlanetContainer.SetActive(true);
	        }
            _animator.SetInteger("StateId", (int)_gotoState);
        }
    }

    MainCanvas _mainCanvas;
    Animator _animator;

    void Awake() {
        _mainCanvas = GetComponentInParent<MainCanvas>();
        _animator = GetComponent<Animator>();
        // Starting as true makes Update wait for the animator's first state and then notify
        // MainCanvas.
        IsChangingState = true;
    }
	
    public void SetSplash(bool show) {
        // Splash is 1 to show the splash and 2 to skip it.
        _animator.SetInteger("Splash", show ? 1 : 2); // Super ugly.
    }

    public void SetNearFull() {
        PlanetNear.sprite = PlanetNearFull;
    }

    void Update() {
        if (!IsChangingState) {
	        return;
	    }
        if (_animator.GetCurrentAnimatorStateInfo(0).IsName(GotoState.ToString())) {
            IsChangingState = false;
            // Clear hides every container. Other states show the fallback only if
            // ShowFallbackBackground allows it, and OnLevelWasLoaded turns that off in gameplay
            // levels.
            if (GotoState == AniState.Clear) {
                if (SkyContainer.activeSelf) {
	                SkyContainer.SetActive(false);
	            }
                if (PlanetContainer.activeSelf) {
	                PlanetContainer.SetActive(false);
	            }
                if (FallbackBackground.activeSelf) {
	                FallbackBackground.SetActive(false);
	            }
            } else if (ShowFallbackBackground && !FallbackBackground.activeSelf) {
                FallbackBackground.SetActive(true);
            }

            _mainCanvas.OnStateReached(GotoState);
        }
    }
}
