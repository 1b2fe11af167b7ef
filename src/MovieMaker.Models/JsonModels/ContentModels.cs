using System;
using System.Collections.Generic;
using MovieMaker.Models.Model.EnumType;

namespace MovieMaker.Models.JsonModels
{
    [Serializable]
    public class ContentBase
    {
        public string ID { get; set; }
        /// <summary>
        /// An empty material until one is set, as on the main track's empty slots.
        /// </summary>
        public MaterialModel RawModel { get; set; } = new MaterialModel();
    }

    /// <summary>
    /// An effect applied to a clip (element of <see cref="AddClipContent.EffectIds"/>).
    /// </summary>
    [Serializable]
    public class AddFilterContent : ContentBase
    {
    }

    [Serializable]
    public class AddClipContent : AddFilterContent
    {
        public int Index { get; set; }
        public string TrackID { get; set; }
        /// <summary>
        /// Frames as int strings; Out is inclusive.
        /// </summary>
        public string In { get; set; }
        public string Out { get; set; }
        public int BeginTime { get; set; }
        public int EndTime { get; set; }
        public int Duration { get; set; }
        public string BlankLength { get; set; }
        /// <summary>
        /// "[-]speed:path" or the path.
        /// </summary>
        public string Resource { get; set; }
        public string MltService { get; set; }
        public string Type { get; set; }
        public bool PlaceholderMedia { get; set; }
        public List<AddFilterContent> EffectIds { get; set; } = new List<AddFilterContent>();
    }

    [Serializable]
    public class AudioClipContent
    {
        public AddClipContent ClipData { get; set; }
    }

    [Serializable]
    public class SeparationAudioClipContent : AudioClipContent
    {
        public int ClipIn { get; set; }
    }

    [Serializable]
    public class AddTransitionContent : ContentBase
    {
        public string ClipAID { get; set; }
        public string ClipBID { get; set; }
        /// <summary>
        /// Frames (int strings) taken from the end of clip A and the start of clip B.
        /// </summary>
        public string In { get; set; }
        public string Out { get; set; }
        public TransitionType TransitionType { get; set; }
        /// <summary>
        /// Seconds.
        /// </summary>
        public double Duration { get; set; }
    }

    [Serializable]
    public class AddTrackContent
    {
        public string ID { get; set; }
    }

    public class SnapPicContent
    {
        public string FileName { get; set; }
        public string OutFile { get; set; }
        public int Position { get; set; }
        public string Profile { get; set; }
    }

    public static class AddClipContentExt
    {
        /// <summary>
        /// The number in the clip's TrackID ("Track{n}"), or -1.
        /// </summary>
        public static int GetTrackLevel(this AddClipContent clip)
        {
            string id = clip?.TrackID ?? string.Empty;
            int start = id.Length;
            while (start > 0 && char.IsDigit(id[start - 1]))
            {
                start--;
            }
            return start < id.Length && int.TryParse(id.Substring(start), out int level) ? level : -1;
        }
    }
}
