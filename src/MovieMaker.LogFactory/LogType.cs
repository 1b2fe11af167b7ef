/*
 * Log entry categories; FileLogger writes the name in square brackets.
 */
namespace MovieMaker.LogFactory
{
    public enum LogType
    {
        Debug,
        Info,
        Warning,
        Error,
        MethodInfo,
        Operation,
        PerformanceTest
    }
}
