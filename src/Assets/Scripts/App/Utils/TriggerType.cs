/*
 * Chooses whether a building fires once per approach or periodically while nearby.
 */
namespace App.Utils
{
    public enum TriggerType
    {
        OneTime,
        WhileNearby
    }
}
