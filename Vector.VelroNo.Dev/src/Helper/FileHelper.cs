/*
 * Ensures that a file's parent directory exists, and supplies TempFile, a disposable holder for a
 * random file path inside a newly created, uniquely named directory under the system temp path.
 * Only the directory is created; the file itself is left for the caller to write. Disposing or
 * finalizing a TempFile deletes that whole directory.
 */
using System;
using System.IO;

namespace Vector.VelroNo.Dev.Helper
{
    internal static class FileHelper
    {
        internal static void EnsureDirectoryPathExists(string outputFile)
        {
            // GetDirectoryName gives an empty string for a bare name such as "out.xml", so nothing
            // is created then; CreateDirectory builds every missing level at once.
            var directoryName = Path.GetDirectoryName(outputFile);
            if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
        }

        private static string GetTemporaryFileNameInNewTemporaryDirectory()
        {
            DirectoryInfo temporaryDirectory = GetTemporaryDirectory();
            return Path.Combine(temporaryDirectory.FullName, Path.GetRandomFileName());
        }

        private static void DeleteParentDirectoryOfFile(string fileName)
        {
            var directoryName = Path.GetDirectoryName(fileName);
            // The delete is recursive, so anything the caller placed next to the temp file is
            // removed with it.
            Directory.Delete(directoryName, true);
        }

        private static DirectoryInfo GetTemporaryDirectory()
        {
            string tempDirectory;
            // Random names are drawn until one is not already present, so the new directory
            // belongs to this TempFile alone.
            do
            {
                tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            } while (Directory.Exists(tempDirectory));
            
            return Directory.CreateDirectory(tempDirectory);
        }

        internal interface ITempFile : IDisposable
        {
            string Path { get; }
        }

        internal class TempFile : ITempFile
        {
            private string _tempFile;
            private bool _disposed;

            public string Path
            {
                get { return _tempFile; }
            }

            internal TempFile()
            {
                _tempFile = GetTemporaryFileNameInNewTemporaryDirectory();
            }

            ~TempFile()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                // After explicit disposal the finalizer is not needed, so it is suppressed.
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                // The disposing flag is not consulted, so explicit disposal and the finalizer
                // delete the same way; _disposed turns later calls into no-ops.
                if (!_disposed)
                {
                    if (!string.IsNullOrEmpty(_tempFile) && Directory.Exists(System.IO.Path.GetDirectoryName(_tempFile)))
                    {
                        try
                        {
                            // Any failure is swallowed, so disposal and finalization never throw.
                            DeleteParentDirectoryOfFile(_tempFile);
                        }
                        catch
                        {
                        }
                    }

                    _disposed = true;
                }
            }
        }
    }
}
