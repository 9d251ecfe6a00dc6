// Stand-in for the Hid.Net package (not served here): the report channel behind a HidDevice.
namespace Hid.Net
{
    /// <summary>
    /// Whole HID reports in and out of one device, each with its report-ID byte first. Implemented
    /// for real devices through HidSharp and by the PF200 stand-in.
    /// </summary>
    internal interface IHidReports
    {
        /// <summary>
        /// The length of an output report, report-ID byte included.
        /// </summary>
        uint ReportLength { get; }

        void Open();

        void Write(byte[] report);

        /// <summary>
        /// Blocks until a report arrives. Throws OperationCanceledException once Close is called,
        /// and IOException when the device goes away.
        /// </summary>
        byte[] Read();

        void Close();
    }
}
