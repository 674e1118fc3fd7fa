/*
 * Holds at most one exclusive, self-deleting handle on a lock file for the active session. Open
 * takes the lock once, Exists reports whether it is held, and Close releases it, removes the
 * session's lock file and resets ClassSession. The handle lives in one static field shared by all
 * callers.
 */
namespace Shoreline_Tracer_Library
{
    public static class ClassActiveSession
    {
        private static FileLock fileLock = null;

        public static void Open(string file)
        {
            // A second Open while a lock is held does nothing, even for a different path.
            if ((fileLock == null))
                try
                {
                    fileLock = new FileLock(file);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Activate: {ex.Message}\r\n\r\n'{file}'");
                }
        }

        public class FileLock : IDisposable
        {
            private System.IO.FileStream _lock;

            public FileLock(string path)
            {
                // FileShare.None keeps other openers out while the handle lives, and DeleteOnClose
                // removes the file once the handle is closed.
                _lock = new System.IO.FileStream(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read, System.IO.FileShare.None, 1024, System.IO.FileOptions.DeleteOnClose);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (_lock != null)
                    {
                        _lock.Close();
                        _lock.Dispose();
                        _lock = null;
                    }
                }
            }
        }

        public static bool Exists()
        {
            return fileLock != null;
        }
        public static void Close()
        {
            fileLock?.Dispose();
            fileLock = null;
            try
            {
                System.IO.File.Delete(ClassSession.GetLockFile(ClassSession.Current));
            }
            catch
            {
                // ignored
            }

            ClassSession.SetSession("", "");
        }
    }
}
