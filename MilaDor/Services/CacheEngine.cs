/*
 * Downloads remote images, markdown text and audio into the app data folder and records each url
 * and its local path in the CacheFiles table, so later requests reuse the local copy. GetImage,
 * GetMdText and GetAudio all go through DownloadOrGetFilePath, which looks up the table, derives a
 * file name from the url and downloads only when no usable file is recorded. Rows flagged
 * is_downloaded_by_user survive ClearCache. DeletedByUser clears that flag and removes the file,
 * and DeleteRelatedContent does the same for every row whose related_content_id holds a given
 * row's id.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using static MilaDor.DAL.MainRepository;

namespace MilaDor.Services
{
    public class CacheEngine
    {
        public static CacheEngine Instance { get; } = new CacheEngine();
        private CacheEngine()
        {
        }

        private string UrlToFilename(string url)
        {
            string ext = Path.GetExtension(new Uri(url).LocalPath);
            url = url
                .Replace("https://content.example/", "")
                .Replace(".png", "")
                .Replace(".md", "")
                .Replace(".mp3", "")
                .Replace(" ", "_")
                .Replace("%20", "_")
                .Replace(".", "_");
            url += ext;
            var invalidChars = Path.GetInvalidFileNameChars();
            return String.Join("_", url.Split(invalidChars, StringSplitOptions.RemoveEmptyEntries)).TrimEnd('.');
        }

        private string UrlToFilePath(string url)
        {
            var filename = UrlToFilename(url);
            return Path.Combine(FileSystem.AppDataDirectory, filename);
        }

        /// <summary>
        /// Returns filePath without downloading when a non-empty file is already there. A
        /// zero-length file does not count, so the download is retried.
        /// </summary>
        private string SafeDownloadFile(string url, string filePath, string type)
        {
            try
            {
                if (File.Exists(filePath) && new FileInfo(filePath).Length > 0)
                {
                    return filePath;
                }

                using (var client = new System.Net.WebClient())
                {
                    client.DownloadFile(url, filePath);
                }
                return filePath;
            }
            catch (Exception ex)
            {
                // On an image failure this leaves an empty placeholder file and returns the
                // "empty" marker instead of a path. Because the file is empty, the next call tries
                // the download again. Text and audio failures propagate to the public getters.
                if (type == "image")
                {
                    try
                    { File.Create(filePath).Dispose(); }
                    catch
                    { }
                    return "empty";
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the recorded path when its file still exists. Otherwise it downloads to the
        /// derived path and inserts a new row or updates the existing row's path. The "empty"
        /// marker is returned before any row is written, so a failed image never gets a cache
        /// entry.
        /// </summary>
        private string DownloadOrGetFilePath(string url, string type)
        {
            var cacheFile = CacheFiles.FirstOrDefault(cf => cf.url == url);
            string filePath = cacheFile?.file_path ?? "";
            // A missing row leaves filePath as "", and File.Exists("") is false, so an unknown url
            // always takes the download branch.
            if (cacheFile is null || filePath == null || !File.Exists(filePath))
            {
                filePath = UrlToFilePath(url);
                filePath = SafeDownloadFile(url, filePath, type);
                if (filePath == "empty")
                    return filePath;
                if (cacheFile is null)
                    _DB.Insert(new DbCacheFile { url = url, file_path = filePath, type = type });
                else
                {
                    cacheFile.file_path = filePath;
                    _DB.Update(cacheFile);
                }
            }
            else if (!File.Exists(filePath))
            {
                SafeDownloadFile(url, filePath, type);
            }
            return filePath;

        }

        /// <summary>
        /// May return a path, the "empty" marker from a failed image download, or null when some
        /// other step throws.
        /// </summary>
        public string GetImage(string url)
        {
            try
            {
                return DownloadOrGetFilePath(url, "image");
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to get Image from url " + url, ex);
                return null;
            }
        }

        /// <summary>
        /// Any failure, including a failed download, returns a fixed message, so callers always get
        /// displayable text.
        /// </summary>
        public string GetMdText(string url)
        {
            try
            {
                var filePath = DownloadOrGetFilePath(url, "text");
                return File.ReadAllText(filePath);
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to get MD text from url " + url, ex);
                return "Text not found on server";
            }
        }

        /// <summary>
        /// Every call copies to the same fixed name in the cache directory and overwrites it, so
        /// only the most recent streamed audio is kept there. The original file is deleted but its
        /// table row is not, so the next request for that url downloads it again.
        /// </summary>
        private string MoveFileToCache(string filePath, string ext)
        {
            try
            {
                var cachedFilePath = Path.Combine(FileSystem.CacheDirectory, "cached_audio_review" + ext);
                File.Copy(filePath, cachedFilePath, true);
                File.Delete(filePath);
                return cachedFilePath;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to move file to cache folder", ex);
                return filePath;
            }
        }

        /// <summary>
        /// When isDownloadAudio is false, the file is moved out of the app data folder into the
        /// cache directory. On failure the original url is returned instead of a local path.
        /// </summary>
        public string GetAudio(string url, bool isDownloadAudio)
        {
            try
            {
                var filePath = DownloadOrGetFilePath(url, "audio");
                if (!isDownloadAudio)
                {
                    filePath = MoveFileToCache(filePath, ".mp3");
                }
                return filePath;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to get audio from url " + url, ex);
                return url;
            }
        }

        /// <summary>
        /// Only changes an existing row. related_content_id is always overwritten, so calling
        /// without it resets the link to null. Returns null when the url has no row.
        /// </summary>
        public DbCacheFile MarkAsDownloadedByUser(string url, int? relatedContentId = null, bool mark = true)
        {
            if (url == null) return null;

            var cacheFile = CacheFiles.FirstOrDefault(cf => cf.url == url);
            if (cacheFile != null)
            {
                cacheFile.is_downloaded_by_user = mark;
                cacheFile.related_content_id = relatedContentId;
                _DB.Update(cacheFile);
            }
            return cacheFile;
        }

        /// <summary>
        /// Unmarks the row and deletes its file, but the row itself stays in the table with the
        /// flag cleared, so a later ClearCache removes it. Errors are swallowed and whatever row
        /// was found is returned.
        /// </summary>
        public DbCacheFile DeletedByUser(string url, int? relatedContentId = null)
        {
            if (url == null) return null;

            DbCacheFile cacheFile = null;
            try
            {
                cacheFile = MarkAsDownloadedByUser(url, relatedContentId, false);
                if (cacheFile != null)
                {
                    File.Delete(cacheFile.file_path);
                }
            }
            catch
            { }
            return cacheFile;
        }

        /// <summary>
        /// Uses the id of the url's row as the parent key. Each child is passed to DeletedByUser
        /// without an id, which also clears the child's related_content_id. The parent's own file
        /// and row are left as they are.
        /// </summary>
        public void DeleteRelatedContent(string url)
        {
            var cacheFile = CacheFiles.FirstOrDefault(cf => cf.url == url);
            if (cacheFile == null) return;
            var relatedFiles = CacheFiles.Where(cf => cf.related_content_id == cacheFile.id).ToList();
            foreach (var f in relatedFiles)
            {
                this.DeletedByUser(f.url);
            }
        }

        /// <summary>
        /// Deletes the files first and then the table rows, using the same filter. With textOnly
        /// set, only rows of type "text" are affected, and user-downloaded rows are never touched.
        /// </summary>
        internal void ClearCache(bool textOnly)
        {
            try
            {
                Logger.Log("Clearing cache");
                var cacheFiles = CacheFiles;
                foreach (var cf in cacheFiles)
                {
                    try
                    {
                        // Each file is deleted in its own try, so one locked or missing file does
                        // not stop the rest.
                        if (cf.is_downloaded_by_user || (textOnly && cf.type != "text")) continue;
                        File.Delete(cf.file_path);
                    }
                    catch { }
                }
                // Rows are removed even when deleting their file failed above.
                if (textOnly)
                {
                    CacheFiles.Delete(cf => cf.is_downloaded_by_user == false && cf.type == "text");
                }
                else
                {
                    CacheFiles.Delete(cf => cf.is_downloaded_by_user == false);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Clearing cache error", ex);
            }
        }
    }
}
