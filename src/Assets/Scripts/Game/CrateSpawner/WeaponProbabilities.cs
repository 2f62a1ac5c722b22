/// <summary>The user's override of the crate spawner's weapon probabilities.</summary>
public class WeaponProbabilities : IOverride
{
}
