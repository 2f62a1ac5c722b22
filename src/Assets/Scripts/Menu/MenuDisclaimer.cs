/*
 * Submitting on the disclaimer makes the parent MainCanvas go to the main menu view.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuDisclaimer : MonoBehaviour, ISubmitHandler {
    public void OnSubmit(BaseEventData eventData) {
        var mainCanvas = GetComponentInParent<MainCanvas>();
        mainCanvas.GotoView(mainCanvas.MainMenuView);
    }
}
