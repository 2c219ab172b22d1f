// Stand-in for the maker's EF Core library: the marker interface of stored entities.
namespace ElvoviaCommon.Libs.EntityFrameworkCore.Model
{
    /// <summary>
    /// Marks a class as an entity that a repository stores.
    /// </summary>
    public interface IPersistenceEntity
    {
    }
}
