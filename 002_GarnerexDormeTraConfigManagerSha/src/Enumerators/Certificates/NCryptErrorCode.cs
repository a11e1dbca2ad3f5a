namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    public enum NCryptErrorCode
    {
        /// <summary>
        /// Errors are negative as 32-bit integers, so the hex codes need an unchecked cast;
        /// MoreData is a small positive value and is not an error in the same sense.
        /// </summary>
        Success = 0,
        BadSignature = unchecked((int)0x80090006),     //  The supplied signature does not match the specified key.
        NotFound = unchecked((int)0x80090011),         //  Not found.
        KeyDoesNotExist = unchecked((int)0x80090016),  //  Key does not exist.
        BufferTooSmall = unchecked((int)0x80090028),   //  Buffer too small.
        NoMoreItems = unchecked((int)0x8009002A),      //  No more data is available.
        /// <summary>
        /// MoreData is positive while the other failures are negative, so a check for less than
        /// zero does not catch it.
        /// </summary>
        MoreData = 234,
    }
}
