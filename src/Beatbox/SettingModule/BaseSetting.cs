namespace Beatbox.SettingModule
{
    /// <summary>
    /// A named value in a <see cref="SettingRegistry"/>; a persistent registry keeps it in PlayerPrefs.
    /// </summary>
    public abstract class BaseSetting
    {
        public interface IChangeHandler
        {
            void OnSettingChanged(BaseSetting setting);
        }

        protected BaseSetting(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        internal SettingRegistry Registry { get; set; }

        /// <summary>Reads the stored value, if there is one.</summary>
        public abstract void Load();

        /// <summary>Stores the value, if the registry is persistent.</summary>
        public abstract void Save();

        public abstract object RawGet();

        public abstract void RawSet(object value);

        /// <summary>Reports a change: a persistent registry stores it, then its handler hears of it.</summary>
        public void Notify()
        {
            if (Registry == null)
            {
                return;
            }
            if (Registry.Persistent)
            {
                Save();
            }
            if (Registry.Handler != null)
            {
                Registry.Handler.OnSettingChanged(this);
            }
        }

        protected bool Persistent
        {
            get { return Registry != null && Registry.Persistent; }
        }
    }
}
