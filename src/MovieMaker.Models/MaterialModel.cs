/*
 * Serializable description of one imported material, with its file paths, type, category and
 * timing, plus the MaterialType enum and the string values used for Category.
 */
using System;

namespace MovieMaker.Models
{
    [Serializable]
    public class MaterialModel
    {
        public string ID { get; set; }
        public MaterialType _Type { get; set; }
        public string DisplayName { get; set; }
        public string Category { get; set; }
        public string TextType { get; set; }
        public bool IsNotFound { get; set; }
        public bool IsSystem { get; set; }
        public string SourceID { get; set; }
        public string SourceFileAddress { get; set; }
        public string PreviewPath { get; set; }
        public string ThumImagePath { get; set; }
        public string BarFile { get; set; }
        /// <summary>
        /// "h:m:s:f"
        /// </summary>
        public string Duration { get; set; }
        public double Fps { get; set; }
        public int FpsLength { get; set; }
        public int In { get; set; }
    }

    /// <summary>
    /// Names that the files use for one kind of material share one value.
    /// </summary>
    public enum MaterialType
    {
        Media,
        Audio,
        /// <summary>
        /// An alias takes the value of the name it is set to, so Audio == Music; ToString on such a
        /// value may print either name, and a switch can't list both as cases.
        /// </summary>
        Music = Audio,
        Text,
        AddText = Text,
        Title,
        Animaiton,
        FrameAnimation = Animaiton,
        Effect,
        Filter = Effect,
        /// <summary>
        /// FadeTransition equals Effect, not Trans, so it is grouped with filters rather than
        /// transitions.
        /// </summary>
        FadeTransition = Effect,
        Motion,
        Rolling = Motion,
        Trans,
        Transition = Trans,
        VisualEffect,
        VisualFilter = VisualEffect
    }

    /// <summary>
    /// Values of <see cref="MaterialModel.Category"/>.
    /// </summary>
    public static class MediaType
    {
        /// <summary>
        /// Category holds these as plain strings, e.g. "Videos" or "Pictures".
        /// </summary>
        public const string Videos = "Videos";
        public const string Pictures = "Pictures";
    }
}
