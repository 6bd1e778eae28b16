/*
 * Building with no Interact override, so being near it only advances its counters.
 */
using App.Global;
using App.Utils;

namespace App.Buildings
{
    public class House : Building
    {
        public House(float x, float y) : base(x, y, null, "House", TriggerType.WhileNearby)
        {
        }
    }
}
