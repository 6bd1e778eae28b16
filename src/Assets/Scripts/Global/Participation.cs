/*
 * Pairs a participant id with a JSON payload and keeps a typed Person in step with the payload's
 * "Person" entry. Setting Data parses Person from the payload, and setting Person writes it back
 * into the payload. Data must therefore be set before Person, which is the order the constructor
 * follows.
 */
using Newtonsoft.Json.Linq;
using App.Creatures;
using App.Items;
using Newtonsoft.Json;

namespace App.Global
{
    [System.Serializable]
    public class Participation
    {
        private JObject _data;
        private Person _person;
        public int Id { get; set; }
        public bool Finished { get; set; } = false;
        public JObject Data
        {
            get
            {
                return this._data;
            }
            set
            {
                this._data = value;
                if (_data.ContainsKey("Person"))
                {
                    this.Person = _data["Person"].ToObject<Person>();
                }
            }
        }

        /// <summary>
        /// Person is excluded from serialization because its contents already travel inside Data.
        /// </summary>
        [JsonIgnore]
        public Person Person
        {
            get
            {
                return this._person;
            }
            set
            {
                this._person = value;
                this._data["Person"] = JObject.FromObject(this._person);
            }
        }

        public Participation(int id, JObject data)
        {
            this.Id = id;
            this.Data = data;
            this.Person = Data["Person"].ToObject<Person>();
        }

        /// <summary>
        /// Changing Person's fields directly does not run the Person setter, so callers use this
        /// method to copy those changes into Data before sending it.
        /// </summary>
        public void PushPersonToData()
        {
            this._data["Person"] = JObject.FromObject(this.Person);
        }

        public override string ToString()
        {
            return $"id -> {this.Id}, GameObject -> {this.Person.GameObject}, Person -> {this.Person}, RightHand -> {this.Person.RightHandItem}";
        }
    }
}
