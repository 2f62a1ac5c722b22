using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Wraps a menu <see cref="Button"/> and invokes the appropriate
/// method on <see cref="MainCanvas"/>.  
/// </summary>
public class MenuButton : MonoBehaviour, ISelectHandler
{
  public MenuContextAction Action;

  private MainCanvas _mainCanvas;
  private Button _button;

  private void Awake()
  {
    // Looked up once; every click goes to this parent canvas, so the button must sit under a
    // MainCanvas.
    _mainCanvas = GetComponentInParent<MainCanvas>();

    _button = GetComponent<Button>();
    _button.onClick.AddListener(
      () => _mainCanvas.OnButtonClick(this));
  }

  private void OnDestroy()
  {
    _button.onClick.RemoveAllListeners();
  }

  public void OnSelect(BaseEventData eventData)
  {
    // A disabled button stays silent when focus reaches it.
    if (_button.interactable)
    {
      _mainCanvas.PlayHoverSound();
    }
  }
}
