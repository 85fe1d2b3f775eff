/*
 * Loads every feature configuration from the server once, as raw JSON keyed by feature key, and
 * returns typed feature objects on request. Init must complete before GetFeature, which throws
 * otherwise. Each feature type is deserialized at most once and then cached by its CLR type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;

namespace Assets.Platform.WebApi
{
    /// <summary>
    /// Features Service. Can be used to retrieve information about features (as campain) loaded from the server.
    /// </summary>
    public class FeaturesService: ServerWebApi, IFeaturesService
    {
        /// <summary>
        /// Raw JSON per feature key; it stays null until the Init response arrives.
        /// </summary>
        private Dictionary<string, JObject> FeaturesRaw { get; set; }

        /// <summary>
        /// Cache of typed features. Calling Init again replaces FeaturesRaw but keeps entries
        /// already cached here.
        /// </summary>
        private Dictionary<Type, BaseFeature> Features = new Dictionary<Type, BaseFeature>();

        /// <summary>
        /// Async init
        /// </summary>
        /// <param name="callback">Callback on done</param>
        public void Init(Action callback)
        {
            RequestAuth<Dictionary<string, JObject>>("features/getAll", 
            (x) =>
            {
                FeaturesRaw = x;
                // The callback runs only when the request reports success through this lambda.
                callback();
            });        
        }

        public TFeature GetFeature<TFeature>() where TFeature : BaseFeature, new()
        {
            if(FeaturesRaw == null)
            {
                throw new System.Exception("Features are not initialized.");
            }

            BaseFeature feature;

            if (Features.TryGetValue(typeof(TFeature), out feature))
            {
                return (TFeature)feature;
            }

            // A default instance is made first, only to read its Key, such as "rate_us" for
            // RateUsFeature.
            feature = new TFeature();

            JObject json;

            if (FeaturesRaw.TryGetValue(feature.Key, out json))
            {
                // The JSON builds a new instance that replaces the default one.
                feature = json.ToObject<TFeature>();

                Features[typeof(TFeature)] = feature;

                return (TFeature)feature;
            }
            else
            {
                // A key the server didn't send is cached as the default instance, so later calls
                // skip the lookup.
                Features[typeof(TFeature)] = feature;

                return (TFeature)feature;
            }
        }
    }
}
