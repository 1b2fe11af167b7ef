/*
 * Marker interface for the project manager service; it declares no members.
 */
namespace MovieMaker.Bll.Services
{
    public interface IProjectManager
    {
    }
}
