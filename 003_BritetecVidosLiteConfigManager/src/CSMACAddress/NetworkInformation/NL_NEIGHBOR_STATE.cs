namespace CSMACAddress.NetworkInformation
{
    /// <summary>
    /// The implicit values 0 to 7 must follow the Windows NL_NEIGHBOR_STATE order, since native
    /// code returns the raw number; never reorder them.
    /// </summary>
    internal enum NL_NEIGHBOR_STATE
    {
        /// <summary>
        /// The neighbor is unreachable.
        /// </summary>
        NlnsUnreachable,

        /// <summary>
        /// The IP address is being resolved to obtain the physical address.
        /// </summary>
        NlnsIncomplete,

        /// <summary>
        /// The IP address is being resolved using neighbor unreachability detection.
        /// </summary>
        NlnsProbe,

        /// <summary>
        /// The IP address was just resolved.
        /// </summary>
        NlnsDelay,

        /// <summary>
        /// It is unknown whether the neighbor is reachable.
        /// </summary>
        NlnsStale,

        /// <summary>
        /// The neighbor is assumed to be reachable.
        /// </summary>
        NlnsReachable,

        /// <summary>
        /// The IP address is a permanent address.
        /// </summary>
        NlnsPermanent,

        /// <summary>
        /// This is either an unused value or the maximum state.
        /// </summary>
        NlnsMaximum,
    }
}
