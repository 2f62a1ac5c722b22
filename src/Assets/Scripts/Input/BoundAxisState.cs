/// <summary>
/// Two bound inputs provide +/- values for an axis state.
/// </summary>
public class BoundAxisState
{
    /// <summary>
    /// Both sides are built with the public constructor, never as the shared Empty instance, so
    /// UpdateWithBinding can always write into them.
    /// </summary>
    public readonly ScalarInputState Negative;
    public readonly ScalarInputState Positive;
    
    public BoundAxisState()
    {
        Negative = new ScalarInputState();
        Positive = new ScalarInputState();
    }

    public bool IsZero { get { return Negative.IsZero && Positive.IsZero; } }
    
    public float Value
    {
        // Negative input takes precedence over positive input.
        get
        {
            if (!Negative.IsZero)
            {
                return -Negative.Value;
            }
            return Positive.Value;
        }
    }
    
    public float RawValue
    {
        get
        {
            // Picks the side by the same IsZero test as Value, which ignores raw values, so a
            // negative side with only a non-zero RawValue yields the positive raw value.
            if (!Negative.IsZero)
            {
                return -Negative.RawValue;
            }
            return Positive.RawValue;
        }
    }

    /// <summary>
    /// Both sides use the same sender and filter, so an ownership lock held by another object
    /// empties the whole axis.
    /// </summary>
    public void UpdateWithBinding(InputBroker broker, object sender, DeviceFilter filter, BindingTable.Binding negative, BindingTable.Binding positive)
    {
       Negative.UpdateWithBinding(broker, sender, filter, negative);
       Positive.UpdateWithBinding(broker, sender, filter, positive);
    }
}
