using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beatbox.SettingModule
{
    public class FloatSetting : BaseSetting
    {
        private float _value;

        public FloatSetting(string name, float value, float min, float max) : base(name)
        {
            Min = min;
            Max = max;
            _value = Mathf.Clamp(value, min, max);
        }

        public float Min { get; private set; }

        public float Max { get; private set; }

        public float Get()
        {
            return _value;
        }

        public void Set(float value)
        {
            value = Mathf.Clamp(value, Min, Max);
            if (value == _value)
            {
                return;
            }
            _value = value;
            Notify();
        }

        public override void Load()
        {
            if (Persistent && PlayerPrefs.HasKey(Name))
            {
                _value = Mathf.Clamp(PlayerPrefs.GetFloat(Name), Min, Max);
            }
        }

        public override void Save()
        {
            if (Persistent)
            {
                PlayerPrefs.SetFloat(Name, _value);
            }
        }

        public override object RawGet()
        {
            return _value;
        }

        public override void RawSet(object value)
        {
            Set(Convert.ToSingle(value));
        }
    }

    public class IntSetting : BaseSetting
    {
        private int _value;

        public IntSetting(string name, int value, int min, int max) : base(name)
        {
            Min = min;
            Max = max;
            _value = Mathf.Clamp(value, min, max);
        }

        public int Min { get; private set; }

        public int Max { get; private set; }

        /// <summary>The labels of the values, for a select.</summary>
        public IList<string> Choices { get; set; }

        public int Get()
        {
            return _value;
        }

        public void Set(int value)
        {
            value = Mathf.Clamp(value, Min, Max);
            if (value == _value)
            {
                return;
            }
            _value = value;
            Notify();
        }

        public override void Load()
        {
            if (Persistent && PlayerPrefs.HasKey(Name))
            {
                _value = Mathf.Clamp(PlayerPrefs.GetInt(Name), Min, Max);
            }
        }

        public override void Save()
        {
            if (Persistent)
            {
                PlayerPrefs.SetInt(Name, _value);
            }
        }

        public override object RawGet()
        {
            return _value;
        }

        public override void RawSet(object value)
        {
            Set(Convert.ToInt32(value));
        }
    }

    public class BoolSetting : BaseSetting
    {
        private static readonly string[] OffOn = { "Off", "On" };

        private bool _value;

        public BoolSetting(string name, bool value) : base(name)
        {
            _value = value;
        }

        public IList<string> Choices
        {
            get { return OffOn; }
        }

        public bool Get()
        {
            return _value;
        }

        public void Set(bool value)
        {
            if (value == _value)
            {
                return;
            }
            _value = value;
            Notify();
        }

        public override void Load()
        {
            if (Persistent && PlayerPrefs.HasKey(Name))
            {
                _value = PlayerPrefs.GetInt(Name) != 0;
            }
        }

        public override void Save()
        {
            if (Persistent)
            {
                PlayerPrefs.SetInt(Name, _value ? 1 : 0);
            }
        }

        public override object RawGet()
        {
            return _value;
        }

        public override void RawSet(object value)
        {
            Set(Convert.ToBoolean(value));
        }
    }
}
