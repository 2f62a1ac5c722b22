/*
 * Drives a bar of up to three labelled buttons (left, middle, right) that tell the player which
 * input does what in a menu. Each ButtonConfig bundles a slot's container, label, separator text
 * and two BindingIcons. ShowButton activates the bar and a slot, writes the label and hands the
 * action to both icons, so keyboard and gamepad glyphs show side by side. SetButtons rebuilds the
 * whole bar from a list of specs, and HideBar turns everything off.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ButtonBar : Singleton<ButtonBar>
{
    public enum Position
    {
        Left,
        Middle,
        Right
    }

    [SerializeField] private ButtonConfig _left;
    [SerializeField] private ButtonConfig _middle;
    [SerializeField] private ButtonConfig _right;

    /// <summary>
    /// Inspector-editable pairing of a slot and an action, consumed by SetButtons.
    /// </summary>
    [System.Serializable]
    public class Spec
    {
        public Position Position = Position.Right;
        public MenuContextAction Action = MenuContextAction.Select;
    }

    [System.Serializable]
    private class ButtonConfig
    {
        public GameObject Container;
        public Text Label;
        public Text SeparatorLabel;
        public BindingIcon KeyboardIcon;
        public BindingIcon GamepadIcon;
    }

    /// <summary>
    /// With only set, the other slots are hidden first, so this one is the sole visible button.
    /// ShowBar runs first so the call also works after HideBar has deactivated the bar.
    /// </summary>
    public void ShowButton(Position position, MenuContextAction actionType, bool only = false)
    {
        var config = ByPosition(position);

        ShowBar();
        if (only)
            HideAllButtons();

        config.Container.SetActive(true);
        config.Label.text = GetLabel(actionType);

        var layout = config.Label.gameObject.transform.parent.GetComponent<LayoutElement>();
        // Join shows no glyphs: the icons and the separator are hidden, and the label stretches
        // across the slot and aligns right.
        if (actionType == MenuContextAction.Join) {
            config.KeyboardIcon.gameObject.SetActive(false);
            config.GamepadIcon.gameObject.SetActive(false);
            config.SeparatorLabel.gameObject.SetActive(false);
            layout.flexibleWidth = 1f;
            config.Label.alignment = TextAnchor.MiddleRight;
            return;
        }

        config.KeyboardIcon.gameObject.SetActive(true);
        config.GamepadIcon.gameObject.SetActive(true);
        config.SeparatorLabel.gameObject.SetActive(true);

        // No device id is passed, so the icons resolve without a binding table.
        config.KeyboardIcon.SetIcon(actionType, BindingIcon.Device.Keyboard);
        config.GamepadIcon.SetIcon(actionType, BindingIcon.Device.Gamepad);

        layout.flexibleWidth = 0f;
        config.Label.alignment = TextAnchor.MiddleLeft;
    }

    /// <summary>
    /// Hiding the whole bar first clears the slots from any earlier call. ShowButton then
    /// reactivates the bar for each spec, so an empty array leaves it hidden.
    /// </summary>
    public void SetButtons(params Spec[] specs)
    {
        HideBar();
        foreach (var spec in specs)
            ShowButton(spec.Position, spec.Action);
    }

    public void HideButton(Position position)
    {
        var config = ByPosition(position);
        config.Container.SetActive(false);
    }

    public void HideBar()
    {
        HideAllButtons();
        gameObject.SetActive(false);
    }

    public void ShowBar()
    {
        gameObject.SetActive(true);
    }

    private void HideAllButtons()
    {
        foreach (var position in EnumExt.GetValues<Position>())
            HideButton(position);
    }

    private string GetLabel(MenuContextAction action)
    {
        switch (action) {
        case MenuContextAction.Back:
        case MenuContextAction.BackSpecial:
            return "Back";
        case MenuContextAction.Cancel:
        case MenuContextAction.CancelBinding:
            return "Cancel";
        case MenuContextAction.Confirm:
            return "Confirm";
        case MenuContextAction.Join:
            return "Press Jump to Join";
        case MenuContextAction.Select:
            return "Select";
        case MenuContextAction.ResetToDefaults:
            return "Reset";
        default:
            return "?";
        }
    }

    /// <summary>
    /// Returns null for any value outside the three positions.
    /// </summary>
    private ButtonConfig ByPosition(Position position)
    {
        switch (position) {
        case Position.Left:
            return _left;
        case Position.Middle:
            return _middle;
        case Position.Right:
            return _right;
        default:
            return null;
        }
    }
}
