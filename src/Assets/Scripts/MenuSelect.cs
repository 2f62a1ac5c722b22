/*
 * Left/right selector control that cycles through a list of string options and shows the current
 * option in a label. A left or right move changes the value only when no other selectable lies in
 * that direction; otherwise normal navigation runs. Changes to Current or Options raise
 * ValueChanged with the index.
 */
using System.Collections.Generic;
using System.Linq;
using Beatbox.SettingModule;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MenuSelect : Selectable, ICanvasElement
{
  [SerializeField] private GameObject _leftArrow;
  [SerializeField] private GameObject _rightArrow;
  public Text CurrentLabel;
  public SelectEvent ValueChanged = new SelectEvent();

  private int _current;
  private IList<string> _options;

  public int Current
  {
    get { return _current; }
    set
    {
      // Clamping only works once Options is set. For example, with 3 options a value of 5 becomes
      // 2. Before Options is set, the raw value is stored and the label is not updated.
      if (Options != null)
      {
        _current = Mathf.Clamp(value, 0, Options.Count - 1);
        UpdateValue();
      }
      else
      {
        _current = value;
      }
    }
  }

  public IList<string> Options
  {
    get { return _options; }
    set
    {
      // The list is copied, so later edits to the caller's list are not seen. A null value makes
      // ToList throw.
      _options = value.ToList();
      // Current is not clamped again here, so shrinking the list can leave Current out of range.
      // UpdateValue's bounds check then shows an empty label.
      UpdateValue();
    }
  }

  protected override void Start()
  {
    base.Start();

    if (Options == null)
    {
      Options = new List<string>();
    }

    // Passes false so that showing the starting value does not raise ValueChanged.
    UpdateValue(false);
    UpdateArrows();
  }

  public void Rebuild(CanvasUpdate executing) { }

  public override void OnMove(AxisEventData eventData)
  {
    if (!IsActive() || !IsInteractable() || eventData == null)
    {
      base.OnMove(eventData);
      return;
    }

    // The edge direction cycles the value only when nothing is selectable to that side, so the
    // control can still sit beside other selectables.
    if (eventData.moveDir == MoveDirection.Left &&
      FindSelectableOnLeft() == null)
    {
      SelectPrevious();
      PlaySound();
    } else if (eventData.moveDir == MoveDirection.Right &&
      FindSelectableOnRight() == null)
    {
      SelectNext();
      PlaySound();
    }
    else
    {
      base.OnMove(eventData);
    }
  }

  public void SelectNext()
  {
    if (Options.Count > 0)
    {
      // Wraps forward, so with 3 options index 2 goes to 0. Does nothing when the list is empty.
      Current = MathExt.Mod(Current + 1, Options.Count);
    }
  }

  public void SelectPrevious()
  {
    if (Options.Count > 0)
    {
      Current = MathExt.Mod(Current - 1, Options.Count);
    }
  }

  private void PlaySound()
  {
    MainCanvas.Find().PlaySound(MenuContextAction.Next);
  }
      
  private void UpdateValue(bool fireEvent = true)
  {
    CurrentLabel.text = 
      (Current >= 0 && Current < Options.Count) ?
      Options[Current] : string.Empty;      

    if (fireEvent)
    {
      ValueChanged.Invoke(Current);
    }
  }

  private void UpdateArrows()
  {
    _leftArrow.SetActive(IsInteractable());
    _rightArrow.SetActive(IsInteractable());
  }

  public void OnHover()
  {
    MainCanvas.Find().PlayHoverSound();
  }

  public override void OnSelect(BaseEventData eventData)
  {
    base.OnSelect(eventData);
    OnHover();
  }

  public void LayoutComplete() { }

  public void GraphicUpdateComplete() { }

  Transform ICanvasElement.transform
  {
    get { return transform; }
  }

  bool ICanvasElement.IsDestroyed()
  {
    return IsDestroyed();
  }

  /// <summary>
  /// This hides Selectable.interactable rather than overriding it, so the arrows are updated only
  /// when the property is set through a MenuSelect reference.
  /// </summary>
  public bool interactable
  {
    get { return base.interactable; }
    set
    {
      base.interactable = value;
      UpdateArrows();
    }
  }
}

/// <summary>
/// Serializable so that listeners for the int index can be assigned in the inspector.
/// </summary>
[System.Serializable]
public class SelectEvent : UnityEvent<int> { }
