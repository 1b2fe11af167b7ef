using System;

namespace MovieMaker.Models.Model.PropertyEditModel
{
    [Serializable]
    public class SpeedEditPropertiesModel
    {
        public double MediaSpeed { get; set; }
        public bool MediaIsReverse { get; set; }
        public bool IsAudio { get; set; }
    }

    [Serializable]
    public class ResizeEditPropertiesModel
    {
    }
}
