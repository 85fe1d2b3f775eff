/*
 * Initialises with a completion callback and looks up features by type, constrained to BaseFeature
 * subclasses.
 */
using System;
using Assets.Platform.WebApi.DTO;

namespace Assets.Platform.WebApi
{
    public interface IFeaturesService
    {
        void Init(Action callback);
        TFeature  GetFeature<TFeature>() where TFeature: BaseFeature, new();
    }
}
