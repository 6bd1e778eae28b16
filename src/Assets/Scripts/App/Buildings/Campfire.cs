/*
 * Building that heals: each time it fires near a person, Life rises by 0.1, with no cap here.
 */
using App.Global;
using App.Utils;

namespace App.Buildings
{
    public class Campfire : Building
    {
        public Campfire(float x, float y) : base(x, y, null, "Campfire", TriggerType.WhileNearby)
        {
        }

        public override void Interact(Participation participation)
        {
            participation.Person.Life += 0.1;
        }
    }
}
