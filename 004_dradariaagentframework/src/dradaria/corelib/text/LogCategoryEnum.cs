namespace dradaria.corelib.text
{
    /// <summary>
    /// Message table categories, passed to NLocalMsg as int. ERROR_DETAIL_LOG_RSRC is 3: callers
    /// pass 3 for the same ids (AG_ERR_INV_019).
    /// </summary>
    public enum LogCategoryEnum
    {
        ERROR_DETAIL_LOG_RSRC = 3
    }
}
