using System;

namespace MovieMaker.Models.Model.Crop
{
    [Serializable]
    public class CropEditModel
    {
    }
}
