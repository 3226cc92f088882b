/*
 * Deletes stale image files from the folder that the image worker writes its cache into. Start
 * launches a background thread that deletes files there not accessed for at least 60 minutes, then
 * sleeps a minute, and repeats. Stop clears the flag that keeps that loop running, and
 * PurgeDirectory deletes every file at once. Both deletion paths list and delete files while
 * holding deleteFileLock, so a purge and a cleaning pass never work on the folder at the same
 * time. The folder path and the age limit are set on the first call to GetCacheDir and kept in the
 * one shared instance.
 */
namespace ImageTemplateNet
{
    using System;
    using System.Threading;
    using log4net;
    using System.IO;
    using System.Web;

    public class CachedFileManager
    {   
	    private static readonly ILog log = LogManager.GetLogger(typeof(CachedFileManager));
        /// <summary>
        /// The one instance is created when the type is first used, and the protected constructor
        /// keeps outside code from making others.
        /// </summary>
        private static CachedFileManager s_Instance = new CachedFileManager();

        private DirectoryInfo m_cacheDir;

        private Thread cleanerThread;
        private int m_CachedFileMaximumAccessTimeMinutes;
        /// <summary>
        /// Volatile so that the cleaner thread sees the value Stop writes. The loop reads it only
        /// once per pass, after its one-minute sleep.
        /// </summary>
        private volatile bool threadRunning = false;
        private object deleteFileLock = new object();
        

        protected CachedFileManager()
        {
            
        }

        #region Properties
        public static CachedFileManager Instance
        {
            get
            {
                return s_Instance;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The flag is set before the thread starts, so the loop's first check passes.
        /// </summary>
        public void Start()
        {
            threadRunning = true;
            cleanerThread = new Thread(CleanDirectoryThreadEntry);
            cleanerThread.Start();
        }

        /// <summary>
        /// The thread is not joined. It ends only after it finishes its current pass and sleep, up
        /// to about a minute later.
        /// </summary>
        public void Stop()
        {
            threadRunning = false;
        }

        
        public void PurgeDirectory()
        {
            DirectoryInfo cacheDir = GetCacheDir();
            if (cacheDir.Exists)
            {
                FileInfo[] files;
                lock (deleteFileLock)
                {
                    files = cacheDir.GetFiles();
                    foreach (var fileInfo in files)
                    {
                        // A file that cannot be deleted is logged and skipped, so one failure does
                        // not stop the rest of the purge.
                        try
                        {
                            fileInfo.Delete();
                        }
                        catch (Exception ex)
                        {
                            log.Error("Problem purging file from the cache", ex);
                        }
                    }
                }
            }
        }

        private DirectoryInfo GetCacheDir()
        {
            if (m_cacheDir == null)
            {
                // Mapped under the application's folder, as the worker maps it; this also works
                // on the cleaner's thread, which has no request.
                string cacheDirPath = Path.Combine(HttpRuntime.AppDomainAppPath,
                    ImageTemplateConfiguration.Instance.ImageCacheDirectoryPath.TrimStart('~', '/'));
                // The age limit is set only here, so it stays zero until the first GetCacheDir
                // call. The cleaner loop calls GetCacheDir before each set of comparisons.
                m_CachedFileMaximumAccessTimeMinutes = 60;

                DirectoryInfo cacheDir = new DirectoryInfo(cacheDirPath);
                m_cacheDir = cacheDir;
            }
            // The worker creates the folder later, so whether it exists is read again each time.
            m_cacheDir.Refresh();
            return m_cacheDir;
        }

        private void CleanDirectoryThreadEntry()
        {
            while (threadRunning)
            {
                DirectoryInfo cacheDir =  GetCacheDir();
                if (cacheDir.Exists)
                {
                    FileInfo[] files;
                    DateTime now;
                    lock (deleteFileLock)
                    {
                        files = cacheDir.GetFiles();
                        // One timestamp serves the whole pass. With now at 11:00, a file last
                        // accessed at 10:00 is 60 minutes old, meets the >= test and is deleted,
                        // while one accessed at 10:01 waits for a later pass.
                        now = DateTime.Now;
                        foreach (var fileInfo in files)
                        {
                            try
                            {
                                var timeSinceLastAccessed = now.Subtract(fileInfo.LastAccessTime);
                                if (timeSinceLastAccessed.TotalMinutes >= m_CachedFileMaximumAccessTimeMinutes)
                                {
                                    fileInfo.Delete();
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("Problem deleting file from the cache", ex);
                            }

                       }
                    }
                }
                // The sleep runs even when the folder does not exist, so a pass happens about once
                // a minute either way.
                Thread.Sleep(60 * 1000); // 1 minute
            }
        }

        #endregion
    }
}
