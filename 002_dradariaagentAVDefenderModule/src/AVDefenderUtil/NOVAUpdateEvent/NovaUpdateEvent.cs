namespace dradaria.agent.AVDefenderUtil.NOVAUpdateEvent
{
    /// <summary>
    /// The AV engine's last update event (JSON): its error code, 0 when the update succeeded, and
    /// the error's text.
    /// </summary>
    public class NovaUpdateEvent
    {
        public int ErrorCode { get; set; }
        public string ErrorText { get; set; }
    }
}
