namespace callaTor.ACD
{
    /// <summary>
    /// Content types of a text message, passed to SendTextMessage as a number.
    /// </summary>
    public enum MimeType
    {
        PT_TEXT_PLAIN
    }
}
