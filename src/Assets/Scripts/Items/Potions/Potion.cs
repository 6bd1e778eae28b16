/*
 * Abstract base for potions; it adds nothing to Item and only passes the type string through.
 */
namespace App.Items.Potions
{
    public abstract class Potion: Item
    {
        public Potion(string type) : base(type) { }
    }
}
