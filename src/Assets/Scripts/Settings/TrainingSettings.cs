/// <summary>
/// The game settings of a training session: the bots, and the bunny the players take. It plays the hidden training mode.
/// </summary>
public class TrainingSettings : GameSettings
{
    public readonly IntSetting BotCount;

    public readonly IntSetting BunnyType;

    public RandomAIPlayer AIPrefab { get; set; }

    public TrainingSettings()
    {
        BotCount = Registry.Int("Training.BotCount", 3, 1, 7);
        BunnyType = Registry.Int("Training.BunnyType", 0, 0, MenuPlayerSlot.BunnyNames.Length - 1);
        BunnyType.Choices = MenuPlayerSlot.BunnyNames;
        GameModeOverride = TrainingMode.Id;
    }

    public override GameSettings Clone()
    {
        var clone = (TrainingSettings) base.Clone();
        clone.AIPrefab = AIPrefab;
        return clone;
    }

    protected override GameSettings CreateSelf()
    {
        return new TrainingSettings();
    }
}
