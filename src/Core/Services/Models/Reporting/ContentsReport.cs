/*
 * Stores a report in SQLite and JSON that links a claim to asset categories by Guid.
 */
using System;
using Lightning.MAUI.Core.Shared.Models.Claims;
using Newtonsoft.Json;
using SQLite;
namespace Lightning.MAUI.Core.Services.Models.Reporting
{
    
    public sealed class ContentsReport : IContentsReport, ISharedModel
    {
        /// <summary>
        /// Each new instance gets a fresh Guid key unless one is assigned.
        /// </summary>
        [PrimaryKey]
        [JsonProperty]
        public Guid Id { get; set; } = Guid.NewGuid();
        [JsonProperty]
        public Guid ClaimId { get; set; }
        [JsonProperty]
        public Guid AssetCategoryId { get; set; }
        [JsonProperty]
        public Guid ClaimAssetCategoryId { get; set; }
        /// <summary>
        /// Left out of both storage and JSON, so only ClaimId keeps the link.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public Claim? Claim { get; set; }
    }
}
