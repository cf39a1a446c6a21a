/*
 * Persists one object of type T as JSON in an isolated storage file, and mirrors each save into
 * InMemoryStore under the same file name. A read falls back to that in-memory copy only when
 * isolated storage throws IsolatedStorageException, so within one process a save is still readable
 * even where the store can't be opened. Deleting removes the in-memory entry and truncates the
 * file to zero length instead of removing it. Reads return default(T) for a missing file,
 * unreadable JSON or a failing fallback, and the cleanup blocks swallow every error, including
 * those from streams that were never opened.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace Melrivex.Common
{
    /// <summary>
    /// Storage interface for application settings without risk of privledges errors.
    /// Serialises and deserialises the app settings to a json string.
    /// Designed for primitives and string classes, complex classes like DataTable will not deserialize.
    /// </summary>
    public class SecureStorage<T>
    {
        /// <summary>
        /// The store is separated by user, by application domain identity and by assembly identity.
        /// </summary>
        const IsolatedStorageScope scope = IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly;

        /// <summary>
        /// Create a secure storage file instance for a serialisable object type
        /// </summary>
        ///  <param name="storageFileName">Name of the file to read and write to</param>
        public SecureStorage(string storageFileName)
        {
            StorageFileName = storageFileName;
        }

        private string StorageFileName { get; set; }

        /// <summary>
        /// Reads the data from the isolated file store
        /// </summary>
        /// <returns></returns>
        public T ReadFromFile()
        {
            IsolatedStorageFile isolatedStorage = null;
            IsolatedStorageFileStream isolatedStream = null;
            try
            {
                isolatedStorage = IsolatedStorageFile.GetStore(scope, null, null);
                // FileMode.Open does not create the file; a FileNotFoundException goes to the
                // first handler below and an IsolatedStorageException to the in-memory fallback.
                isolatedStream = new IsolatedStorageFileStream(StorageFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                StreamReader reader = new StreamReader(isolatedStream);
                T item;

                using (reader)
                {
                    try
                    {
                        // A file emptied by DeleteFile ends here too: the empty text yields
                        // default(T), either as the parse result or through this catch.
                        item = JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
                    }
                    catch (Exception)
                    {
                        return default(T);
                    }
                }
                return item;

            }
            catch (FileNotFoundException)
            {
                return default(T);
            }
            catch (IsolatedStorageException)
            {
                try
                {
                    T item = default(T);
                    // An entry exists only if SaveToFile ran earlier in this process and
                    // DeleteFile has not removed it since.
                    if (InMemoryStore.Values.TryGetValue(StorageFileName, out string fileNames))
                    {
                        item = JsonConvert.DeserializeObject<T>(fileNames);
                    }
                    return item;
                }
                catch
                {
                    return default(T);
                }                    
            }
            finally
            {
                try
                {
                    // Either stream may still be null if GetStore or the constructor threw; the
                    // resulting exception is swallowed by the empty catch.
                    isolatedStream.Dispose();
                    isolatedStream.Close();
                }
                catch { }


                try
                {
                    isolatedStorage.Dispose();
                    isolatedStorage.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Method to write the provided object of constructed type
        /// to the filestore
        /// </summary>
        /// <param name="obj">An object of the constructed type to persist to the store</param>
        public void SaveToFile(T obj)
        {
            try
            {
                // The memory copy is updated before the file is touched, so a later fallback read
                // sees this value even if the file write fails.
                if (InMemoryStore.Values.ContainsKey(StorageFileName))
                {
                    InMemoryStore.Values[StorageFileName] = JsonConvert.SerializeObject(obj);
                }
                else
                {
                    InMemoryStore.Values.Add(StorageFileName, JsonConvert.SerializeObject(obj));
                }
            }
            catch
            { }

            IsolatedStorageFile isolatedStorage = null;
            IsolatedStorageFileStream isolatedStream = null;

            try
            {
                isolatedStorage = IsolatedStorageFile.GetStore(scope, null, null);
                // OpenOrCreate keeps existing bytes, so SetLength(0) is needed: writing 10
                // characters over an old 30-character JSON would otherwise leave 20 stale
                // characters and break the next parse.
                using (isolatedStream = new IsolatedStorageFileStream(StorageFileName, FileMode.OpenOrCreate, FileAccess.Write, isolatedStorage))
                {
                    isolatedStream.SetLength(0);
                    StreamWriter writer = new StreamWriter(isolatedStream);
                    writer.Write(JsonConvert.SerializeObject(obj));
                    // Closing the writer flushes it and closes the stream, which the using block
                    // then disposes again.
                    writer.Close();
                }
            }
            catch (IsolatedStorageException)
            {

            }
            finally
            {
                try
                {
                    isolatedStream.Dispose();
                    isolatedStream.Close();
                }
                catch { }


                try
                {
                    isolatedStorage.Dispose();
                    isolatedStorage.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Delete the file from the isolated storage
        /// </summary>
        public void DeleteFile()
        {
            try
            {
                if (InMemoryStore.Values.ContainsKey(StorageFileName))
                {
                    // With the entry gone, a later read that falls back returns default(T).
                    InMemoryStore.Values.Remove(StorageFileName);
                }
            }
            catch
            { }
            IsolatedStorageFile isolatedStorage = null;
            IsolatedStorageFileStream isolatedStream = null;

            try
            {
                isolatedStorage = IsolatedStorageFile.GetStore(scope, null, null);
                // The file is created if missing and left in place with zero length, which
                // ReadFromFile turns into default(T).
                using (isolatedStream = new IsolatedStorageFileStream(StorageFileName, FileMode.OpenOrCreate, FileAccess.Write, isolatedStorage))
                {
                    isolatedStream.SetLength(0);

                }
            }
            catch (IsolatedStorageException)
            {

            }
            finally
            {
                try
                {
                    isolatedStream.Dispose();
                    isolatedStream.Close();
                }
                catch { }


                try
                {
                    isolatedStorage.Dispose();
                    isolatedStorage.Close();
                }
                catch { }
            }
        }
    }
}
