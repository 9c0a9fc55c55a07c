namespace ValsaLix.Registration
{
    /// <summary>
    /// Fowler / Noll /Vo hashing algorithim
    /// </summary>
    public static class FNVHash
    {
        private const uint FNVOffset32 = 2166136261;
        private const uint FNVPrime32 = 16777619;

        public static uint FNV_1_32bit(byte[] bytes)
        {
            // An empty array returns the offset basis 2166136261 unchanged.
            uint hash = FNVOffset32;
            foreach (var oneByte in bytes)
            {
                // This multiplies before the XOR, which is FNV-1 rather than FNV-1a; the stored
                // hashes depend on that order, so swapping the two lines changes every result.
                // Overflow wraps silently because the arithmetic is unchecked uint.
                hash = hash * FNVPrime32;
                hash = hash ^ oneByte;
            }
            return hash;
        }
    }
}
