using ElvoviaCommon.Libs.EntityFrameworkCore.Model;
using System;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models
{
    /// <summary>
    /// Latest status of one asset, keyed by AssociatedAsset.
    /// </summary>
    public interface IStatusDb
    {
        string AssociatedAsset { get; }
        int Status { get; }
        DateTime LastUpdate { get; }
        string Type { get; }
    }
}
