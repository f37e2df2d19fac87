namespace Rewired.Internal {
    static class ReInternalUtils {

        /// <summary>
        /// FNV-1a style 32-bit hash; null returns 0, and an empty string returns the initial value.
        /// </summary>
        internal static uint ComputeStringHash(string s) {

            if (s == null) {
                return default(uint);
            }

            // Multiplication is meant to wrap on overflow.
            unchecked {
                const uint InitialHashValue = 2166136261u; // note: do not set this to 0. must start with a non-zero initial hash value.

                uint hash = InitialHashValue;
                for (int i = 0; i < s.Length; i++) {
                    hash = ((uint)s[i] ^ hash) * 16777619;
                }
                return hash;
            }
        }
    }
}
