/*
 * Builds the app's file system paths and reads and writes text files, encrypting them outside
 * development mode. Write and read check AppConstants.DevelopmentMode to choose between plain text
 * and CryptoManager encryption. The key for each encrypted file is kept in AppPlayerPrefs under
 * the file's name. A file can therefore be decrypted on read only when its name matches the name
 * it was written under and its preference entry still exists. On Android,
 * ICheckDevelopmentModeAndroid reads a debug file from the packaged assets to decide the mode.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace WelsaNix.ApplicationUtils
{
    public abstract class AppFilesManager
    {
        protected AppFilesManager()
        {
        }

        public static string AssetsPath()
        {
            var result = Application.dataPath;

            return result;
        }

        public static string RootPath()
        {
            var result = Application.persistentDataPath;

            return result;
        }

        public static string DataPath()
        {
            var result = string.Copy(RootPath() + "/" + k_dataFolderName);

            return result;
        }

        public static string ProjectPath()
        {
            // Replace removes every occurrence of Assets; for example, /proj/Game/Assets becomes
            // /proj/Game/.
            var result = string.Copy(AssetsPath().Replace("Assets", string.Empty));

            return result;
        }

        public static string DataPathForFile(string fileName)
        {
            string result = string.Copy(DataPath() + "/" + fileName);

            return result;
        }

        public static string ImagesDataPath()
        {
            string result = string.Copy(RootPath() + "/" + k_imagesFolderName);

            return result;
        }

        public static string StreamingBundleDataPath()
        {
            string result = null;

            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
            {
                result = "file:///" + Application.dataPath + "/Content/Android/Bundles/";
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                result = "jar:file://" + Application.dataPath + "!/assets/Bundles";
            }

            return result;
        }

        public static bool IsExistsDebugFile()
        {
            var fullPath = Path.Combine(StreamingBundleDataPath(), debugFileName);
            Debug.Log("IsExistsDebugFile: " + fullPath + ", file exist: " + File.Exists(fullPath));
            return File.Exists(fullPath);
        }

        public static IEnumerator ICheckDevelopmentModeAndroid(System.Action<bool> Callback)
        {
            string path = Path.Combine(StreamingBundleDataPath(), debugFileName);
            Debug.Log("path: " + path);
            WWW www = new WWW(path);
            // Polls once per frame until the download finishes, instead of yielding the WWW
            // object.
            while (!www.isDone)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(www.error))
            {
                Debug.Log("www.text: " + www.text);

                // An existing but empty debug file yields false, the same as a missing one.
                Callback?.Invoke(!string.IsNullOrEmpty(www.text));
            }
            else
            {
                Debug.Log("Error: " + www.error);

                Callback?.Invoke(false);
            }
        }

        public static void WriteTextIntoFileWithProtection(string text, string filePath)
        {
            // only for release build
            if (!AppConstants.DevelopmentMode)
            {
                var fileName = Path.GetFileName(filePath);

                if (AppDebugModes.COMMON)
                {
                    Debug.Log("Encrypting file - " + fileName);
                }

                // For example, writing save.json stores the text's hash code string under
                // cryptodata:save.json, and the reader fetches the same entry to derive the
                // decryption key.
                var key = text.GetHashCode().ToString();

                AppPlayerPrefs.SetString(CRYPTODATA_PREFIXDATA + fileName, key);

                var resultBytes = CryptoManager.EncryptString(text, key);

                File.WriteAllBytes(filePath, resultBytes);
            }
            else
            {
                File.WriteAllText(filePath, text);
            }
        }

        public static string ReadTextFromFileWithProtection(string filePath)
        {
            // only for release build
            if (!AppConstants.DevelopmentMode)
            {
                var fileName = Path.GetFileName(filePath);

                if (AppDebugModes.COMMON)
                {
                    Debug.Log("Descrypting file - " + fileName);
                }

                string resultText;

                try
                {
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        var key = AppPlayerPrefs.GetString(CRYPTODATA_PREFIXDATA + fileName, null);

                        // A missing or empty key entry skips decryption and returns null rather
                        // than throwing.
                        if (!string.IsNullOrEmpty(key))
                        {
                            var byteArray = File.ReadAllBytes(filePath);
                            fileStream.Read(byteArray, 0, byteArray.Length);

                            resultText = CryptoManager.DecryptString(byteArray, key);

                            fileStream.Close();

                            return resultText;
                        }
                        else
                        {
                            Debug.Log("Hash for file not found. File has been skipped - " + fileName);

                            return null;
                        }
                    }
                }
                catch (FileNotFoundException ex)
                {
                    Debug.LogException(ex);
                }
            }
            else
            {
                return File.ReadAllText(filePath);
            }

            return null;
        }

        /// <summary>
        /// Deletes only the files directly inside each immediate subfolder, skipping a subfolder
        /// named Log; files in path itself, deeper folders and the folders themselves stay.
        /// </summary>
        public static void DeleteAllFilesFromFolder(string path)
        {
            DirectoryInfo directory = new DirectoryInfo(path);

            foreach (var dir in directory.GetDirectories())
            {
                if (!dir.Name.Equals("Log"))
                {
                    foreach (var file in dir.GetFiles())
                    {
                        file.Delete();
                    }
                }
            }
        }

        private static string debugFileName = "debugFile.txt";

        private const string CRYPTODATA_PREFIXDATA = "cryptodata:";

        /// <summary>
        /// Subfolder names under persistentDataPath, used by DataPath and ImagesDataPath.
        /// </summary>
        public const string k_dataFolderName = "network";
        public const string k_imagesFolderName = "images";
    }
}
