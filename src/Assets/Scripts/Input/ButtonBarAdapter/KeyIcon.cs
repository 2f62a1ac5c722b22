/*
 * Holds the input to display and asks the KeyIconConfig singleton to restyle the serialized widget
 * parts and layout whenever the input changes, and once at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeyIcon : MonoBehaviour
{
    private LayoutElement _layout;

    [SerializeField] private KeyIconConfig.WidgetParts _widget;
    [SerializeField] private InputType _input;

    public InputType Input
    {
        get
        {
            return _input;
        }
        set
        {
            _input = value;
            UpdateWidget();
        }
    }

    private void Awake()
    {
        _layout = GetComponent<LayoutElement>();
    }

    private void Start()
    {
        UpdateWidget();
    }

    private void UpdateWidget()
    {
        var config = Singleton<KeyIconConfig>.Find();
        // Without a config in the scene, the widget stays as it is.
        if (!config)
            return;
        config.UpdateWidget(_widget, _layout, _input);
    }
}
