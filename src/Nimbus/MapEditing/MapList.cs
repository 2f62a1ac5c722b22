namespace Nimbus.MapEditing
{
    /// <summary>
    /// The playable maps, by scene name, in the order the game settings offer them.
    /// </summary>
    public static class MapList
    {
        private static readonly string[] Maps = { "Hills", "Lagoon", "Planet" };

        public static string[] GetMaps()
        {
            return (string[]) Maps.Clone();
        }
    }
}
