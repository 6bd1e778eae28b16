/*
 * Base for held items: stores a type string and has a virtual Use that returns true unless a
 * subclass overrides it.
 */
namespace App.Items
{
    public class Item
    {
        public string Type { get; set; }
        public Item(string type)
        {
            this.Type = type;
        }

        public virtual bool Use()
        {
            return true;
        }
    }
}
