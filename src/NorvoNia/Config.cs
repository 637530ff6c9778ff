/*
 * Holds the two settings read from config.json, mapped to camelCase JSON keys.
 */
namespace NorvoNia
{
    using Newtonsoft.Json;

    public class Config
    {
        [JsonProperty("itemDropChance")]
        public float ItemDropChance { get; set; }

        [JsonProperty("relationPenalty")]
        public int RelationPenalty { get; set; }
    }
}
