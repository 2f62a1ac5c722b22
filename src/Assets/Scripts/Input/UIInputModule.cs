/*
 * Replaces the standard module's axis and button reading with InputBroker queries for arrows, both
 * sticks, the D-pad, Enter/Escape and pad A/B. Input is sampled only inside ShouldActivateModule,
 * which compares each sample with the previous one to find new presses. Process then sends an
 * update event, then a move, then submit or cancel, stopping at the first that is used. Held moves
 * repeat after a first delay, then at a shorter interval. Queries pass this module as sender, so
 * they read nothing while another object owns the broker.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIInputModule : StandaloneInputModule
{
    /// <summary>
    /// Axis components at or below this magnitude are dropped. The same value is the dead zone
    /// passed to GetAxisEventData.
    /// </summary>
    private const float AnalogMoveThreshold = 0.5f;
    private const float MoveRepeatFirstDuration = 0.8f;
    private const float MoveRepeatDelayDuration = 0.2f;
    
    private InputBroker _inputBroker;
    
    private Vector2 _thisVectorState;
    private Vector2 _lastVectorState;
    private bool _thisSubmitState;
    private bool _lastSubmitState;
    private bool _thisCancelState;
    /// <summary>
    /// Realtime stamp after which a still-held move counts as pressed again; it is reset to 0
    /// whenever the vector is released.
    /// </summary>
    private float _nextMoveRepeatTime;
    private float _lastVectorPressedTime;
    private bool _lastCancelState;
    
    private BindingTable.Binding _moveLeft;
    private BindingTable.Binding _moveRight;
    private BindingTable.Binding _moveUp;
    private BindingTable.Binding _moveDown;
    private BindingTable.Binding _submit;
    private BindingTable.Binding _cancel;
    
    private BoundAxisState _moveX;
    private BoundAxisState _moveY;
    
    public GameObject DefaultReceiver { get; set; }

    private bool VectorIsPressed { get { return _thisVectorState != Vector2.zero; } }
    private bool VectorIsReleased { get { return _thisVectorState == Vector2.zero; } }
    /// <summary>
    /// True only on the sample where the bound button reports down and the previous sample did not,
    /// so one press activates once.
    /// </summary>
    private bool SubmitWasPressed { get { return _thisSubmitState && _thisSubmitState != _lastSubmitState; } }
    private bool CancelWasPressed { get { return _thisCancelState && _thisCancelState != _lastCancelState; } }
    /// <summary>
    /// Example with the stick held from t=10: the first sample sets the repeat time to 10.8 and
    /// reports a press because the last vector was zero. At 10.85 it reports again, and the move
    /// pushes the time to 11.05, so repeats then follow every 0.2 s.
    /// </summary>
    private bool VectorWasPressed
    {
        get
        {
            // Repeat once the repeat delay has passed.
            if (VectorIsPressed && Time.realtimeSinceStartup > _nextMoveRepeatTime)
            {
                return true;
            }

            // First vector activation.
            return VectorIsPressed && _lastVectorState == Vector2.zero;
        }
    }

    protected override void Awake()
    {
        _inputBroker = InputBroker.Find();
        
        // Each direction is bound to its arrow key, both sticks and the D-pad. The broker returns
        // the first of these that is non-zero, checking each device in this order.
        _moveLeft  = new BindingTable.Binding(InputType.KeyLeftArrow, InputType.PadLeftStickLeft, InputType.PadRightStickLeft, InputType.PadDPadLeft);
        _moveRight = new BindingTable.Binding(InputType.KeyRightArrow, InputType.PadLeftStickRight, InputType.PadRightStickRight, InputType.PadDPadRight);
        _moveUp    = new BindingTable.Binding(InputType.KeyUpArrow, InputType.PadLeftStickUp, InputType.PadRightStickUp, InputType.PadDPadUp);
        _moveDown  = new BindingTable.Binding(InputType.KeyDownArrow, InputType.PadLeftStickDown, InputType.PadRightStickDown, InputType.PadDPadDown);
        _submit    = new BindingTable.Binding(InputType.KeyEnter, InputType.PadA);
        _cancel    = new BindingTable.Binding(InputType.KeyEscape, InputType.PadB);
        
        _moveX = new BoundAxisState();
        _moveY = new BoundAxisState();
        
        base.Awake();
    }
    
    private void UpdateButtons()
    {
        _lastSubmitState = _thisSubmitState;
        _lastCancelState = _thisCancelState;
        _thisSubmitState = _inputBroker.GetState(this, DeviceFilter.Any, _submit.Bound).IsDown;
        _thisCancelState = _inputBroker.GetState(this, DeviceFilter.Any, _cancel.Bound).IsDown;
    }
    
    private void UpdateVector()
    {
        _lastVectorState = _thisVectorState;
        _thisVectorState = Vector2.zero;
        // The negative sides are left and down, so x grows rightward and y upward. If both sides
        // of an axis are active, left or down wins.
        _moveX.UpdateWithBinding(_inputBroker, this, DeviceFilter.Any, _moveLeft, _moveRight);
        _moveY.UpdateWithBinding(_inputBroker, this, DeviceFilter.Any, _moveDown, _moveUp);

        var x = _moveX.Value;
        var y = _moveY.Value;
        
        // Each axis is kept only if it passes the threshold on its own, so a stick at (0.6, 0.3)
        // yields (0.6, 0).
        if (x > AnalogMoveThreshold || x < -AnalogMoveThreshold)
        {
            _thisVectorState.x = x;
        }
        
        if (y > AnalogMoveThreshold || y < -AnalogMoveThreshold)
        {
            _thisVectorState.y = y;
        }
        
        if (VectorIsReleased)
        {
            _nextMoveRepeatTime = 0;
        }

        if (!VectorIsPressed)
        {
            return;
        }

        // If vector is pressed, but was just released, do not enforce first delay.
        const float ReleaseRepeatThreshold = 0.100f;
        // Only a fresh press sets the repeat time. A press within 0.1 s of the last held sample
        // waits 0.2 s instead of the 0.8 s first delay.
        if (_lastVectorState == Vector2.zero)
        {
            if (Time.realtimeSinceStartup > _lastVectorPressedTime + ReleaseRepeatThreshold)
            {
                _nextMoveRepeatTime = Time.realtimeSinceStartup + MoveRepeatFirstDuration;
            }
            else
            {
                _nextMoveRepeatTime = Time.realtimeSinceStartup + MoveRepeatDelayDuration;
            }
        }
 
        _lastVectorPressedTime = Time.realtimeSinceStartup;
    }
    
    private void UpdateInputState()
    {
        UpdateVector();
        UpdateButtons();
    }

    public override bool IsModuleSupported()
    {
        return true;
    }

    public override bool ShouldActivateModule()
    {
        // A disabled or inactive module does not sample input, so its previous-state fields keep
        // their old values until it runs again.
        if (!enabled || !gameObject.activeInHierarchy)
        {
            return false;
        }

        UpdateInputState();
        
        var shouldActivate = false;

        // Any new submit, cancel or move press, including a repeat, activates the module. The
        // sampling above must come first so these checks see the current sample.
        shouldActivate = shouldActivate || SubmitWasPressed;
        shouldActivate = shouldActivate || CancelWasPressed;
        shouldActivate = shouldActivate || VectorWasPressed;

        return shouldActivate;
    }

    public override void ActivateModule()
    {
        base.ActivateModule();
        var toSelect = eventSystem.currentSelectedGameObject;
        if (!toSelect)
        {
            toSelect = eventSystem.firstSelectedGameObject;
        }
        eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
    }


    public override void Process()
    {
        var usedEvent = SendUpdateEventToSelectedObject();

        if (!eventSystem.sendNavigationEvents)
        {
            return;
        }

        // A move that was used suppresses submit and cancel for this frame.
        if (!usedEvent)
        {
            usedEvent = SendVectorEventToSelectedObject();
        }

        if (!usedEvent)
        {
            SendButtonEventToSelectedObject();
        }
    }

    public void SubmitDefault()
    {
        if (DefaultReceiver == null)
        {
            return;
        }
        var data = GetBaseEventData();
        Execute(ExecuteEvents.submitHandler, data, DefaultReceiver);
    }
    
    public void CancelDefault()
    {
        if (DefaultReceiver == null)
        {
            return;
        }
        var data = GetBaseEventData();
        Execute(ExecuteEvents.cancelHandler, data, DefaultReceiver);
    }

    private bool HasHandler<T>(GameObject selected)
        where T : IEventSystemHandler
    {
        return selected != null && selected.GetComponent<T>() != null;
    }
    
    private void Execute<T>(ExecuteEvents.EventFunction<T> functor, BaseEventData eventData, GameObject @override = null)
        where T : IEventSystemHandler
    {
        // Fail fast if override is specified and has no handler, don't do more work.
        if (@override != null && !HasHandler<T>(@override))
        {
            return;
        }
 
        // Ignore gameobject without handler.
        var gobj = @override;
        // Without an override, the selected object is tried first and DefaultReceiver second; with
        // an override, only that object is used.
        if (gobj == null)
        {
            gobj = eventSystem.currentSelectedGameObject;
            if (!HasHandler<T>(gobj))
            {
                gobj = DefaultReceiver;
            }
            if (!HasHandler<T>(gobj))
            {
                return;
            }
        }
        
        ExecuteEvents.Execute(gobj, eventData, functor);
    }
    
    private bool SendButtonEventToSelectedObject()
    {
        var selected = eventSystem.currentSelectedGameObject ?? DefaultReceiver;
        if (selected == null)
        {
            return false;
        }

        var data = GetBaseEventData();
        // Submit and cancel can both fire in one sample and share this event data. The return
        // value reports whether either handler marked it used.
        if (SubmitWasPressed)
        {
            Execute(ExecuteEvents.submitHandler, data);
        }
        if (CancelWasPressed)
        {
            Execute(ExecuteEvents.cancelHandler, data);
        }
        return data.used;
    }

    private bool SendVectorEventToSelectedObject()
    {
        if (!VectorWasPressed)
        {
            return false;
        }

        var axisEventData = GetAxisEventData(_thisVectorState.x, _thisVectorState.y, AnalogMoveThreshold);
        if (axisEventData.moveDir != MoveDirection.None)
        {
            // With nothing selected, the first move only selects the first selected object instead
            // of navigating.
            if (eventSystem.currentSelectedGameObject == null)
            {
                eventSystem.SetSelectedGameObject(eventSystem.firstSelectedGameObject, GetBaseEventData());
            }
            else
            {
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEventData, ExecuteEvents.moveHandler);
            }
            
            // Moves the next repeat at least one repeat delay ahead, without shortening a longer
            // first delay still pending.
            _nextMoveRepeatTime = Mathf.Max(_nextMoveRepeatTime, Time.realtimeSinceStartup + MoveRepeatDelayDuration);
        }
        return axisEventData.used;
    }
    
    protected override void ProcessMove(PointerEventData pointerEvent)
    {
        var targetGo = pointerEvent.pointerEnter;
        base.ProcessMove(pointerEvent);

        if (targetGo == pointerEvent.pointerEnter)
        {
            return;
        }
        
        // Hovering a new object selects that object, or its nearest ancestor that handles
        // selection, so pointer and navigation selection stay in step.
        var selectable = ExecuteEvents.GetEventHandler<ISelectHandler>(pointerEvent.pointerEnter);
        if (selectable)
        {
            eventSystem.SetSelectedGameObject(selectable, pointerEvent);
        }
    }
}
