/*
 * Work code mapped from upper-case JSON keys: code, description, type, a flag for whether a
 * description is required, minimum and maximum amounts, and a transaction type.
 */
using Lightning.MAUI.Core.Shared.Serialization;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.TimeNotesExpenses
{
    public class WorkCode
    {
        [JsonProperty("CODE")]
        public virtual string Id { get; set; }

        [JsonProperty("COD_DES")]
        public string Description { get; set; } = null!;

        [JsonProperty("COD_TYP")]
        public WorkCodeType WorkCodeType { get; set; }

        /// <summary>
        /// The flag arrives as Y or N; YesNoFlagConverter reads only an exact Y as true, so N,
        /// blanks and any other text become false.
        /// </summary>
        [JsonProperty("DESC_FLG")]
        [JsonConverter(typeof(YesNoFlagConverter))]
        public bool IsDescriptionRequired { get; set; }

        [JsonProperty("MIN_AMT")]
        public decimal MinimumValue { get; set; }

        [JsonProperty("MAX_AMT")]
        public decimal MaximumValue { get; set; }

        [JsonProperty("TRN_TYP")]
        public string TransactionType { get; set; }
    }
}
