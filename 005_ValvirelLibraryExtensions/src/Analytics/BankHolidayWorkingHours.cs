/*
 * Working-hours settings for bank holidays, adding nothing to WorkingHours beyond the type.
 */
namespace Valvirel.Library.Extensions.Analytics;

public class BankHolidayWorkingHours : WorkingHours
{
    public BankHolidayWorkingHours(int? limit, int? from, int? to) : base(limit, from, to) { }
}
