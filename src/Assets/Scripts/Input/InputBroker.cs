/*
 * Reads input by scanning the devices that InputState owns, filtered by a DeviceFilter, and
 * returning the first non-zero state for a list of input types. One object at a time can reserve
 * input. While it holds ownership, every other sender gets ScalarInputState.Empty and the UI
 * EventSystem is switched off. Releasing ownership, or disabling the broker, clears the owner and
 * turns the EventSystem back on.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(InputState))]
public class InputBroker : MonoBehaviour
{
    private InputState _state;
    private EventSystem _eventSystem;
    
    private object _exclusiveOwner;
    
    public Dictionary<DeviceId, BaseInputDevice> Devices { get { return _state.Devices; } }
    
    private ScalarInputState GetStateImpl(object sender, DeviceFilter filter, IEnumerable<InputType> inputs)
    {
        filter = filter ?? DeviceFilter.Any;
        
        // If another object has "reserved" input to itself, return an empty state.
        if (_exclusiveOwner != null && _exclusiveOwner != sender)
        {
            return ScalarInputState.Empty;
        }
        
        // Check all matching devices and return the first non-zero state.
        var devices = _state.Devices.Where(filter.Matches).Select(p => p.Value);
        // The inputs are materialized once because they are walked again for every device; a
        // params array is used as is.
        var inputArray = (inputs as InputType[]) ?? inputs.ToArray();
        // Device-major order: every listed input of the first matching device, in dictionary
        // enumeration order, is tried before any input of the next device.
        foreach (var device in devices)
        {
            foreach (var input in inputArray)
            {
                var state = device.GetState(input);
                if (!state.IsZero)
                {
                    return state;
                }
            }
        }
        return ScalarInputState.Empty;
    }
    
    public ScalarInputState GetState(object sender, DeviceFilter filter, params InputType[] inputs)
    {
        return GetStateImpl(sender, filter, inputs);
    }
    
    public ScalarInputState GetState(object sender, DeviceFilter filter, IEnumerable<InputType> inputs)
    {
        return GetStateImpl(sender, filter, inputs);
    }

    public bool TakeOwnership(object sender)
    {
        if (_exclusiveOwner != null && _exclusiveOwner != sender)
        {
            Debug.LogFormat("InputBroker: {0} tried to take ownership, but {1} has it", sender, _exclusiveOwner);
            return false;
        }
        
        // Disables the EventSystem so UI navigation stops while the owner holds input; the same
        // sender may call this again and succeed.
        ResetInputState(false);
        _exclusiveOwner = sender;
        return true;
    }

    public bool ReleaseOwnership(object sender)
    {
        if (_exclusiveOwner != null && _exclusiveOwner != sender)
        {
            Debug.LogFormat("InputBroker: {0} tried to release ownership, but {1} has it", sender, _exclusiveOwner);
            return false;
        }
        
        // Also succeeds when nobody holds ownership. Every success clears the owner and re-enables
        // the EventSystem.
        ResetInputState(true);
        return true;
    }

    public static InputBroker Find()
    {
        // Returns the first broker found in the scene, otherwise creates a new active one.
        var broker = FindObjectOfType<InputBroker>();
        if (broker == null)
        {
            var go = new GameObject("Input Broker", typeof(InputBroker));
            go.SetActive(true);
            broker = go.GetComponent<InputBroker>();
        }
        return broker;
    }
    
    private void ResetInputState(bool enableEvents)
    {
        _exclusiveOwner = null;
        if (_eventSystem)
        {
            _eventSystem.enabled = enableEvents;
        }        
    }

    private void Awake()
    {
        _state = GetComponent<InputState>();
        _eventSystem = FindObjectOfType<EventSystem>();
    }
    
    private void OnDisable()
    {
        // Keeps a disabled broker from leaving the EventSystem switched off or a stale owner in
        // place.
        ResetInputState(true);
    }
}
