/// <summary>
/// Overwrites a state with the broker's first non-zero result for a binding, or zeros.
/// </summary>
public static class ScalarInputStateExt
{
    public static void UpdateWithBinding(this ScalarInputState state, InputBroker broker, object sender, DeviceFilter filter, BindingTable.Binding binding)
    {
        state.Update(broker.GetState(sender, filter, binding.Bound));
    }
}
