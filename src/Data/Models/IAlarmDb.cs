/*
 * Read-only view of a stored alarm: identifiers, the associated asset, code and description, a
 * start time, an optional end time, and acknowledged and blocked flags.
 */
using ElvoviaCommon.Libs.EntityFrameworkCore.Model;
using System;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models
{
    public interface IAlarmDb
    {
        int Id { get; }
        string AssociatedAsset { get; }
        string Uid { get; }
        string ExternalId { get; }
        string Code { get; }
        string Description { get; }
        DateTime StartTime { get; }
        DateTime? EndTime { get; }
        bool IsAcknowledged { get; }
        bool IsBlocked { get; }
    }
}
