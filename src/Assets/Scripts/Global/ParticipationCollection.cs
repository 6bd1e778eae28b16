/*
 * Deserialization target that holds the participation list read from the JSON field
 * "goodParticipations".
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using App.Global;

namespace App.Global
{
    [System.Serializable]
    public class ParticipationCollection
    {
        [JsonProperty("goodParticipations")]
        public List<Participation> Participations { get; set; }
    }
}
