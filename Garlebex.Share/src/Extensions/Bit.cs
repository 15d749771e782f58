namespace Garlebex.Share.Extensions
{
    /// <summary>
    /// One bit, as ByteExtensions.Bits gives it: 0 or 1.
    /// </summary>
    public enum Bit : byte
    {
        Zero = 0,
        One = 1
    }
}
