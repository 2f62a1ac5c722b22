/*
 * Keeps settings in registration order and gives each a back-reference, so BaseSetting.Notify can
 * read Persistent and Handler when a value changes. Lookup by name is a linear search, and
 * enumeration yields the settings in list order.
 */
using System.Collections;
using System.Collections.Generic;

namespace Beatbox.SettingModule
{
    /// <summary>
    /// Settings by name. Registering a name again replaces the setting; the handler hears every change.
    /// </summary>
    public class SettingRegistry : IEnumerable<BaseSetting>
    {
        private readonly List<BaseSetting> _settings = new List<BaseSetting>();

        public SettingRegistry(bool persistent, BaseSetting.IChangeHandler handler)
        {
            Persistent = persistent;
            Handler = handler;
        }

        public bool Persistent { get; private set; }

        public BaseSetting.IChangeHandler Handler { get; private set; }

        public BaseSetting this[string name]
        {
            // Returns null when no setting has the name.
            get { return _settings.Find(s => s.Name == name); }
        }

        public T Add<T>(T setting) where T : BaseSetting
        {
            // Removing the same name first keeps names unique, and the replacement moves to the
            // end of the enumeration order.
            _settings.RemoveAll(s => s.Name == setting.Name);
            setting.Registry = this;
            _settings.Add(setting);
            return setting;
        }

        /// <summary>
        /// Registers a new setting; its constructor clamps the start value into the range min to
        /// max.
        /// </summary>
        public IntSetting Int(string name, int value, int min, int max)
        {
            return Add(new IntSetting(name, value, min, max));
        }

        public FloatSetting Float(string name, float value, float min, float max)
        {
            return Add(new FloatSetting(name, value, min, max));
        }

        public BoolSetting Bool(string name, bool value)
        {
            return Add(new BoolSetting(name, value));
        }

        public IEnumerator<BaseSetting> GetEnumerator()
        {
            return _settings.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
