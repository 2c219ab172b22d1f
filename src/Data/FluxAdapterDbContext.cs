/*
 * An Entity Framework Core context that stores adapter data in a SQLite database. The connection
 * string comes from appsettings.json in the application's base directory. The model maps four
 * entity types to tables. AssetDb is keyed by AssetKey, RequestHistoryDataDb and AlarmDb by Id,
 * and StatusDb by AssociatedAsset. Only assets have a DbSet property. The other three types are
 * part of the model through OnModelCreating and are reached with Set<T>().
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;
using System;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public class FluxAdapterDbContext : DbContext
    {
        public DbSet<AssetDb> Assets { get; set; }

        /// <summary>
        /// EF Core calls this for each new context instance, so the JSON file is read again every
        /// time. AddJsonFile without the optional flag throws if appsettings.json is not in the
        /// base directory.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            IConfigurationRoot configuration = new ConfigurationBuilder()
            .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
            .AddJsonFile("appsettings.json")
            .Build();

            // GetConnectionString reads the DefaultConnection entry under the ConnectionStrings
            // section. If that entry is absent, it returns null and no usable connection string
            // reaches SQLite.
            optionsBuilder.UseSqlite(configuration.GetConnectionString("DefaultConnection"));
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // This sets the table name explicitly as "AssetDb", so it does not follow the DbSet
            // name Assets.
            modelBuilder.Entity<AssetDb>().ToTable("AssetDb");
            modelBuilder.Entity<AssetDb>(entity => {
                // An anonymous type with one member gives a single-column key on AssetKey.
                entity.HasKey(e => new { e.AssetKey });

                // These Property calls add no settings, so each column takes its type and
                // nullability from EF Core conventions.
                entity.Property(e => e.SystemUid);
                entity.Property(e => e.Description);
                entity.Property(e => e.IsDeleted);
                entity.Property(e => e.Uid);
                entity.Property(e => e.Id);
                entity.Property(e => e.Code);
                entity.Property(e => e.Timestamp);
                entity.Property(e => e.AssociatedAsset);
                entity.Property(e => e.ExternalId);
                entity.Property(e => e.AssetType);
                entity.Property(e => e.FluxDeviceType);
            });

            modelBuilder.Entity<RequestHistoryDataDb>().ToTable("RequestHistoryData");
            modelBuilder.Entity<RequestHistoryDataDb>(entity => {
                entity.HasKey(e => new { e.Id });
                
                entity.Property(e => e.DetectionUnitId);
                entity.Property(e => e.StartTimestamp);
                entity.Property(e => e.EndTimestamp);
                entity.Property(e => e.IntervalAggregateData);
                entity.Property(e => e.Replied);
            });

            modelBuilder.Entity<AlarmDb>().ToTable("Alarm");
            modelBuilder.Entity<AlarmDb>(entity => {
                entity.HasKey(e => new { e.Id });

                entity.Property(e => e.AssociatedAsset);
                entity.Property(e => e.Uid);
                entity.Property(e => e.ExternalId);
                entity.Property(e => e.Code);
                entity.Property(e => e.Description);
                entity.Property(e => e.IsAcknowledged);
                entity.Property(e => e.IsBlocked);
            });

            modelBuilder.Entity<StatusDb>().ToTable("Status");
            modelBuilder.Entity<StatusDb>(entity => {
                // Keying status on AssociatedAsset allows at most one status row per asset, so a
                // new status for the same asset has to update that row.
                entity.HasKey(e => new { e.AssociatedAsset });

                entity.Property(e => e.Status);
                entity.Property(e => e.LastUpdate);
                entity.Property(e => e.Type);
            });

            // The base call runs after the mappings above.
            base.OnModelCreating(modelBuilder);
        }
    }
}
