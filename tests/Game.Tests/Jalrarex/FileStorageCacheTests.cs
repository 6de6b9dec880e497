/*
 * Stores a 5x3 RGBA texture in a file cache that encrypts its files, then checks that the entry
 * exists, reads it back as a Texture2D, and removes it. The add and get calls are asynchronous, so
 * the test runs engine frames until each one completes.
 */
using System.IO;
using System.Linq;
using Jalrarex.Encrypting;
using Jalrarex.Unity;
using Jalrarex.Unity.Caching;
using UnityEngine;
using Xunit;
using PngReader = Jalrarex.Unity.Caching.PngReader;

namespace Game.Tests.Jalrarex
{
    public class FileStorageCacheTests
    {
        [Fact]
        public void EncryptedFileCacheAddsContainsGetsAndRemovesATexture()
        {
            using var temp = new TempFolder();
            EngineHost.Reset();
            // The reset leaves an empty engine, so a CoroutineHost is put back for the cache's
            // asynchronous work.
            new GameObject("CoroutineHost").AddComponent<CoroutineHost>();
            var cache = new FileStorageCache(new FileStorageCacheConfiguration(temp.File("cache"), AesEncrypter.Aes256("key")))
                .WithWriterAndReader(new PngReader());
            var texture = new Texture2D(5, 3, TextureFormat.RGBA32, false, false);
            // Every channel is an exact multiple of 1/255, so an 8-bit round trip gives back equal
            // Colors; for example, pixel 14 is (14, 114, 214, 210)/255.
            var pixels = Enumerable.Range(0, 15).Select(i => new Color(i / 255f, (100 + i) / 255f, (200 + i) / 255f, (15 * i) / 255f)).ToArray();
            texture.SetPixels(pixels);

            var add = cache.AddAsync("cover", texture, null);
            // RunUntil runs up to a million frames and reports whether the condition became true.
            Assert.True(EngineHost.RunUntil(() => add.IsCompleted, 1000000));
            Assert.Null(add.ErrorException);
            Assert.True(cache.Contains("cover"));
            // The entry is stored as a file named by its key, and its first 8 bytes are not the
            // PNG signature, so the encrypter sits between the PNG writer and the disk.
            Assert.False(File.ReadAllBytes(temp.File("cache/cover")).Take(8).SequenceEqual(global::Jalrarex.Media.Images.Png.PngReader.SIGNATURE));

            var get = cache.GetAsync("cover", typeof(Texture2D), null);
            Assert.True(EngineHost.RunUntil(() => get.IsCompleted, 1000000));
            Assert.Null(get.ErrorException);
            Assert.Equal(pixels, ((Texture2D)get.Result).GetPixels());

            // Remove returns true because the entry existed.
            Assert.True(cache.Remove("cover"));
            Assert.False(cache.Contains("cover"));
        }
    }
}
