/*
 * Declares a marker attribute with two boolean flags, usable on types and most members; it holds
 * no logic of its own.
 */
namespace RefitInternalGenerated
{
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct | System.AttributeTargets.Enum |
                           System.AttributeTargets.Constructor | System.AttributeTargets.Method | System.AttributeTargets.Property |
                           System.AttributeTargets.Field | System.AttributeTargets.Event | System.AttributeTargets.Interface |
                           System.AttributeTargets.Delegate)]
    internal sealed class PreserveAttribute : System.Attribute
    {
        /// <summary>
        /// Both flags stay false unless set as named arguments where the attribute is applied.
        /// </summary>
        public bool AllMembers;
        public bool Conditional;
    }
}
