/*
 * Row holding one int status, the time of its last update and a Type string for the asset named in
 * AssociatedAsset.
 */
using ElvoviaCommon.Libs.EntityFrameworkCore.Model;
using System;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models
{
    /// <summary>
    /// Latest status of one asset.
    /// </summary>
    public class StatusDb : IStatusDb, IPersistenceEntity
    {
        public string AssociatedAsset { get; set; }
        public int Status { get; set; }
        public DateTime LastUpdate { get; set; }
        public string Type { get; set; }
    }
}
