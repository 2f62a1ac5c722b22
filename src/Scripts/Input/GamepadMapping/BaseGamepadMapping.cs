/*
 * Describes how one controller's raw Unity joystick buttons and analog axes map onto the game's
 * InputType values. Derived constructors fill a table indexed by InputType through Add and
 * AddAxis, and set the name, platform and joystick-name filters. A later Add for the same input
 * overwrites the earlier one, so subclasses can replace inherited entries. IsSupported,
 * MatchesName and MatchesLastResortRegex serve for choosing a mapping. Get then returns each
 * input's Mapping, whose Source reads the joystick through Unity's Input API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public abstract class BaseGamepadMapping {
    /// <summary>
    /// Empty marker base; users of a Mapping must test the concrete type to read it.
    /// </summary>
    public abstract class Source { }

    public class AxisSource : Source
    {
        private readonly int _number;

        public AxisSource(int number)
        {
            _number = number;
        }

        public float GetRawValue(int joystick)
        {
            // Builds names such as "joystick 1 analog 3"; each such axis must be defined in the
            // project's input settings for GetAxisRaw to read it.
            var axis = string.Format("joystick {0} analog {1}", joystick, _number);
            return Input.GetAxisRaw(axis);
        }
    }

    public class ButtonSource : Source
    {
        private readonly int _number;

        public ButtonSource(int number)
        {
            _number = number;
        }

        public bool IsHeld(int joystick)
        {
            return Input.GetKey(Name(joystick));
        }

        public bool IsDown(int joystick)
        {
            return Input.GetKeyDown(Name(joystick));
        }

        public bool IsUp(int joystick)
        {
            return Input.GetKeyUp(Name(joystick));
        }

        private string Name(int joystick)
        {
            // Unity key-name form: joystick 2 with button 0 gives "joystick 2 button 0".
            return string.Format("joystick {0} button {1}", joystick, _number);
        }
    }

    public class Mapping
    {
        public bool Invert;
        /// <summary>
        /// Both ranges default to the full -1..1 span; Create replaces them only when a range is
        /// passed.
        /// </summary>
        public MappedRange SourceRange = MappedRange.MinusOneToOne;
        public MappedRange TargetRange = MappedRange.MinusOneToOne;
        public Source Source;
    }

    private float _lowerDeadZone;
    private readonly Mapping[] _mapped;
    private float _upperDeadZone;

    protected BaseGamepadMapping()
    {
        Name = string.Empty;
        Meta = string.Empty;
        _lowerDeadZone = 0.3f;
        _upperDeadZone = 1;
        // One slot per InputType up to Last; unmapped slots stay null, which Get returns and
        // GetSupported skips.
        _mapped = new Mapping[(int) InputType.Last + 1];
        SupportedPlatforms = new string[0];
        ExcludePlatforms = new string[0];
        JoystickNames = new string[0];
        JoystickRegex = new string[0];
        LastResortRegex = null;
    }

    public string Name { get; protected set; }

    public string Meta { get; protected set; }

    protected string[] SupportedPlatforms { get; set; }

    protected string[] ExcludePlatforms { get; set; }

    protected string[] JoystickNames { get; set; }

    protected string[] JoystickRegex { get; set; }

    protected string LastResortRegex { get; set; }

    public float LowerDeadZone
    {
        get
        {
            return _lowerDeadZone;
        }

        protected set
        {
            // Clamped to 0..1, so a derived class cannot store an out-of-range dead zone.
            _lowerDeadZone = Mathf.Clamp01(value);
        }
    }

    public float UpperDeadZone
    {
        get
        {
            return _upperDeadZone;
        }

        protected set
        {
            _upperDeadZone = Mathf.Clamp01(value);
        }
    }

    public IEnumerable<InputType> Supported
    {
        get
        {
            return GetSupported();
        }
    }

    public bool IsSupported(string platform)
    {
        // Exclusions win over inclusions. Entries are uppercased but platform is not, so only an
        // uppercase platform string can match; "WINDOWS 7" is excluded by "Windows 7".
        var isExcluded = ExcludePlatforms.Any(excluded => platform.Contains(excluded.ToUpper()));
        if (isExcluded)
        {
            return false;
        }

        // An empty include list accepts every platform that was not excluded.
        return SupportedPlatforms.Length == 0 || SupportedPlatforms.Any(included => platform.Contains(included.ToUpper()));
    }

    public bool MatchesName(string joystickName)
    {
        // Exact names compare ignoring case. The regexes are unanchored, so a pattern matches
        // anywhere in the name.
        var exactMatch = JoystickNames.Contains(joystickName, StringComparer.OrdinalIgnoreCase);

        var regexMatch = JoystickRegex.Any(t => Regex.IsMatch(joystickName, t, RegexOptions.IgnoreCase));

        return exactMatch || regexMatch;
    }

    public bool MatchesLastResortRegex(string joystickName)
    {
        // A null pattern means this mapping never matches as a last resort.
        return LastResortRegex != null && Regex.IsMatch(joystickName, LastResortRegex, RegexOptions.IgnoreCase);
    }

    public override string ToString()
    {
        return Name;
    }

    public Mapping Get(InputType input)
    {
        return _mapped[(int)input];
    }

    protected Mapping Create(Source source, bool invert = false, MappedRange sourceRange = null,
        MappedRange targetRange = null)
    {
        var mapping = new Mapping {Source = source, Invert = invert};
        if (sourceRange != null)
        {
            mapping.SourceRange = sourceRange;
        }
        if (targetRange != null)
        {
            mapping.TargetRange = targetRange;
        }

        return mapping;
    }

    protected void Add(InputType input, Source source, bool invert = false, MappedRange sourceRange = null,
        MappedRange targetRange = null)
    {
        // Overwrites any earlier entry for the same input.
        _mapped[(int)input] = Create(source, invert, sourceRange, targetRange);
    }

    protected void AddAxis(InputType axis, InputType negative, InputType positive, Source source, bool invert = false)
    {
        // The two half-axis inputs read opposite halves of the source, and both rescale to 0..1.
        // invert swaps which half feeds the negative input, while only the full axis carries the
        // invert flag itself.
        var sourceRangeNeg = invert ? MappedRange.ZeroToOne : MappedRange.ZeroToMinusOne;
        var sourceRangePos = invert ? MappedRange.ZeroToMinusOne : MappedRange.ZeroToOne;

        Add(axis, source, invert);
        Add(negative, source, false, sourceRangeNeg, MappedRange.ZeroToOne);
        Add(positive, source, false, sourceRangePos, MappedRange.ZeroToOne);
    }

    private IEnumerable<InputType> GetSupported()
    {
        // Reads the table at enumeration time and yields mapped inputs in InputType order.
        for (var idx = 0; idx < _mapped.Length; idx++)
        {
            if (_mapped[idx] == null)
            {
                continue;
            }

            yield return (InputType)idx;
        }
    }
}
