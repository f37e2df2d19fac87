// Stand-in for Unity's Post Processing Stack v2 (UnityEngine.Rendering.PostProcessing): volumes, profiles and effect settings as plain data.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public class ParameterOverride<T>
    {
        public T value;
        public bool overrideState;
        public void Override(T x) { overrideState = true; value = x; }
        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }

    public sealed class FloatParameter : ParameterOverride<float> { }
    public sealed class BoolParameter : ParameterOverride<bool> { }
    public sealed class ColorParameter : ParameterOverride<Color> { }
    public sealed class Vector2Parameter : ParameterOverride<Vector2> { }

    public enum VignetteMode { Classic, Masked }
    public sealed class VignetteModeParameter : ParameterOverride<VignetteMode> { }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter { value = false };
    }

    public sealed class Vignette : PostProcessEffectSettings
    {
        public VignetteModeParameter mode = new VignetteModeParameter { value = VignetteMode.Classic };
        public ColorParameter color = new ColorParameter { value = new Color(0f, 0f, 0f, 1f) };
        public Vector2Parameter center = new Vector2Parameter { value = new Vector2(0.5f, 0.5f) };
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter smoothness = new FloatParameter { value = 0.2f };
        public FloatParameter roundness = new FloatParameter { value = 1f };
        public BoolParameter rounded = new BoolParameter { value = false };
    }

    /// <summary>
    /// These carry only the enabled flag, unlike the package's versions, which expose their own
    /// effect parameters.
    /// </summary>
    public sealed class AmbientOcclusion : PostProcessEffectSettings { }
    public sealed class MotionBlur : PostProcessEffectSettings { }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            if (settings.Exists(s => s is T)) throw new InvalidOperationException("Effect already exists in the stack");
            var effect = ScriptableObject.CreateInstance<T>();
            effect.name = typeof(T).Name;
            settings.Add(effect);
            return effect;
        }

        public bool HasSettings<T>() where T : PostProcessEffectSettings => settings.Exists(s => s is T);

        public T GetSetting<T>() where T : PostProcessEffectSettings => (T)settings.Find(s => s is T);

        public void RemoveSettings<T>() where T : PostProcessEffectSettings
        {
            if (settings.RemoveAll(s => s is T) == 0) throw new InvalidOperationException("Effect doesn't exist in the profile");
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        PostProcessProfile internalProfile;

        public bool isGlobal;
        public PostProcessProfile profile { get => internalProfile ?? (internalProfile = ScriptableObject.CreateInstance<PostProcessProfile>()); set => internalProfile = value; }
    }

    /// <summary>
    /// Empty here, so nothing is ever rendered. The package's layer applies the effects of the
    /// volumes to its camera's image.
    /// </summary>
    public sealed class PostProcessLayer : MonoBehaviour { }
}
