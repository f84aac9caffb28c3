/*
 * Declares a detector that gives the last user input time as a TimeSpan and observes the screen
 * lock status.
 */
using System;
using valviRel.Domain;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IUserActivityDectector
    {
        TimeSpan GetLastUserInputTime();
        IObservable<ScreenLockStatus> GetObservableScreenLockStatus(bool withInitialValue = true);
    }

    /// <summary>
    /// None is a third value beside Locked and Unlocked.
    /// </summary>
    public enum ScreenLockStatus
    {
        None,
        Locked,
        Unlocked
    }
}
