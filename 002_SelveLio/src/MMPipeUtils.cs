/// <summary>
/// Names of the two named pipes the launcher serves. The launcher writes to the reader pipe and reads the
/// writer pipe, one "command:parameter" line per message.
/// </summary>
public static class MMPipeUtils
{
    public static string PipeReaderName = "MMPipeToUnity";
    public static string PipeWriterName = "MMPipeFromUnity";
}
