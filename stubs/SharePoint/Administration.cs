// Stand-in for SharePoint's diagnostics log (Microsoft.SharePoint.Administration): trace severities and
// a writer that hands each entry to System.Diagnostics.Trace, whose listeners the host configures.
using System.Diagnostics;

namespace Microsoft.SharePoint.Administration
{
    public enum TraceSeverity
    {
        None = 0,
        Unexpected = 10,
        Monitorable = 15,
        High = 20,
        Medium = 50,
        Verbose = 100
    }

    public class SPDiagnosticsService
    {
        private static readonly SPDiagnosticsService _local = new SPDiagnosticsService();

        public static SPDiagnosticsService Local
        {
            get { return _local; }
        }

        public void WriteTrace(uint id, string category, TraceSeverity severity, string output)
        {
            Trace.WriteLine(string.Format("{0}\t{1}\t{2}\t{3}", id, category, severity, output));
        }
    }
}
