/*
 * Fetches a map from image ids to URLs for a device type and exposes it as a reactive property. A
 * ready flag turns true once the map arrives. GetImageUrl looks up an id in the loaded map and
 * throws if the map hasn't loaded yet.
 */
using Assets.Platform.WebApi.Core;
using System.Collections.Generic;
using System;
using UnityEngine;
using UniRx;

namespace Assets.Platform.WebApi
{
    public class ImagesService : ServerWebApi
    {
        /// <summary>
        /// Starts false and is set only by the Init subscription.
        /// </summary>
        private BoolReactiveProperty isReady = new BoolReactiveProperty(false);
        public IReadOnlyReactiveProperty<bool> IsReady { get { return isReady; } }

        /// <summary>
        /// Dictionary with string keys of images.
        /// </summary>
        public IReactiveProperty<Dictionary<string, string>> Images { get { return _images; } }
        private ReactiveProperty<Dictionary<string, string>> _images = new ReactiveProperty<Dictionary<string, string>>();

        /// <summary>
        /// Init observable
        /// </summary>
        public IObservable<Unit> Init(DeviceType device = DeviceType.Default)
        {
            // The device name is lowercased into the path; DeviceType.Default gives
            // "images/GetImages/default".
            var res = RequestObservable<Dictionary<string, string>>("images/GetImages/" + device.ToString().ToLower());
            res.Subscribe(images =>
            {
                _images.Value = images;
                // SetValueAndForceNotify notifies subscribers even when the flag is already true,
                // for example after a second Init.
                isReady.SetValueAndForceNotify(true);
            });
            // The returned observable carries only completion, as Unit; callers read the map from
            // Images.
            return res.AsUnitObservable();
        }

        /// <summary>
        /// Get image utl by sting id
        /// </summary>
        /// <param name="id">String id of image</param>
        public string GetImageUrl(string id)
        {
            if (_images.Value == null)
            {
                throw new Exception("Images not initialized.");
            }
            string res;
            // A null or empty id and an unknown id both return null instead of throwing.
            if (!string.IsNullOrEmpty(id) && _images.Value.TryGetValue(id, out res))
                return res;
            else
                return null;
        }
    }
}
