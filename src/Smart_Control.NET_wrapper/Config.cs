namespace Smart_Control.NET_wrapper
{
    /// <summary>
    /// MAX_SEND_TRY is unsigned, so the retry count cannot go negative.
    /// </summary>
    class Config
    {

        // The communication with Smart Control will try to reach it MAX_SEND_TRY times
        public static uint MAX_SEND_TRY = 5;
    }
}
