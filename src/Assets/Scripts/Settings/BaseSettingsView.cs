/*
 * Base for views that bind settings to UI controls while the view is enabled. OnEnable clears the
 * pending removals and calls the subclass Register, and Utils queues a listener removal for each
 * binding. OnDisable runs those removals. Submit goes back to the previous view unless a subclass
 * changes GotoView.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base class for a view onto a set or subset of <see cref="Settings"/>.
/// </summary>
public abstract class BaseSettingsView :
  MonoBehaviour,
  ISubmitHandler
{
  protected Settings GlobalSettings;
  protected readonly SettingsViewUtils Utils;
  private event Action Exit;

  protected BaseSettingsView()
  {
    Utils = new SettingsViewUtils(
      listener => Exit += listener);
  }

  private void Awake()
  {
    // Awake runs before OnEnable, so GlobalSettings is available when Register runs.
    GlobalSettings = Settings.Find();
  }

  private void OnEnable()
  {
    Exit = null;
    Register();
  }

  private void OnDisable()
  {
    if (Exit != null) Exit();
  }

  public virtual void OnSubmit(BaseEventData eventData)
  {
    var canvas = GetComponentInParent<MainCanvas>();
    GotoView(canvas);
  }

  protected virtual void GotoView(MainCanvas canvas)
  {
    canvas.GotoPreviousView();
  }

  protected abstract void Register();
}
