using UnityEngine;
using UnityEngine.Rendering;

namespace FidelityFX
{
    /// <summary> This IFsr3UpscalerCallbacks interface is used to pass in the callbacks for applying and undoing mipmap reduction in a deferred renderer.</summary>
    public interface IFsr3UpscalerCallbacks
    {
        /// <summary> A callback that should initiate write to the mipmap reduction value @param biasOffset. </summary>
        void ApplyMipmapBias(float biasOffset);
        /// <summary> A callback that should reset write to the mipmap reduction value. </summary>
        void UndoMipmapBias();
    }
}
