/*
 * Persisted asset row that TaskArchive finds by SystemUid, Id and AssetType, then creates or
 * updates.
 */
using ElvoviaCommon.Libs.EntityFrameworkCore.Model;
using Braroro.Elvovia.TC.Libs.DataModels;
using System;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models
{
    /// <summary>
    /// Stored asset record, one per Flux device and asset type.
    /// </summary>
    public class AssetDb : IAssetDb, IPersistenceEntity
    {
        public int AssetKey { get; set; }
        public string Uid { get; set; }
        /// <summary>
        /// Holds the device's numeric id, and ExternalId holds the same number as text.
        /// </summary>
        public int Id { get; set; }
        public string ExternalId { get; set; }
        public string Code { get; set; }
        public string SystemUid { get; set; }
        public string Description { get; set; }
        public DateTime Timestamp { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Uid of the detection unit this asset belongs to. It is null for a detection unit itself,
        /// and for a zone whose parent unit is not stored.
        /// </summary>
        public string AssociatedAsset { get; set; }
        public AssetType AssetType { get; set; }
        public int FluxDeviceType { get; set; }
    }
}
