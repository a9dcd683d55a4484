/*
 * Defines three plain enumerations used as shared value sets: ten dome regions, game phases and
 * playable characters.
 */
namespace DomeShift
{
    /// <summary>
    /// The 10 dome regions.
    /// </summary>
    public enum DomeRegion
    {
        Rainforest,
        Ocean,
        MangroveWetlands,
        Savanna,
        Orchard,
        ThornScrub,
        FogDesert,
        Agriculture,
        HumanHabitat,
        Technosphere,
    }

    /// <summary>
    /// Members get implicit integer values from zero in declaration order, so inserting or
    /// reordering members changes their numeric values.
    /// </summary>
    public enum GamePhase
    {
        Title,
        Playing,
        Paused,
        Won,
        Lost,
    }

    public enum PlayableCharacter
    {
        Bud,
        Doyle,
    }
}
