/*
 * Turns a player's bound input devices into the per-frame move, aim, jump and button states a pawn
 * reads. Initialize must run first to find the input services and choose devices. Each Update then
 * polls every binding across those devices, makes the first device with non-zero input the active
 * one and takes its sensitivities. Moves are clamped to the unit circle, aim is an accumulated
 * position scaled per input source and by weapon zoom, and jump is read from the vertical move
 * axis. Update does nothing until Profile, Initialize and a pawn are all in place.
 */
using System;
using System.Linq;
using UnityEngine;

public class PlayerPawnController : PawnController
{
	/// <summary>
	/// Jump means vertical move input of at least 0.25; pushing up to 0.3 jumps, while 0.2 doesn't.
	/// </summary>
	private const float JumpThreshold = 0.25f;

	private InputBroker _inputBroker;

	private InputScaler _inputScaler;

	private BoundAxisState _moveX;

	private BoundAxisState _moveY;

	private BoundAxisState _aimX;

	private BoundAxisState _aimY;

	private ScalarInputState _interact;

	private ScalarInputState _fire;

	private ScalarInputState _altFire;

	private ScalarInputState _reload;

	private ScalarInputState _quickEquip;

	private ScalarInputState _nextWeapon;

	private ScalarInputState _prevWeapon;

	private float _userMoveSensitivity;

	private float _userAimSensitivity;

	private Vector2 _moveVector;

	private Vector2 _lastMoveVector;

	private DeviceId[] _devices;

	private BaseInputDevice _activeDevice;

	private Settings _settings;

	private Vector2 _aimPosition;

	public override Pawn Pawn
	{
		get
		{
			return base.Pawn;
		}
		set
		{
			base.Pawn = value;
			// A new pawn's aim resets to one unit ahead in its facing direction, dropping the old
			// accumulated aim.
			if (this.Pawn)
			{
				this._aimPosition = Vector2.right * this.Pawn.Direction;
			}
		}
	}

	public PlayerProfile Profile { get; set; }

	public override InputSource Source
	{
		get
		{
			return this._activeDevice.SourceType;
		}
	}

	public override Vector2 InputMove
	{
		get
		{
			return this._moveVector;
		}
	}

	public override Vector2 InputAimPosition
	{
		get
		{
			return this._aimPosition;
		}
	}

	/// <summary>
	/// Down and Up are edges, true only on the frame the value crosses the threshold compared with
	/// the previous frame; Held leaves out that first frame.
	/// </summary>
	public override bool InputJumpDown
	{
		get
		{
			return this._lastMoveVector.y < JumpThreshold && this._moveVector.y >= JumpThreshold;
		}
	}

	public override bool InputJumpHeld
	{
		get
		{
			return !this.InputJumpDown && this._moveVector.y >= JumpThreshold;
		}
	}

	public override bool InputJumpUp
	{
		get
		{
			return this._lastMoveVector.y >= JumpThreshold && this._moveVector.y < JumpThreshold;
		}
	}

	public override bool InputInteractDown
	{
		get
		{
			return this._interact.IsDown;
		}
	}

	public override bool InputInteractHeld
	{
		get
		{
			return this._interact.IsHeld;
		}
	}

	public override bool InputInteractUp
	{
		get
		{
			return this._interact.IsUp;
		}
	}

	public override bool InputFireDown
	{
		get
		{
			return this._fire.IsDown;
		}
	}

	public override bool InputFireHeld
	{
		get
		{
			return this._fire.IsHeld;
		}
	}

	public override bool InputFireUp
	{
		get
		{
			return this._fire.IsUp;
		}
	}

	public override bool InputFireAltDown
	{
		get
		{
			return this._altFire.IsDown;
		}
	}

	public override bool InputFireAltHeld
	{
		get
		{
			return this._altFire.IsHeld;
		}
	}

	public override bool InputFireAltUp
	{
		get
		{
			return this._altFire.IsUp;
		}
	}

	public override bool InputQuickEquip
	{
		get
		{
			return this._quickEquip.IsDown;
		}
	}

	public override bool InputWeaponNext
	{
		get
		{
			return this._nextWeapon.IsDown;
		}
	}

	public override bool InputWeaponPrev
	{
		get
		{
			return this._prevWeapon.IsDown;
		}
	}

	public override bool InputWeaponReload
	{
		get
		{
			return this._reload.IsDown;
		}
	}

	public void Initialize()
	{
		this._inputBroker = InputBroker.Find();
		this._inputScaler = Singleton<InputScaler>.Find();
		this._settings = Singleton<Settings>.Find();
		this._moveX = new BoundAxisState();
		this._moveY = new BoundAxisState();
		this._aimX = new BoundAxisState();
		this._aimY = new BoundAxisState();
		this._interact = new ScalarInputState();
		this._fire = new ScalarInputState();
		this._altFire = new ScalarInputState();
		this._reload = new ScalarInputState();
		this._quickEquip = new ScalarInputState();
		this._nextWeapon = new ScalarInputState();
		this._prevWeapon = new ScalarInputState();
		this._moveVector = Vector2.zero;
		this._lastMoveVector = Vector2.zero;
		this._userMoveSensitivity = 1f;
		this._userAimSensitivity = 1f;
		// A profile bound to one device reads only that device; otherwise every device the broker
		// knows is polled. The first device listed starts as the active one, so the list must not
		// be empty.
		if (this.Profile != null && this.Profile.DeviceId.HasValue)
		{
			this._devices = new DeviceId[]
			{
				this.Profile.DeviceId.Value
			};
		}
		else
		{
			this._devices = this._inputBroker.Devices.Keys.ToArray();
		}
		this._activeDevice = this._inputBroker.Devices[this._devices[0]];
	}

	/// <summary>
	/// Returns true when the axis reports non-zero input, which UpdateState uses to pick the
	/// device.
	/// </summary>
	private bool UpdateAxis(BoundAxisState axis, BindingTable.Binding negative, BindingTable.Binding positive)
	{
		axis.UpdateWithBinding(this._inputBroker, this, this.Profile.Filter, negative, positive);
		return !axis.IsZero;
	}

	private bool UpdateButton(ScalarInputState state, BindingTable.Binding button)
	{
		state.UpdateWithBinding(this._inputBroker, this, this.Profile.Filter, button);
		return !state.IsZero;
	}

	private void UpdateState(Func<BindingTable, bool> updateWithTable)
	{
		// Devices are tried in order and the first one with input wins, so earlier devices take
		// priority; with no input anywhere, the active device and sensitivities stay unchanged.
		foreach (DeviceId deviceId in this._devices)
		{
			BindingTable bindingTable = Settings.GetBindingTable(deviceId, this._settings);
			if (updateWithTable(bindingTable))
			{
				this._userMoveSensitivity = bindingTable.MoveSensitivity;
				this._userAimSensitivity = bindingTable.AimSensitivity;
				this._activeDevice = this._inputBroker.Devices[deviceId];
				return;
			}
		}
	}

	private Vector2 GetMoveVector()
	{
		Vector2 vector = new Vector2(this._moveX.Value, this._moveY.Value);
		// With keyboard-only input or no source, the move passes through MathExt.Smooth with last
		// frame's vector and the sensitivity; pads use the raw value, and other sources are scaled
		// by the sensitivity.
		if (this.Source == InputSource.None || this.Source == InputSource.KeyboardOnly)
		{
			vector = new Vector2(MathExt.Smooth(vector.x, this._lastMoveVector.x, this._userMoveSensitivity), MathExt.Smooth(vector.y, this._lastMoveVector.y, this._userMoveSensitivity));
		}
		else if (this.Source != InputSource.Pad)
		{
			vector *= this._userMoveSensitivity;
		}
		return vector;
	}

	private Vector2 GetAimVector()
	{
		Vector2 vector = new Vector2(this._aimX.Value, this._aimY.Value);
		return vector * this._userAimSensitivity;
	}

	private void UpdateAimPosition(Vector2 aimVector)
	{
		float zoom;
		// In zoom mode the weapon's zoom divides the aim speed, so a higher zoom gives finer aim.
		// Pressing alt fire snaps the aim to the pawn's current aim angle at the weapon's computed
		// zoom ratio.
		if (this.ZoomMode)
		{
			Weapon currentWeapon = this.Pawn.Inventory.CurrentWeapon;
			if (this.InputFireAltDown)
			{
				this._aimPosition = Quaternion.Euler(0f, 0f, -this.Pawn.Direction * this.Pawn.AimAngle) * Vector2.right * (this.Pawn.Direction * currentWeapon.CalcZoom() / currentWeapon.Zoom);
			}
			zoom = currentWeapon.Zoom;
		}
		else
		{
			zoom = Weapon.DefaultZoom;
		}
		// A source not listed here, such as None, adds no aim movement; the clamp below still
		// applies.
		switch (this.Source)
		{
		case InputSource.KeyboardMouse:
			aimVector *= this._inputScaler.MouseScale / zoom;
			this._aimPosition += aimVector;
			break;
		case InputSource.KeyboardOnly:
			aimVector *= this._inputScaler.KeyboardScale / zoom;
			this._aimPosition += aimVector;
			break;
		case InputSource.Pad:
			// Squares each pad axis while keeping its sign, which softens small tilts: 0.5 becomes
			// 0.25 and -0.5 becomes -0.25.
			aimVector.x *= aimVector.x * Mathf.Sign(aimVector.x);
			aimVector.y *= aimVector.y * Mathf.Sign(aimVector.y);
			aimVector *= this._inputScaler.PadScale / zoom;
			this._aimPosition += aimVector;
			break;
		}
		this._aimPosition = this.ClampVector(this._aimPosition);
		// A zero aim position is nudged slightly upward so there is always a direction to aim in.
		if (this._aimPosition == Vector2.zero)
		{
			this._aimPosition = new Vector2(0f, 0.001f);
		}
	}

	private void UpdateMove(Vector2 moveVector)
	{
		this._moveVector = this.ClampVector(moveVector);
	}

	/// <summary>
	/// Vectors longer than 1 are scaled to length 1, so (1, 1) becomes about (0.707, 0.707);
	/// shorter vectors pass unchanged.
	/// </summary>
	private Vector2 ClampVector(Vector2 vector)
	{
		if (vector != Vector2.zero)
		{
			float magnitude = vector.magnitude;
			if (magnitude > 1f)
			{
				vector /= magnitude;
			}
		}
		return vector;
	}

	private void Update()
	{
		if (this.Profile == null || this._inputBroker == null || !this.Pawn)
		{
			return;
		}
		// Each binding is resolved separately, so move and fire can come from different devices in
		// the same frame; the last call that finds input sets the active device and the
		// sensitivities used below.
		this.UpdateState(t => this.UpdateAxis(this._moveX, t.MoveLeft, t.MoveRight));
		this.UpdateState(t => this.UpdateAxis(this._moveY, t.MoveDown, t.MoveUp));
		this.UpdateState(t => this.UpdateAxis(this._aimX, t.AimLeft, t.AimRight));
		this.UpdateState(t => this.UpdateAxis(this._aimY, t.AimDown, t.AimUp));
		this.UpdateState(t => this.UpdateButton(this._interact, t.Interact));
		this.UpdateState(t => this.UpdateButton(this._fire, t.Fire));
		this.UpdateState(t => this.UpdateButton(this._altFire, t.AltFire));
		this.UpdateState(t => this.UpdateButton(this._reload, t.Reload));
		this.UpdateState(t => this.UpdateButton(this._quickEquip, t.QuickEquip));
		this.UpdateState(t => this.UpdateButton(this._nextWeapon, t.NextWeapon));
		this.UpdateState(t => this.UpdateButton(this._prevWeapon, t.PrevWeapon));
		// Last frame's move is saved before the new one is computed, so jump edges and keyboard
		// smoothing compare against the previous frame; moving this line breaks both.
		this._lastMoveVector = this._moveVector;
		this.UpdateAimPosition(this.GetAimVector());
		this.UpdateMove(this.GetMoveVector());
	}
}
