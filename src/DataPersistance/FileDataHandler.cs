/*
 * Reads and writes GameData as JSON in one file under a given directory. When masking is on, the
 * text goes through a character-wise XOR with a fixed key in both directions. Load returns null
 * when the file is absent or when reading, unmasking or parsing throws. Save creates the
 * directory, serializes the data on the calling thread and writes the file on a thread-pool task.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace DataPersistance
{
    public class FileDataHandler
    {
        private string _dataDirPath = "";
        private string _dataFileName = "";
        private bool _useEncryption = true;
        private readonly string _encryptKey = "ENCRYPTION_KEY_PLACEHOLDER";

        public FileDataHandler(string dataDirPath, string dataFileName, bool useEncryption)
        {
            _dataDirPath = dataDirPath;
            _dataFileName = dataFileName;
            _useEncryption = useEncryption;
        }

        public GameData Load()
        {
            var fullPath = Path.Combine(_dataDirPath, _dataFileName);
            GameData loadedData = null;

            if (File.Exists(fullPath))
            {
                try
                {
                    string dataToLoad = "";
                    using (var stream = new FileStream(fullPath, FileMode.Open))
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            dataToLoad = reader.ReadToEnd();
                        }
                    }

                    if (_useEncryption)
                    {
                        dataToLoad = EncryptDecrypt(dataToLoad);
                    }

                    loadedData = JsonUtility.FromJson<GameData>(dataToLoad);
                }
                catch (Exception e)
                {
                    // The exception is logged and swallowed, so a corrupt file looks to the caller
                    // the same as no file at all.
                    Debug.LogError("Error loading data from file: " + e.Message);
                }
            }

            return loadedData;
        }

        /// <summary>
        /// The caller gets control back before the write finishes and cannot await it; write errors
        /// only reach the log.
        /// </summary>
        public async void Save(GameData data)
        {
            var fullPath = Path.Combine(_dataDirPath, _dataFileName);

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                // The second argument pretty-prints the JSON; masking, if enabled, is applied to
                // this formatted text.
                var dataToStore = JsonUtility.ToJson(data, true);

                if (_useEncryption)
                {
                    dataToStore = EncryptDecrypt(dataToStore);
                }

                await Task.Run(() => { File.WriteAllText(fullPath, dataToStore); }); // Run file operations on a thread pool thread
            }
            catch (Exception e)
            {
                Debug.LogError("Error saving data to file: " + e.Message);
            }
        }

        // XOR encryption
        private string EncryptDecrypt(string data)
        {
            string modifiedDataFromXor = "";

            for (int i = 0; i < data.Length; i++)
            {
                // Each char is XORed with the key char at i modulo the key length; with a 3-char
                // key, index 4 uses key char 1. Applying it twice gives back the original text,
                // which is why Load and Save share this routine.
                modifiedDataFromXor += (char)(data[i] ^ _encryptKey[i % _encryptKey.Length]);
            }

            return modifiedDataFromXor;
        }
    }
}
