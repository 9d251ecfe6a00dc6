/*
 * Writes a report to destPath from a user, a date range, measurements and PFM data, and returns a
 * bool asynchronously.
 */
using PelraRen.WPF.Models.Shared;

namespace PelraRen.WPF.Services.Report;

internal interface IReportService
{
    Task<bool> Generate(
        string              destPath,
        UserData            currentUser,
        DateTimeRangeData   dateTimeRangeData,
        MeasurementsData    measurementsData,
        List<PfmData>       pfmDataList);
}
