/*
 * Read-only snapshot of the application name, the machine id and three separate versions:
 * application, chain and updater.
 */
using System;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IApplicationContext
    {
        String ApplicationName { get; }
        Version ApplicationVersion { get; }
        Version ChainVersion { get; }
        Version UpdaterVersion { get; }
        String MachineId { get; }
    }
}
