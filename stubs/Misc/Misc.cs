// Stand-in for the small rendering/UI add-ons the plug-in touches: AmplifyOcclusion, LANTALOR's FSR3 component, FidelityFX's shader set, VRKeys' keyboard.
using System;
using UnityEngine;

public class AmplifyOcclusionEffect : MonoBehaviour
{
}

namespace LANTALOR.FSR
{
    public class FSR3_BIRP : MonoBehaviour
    {
        // The quality enum FSR3_Quality lives in the plug-in's own assembly, which this one cannot reference.
        public Enum FSRQuality;

        public void OnSetQuality(Enum value) { FSRQuality = value; }
    }
}

namespace FidelityFX
{
    public class Fsr3UpscalerShaders
    {
        public ComputeShader prepareInputsPass;
        public ComputeShader lumaPyramidPass;
        public ComputeShader shadingChangePyramidPass;
        public ComputeShader shadingChangePass;
        public ComputeShader prepareReactivityPass;
        public ComputeShader lumaInstabilityPass;
        public ComputeShader accumulatePass;
        public ComputeShader sharpenPass;
        public ComputeShader autoGenReactivePass;
        public ComputeShader tcrAutoGenPass;
        public ComputeShader debugViewPass;
    }
}

namespace VRKeys
{
    public class Keyboard : MonoBehaviour
    {
        public bool disabled = true;

        public void Enable() { disabled = false; }
        public void Disable() { disabled = true; }
    }
}
