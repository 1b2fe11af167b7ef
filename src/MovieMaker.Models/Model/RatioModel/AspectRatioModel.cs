using System;

namespace MovieMaker.Models.Model.RatioModel
{
    [Serializable]
    public class AspectRatioModel
    {
    }
}
