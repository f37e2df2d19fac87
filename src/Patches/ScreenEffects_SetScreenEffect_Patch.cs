/*
 * Runs after ScreenEffects.SetScreenEffect, only in VR and once the player eye camera's effect
 * manager exists. It reparents each active effect's particle prefab under the VR camera and
 * reshapes its particle systems from config. Each prefab is handled once and remembered in a
 * static list, and destroyed prefabs are purged from that list at the start of each call. Systems
 * named with _Base, _Top, _screenLeft or _screenRight get a box emitter, a lifetime, an emission
 * rate and an offset. Systems named with _continuos get a fixed size and facing alignment.
 */
using _fenneTo.VRCore;
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;
using _fenneTo.Utilities;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(ScreenEffects))]
    [HarmonyPatch("SetScreenEffect")]
       //biome particle positioning patch
    class ScreenEffects_SetScreenEffect_Patch
    {
        /// <summary>
        /// Prefabs already adjusted. Unity's overloaded == treats destroyed objects as null, which
        /// the RemoveAll below relies on.
        /// </summary>
        static List<GameObject> handledParticlePrefabs = new List<GameObject>();
        static void Postfix()
        {

            if (!_7DVRConfig.VRPlayer())
                return;
            if (VRPlayer.playerEyeCameraScreenEffectManager != null)
            {
                // Purges destroyed entries before the Contains checks, so the list does not keep
                // growing with dead prefabs.
                handledParticlePrefabs.RemoveAll(item => item == null);

                // Read once per call and shared by every prefab handled in it. Later config
                // changes reach only prefabs not yet handled.
                float shapeScaleZ = _7DVRConfig.BiomeParticlesShapeScaleZ();
                float shapePositionZ = _7DVRConfig.BiomeParticlesShapePositionZ();
                float horizontalPosition = _7DVRConfig.BiomeParticlesHorizontalPosition();
                float verticalPosition = _7DVRConfig.BiomeParticlesVerticalPosition();
                float lifetime = _7DVRConfig.BiomeParticlesLifetime();
                float emissionRate = _7DVRConfig.BiomeParticlesEmissionRate();

                float db1 = _7DVRConfig.DebugFloat1();
                float db2 = _7DVRConfig.DebugFloat2();
                float db3 = _7DVRConfig.DebugFloat3();
                float db4 = _7DVRConfig.DebugFloat4();

                foreach (ScreenEffects.ScreenEffect screenEffect in VRPlayer.playerEyeCameraScreenEffectManager.activeEffects)
                {
                    // Prefabs handled in an earlier call are skipped, so their transforms and
                    // particle settings are not applied again.
                    if (screenEffect.particlePrefab != null && !handledParticlePrefabs.Contains(screenEffect.particlePrefab))
                    {
                        screenEffect.particlePrefab.transform.parent = VRPlayer._vrCam.transform;
                        // Places the effect half a unit along the camera's local z axis, with no
                        // rotation, scaled 3 on x and y and 1 on z.
                        screenEffect.particlePrefab.transform.localPosition = new Vector3(0, 0, .5f);
                        screenEffect.particlePrefab.transform.localEulerAngles = Vector3.zero;
                        screenEffect.particlePrefab.transform.localScale = new Vector3(3, 3, 1);
                        foreach (ParticleSystem ps in screenEffect.particlePrefab.GetComponentsInChildren<ParticleSystem>())
                        {
                            if (ps.gameObject.name.Contains("_Base") || ps.gameObject.name.Contains("_Top") || ps.gameObject.name.Contains("_screenLeft") || ps.gameObject.name.Contains("_screenRight"))
                            {
                                // ShapeModule, MainModule and EmissionModule are struct handles.
                                // Assigning through these local copies still writes to the
                                // particle system.
                                ParticleSystem.ShapeModule shape = ps.shape;
                                shape.shapeType = ParticleSystemShapeType.Box;
                                shape.scale = new Vector3(shape.scale.x, shape.scale.y, shapeScaleZ);
                                shape.position = new Vector3(shape.position.x, shape.position.y, shapePositionZ);

                                ParticleSystem.MainModule main = ps.main;
                                main.startLifetime = lifetime;

                                ParticleSystem.EmissionModule emission = ps.emission;
                                // Adds a random offset in [-1, 1] to each system, so a configured
                                // rate of 10 gives a rate between 9 and 11.
                                float randomEm = emissionRate + Random.Range(-1f, 1f);
                                emission.rateOverTime = randomEm;
                                // Replaces the position set above. The original x and y are
                                // multiplied by the horizontal and vertical factors, and z stays
                                // the config value: x 2 with factor 0.5 becomes 1.
                                shape.position = new Vector3(shape.position.x * horizontalPosition, shape.position.y * verticalPosition, shapePositionZ);

                            }
                            else if (ps.gameObject.name.Contains("_continuos"))
                            {
                                // These systems keep their own emitter shape. They get start size
                                // 1 on x and y, a renderer minimum particle size of 1, and facing
                                // alignment.
                                ParticleSystem.MainModule main = ps.main;
                                main.startSizeX = 1;
                                main.startSizeY = 1;
                                ParticleSystemRenderer rend = ps.GetComponent<ParticleSystemRenderer>();
                                rend.minParticleSize = 1f;
                                rend.alignment = ParticleSystemRenderSpace.Facing;


                            }
                        }

                        // Recorded only after all its child systems are adjusted, so a later call
                        // never reprocesses it.
                        handledParticlePrefabs.Add(screenEffect.particlePrefab);
                    }
                }
            }
        }
    }
}
