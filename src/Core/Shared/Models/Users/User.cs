/*
 * Data record for a user's profile and contact details, mapped to JSON by Newtonsoft.Json; most
 * keys carry a "User" prefix, while Id and Alias keep their property names.
 */
using Newtonsoft.Json;
using System;

namespace Lightning.MAUI.Core.Shared.Models.Users
{
    /// <summary>
    /// Class User
    /// </summary>
    public class User
    {
        /// <summary>
        /// Starts as a fresh random Guid, so an instance built without JSON still has a distinct
        /// Id.
        /// </summary>
        [JsonProperty("Id")]
        public virtual Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// The JSON key UserXactId, not the property name, is what serialized output contains and
        /// what input must use.
        /// </summary>
        [JsonProperty("UserXactId")]
        public string XactId { get; set; }

        [JsonProperty("UserAdjuster")]
        public string Adjuster { get; set; }

        [JsonProperty("UserCompany")]
        public string Company { get; set; }

        [JsonProperty("Alias")]
        public string Alias { get; set; }

        [JsonProperty("UserEmail")]
        public string Email { get; set; }

        [JsonProperty("UserDirectPhoneNumber")]
        public string DirectPhoneNumber { get; set; }

        [JsonProperty("UserFaxNumber")]
        public string FaxNumber { get; set; }

        [JsonProperty("UserTitle")]
        public string Title { get; set; }

        [JsonProperty("UserName")]
        public string Name { get; set; }

        [JsonProperty("UserMobilePhoneNumber")]
        public string MobilePhoneNumber { get; set; }

        [JsonProperty("UserOfficeAddress")]
        public string OfficeAddress { get; set; }

        [JsonProperty("UserCompanyInitials")]
        public string CompanyInitials { get; set; }

        /// <summary>
        /// Kept as a string rather than a bool, so the JSON text is stored unchanged.
        /// </summary>
        [JsonProperty("UserInactive")]
        public string Inactive { get; set; }

        /// <summary>
        /// Role, like Id, is virtual, so a subclass may override it.
        /// </summary>
        [JsonProperty("UserRole")]
        public virtual string Role { get; set; }
    }
}
