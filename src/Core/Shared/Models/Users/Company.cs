/*
 * Company model whose JSON keys are Id plus names prefixed with Company.
 */
using System;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Users
{
    public sealed class Company
    {
        /// <summary>
        /// Every new instance gets a fresh Guid; Newtonsoft calls this constructor first and then
        /// overwrites Id when the JSON carries one.
        /// </summary>
        public Company()
        {
            Id = Guid.NewGuid();
        }

        [JsonProperty("Id")]
        public Guid Id { get; set; }

        [JsonProperty("CompanyName")]
        public string Name { get; set; } = null!;

        [JsonProperty("CompanyCode")]
        public string Code { get; set; } = null!;

        [JsonProperty("CompanyInitials")]
        public string Initials { get; set; }

        [JsonProperty("CompanyCulture")]
        public string Culture { get; set; } = null!;

        [JsonProperty("CompanyUploadEmail")]
        public string Email { get; set; }
    }
}
