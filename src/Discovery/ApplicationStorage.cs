/*
 * Wraps the application's isolated user store to save, load, list and delete game files, chiefly
 * world files kept under a WorldData folder as deflate-compressed .dic and .data pairs. Paths are
 * written with backslashes and passed through StoragePath before they reach the store. A world is
 * saved through CompressAndSaveWorldFile, then GetFile, then CompressAndSaveStream. It is loaded
 * through GetWorldDataFileStream, which inflates a stored file into a .temp file or into a stream
 * the caller supplies, and ConvertWorlds rewrites older uncompressed world files in compressed
 * form. Many methods catch failures, log them through the game's debug log and return false, null,
 * -1 or a fallback value; the others let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using Ionic.Zlib;

namespace Discovery
{
    public class ApplicationStorage
    {


        private String SAVEFILENAME = "stonecraft_state";

        public ApplicationStorage()
        {
            
                // An IsolatedStorageException from opening the store or raising the quota is
                // swallowed without logging, and the quota stays as it was.
                try
                {
                    // UserStorage opens the store anew on each get, so the handle opened here is
                    // disposed at the end of the using block.
                    using (IsolatedStorageFile userStorage = this.UserStorage)
                    {
                        // 100 MiB is 104,857,600 bytes. When less than that is free, the quota is
                        // raised by that amount on top of the current quota, not to it: a 50 MiB
                        // quota with 10 MiB free becomes 150 MiB.
                        long _increaseTo = (1024 * 1024 * 100);
                        long curQuota = userStorage.Quota;
                        long curAvailable = (long)userStorage.AvailableFreeSpace;
                        if (curAvailable < _increaseTo)
                        {
                            userStorage.IncreaseQuotaTo(userStorage.Quota + _increaseTo);
                        }
                    }
                }
                catch (IsolatedStorageException)
                {
                }
        }

        #region basicfileoperations
        public static string FileVersion
        {
            get
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                object[] attributes = assembly.GetCustomAttributes(false);
                string fileVersion = "undefined";
                // If several AssemblyFileVersionAttribute values are present, the last one seen
                // wins; "undefined" is returned when there is none.
                foreach (object attribute in attributes)
                {
                    if (attribute is AssemblyFileVersionAttribute)
                    {
                        fileVersion = ((AssemblyFileVersionAttribute)attribute).Version;
                    }
                }
                return fileVersion;
            }
        }

        private void SaveState()
        {
            try
            {
                IsolatedStorageFile userStorage = this.UserStorage;
                StreamWriter userSettingsFile;
                // When the directory is missing, the directory and file are created together.
                // Otherwise the file is opened in append mode, which also creates it if it is
                // absent. Nothing is written before the writer is closed.
                if (!userStorage.DirectoryExists("AppState"))
                {

                    userStorage.CreateDirectory("AppState");
                    userSettingsFile = new StreamWriter(new IsolatedStorageFileStream(StoragePath("AppState\\SavedFile.txt"), FileMode.CreateNew, userStorage));
                }
                else
                {
                    userSettingsFile = new StreamWriter(new IsolatedStorageFileStream(StoragePath("AppState\\SavedFile.txt"), FileMode.Append, userStorage));
                }
                userSettingsFile.Close();
            }
            catch (Exception ex)
            {
                Game1.Instance.DebugLog.LogError(ex.Message, ex);
            }
        }

        /// <summary>
        /// Paths here are written with backslashes; the store takes them with this system's
        /// separator.
        /// </summary>
        private static string StoragePath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        private IsolatedStorageFile UserStorage
        {
            get
            {
                // A new store handle is obtained on every get rather than one handle being cached.
                return IsolatedStorageFile.GetUserStoreForApplication();
            }
        }

        /// <summary>
        /// Copies from input's current position to its end in 32 KB chunks and writes at output's
        /// current position; neither stream is rewound or closed here.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[32768];
            int bytes;
            while ((bytes = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytes);
            }
        }

        public bool CompressAndSaveStream(Stream streamToSave, Stream sourceStream)
        {
            try
            {
                // Rewinding means the whole source is compressed, wherever the caller left its
                // position.
                sourceStream.Position = 0;
                // leaveOpen is true, so closing the deflater writes the final compressed data but
                // leaves streamToSave open for the caller to flush and close.
                DeflateStream zip = new DeflateStream(streamToSave, CompressionMode.Compress, true);
                CopyStream(sourceStream, zip);
                zip.Flush();
                zip.Close();

                return true;
            }
            catch (Exception e)
            {
                Game1.Instance.DebugLog.LogError(e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Creates each folder along the path before opening the file, even when the file is only
        /// read. For "WorldData\\a\\b.dic" it creates "WorldData", then "WorldData/a", and then
        /// opens b.dic. Empty segments from leading or doubled separators are skipped, and the last
        /// segment is taken as the file name. The caller must close the returned stream.
        /// </summary>
        public Stream GetFile(String fileNameWithPath, FileMode fmode, FileAccess faccess)
        {
            string[] sub = StoragePath(fileNameWithPath).Split(Path.DirectorySeparatorChar);
            IsolatedStorageFile isof = UserStorage;
            String partial = "";
            for (int i = 0; i < (sub.Length - 1); i++)
            {
                string part = sub[i];
                if (part.Length > 0)
                {
                    partial += part;
                    if (!isof.DirectoryExists(partial))
                    {
                        isof.CreateDirectory(partial);
                    }
                    partial += Path.DirectorySeparatorChar;
                }
            }
            Stream file = new IsolatedStorageFileStream(StoragePath(fileNameWithPath), fmode, faccess, isof);
            return file;
        }

        public bool CompressAndSaveWorldFile(String fileName, Stream stream)
        {
            try
            {
                String fileNameWithPath = "WorldData\\" + fileName;

                // FileMode.Create truncates an existing world file, so the new compressed data
                // replaces it entirely.
                Stream file = GetFile(fileNameWithPath, FileMode.Create, FileAccess.Write);
                bool result = CompressAndSaveStream(file, stream);
                // The file is closed here because CompressAndSaveStream leaves it open.
                file.Flush();
                file.Close();
                return result;
            }
            catch (Exception e)
            {
                Game1.Instance.DebugLog.LogError(e.Message, e);
                return false;
            }
        }

        public bool GetWorldDataFileStream(string fileName, out Stream stream)
        {
            Stream scratch = null;
            // A null scratchpad makes the overload inflate into the matching .temp file.
            return GetWorldDataFileStream(fileName, out stream, ref scratch);
        }

        public static Stream DecompressZippedStream(Stream zippedStream)
        {
            // Inflates the zipped stream from its current position into a new MemoryStream, or
            // returns null if inflating throws.
            MemoryStream memoryStream = new MemoryStream();
            try
            {
                DeflateStream zip = new DeflateStream(zippedStream, CompressionMode.Decompress);
                CopyStream(zip, memoryStream);
            }
            catch (Exception ex)
            {
                Game1.Instance.DebugLog.LogError(ex.Message, ex);
                return null;
            }

            // Both streams are rewound, so the caller can read the result and also read the input
            // again.
            memoryStream.Position = 0;
            zippedStream.Position = 0;
            return memoryStream;
        }

        public bool ConvertWorlds()
        {
            IsolatedStorageFile userStorage = this.UserStorage;
            try
            {
                // Lists every file in WorldData. Names containing .temp are skipped as working
                // copies, and names containing .dic or .data are queued for checking.
                string searchPattern = System.IO.Path.Combine("WorldData", "*");
                string[] worldFiles = userStorage.GetFileNames(searchPattern);
                List<String> allConvert = new List<string>();

                foreach (string fileString in worldFiles)
                {
                    if (fileString.Contains(".temp")) continue;
                    if (fileString.Contains(".dic"))
                    {
                        allConvert.Add(fileString);
                    }

                    if (fileString.Contains(".data"))
                    {
                        allConvert.Add(fileString);
                    }
                }

                foreach (String convFile in allConvert)
                {
                    String fp = "WorldData\\" + convFile;
                    Stream originalFile = new IsolatedStorageFileStream(StoragePath(fp), FileMode.Open, userStorage);
                    try
                    {
                        // A file that decompresses is already in the current format and is left
                        // as it is.
                        MemoryStream decompressed = new MemoryStream();
                        DeflateStream zip = new DeflateStream(originalFile, CompressionMode.Decompress);
                        CopyStream(zip, decompressed);
                        originalFile.Close();
                    }
                    catch (Exception ex)
                    {
                        Game1.Instance.DebugLog.Log(ex.Message);
                        // An old world was stored uncompressed: it is read as it is and saved
                        // again compressed.
                        MemoryStream decompressed = new MemoryStream();
                        // The failed inflate has already read from the file, so the file must be
                        // rewound before the raw copy.
                        originalFile.Position = 0;
                        CopyStream(originalFile, decompressed);
                        // The file is closed before CompressAndSaveWorldFile reopens the same path
                        // with FileMode.Create. CompressAndSaveStream then rewinds decompressed,
                        // which CopyStream left at its end.
                        originalFile.Close();
                        CompressAndSaveWorldFile(convFile, decompressed);
                    }
                }
                return true;
            }
            catch (DirectoryNotFoundException dnf)
            {
                Game1.Instance.DebugLog.Log(dnf.Message);
                return true;
            }
            catch (Exception e)
            {
                Game1.Instance.DebugLog.LogError(e.Message, e);
                return false;
            }
        }

        public bool GetWorldDataFileStream(string fileName, out Stream stream, ref Stream scratchpad)
        {
            try
            {
                String fileNameWithPath = "WorldData\\" + fileName;
                String tempFileNameWithPath = "WorldData\\" + fileName + ".temp";
                // When no stored world file exists, an empty, truncated .temp file is returned and
                // the result is still true, so the caller gets a stream to fill rather than an
                // error.
                if (!FileExists(fileNameWithPath))
                {
                    stream = GetFile(tempFileNameWithPath, FileMode.Create, FileAccess.ReadWrite);
                    return true;
                }
                Stream file = GetFile(fileNameWithPath, FileMode.Open, FileAccess.ReadWrite);
                // A supplied scratchpad is filled from its current position instead of the .temp
                // file, and that same object is handed back in stream.
                if (scratchpad != null)
                {
                    stream = scratchpad;
                }
                else
                {
                    stream = GetFile(tempFileNameWithPath, FileMode.Create, FileAccess.ReadWrite);
                }
                // A failed inflate is only logged; the method still returns true with whatever
                // bytes were copied before the failure.
                try
                {
                    DeflateStream zip = new DeflateStream(file, CompressionMode.Decompress);
                    CopyStream(zip, stream);
                }
                catch (Exception ex)
                {
                    Game1.Instance.DebugLog.LogError(ex.Message, ex);
                }
                file.Flush();
                file.Close();
                // Rewound so the caller reads the inflated data from the start.
                stream.Position = 0;
                return true;
            }
            catch (Exception e)
            {
                // An error opening either file gives false and a null stream.
                Game1.Instance.DebugLog.LogError(e.Message, e);
                stream = null;
                return false;
            }
        }

        public string[] GetWorldFiles()
        {
            String[] worldDictionaryFiles = new String[0];
            try
            {
                IsolatedStorageFile userStorage = this.UserStorage;
                string searchPattern = System.IO.Path.Combine("WorldData", "*.dic");
                worldDictionaryFiles = userStorage.GetFileNames(searchPattern);
                List<String> worldOnly = new List<string>();
                foreach (String wfile in worldDictionaryFiles)
                {
                    // Names are split on backslash. Names with more than two segments are skipped,
                    // and only the last segment is kept. Results keep their extension, as in
                    // "alpha.dic", and names containing .temp are dropped.
                    String[] parts = wfile.Split('\\');
                    if (parts.Length == 0) continue;
                    if (parts.Length > 2) continue;
                    String thePart = parts[parts.Length - 1];
                    if (!thePart.Contains(".dic")) continue;
                    if (thePart.Contains(".temp")) continue;
                    worldOnly.Add(thePart);
                }
                worldDictionaryFiles = worldOnly.ToArray();
                return worldDictionaryFiles;
            }
            catch (DirectoryNotFoundException dnf)
            {
                // worldDictionaryFiles is replaced only after GetFileNames succeeds, so a missing
                // folder returns an empty array.
                Game1.Instance.DebugLog.Log(dnf.Message);
                return worldDictionaryFiles;
            }
            catch (Exception ex)
            {
                Game1.Instance.DebugLog.LogError(ex.Message, ex);
                return worldDictionaryFiles;
            }
        }

        public bool FileExists(String fileNameComplete)
        {
            try
            {
                IsolatedStorageFile userStorage = this.UserStorage;
                // A store error is logged and reported as false, so DeleteFile and LoadFile treat
                // it as an absent file.
                if (userStorage.FileExists(StoragePath(fileNameComplete)))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Game1.Instance.DebugLog.LogError(ex.Message, ex);
                return false;
            }
        }

        public void DeleteWorld(String fileName)
        {
            try
            {

                // fileName is given without an extension. Each file of the pair is deleted on its
                // own, and DeleteFile simply skips a missing one.
                DeleteFile("WorldData", fileName + ".dic");
                DeleteFile("WorldData", fileName + ".data");

            }
            catch (Exception e)
            {
                Game1.Instance.DebugLog.LogError(e.Message, e);
            }
        }

        public void DeleteWorldTemp(String fileName)
        {
            try
            {

                // Removes the .temp working copies of both world files, named as
                // GetWorldDataFileStream names them when given the .dic or .data file name.
                DeleteFile("WorldData", fileName + ".dic.temp");
                DeleteFile("WorldData", fileName + ".data.temp");

            }
            catch (Exception e)
            {
                Game1.Instance.DebugLog.LogError(e.Message, e);
            }
        }

        public string GetWorldInfo(String fileName)
        {
            try
            {
                // Path.Combine already uses the system separator, so StoragePath is not applied to
                // this path.
                String contentFolder = System.IO.Path.Combine("WorldData", fileName);
                // Sums the byte lengths of the .dic and .data files and shows the total in MiB
                // with three decimals: 1,048,576 + 524,288 bytes gives " | 1.500Mb". The number is
                // formatted in the current culture.
                float fileSize = 0;
                IsolatedStorageFile userStorage = this.UserStorage;
                using (IsolatedStorageFileStream iss = userStorage.OpenFile(contentFolder + ".dic", FileMode.Open, FileAccess.Read))
                {
                    fileSize += iss.Length;
                    iss.Close();
                    iss.Dispose();
                }
                using (IsolatedStorageFileStream iss = userStorage.OpenFile(contentFolder + ".data", FileMode.Open, FileAccess.Read))
                {
                    fileSize += iss.Length;
                    iss.Close();
                    iss.Dispose();
                }
                string name = Path.GetFileNameWithoutExtension(fileName);
                string toPlayerSize = " | " + ((fileSize) / (1024f * 1024f)).ToString("F3") + "Mb";
                return toPlayerSize;
            }
            catch (Exception ex)
            {
                // If either file is missing or unreadable, a display string naming the file is
                // returned instead.
                Game1.Instance.DebugLog.LogError(ex.Message, ex);
                return "Invalid File ( " + fileName + " )";
            }
        }

        public long GetFileSize(String filename)
        {
            try
            {
                // Opening through GetFile creates any missing folders on the path; -1 is returned
                // on any error, such as a missing file.
                Stream s = GetFile(filename, FileMode.Open, FileAccess.Read);
                long size = s.Length;
                s.Close();
                s.Dispose();
                return size;
            }
            catch (Exception ex)
            {
                Game1.Instance.DebugLog.LogError(ex.Message, ex);
                return -1;
            }
        }

        public bool SaveStreamToFile(String folder, String fileName, Stream stream)
        {
            try
            {
                IsolatedStorageFile userStorage = this.UserStorage;
                // Only folder itself is checked and created; the file name is then joined to it
                // with a backslash.
                if (!userStorage.DirectoryExists(folder))
                {
                    userStorage.CreateDirectory(folder);
                }
                StreamWriter newExportingFileStreamWriter = new StreamWriter(new IsolatedStorageFileStream(StoragePath(folder + "\\" + fileName), FileMode.Create, userStorage));
                // Bytes go straight to the writer's base stream, starting from the source's
                // current position; the source is not rewound. Closing the writer also closes the
                // file.
                CopyStream(stream, newExportingFileStreamWriter.BaseStream);
                newExportingFileStreamWriter.Close();
            }
            catch (Exception ex)
            {
                Game1.Instance.DebugLog.LogError(ex.Message, ex);
                return false;
            }
            return true;
        }

        public String[] GetFiles(String folder)
        {
            // Other methods here join each returned name to folder with a backslash. Store errors,
            // including a missing folder, are not caught and reach the caller.
            string contentFolder = System.IO.Path.Combine(folder, "*.*");
            IsolatedStorageFile userStorage = this.UserStorage;
            String[] fileNames = userStorage.GetFileNames(contentFolder);
            return fileNames;
        }


        public bool DeleteFile(String folder, String fileName)
        {
            String fileNamePath = folder + "\\" + fileName;
            // Returns false without touching the store when the file is absent or FileExists hit
            // an error. Errors from the delete itself are not caught here.
            if (!FileExists(fileNamePath))
            {
                return false;
            }
            IsolatedStorageFile userStorage = this.UserStorage;
            userStorage.DeleteFile(StoragePath(fileNamePath));
            return true;
        }
        #endregion

        /// <summary>
        /// Keeps at most count files in folder: the oldest beyond that are deleted.
        /// </summary>
        public bool DeleteCacheFilesSmart(String folder, int count)
        {
            try
            {
                IsolatedStorageFile userStorage = this.UserStorage;
                // A missing folder has nothing to trim and counts as success.
                if (!userStorage.DirectoryExists(folder)) return true;
                // Sorting by last write time in ascending order puts the oldest files first.
                List<String> oldestFirst = GetFiles(folder).OrderBy(s => userStorage.GetLastWriteTime(StoragePath(folder + "\\" + s))).ToList();
                // Deletes the first Count - count entries: with 7 files and count 5 the two oldest
                // go, and when count is at least the number of files nothing is deleted.
                for (int i = 0; i < oldestFirst.Count - count; i++)
                {
                    DeleteFile(folder, oldestFirst[i]);
                }
                return true;
            }
            catch (Exception ex)
            {
                Game1.Instance.DebugLog.LogError(ex.Message, ex);
                return false;
            }
        }

        public long GetUsedCacheSize(String folder)
        {
            String[] filenames = GetFiles(folder);
            long size = 0;
            foreach (string s in filenames)
            {
                String filenameWPath = folder + "\\" + s;
                // A file whose size can't be read adds -1 to the total, and errors from GetFiles
                // are not caught.
                size += GetFileSize(filenameWPath);
            }
            return size;
        }

        /// <summary>
        /// Opens the file read-only; null where it is missing.
        /// </summary>
        public Stream LoadFile(String folder, String fileName)
        {
            IsolatedStorageFileStream myStream = null;
            String fileNamePath = folder + "\\" + fileName;
            if (FileExists(fileNamePath))
            {
                // The caller must close the returned stream.
                myStream = new IsolatedStorageFileStream(StoragePath(fileNamePath), FileMode.Open, FileAccess.Read, UserStorage);
            }
            return myStream;
        }

        public MemoryStream LoadFileToMemory(String folder, String fileName)
        {
            MemoryStream ms = new MemoryStream();
            Stream s = LoadFile(folder, fileName);
            // A missing file gives an empty stream.
            if (s == null) return ms;
            // The whole file is copied into memory, the store file is closed so it is not held
            // open, and the copy is rewound for reading.
            CopyStream(s, ms);
            s.Close();
            ms.Position = 0;
            return ms;

        }
    }
}
