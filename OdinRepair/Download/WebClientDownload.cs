/*
 * Downloads one file on its own thread and reports the outcome through events. DownloadFile stores
 * the source, destination and id in fields, starts a thread and returns true at once. The thread
 * deletes any old destination file and downloads; on failure it retries once a second until the
 * shared retry counter passes 10. Handlers of both events run on that download thread.
 */
using System;
using System.Net;
using System.Threading;
using OdinRepair.Common;

namespace OdinRepair.Download
{
    public class WebClientDownload
    {
        //下载文件次数
        private int ReDownloadCount = 5;

        private string sourceFileName = string.Empty;

        private string destFileName = string.Empty;

        private int fileID = -1;

        //运行当前线程个数标识
        private volatile int CurrDownloadCount;

        public delegate void DelegateDownloadFinished(int iFileID);

        public event DelegateDownloadFinished EvnDownloadFinished;

        public delegate void DelegateDownloadError(int id, string message);

        public event DelegateDownloadError EvnDownloadError;


        private void StartDownloadFile()
        {
            WebClient myWebClient = new WebClient();
            // Set only when the retry limit is reached, and it ends the loop and stops the
            // finished event from being raised.
            bool Error = false;

            try
            {
                // Removes an old or partial file first, and a missing file is fine here.
                OdinRepairGlobal.DeleteFile(this.destFileName);

                myWebClient.DownloadFile(this.sourceFileName, this.destFileName);
            }
            catch (System.Exception e)
            {
                while (true)
                {
                    if (Error)
                    {
                        break;
                    }

                    // The shared counter is checked before it is incremented, so retries go on
                    // while it is 0 to 10. That gives eleven retries across all downloads, and the
                    // next failure after them raises the error event.
                    try
                    {
                        myWebClient.Dispose();
                        myWebClient.DownloadFile(this.sourceFileName, this.destFileName);
                        break;
                    }
                    catch (Exception err)
                    {
                        //重连接超过10次，下载就直接报告失败
                        if (OdinRepairGlobal.reDownloadCount > 10)
                        {
                            Error = true;
                            //下载失败委托执行
                            EvnDownloadError(fileID, "下载文件失败(重连接超过10次! 请检查您的网络设置!)![" + this.sourceFileName + "] <" + err.ToString() + ">");
                        }
                        //下载未超过10次，都进行重新下载
                        else
                        {
                            // Download threads share the counter, so each increment is atomic.
                            Interlocked.Increment(ref OdinRepairGlobal.reDownloadCount);
                            LogSystem.LogMessage("下载文件失败! [" + this.sourceFileName + "]");
                            // A second between retries lets a passing network fault clear.
                            Thread.Sleep(1000);
                            continue;
                        }
                    }
                }
            }
            finally
            {
                myWebClient.Dispose();
            }


            if (!Error)
            {
                //下载成功执行委托
                EvnDownloadFinished(fileID);
            }

        }


        public bool DownloadFile(string sourceFileName, string destFileName, int fileID)
        {
            // The thread reads these fields when it runs, so downloads that run at the same time
            // each need their own instance.
            this.sourceFileName = sourceFileName;
            this.destFileName = destFileName;
            this.fileID = fileID;
       
            Thread newThread = new Thread(new ThreadStart(this.StartDownloadFile));
            newThread.Name = "webClientDownloadThread";
            newThread.Priority = System.Threading.ThreadPriority.Normal;
            newThread.Start();
            // True means only that the thread started, and success or failure arrives later as an
            // event.
            return true;
        }
    }
}
