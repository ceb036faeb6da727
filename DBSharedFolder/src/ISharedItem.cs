/*
 * Declares the eight read-write members shared by files and folders, so callers can handle either
 * through one type.
 */
using System;

namespace DBSharedFolder
{
    public interface ISharedItem
    {
        string Id { get; set; }
        string RelativeFullName { get; set; }
        string HashKey { get; set; }
        int Action { get; set; }
        string ParentHashKey { get; set; }
        string CreationReplica { get; set; }
        string UpdateReplica { get; set; }
        int Time { get; set; }
    }
}
