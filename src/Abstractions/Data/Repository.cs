/*
 * Implements the repository over a shared Entity Framework Core context. Each write stages its
 * changes on the entity's set and commits them with one SaveChangesAsync, so a collection is added
 * or removed in a single save rather than one save per item.
 */
using ElvoviaCommon.Libs.EntityFrameworkCore.Model;
using Microsoft.EntityFrameworkCore;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data
{
    public abstract class Repository<TEntity> : IRepository<TEntity> where TEntity : class, IPersistenceEntity
    {
        protected readonly FluxAdapterDbContext context;

        public Repository(FluxAdapterDbContext context)
        {
            this.context = context;
            // Constructing a repository creates the database and its schema if they are absent,
            // before any query runs.
            context.Database.EnsureCreated();
        }

        public async Task Create(TEntity entity)
        {
            await context.Set<TEntity>().AddAsync(entity);
            await context.SaveChangesAsync();
        }

        public async Task Create(IEnumerable<TEntity> entities)
        {
            foreach (var entity in entities)
            {
                await context.Set<TEntity>().AddAsync(entity);
            }
            await context.SaveChangesAsync();
        }

        public async Task Delete(TEntity entity)
        {
            context.Set<TEntity>().Remove(entity);
            await context.SaveChangesAsync();
        }

        public async Task Delete(IEnumerable<TEntity> entities)
        {
            foreach(TEntity entity in entities)
            {
                context.Set<TEntity>().Remove(entity);
            }
            await context.SaveChangesAsync();
        }

        public async Task Clear()
        {
            // Enumerating the set loads every stored row so each can be marked deleted, and all
            // the deletions are then committed together.
            context.Set<TEntity>().RemoveRange(context.Set<TEntity>());
            await context.SaveChangesAsync();
        }

        public async Task Update(TEntity entity)
        {
            // Marking the entry Modified attaches a detached entity and makes the save write all
            // its columns, not only the changed ones.
            context.Entry(entity).State = EntityState.Modified;
            await context.SaveChangesAsync();
        }

        public IQueryable<TEntity> GetAll()
        {
            return context.Set<TEntity>();
        }
    }
}
