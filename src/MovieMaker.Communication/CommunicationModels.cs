using Newtonsoft.Json;

namespace MovieMaker.Communication
{
    /// <summary>
    /// The render engine's IPC ports.
    /// </summary>
    public enum EPort
    {
        ENGINE,
        Audio
    }

    public enum MovieCommand
    {
        GetPCM,
        CREATE_SNAP_SHOT
    }

    /// <summary>
    /// Content of GetPCM: the media file and the text file that receives one amplitude per frame.
    /// </summary>
    public class Property
    {
        public string FileName { get; set; }
        public string OutFile { get; set; }
    }

    public class CommandModel
    {
        public MovieCommand Command { get; set; }
        public object Content { get; set; }
        public bool NeedReply { get; set; }

        public override string ToString()
        {
            return $"{Command} {JsonConvert.SerializeObject(Content)}";
        }
    }

    public static class CommandResultExtensions
    {
        /// <summary>
        /// Whether an IPC reply says "true".
        /// </summary>
        public static bool ToBoolean(this string reply)
        {
            return bool.TryParse(reply, out bool result) && result;
        }
    }
}
