/*
 * Application settings with defaults; SaveProjectRetryMaxCount starts at 3.
 */
namespace MovieMaker.Config.Model
{
    public class AppConfig
    {
        public int SaveProjectRetryMaxCount { get; set; } = 3;
    }
}
