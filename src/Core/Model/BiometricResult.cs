/*
 * Pairs a biometric check status with an optional message.
 */
using Lightning.MAUI.Core.Enums;

namespace Lightning.MAUI.Core.Model
{
    public sealed class BiometricResult
    {
        public BiometricStatus Result { get; set; }

        public string Message { get; set; }
    }
}
