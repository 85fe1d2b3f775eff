/*
 * Keeps a set of named sprites in step across three places: a remote manifest mapping names to
 * URLs, PNG files under persistentDataPath/WebImages, and a local Manifest.json recording which
 * URL each saved file came from. The constructor loads what the local manifest lists from disk.
 * SubscribeOrUpdateImages then listens to the images service. Each manifest it publishes deletes
 * unlisted files, keeps images whose URL is unchanged and downloads the rest. GetImage hands out
 * one ReactiveProperty<Sprite> per name, created on demand, so callers can subscribe before an
 * image exists and receive it when it is loaded or downloaded. IsReady and Progress follow the
 * downloads of the latest manifest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using Zenject;

namespace Assets.Platform.ImageCacher {
    public class WebImageCacher {
        /// <summary>
        /// _isReady stays false until a manifest has been processed, and turns true when its
        /// pending downloads reach zero.
        /// </summary>
        private readonly ReactiveProperty<bool> _isReady = new BoolReactiveProperty(false);
        private readonly ReactiveProperty<float> _progress = new FloatReactiveProperty(0);
        /// <summary>
        /// One property per image name, never removed; GetImage callers, disk loads and downloads
        /// all share the same instance.
        /// </summary>
        private readonly Dictionary<string, ReactiveProperty<Sprite>> _images = new Dictionary<string, ReactiveProperty<Sprite>>();

        [Inject] private ConnectionManager _connectionManager;
        [Inject] private ReportingService _reportingService;

        private const string FolderPath = "WebImages";
        private const string ManifestName = "Manifest.json";
        /// <summary>
        /// The local record of which URL each saved file was downloaded from; it is updated after
        /// every successful download and written to disk in full.
        /// </summary>
        private readonly Dictionary<string, string> _manifest;
        private ImagesService _imagesService;
        private bool _isSubscribeForUpdateImages;

        public WebImageCacher(ImagesService imagesService) {
            _imagesService = imagesService;
            // An empty name gives the folder path with a trailing separator; CreateDirectory
            // leaves an existing folder as it is.
            var path = GetFullPath(string.Empty);
            Directory.CreateDirectory(path);
            if (!TryLoadManifestFromDrive(out _manifest)) {
                _manifest = new Dictionary<string, string>();
            }

            // Entries whose file is missing or cannot be decoded are dropped and the manifest is
            // saved again, so a later update downloads them anew.
            LoadImagesFromDisk(_manifest);
        }

        public IReadOnlyReactiveProperty<bool> IsReady {
            get { return _isReady; }
        }

        public IReadOnlyReactiveProperty<float> Progress {
            get { return _progress; }
        }

        public void SubscribeOrUpdateImages() {
            _isSubscribeForUpdateImages = true;
            // Every call adds one more subscription to the service's Images.
            _imagesService.Images.Subscribe(UpdateImages);
        }
        
        public IReactiveProperty<Sprite> GetImage(string key) {
            if (!_isSubscribeForUpdateImages) {
                Debug.LogWarning("[WebImageCacher] Try get images before SubscribeOrUpdateImages");
            }

            if (string.IsNullOrEmpty(key)) {
                // A null or empty key gives null rather than a property.
                return null;
            }

            return GetProperty(key);
        }

        private ReactiveProperty<Sprite> GetProperty(string key) {
            ReactiveProperty<Sprite> result;
            if (!_images.TryGetValue(key, out result)) {
                result = new ReactiveProperty<Sprite>();
                _images.Add(key, result);
            }

            return result;
        }

        private void UpdateImages(Dictionary<string, string> manifest) {
            if (manifest == null) {
                return;
            }

            _progress.Value = 0;
            var loadingImages = new IntReactiveProperty();
            // Deletes files whose names are not keys of the new manifest, but leaves
            // Manifest.json; entries of _manifest itself are not removed here.
            RemoveRedundantImages(manifest);
            foreach (var kvp in manifest) {
                var imageName = kvp.Key;
                var imageURL = kvp.Value;
                if (string.IsNullOrEmpty(imageName) || string.IsNullOrEmpty(imageURL)) {
                    continue;
                }

                string prevURL = null;
                // An image counts as current only when a property exists for it and the saved URL
                // equals the new one; the same name with a changed URL is downloaded again.
                if (_images.ContainsKey(imageName) && _manifest.TryGetValue(imageName, out prevURL) && prevURL == imageURL) {
                    continue;
                }
                
                Sprite cachedImage;
                if (prevURL == imageURL && TryLoadImageFromDrive(imageName, out cachedImage)) {
                    GetProperty(imageName).Value = cachedImage;
                    continue;
                }

                // The counter rises before each download starts and falls in that download's
                // success callback.
                loadingImages.Value++;
                LoadImageFromWeb(loadingImages, imageURL, imageName);
            }

            // Subscribing fires immediately with the current count. Example: 4 downloads with 1
            // left gives progress 0.75. With no downloads, progress is 1 and IsReady turns true at
            // once.
            var totalLoading = loadingImages.Value;
            loadingImages.Subscribe((left) => {
                _progress.Value = totalLoading > 0 ? (totalLoading - left) / (float) totalLoading : 1;
                _isReady.Value = left == 0;
            });
        }

        /// <summary>
        /// The same subject is passed into every retry, so the connection manager deals with one
        /// observable per image.
        /// </summary>
        private void LoadImageFromWeb(IntReactiveProperty loadingImages, string imageURL, string imageName, Subject<Unit> subject = null) {
            subject = subject ?? new Subject<Unit>();
            ObservableWWW.GetWWW(imageURL)
                .OnErrorRetry((Exception exc) => { Debug.LogError("GetImage Exception url=" + imageURL + " " + exc); },
                    3, TimeSpan.FromSeconds(3))
                .Subscribe(w => {
                    // The counter falls before saving, so a null texture still counts as finished
                    // but sets no sprite.
                    loadingImages.Value--;
                    SaveImage(imageName, imageURL, w.texture);
                    subject.OnNext(Unit.Default);
                }, err => {
                    // Если проблемы в интернете, здесь перейдем в бесконечный цикл загрузки одной и той же картинки, пока она не загрузится, либо не будет перехваченна например ConnectionManager-ом (т.е. пользователя выкинет на главный экран) 
                    _connectionManager.NonifyAboutIssue(subject, () => { LoadImageFromWeb(loadingImages, imageURL, imageName, subject); }, _reportingService, err);
                });
        }

        /// <summary>
        /// Writes the PNG, publishes the sprite to its property, records the URL and then rewrites
        /// the whole manifest for each image.
        /// </summary>
        private void SaveImage(string imageName, string imageURL, Texture2D texture) {
            if (texture == null) {
                return;
            }

            var rect = new Rect(0f, 0f, texture.width, texture.height);
            // The sprite covers the full texture with its pivot at the centre.
            var sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f));
            TrySaveImageToDrive(imageName, sprite);
            var property = GetProperty(imageName);
            property.Value = sprite;
            if (_manifest.ContainsKey(imageName)) {
                _manifest[imageName] = imageURL;
            }
            else {
                _manifest.Add(imageName, imageURL);
            }

            SaveManifestToDrive(_manifest);
        }

        private void LoadImagesFromDisk(Dictionary<string, string> manifest) {
            List<string> missingImages = null;
            foreach (var kvp in manifest) {
                Sprite image;
                if (TryLoadImageFromDrive(kvp.Key, out image)) {
                    GetProperty(kvp.Key).Value = image;
                }
                else {
                    if (missingImages == null) {
                        missingImages = new List<string>();
                    }

                    missingImages.Add(kvp.Key);
                }
            }

            if (missingImages == null) {
                return;
            }

            foreach (var missingImage in missingImages) {
                manifest.Remove(missingImage);
            }

            SaveManifestToDrive(manifest);
        }

        /// <summary>
        /// A null or empty manifest deletes nothing, so an empty remote list keeps every cached
        /// file.
        /// </summary>
        private static void RemoveRedundantImages(Dictionary<string, string> manifest) {
            if (manifest == null || manifest.Count == 0) {
                return;
            }

            var path = GetFullPath(string.Empty);
            var files = Directory.GetFiles(path);
            foreach (var filePath in files) {
                var fileName = Path.GetFileName(filePath);
                if (string.IsNullOrEmpty(fileName) || fileName == ManifestName) {
                    continue;
                }

                string value;
                // File names are matched exactly against manifest keys, because images are saved
                // under their name with no extension.
                if (manifest.TryGetValue(fileName, out value)) {
                    continue;
                }

                File.Delete(filePath);
            }
        }

        private static void SaveManifestToDrive(Dictionary<string, string> manifest) {
            var filePath = GetFullPath(ManifestName);
            var json = JsonConvert.SerializeObject(manifest);
            File.WriteAllText(filePath, json);
        }

        /// <summary>
        /// Returns false when the file is missing or empty, or when its JSON is the literal null.
        /// </summary>
        private static bool TryLoadManifestFromDrive(out Dictionary<string, string> manifest) {
            manifest = null;
            var filePath = GetFullPath(ManifestName);
            if (!File.Exists(filePath)) {
                return false;
            }

            var json = File.ReadAllText(filePath);
            if (string.IsNullOrEmpty(json)) {
                return false;
            }

            manifest = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
            return manifest != null;
        }

        private static void TrySaveImageToDrive(string fileName, Sprite sprite) {
            if (sprite == null || sprite.texture == null) {
                return;
            }

            var filePath = GetFullPath(fileName);
            // Rejects names whose resolved path leaves the WebImages folder, such as ones
            // containing "..".
            if (!IsInsideImagesFolder(filePath)) {
                return;
            }

            File.WriteAllBytes(filePath, sprite.texture.EncodeToPNG());
        }

        private static bool TryLoadImageFromDrive(string fileName, out Sprite sprite) {
            sprite = null;
            var filePath = GetFullPath(fileName);
            if (!IsInsideImagesFolder(filePath) || !File.Exists(filePath)) {
                return false;
            }

            var imageData = File.ReadAllBytes(filePath);
            // LoadImage resizes the 2x2 texture to the decoded image; the true argument marks it
            // as no longer readable.
            var texture = new Texture2D(2, 2);
            if (!texture.LoadImage(imageData, true)) {
                return false;
            }

            var rect = new Rect(0f, 0f, texture.width, texture.height);
            sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f));
            if (sprite == null) {
                return false;
            }

            sprite.name = fileName;
            return true;
        }

        private static bool IsInsideImagesFolder(string filePath) {
            var folder = Path.GetFullPath(GetFullPath(string.Empty));
            var fullPath = Path.GetFullPath(filePath);
            // The path must be strictly longer than the folder and start with it under a
            // case-sensitive comparison, so the folder itself (an empty name) is rejected.
            return fullPath.Length > folder.Length && fullPath.StartsWith(folder, StringComparison.Ordinal);
        }

        private static string GetFullPath(string fileName) {
            // For the name "logo" this gives persistentDataPath + "/WebImages/logo" when the
            // separator is '/'.
            return string.Format("{0}{1}{2}{3}{4}", Application.persistentDataPath, Path.DirectorySeparatorChar, FolderPath, Path.DirectorySeparatorChar, fileName);
        }
    }
}
