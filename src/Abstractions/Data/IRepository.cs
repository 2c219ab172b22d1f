/*
 * Persistence contract for one entity type: asynchronous create, delete and update of one item or
 * a collection, clearing of all rows, and a queryable view of them.
 */
using ElvoviaCommon.Libs.EntityFrameworkCore.Model;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data
{
    public interface IRepository<TEntity> where TEntity : class, IPersistenceEntity
    {
        Task Create(TEntity entity);
        Task Create(IEnumerable<TEntity> entities);
        Task Delete(TEntity entity);
        Task Delete(IEnumerable<TEntity> entities);
        Task Clear();
        Task Update(TEntity entity);
        IQueryable<TEntity> GetAll();
    }
}
