using System;
using Beatbox.SettingModule;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// One device class's binding table, kept as JSON in PlayerPrefs. The rebinding views edit it in place.
/// </summary>
public class BindingTableSetting : BaseSetting
{
    private readonly Func<BindingTable> _defaults;
    private BindingTable _table;

    /// <summary>
    /// Replace makes PopulateObject build new lists and nested objects instead of appending to the
    /// ones already in the table.
    /// </summary>
    private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
    {
        ObjectCreationHandling = ObjectCreationHandling.Replace
    };

    public BindingTableSetting(string name, Func<BindingTable> defaults) : base(name)
    {
        _defaults = defaults;
        _table = defaults();
    }

    public BindingTable Get()
    {
        return _table;
    }

    public void ResetToDefaults()
    {
        _table = _defaults();
        Notify();
    }

    public override void Load()
    {
        if (!Persistent || !PlayerPrefs.HasKey(Name))
        {
            return;
        }
        try
        {
            // Populating a fresh default table keeps any field missing from the stored JSON at its
            // default. On a parse error, _table stays as it was.
            var table = _defaults();
            JsonConvert.PopulateObject(PlayerPrefs.GetString(Name), table, JsonSettings);
            _table = table;
        }
        catch (JsonException e)
        {
            Debug.LogWarning("Ignoring the stored " + Name + ": " + e.Message);
        }
    }

    public override void Save()
    {
        if (Persistent)
        {
            PlayerPrefs.SetString(Name, JsonConvert.SerializeObject(_table));
        }
    }

    public override object RawGet()
    {
        return JsonConvert.SerializeObject(_table);
    }

    public override void RawSet(object value)
    {
        // Fills the live table in place, so references obtained earlier from Get() see the new
        // values.
        JsonConvert.PopulateObject((string) value, _table, JsonSettings);
        Notify();
    }
}
