/*
 * Read-only view of a stored asset: key and identifiers, owning system UID, code, description,
 * timestamp, deletion flag, associated asset and asset type.
 */
using ElvoviaCommon.Libs.EntityFrameworkCore.Model;
using Braroro.Elvovia.TC.Libs.DataModels;
using System;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models
{
    public interface IAssetDb
    {
        int AssetKey { get; }
        string Uid { get; }
        int Id { get; }
        string ExternalId { get; }
        string Code { get; }
        string SystemUid { get; }
        string Description { get; }
        DateTime Timestamp { get; }
        bool IsDeleted { get; }

        string AssociatedAsset { get; }
        AssetType AssetType { get; }
        /// <summary>
        /// Kept as a plain int, so stored values outside FluxDeviceType's 4 to 14 range are not
        /// rejected by the type.
        /// </summary>
        int FluxDeviceType { get; }
    }
}
