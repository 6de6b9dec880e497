/*
 * Delivers avatar textures by short code through callbacks, backed by an in-memory dictionary and
 * PNG files in the persistent data folder. Init records the known codes and, when online, requests
 * from the backend each code that has neither a texture in memory nor a file. OnLoaded saves each
 * downloaded texture as PNG and serves the waiting callbacks. GetIcon queues the caller's callback
 * per key and, once the icon is cached, ReturnCached loads it and ExecuteCallback flushes the
 * queue. Init must run before GetIcon, because the collections are created there.
 */
using MELLENIA.BackendConnection;
using MELLENIA.Cache;
using MELLENIA.Gameplay;
using MELLENIA.GUI;
using MELLENIA.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace MELLENIA.IngameIcons
{
    public class IngamePlayerIconsManager : Singleton<IngamePlayerIconsManager>
    {
        /// <summary>
        /// Every short code from the last Init, in config order; GetIconNames hands out this same
        /// list, not a copy.
        /// </summary>
        private List<string> _allItems;

        /// <summary>
        /// Appended to Application.persistentDataPath, so the icon for key k is stored at
        /// persistentDataPath/icons/k.
        /// </summary>
        private string _ingameIconsPath = "/icons/";



        /// <summary>
        /// Callbacks waiting per key; an entry stays in the dictionary after ExecuteCallback
        /// empties its list.
        /// </summary>
        private Dictionary<string, List<AssetLoadingCallback<Texture2D>>> _spriteCallback;
        private Dictionary<string, Texture2D> _spritesLoaded = null; //кеш текущих итемов

        public void Init(IngameIconsConfig cfg)
        {
            // Calling Init again drops both caches and any queued callbacks.
            _spritesLoaded = new Dictionary<string, Texture2D>();
            _spriteCallback = new Dictionary<string, List<AssetLoadingCallback<Texture2D>>>();
            _allItems = new List<string>();

            foreach (var avatarData in cfg.avatars)
            {
                _allItems.Add(avatarData.shortCode);

                // Offline, uncached codes are not requested; they can be served only if a file for
                // them already exists.
                if (!HaveCached(avatarData.shortCode))
                {
                    if (AppModes.Instance.IsOnline)
                    {
                        LoadFromBackend(avatarData.shortCode);
                    }

                }
            }
        }

        public void GetIcon(string key, AssetLoadingCallback<Texture2D> callback)
        {
            // A key equal to PlayerData.Moozzo.profilePicture bypasses this cache and is loaded by
            // the content provider instead.
            if (key.Equals(PlayerData.Moozzo.profilePicture))
            {
                MELLENIAContentProvider.Instance.LoadTexture(PlayerData.Moozzo.profilePicture, callback);
                return;
            }

            // Codes absent from the config get the default profile picture immediately.
            if (!_allItems.Contains(key))
            {
                callback?.Invoke(key, UnitySingleton<GUILinks>.Instance.DefaultProfilePicture);
            }

            if (!_spriteCallback.ContainsKey(key))
            {
                _spriteCallback.Add(key, new List<AssetLoadingCallback<Texture2D>>());
            }


            _spriteCallback[key].Add(callback);
            // An uncached key keeps its callback queued until OnLoaded finishes the download for
            // that key.
            if (HaveCached(key))
            {
                ReturnCached(key);
            }
        }


        public List<string> GetIconNames()
        {
            return _allItems;
        }

        /// <summary>
        /// A null texture entry is removed and reported as not cached, without checking the file.
        /// </summary>
        private bool HaveCached(string key) //метод проверяет есть ли уже кешированные итемы по данному type/id
        {
            if (_spritesLoaded.ContainsKey(key))
            {
                if (_spritesLoaded[key] != null)
                {
                    return true;
                }
                else
                {
                    _spritesLoaded.Remove(key);
                    return false;
                }
            }

            //если нет в активном кеш - проверяем в файлухе
            if (File.Exists(Application.persistentDataPath + _ingameIconsPath + key))
            {
                return true;
            }

            return false;
        }

        private void ReturnCached(string key) //метод возвращает кешированные айтемы по type/id 
        {
            if (!_spriteCallback.ContainsKey(key))
            {
                return;
            }
            //если есть в кеше текущия айтемов - сразу кидаем
            if (_spritesLoaded.ContainsKey(key))
            {
                if (_spritesLoaded[key] != null)
                {
                    ExecuteCallback(key, _spritesLoaded[key]);
                }
                else
                {
                    _spritesLoaded.Remove(key);
                    return;
                }

            }

            //если нет в активном кеш - проверяем в файлухе
            if (File.Exists(Application.persistentDataPath + _ingameIconsPath + key))
            {
                // LoadImage resizes the texture to the PNG's own dimensions, so the 128 by 128
                // size is only a starting value.
                byte[] fileData = File.ReadAllBytes(Application.persistentDataPath + _ingameIconsPath + key);

                Texture2D tex = null;

                tex = new Texture2D(128, 128, TextureFormat.RGBA32, false);
                tex.LoadImage(fileData);


                //если нет - грузим с файлухи и засовываем в кеш
                if (_spritesLoaded.ContainsKey(key))
                {
                    _spritesLoaded[key] = tex;
                }
                else
                {
                    _spritesLoaded.Add(key, tex);
                }

                ExecuteCallback(key, _spritesLoaded[key]);
                return;
            }

        }

        /// <summary>
        /// Each queued callback gets the texture once and null callbacks are skipped; clearing the
        /// list afterwards stops later deliveries from calling them again.
        /// </summary>
        private void ExecuteCallback(string key, Texture2D texture2D) //метод вызывает которбек для набора подписчиков с отправкой айтема
        {
            foreach (AssetLoadingCallback<Texture2D> item in _spriteCallback[key])
            {
                item?.Invoke(key, texture2D);
            }

            _spriteCallback[key].Clear();
        }

        private void LoadFromBackend(string key)
        {
            ServerConnection.Instance.LoadSprite(key, OnLoaded);
        }

        private void OnLoaded(string key, Texture2D tex)
        {
            // A null download is ignored, and callbacks for that key stay queued.
            if (tex != null)
            {
                if (!Directory.Exists(Application.persistentDataPath + _ingameIconsPath))
                {
                    Directory.CreateDirectory(Application.persistentDataPath + _ingameIconsPath);
                }

                // The texture is re-encoded as PNG and written to disk; ReturnCached then reads it
                // back into the memory cache and serves the waiting callbacks.
                File.WriteAllBytes(Application.persistentDataPath + _ingameIconsPath + key, tex.EncodeToPNG());

                ReturnCached(key);
            }
        }

    }

}
