/*
 * Groups working-hours settings into one read-only object for analytics. Three nullable flags sit
 * alongside the per-day settings and the bank holiday hours. Any of these may be null, since
 * nothing is checked.
 */
namespace Valvirel.Library.Extensions.Analytics
{
    public class WorkingHoursAnalytics
    {
        public bool? AllowAdminOutOfHours { get; }
        public bool? ExcludeAdminFromLimit { get; }
        public bool? SuspendRequestsOutOfHours { get; }
        public WorkingHoursDaySettings[] WorkingHours { get; }
        public BankHolidayWorkingHours BankHolidayWorkingHours { get; }

        /// <summary>
        /// The constructor is private, so Create is the only way to build an instance. The day
        /// settings array is stored by reference as given.
        /// </summary>
        public static WorkingHoursAnalytics Create(bool? allowAdminOutOfHours, bool? excludeAdminFromLimit, bool? suspendRequestsOutOfHours, WorkingHoursDaySettings[] workingHours, BankHolidayWorkingHours bankHolidayWorkingHours)
            => new WorkingHoursAnalytics(allowAdminOutOfHours, excludeAdminFromLimit, suspendRequestsOutOfHours, workingHours, bankHolidayWorkingHours);
        
        private WorkingHoursAnalytics(bool? allowAdminOutOfHours, bool? excludeAdminFromLimit, bool? suspendRequestsOutOfHours, WorkingHoursDaySettings[] workingHours, BankHolidayWorkingHours bankHolidayWorkingHours)
        {
            AllowAdminOutOfHours = allowAdminOutOfHours;
            ExcludeAdminFromLimit = excludeAdminFromLimit;
            SuspendRequestsOutOfHours = suspendRequestsOutOfHours;
            WorkingHours = workingHours;
            BankHolidayWorkingHours = bankHolidayWorkingHours;
        }
    }
}
