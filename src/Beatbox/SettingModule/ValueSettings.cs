/*
 * ValueSetting holds one typed value. Set clamps it, ignores a value equal to the current one and
 * otherwise calls Notify, which saves the value and tells the registry's handler. Load and Save go
 * to PlayerPrefs under the setting's Name only when the registry is persistent. Subclasses supply
 * the range check and the PlayerPrefs read and write, and booleans are stored as the ints 0 and 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beatbox.SettingModule
{
    /// <summary>
    /// A setting holding one value, kept in range, stored in PlayerPrefs by a persistent registry.
    /// </summary>
    public abstract class ValueSetting<T> : BaseSetting
    {
        private T _value;

        protected ValueSetting(string name, T value) : base(name)
        {
            _value = value;
        }

        public T Get()
        {
            return _value;
        }

        public void Set(T value)
        {
            // The value is clamped before the comparison: with a range of 0 to 1 and a current
            // value of 1, Set(1.4) clamps to 1 and sends no notification.
            value = Clamp(value);
            if (EqualityComparer<T>.Default.Equals(value, _value))
            {
                return;
            }
            _value = value;
            Notify();
        }

        public override void Load()
        {
            // A missing key keeps the constructor's default. A loaded value is clamped but not
            // notified, so callers must apply it themselves.
            if (Persistent && PlayerPrefs.HasKey(Name))
            {
                _value = Clamp(Read());
            }
        }

        public override void Save()
        {
            if (Persistent)
            {
                Write(_value);
            }
        }

        public override object RawGet()
        {
            return _value;
        }

        public override void RawSet(object value)
        {
            // Convert.ChangeType throws when the value cannot be converted; a double of 2.7
            // becomes the int 3 before clamping.
            Set((T) Convert.ChangeType(value, typeof(T)));
        }

        protected virtual T Clamp(T value)
        {
            return value;
        }

        protected abstract T Read();

        protected abstract void Write(T value);
    }

    public class FloatSetting : ValueSetting<float>
    {
        /// <summary>
        /// The base gets a value that is already clamped, because the virtual Clamp would read Min
        /// and Max before they are assigned here.
        /// </summary>
        public FloatSetting(string name, float value, float min, float max) : base(name, Mathf.Clamp(value, min, max))
        {
            Min = min;
            Max = max;
        }

        public float Min { get; private set; }

        public float Max { get; private set; }

        protected override float Clamp(float value)
        {
            return Mathf.Clamp(value, Min, Max);
        }

        protected override float Read()
        {
            return PlayerPrefs.GetFloat(Name);
        }

        protected override void Write(float value)
        {
            PlayerPrefs.SetFloat(Name, value);
        }
    }

    public class IntSetting : ValueSetting<int>
    {
        public IntSetting(string name, int value, int min, int max) : base(name, Mathf.Clamp(value, min, max))
        {
            Min = min;
            Max = max;
        }

        public int Min { get; private set; }

        public int Max { get; private set; }

        /// <summary>The labels of the values, for a select.</summary>
        public IList<string> Choices { get; set; }

        protected override int Clamp(int value)
        {
            return Mathf.Clamp(value, Min, Max);
        }

        protected override int Read()
        {
            return PlayerPrefs.GetInt(Name);
        }

        protected override void Write(int value)
        {
            PlayerPrefs.SetInt(Name, value);
        }
    }

    public class BoolSetting : ValueSetting<bool>
    {
        private static readonly string[] OffOn = { "Off", "On" };

        public BoolSetting(string name, bool value) : base(name, value)
        {
        }

        public IList<string> Choices
        {
            get { return OffOn; }
        }

        protected override bool Read()
        {
            // Any stored int other than zero reads as true.
            return PlayerPrefs.GetInt(Name) != 0;
        }

        protected override void Write(bool value)
        {
            PlayerPrefs.SetInt(Name, value ? 1 : 0);
        }
    }
}
