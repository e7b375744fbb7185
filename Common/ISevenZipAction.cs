/*
 * Callback contract through which 7-Zip work reports compression progress, file counts and a final
 * result.
 */
namespace Common
{
    interface ISevenZipAction
    {
        float CurCompressProgress { get; set; }
        int CurCompressFileCount { get; set; }
        string CurCompressFileName { get; set; }
        void ReportResult(int result, string msg);

        int ExtractFileCount { get; set; }
    }
}
