/*
 * One menu screen. MainCanvas.GotoView uses its selections, back link, button bar, background
 * state and navigation events. Cancel on it navigates back or resumes play.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class MenuView : MonoBehaviour, ICancelHandler {
	public GameObject FirstSelected;
    /// <summary>
    /// Runtime only: GotoView stores the selection here when leaving the view.
    /// </summary>
    [NonSerialized]
    public GameObject LastSelected;
	public MenuView PreviousView;
	public ButtonBar.Spec[] InitialBar;
	public MenuBackground.AniState BackgroundState = MenuBackground.AniState.Near;
	public NavigatingToEvent NavigatingTo = new NavigatingToEvent();
	public NavigatedFromEvent NavigatedFrom = new NavigatedFromEvent();

	/// <summary>
	/// After ExitToMenu clears the current view, the following GotoPreviousView returns at once. On
	/// the game menu, cancel resumes play instead.
	/// </summary>
	public void OnCancel(BaseEventData eventData) {
	    var mainCanvas = GetComponentInParent<MainCanvas>();
        if (this == mainCanvas.ScoreboardView) {
            mainCanvas.ExitToMenu();
        }
        if (this == mainCanvas.GameMenuView) {
	        mainCanvas.ResumeGame();
	    } else {
	        mainCanvas.GotoPreviousView();
	    }
	}
}

[System.Serializable]
public class NavigatingToEvent : UnityEvent<MenuView> {}

[System.Serializable]
public class NavigatedFromEvent : UnityEvent<MenuView> {}
