/*
 * Base payload that carries a claim's Guid and its claim number string.
 */
using System;

namespace Lightning.MAUI.Core.Shared.Models
{
    public class BaseClaimPayload : BasePayload
    {
        public Guid ClaimId { get; set; }
        public string ClaimNo { get; set; }
    }
}
