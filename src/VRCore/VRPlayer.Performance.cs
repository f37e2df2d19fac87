/*
 * Adjusts Unity's QualitySettings.lodBias at runtime from the measured frame rate and the user's
 * config, and keeps VR player state in step with option changes, multiplayer membership and death.
 * UpdateDynamicPerformanceSettings samples an FPSCounter and runs timers for bad, really bad and
 * terrible frame rates. It steps a shared static bias down or up within limits that
 * DynamicObjectQualityUpdateConfigVariables reloads from config on each call. CleanUp compares
 * each config option with an optionLastFrame_ cache and acts only on a change, routing
 * object-quality toggles through ImmediatelyDisableDynamicObjectQuality and
 * MaybeEnableDynamicObjectQuality, which also reset the bias. MaybeUpdateLODBias re-applies the
 * current bias periodically, and the remaining methods handle empty-hand placeholders, input
 * release, load checks, death transitions and teardown of other players' VRIK rigs.
 */
using UnityEngine;
using RootMotion.FinalIK;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using _fenneTo.VRCore;
using _fenneTo.VRCore.UI;
using _fenneTo.VRCore.Network;
using _fenneTo.Utilities;
using UnityEngine.XR;
using static RootMotion.FinalIK.IKSolverVR;

namespace _fenneTo.VRCore
{
    partial class VRPlayer : MonoBehaviour
    {
        /// <summary>
        /// Steps the dynamic lodBias one notch per dwell period. Below the target, three timers
        /// record when FPS first fell under the target, under target times the really-bad
        /// percentage, and under target times the terrible percentage, where 0 means "not started".
        /// Above the target, a good timer drives upgrades. Each branch that fires resets only its
        /// own timer, so all of them move one shared bias but time independently.
        /// </summary>
        public static void UpdateDynamicPerformanceSettings()
        {
            // Nothing runs while the feature is off or the game is still loading, so the FPS
            // counter is created lazily on the first enabled, loaded call.
            if (!dynamicPerformanceDynamicObjectQualityEnabled || !_fenneTo.Utilities.MiscUtils.isGameFullyLoaded())
            {
                return;
            }

            if (_fpsCounter == null)
            {
                DynamicObjectQualityInit();
            }

            // Limits are refreshed before the pause check, so config edits made while paused still
            // clamp the bias.
            DynamicObjectQualityUpdateConfigVariables();

            // A zero time scale skips sampling; the timers use Time.unscaledTime and are left as
            // they were.
            if (Time.timeScale == 0)
            {
                return;
            }

            float currentFPS = _fpsCounter.GetCurrentFPS();

            // A frame exactly at the target goes to the else branch and counts as not bad.
            if (currentFPS < dynamicPerformanceTargetFPS)
            {
                // Any below-target frame clears the good timer, so an upgrade needs an unbroken
                // stretch of good frames.
                dynamicPerformanceTimeGoodFPSStarted = 0.0f;
                if (dynamicPerformanceTimeBadFPSStarted == 0.0f)
                {
                    // The start time is set only once per stretch, so later bad frames don't push
                    // it forward.
                    dynamicPerformanceTimeBadFPSStarted = Time.unscaledTime;
                }

                // Example with target 90, a really-bad percentage of 0.75 and a terrible
                // percentage of 0.5: 70 FPS starts the bad and really-bad timers and clears the
                // terrible one, while 40 FPS keeps all three running.
                if (currentFPS < dynamicPerformanceTargetFPS * dynamicPerformanceReallyBadFPSPercentage)
                {
                    if (dynamicPerformanceTimeReallyBadFPSStarted == 0.0f)
                    {
                        dynamicPerformanceTimeReallyBadFPSStarted = Time.unscaledTime;
                    }
                }
                else
                {
                    dynamicPerformanceTimeReallyBadFPSStarted = 0.0f;
                }

                if (currentFPS < dynamicPerformanceTargetFPS * dynamicPerformanceTerribleFPSPercentage)
                {
                    if (dynamicPerformanceTimeTerribleFPSStarted == 0.0f)
                    {
                        dynamicPerformanceTimeTerribleFPSStarted = Time.unscaledTime;
                    }
                }
                else
                {
                    dynamicPerformanceTimeTerribleFPSStarted = 0.0f;
                }

                // Checked from worst to mildest with else-if, so at most one downgrade happens per
                // call. The terrible branch may drop as far as dynamicPerformanceLodBiasMin, while
                // the other two stop at dynamicPerformanceLodBiasNonTerribleMin.
                if (dynamicPerformanceTimeTerribleFPSStarted != 0.0f &&
                    (Time.unscaledTime - dynamicPerformanceTimeTerribleFPSStarted >= dynamicPerformanceTimeBeforeDowngrade))
                {
                    if (dynamicPerformanceLodBias > dynamicPerformanceLodBiasMin)
                    {
                        dynamicPerformanceLodBias -= dynamicPerformanceLodBiasTerribleDowngradeStep;
                        // Example: bias 0.8, terrible step 0.3 and min 0.6 give 0.5, which is
                        // raised back to 0.6.
                        dynamicPerformanceLodBias = Math.Max(dynamicPerformanceLodBias, dynamicPerformanceLodBiasMin);

                        LogUtils.LogDebug("DynamicPerformance: Terrible FPS (" + currentFPS + ") - Lowering lodBias to " + dynamicPerformanceLodBias + " and requesting immediate garbage collection.");
                        QualitySettings.lodBias = dynamicPerformanceLodBias;
                        RequestImmediateGarbageCollection(false);
                    }

                    // Cleared even when the bias is already at the floor, so a further terrible
                    // step needs another full dwell. The bad and really-bad timers are not cleared
                    // here, so if they have also passed the dwell time, the next calls can run
                    // their branches in turn.
                    dynamicPerformanceTimeTerribleFPSStarted = 0.0f;
                }
                else if (dynamicPerformanceTimeReallyBadFPSStarted != 0.0f &&
                         (Time.unscaledTime - dynamicPerformanceTimeReallyBadFPSStarted >= dynamicPerformanceTimeBeforeDowngrade))
                {
                    // When a terrible step has already taken the bias below this floor, this
                    // branch changes nothing but still resets its timer.
                    if (dynamicPerformanceLodBias > dynamicPerformanceLodBiasNonTerribleMin)
                    {
                        dynamicPerformanceLodBias -= dynamicPerformanceLodBiasReallyBadDowngradeStep;
                        dynamicPerformanceLodBias = Math.Max(dynamicPerformanceLodBias, dynamicPerformanceLodBiasNonTerribleMin);

                        LogUtils.LogDebug("DynamicPerformance: Really bad FPS (" + currentFPS + ") - Lowering lodBias to " + dynamicPerformanceLodBias + " and requesting garbage collection at next UI open.");
                        QualitySettings.lodBias = dynamicPerformanceLodBias;
                        // Unlike the terrible branch, no immediate garbage collection is
                        // requested; SetGMUnloadAssetsDuration is called with 1201 instead.
                        SetGMUnloadAssetsDuration(1201.0f);
                    }

                    dynamicPerformanceTimeReallyBadFPSStarted = 0.0f;
                }
                else if (dynamicPerformanceTimeBadFPSStarted != 0.0f &&
                         (Time.unscaledTime - dynamicPerformanceTimeBadFPSStarted >= dynamicPerformanceTimeBeforeDowngrade))
                {
                    if (dynamicPerformanceLodBias > dynamicPerformanceLodBiasNonTerribleMin)
                    {
                        // The mildest step changes lodBias only and makes no collection or unload
                        // call.
                        dynamicPerformanceLodBias -= dynamicPerformanceLodBiasBadDowngradeStep;
                        dynamicPerformanceLodBias = Math.Max(dynamicPerformanceLodBias, dynamicPerformanceLodBiasNonTerribleMin);

                        LogUtils.LogDebug("DynamicPerformance: bad FPS (" + currentFPS + ") - Lowering lodBias to " + dynamicPerformanceLodBias);
                        QualitySettings.lodBias = dynamicPerformanceLodBias;
                    }

                    dynamicPerformanceTimeBadFPSStarted = 0.0f;
                }

            }
            else
            {
                // Reaching the target clears all three bad timers at once, so any downgrade has to
                // start its dwell again.
                dynamicPerformanceTimeBadFPSStarted = 0.0f;
                dynamicPerformanceTimeReallyBadFPSStarted = 0.0f;
                dynamicPerformanceTimeTerribleFPSStarted = 0.0f;
                // Upgrades need FPS above target plus dynamicPerformanceUpgradeFPSDelta, except
                // when the bias sits below the non-terrible floor, where any FPS above target is
                // enough. Between the target and target plus delta the good timer is neither
                // started nor cleared.
                if ((currentFPS > dynamicPerformanceTargetFPS + dynamicPerformanceUpgradeFPSDelta) ||
                    (currentFPS > dynamicPerformanceTargetFPS && dynamicPerformanceLodBias < dynamicPerformanceLodBiasNonTerribleMin))
                {
                    // The first good frame only records the start time; the comparison happens on
                    // later calls.
                    if (dynamicPerformanceTimeGoodFPSStarted == 0.0f)
                    {
                        dynamicPerformanceTimeGoodFPSStarted = Time.unscaledTime;
                    }
                    else
                    {
                        if (Time.unscaledTime - dynamicPerformanceTimeGoodFPSStarted >= dynamicPerformanceTimeBeforeUpgrade)
                        {
                            if (dynamicPerformanceLodBias < dynamicPerformanceLodBiasMax)
                            {
                                dynamicPerformanceLodBias += dynamicPerformanceLodBiasUpgradeStep;
                                if (dynamicPerformanceLodBias > dynamicPerformanceLodBiasMax)
                                {
                                    dynamicPerformanceLodBias = dynamicPerformanceLodBiasMax;
                                }
                                // Lifts a bias still in the panic range straight to the
                                // non-terrible floor. Example: min 0.3, floor 0.6, bias 0.3 and
                                // step 0.1 give 0.4, which becomes 0.6 in one upgrade.
                                if (dynamicPerformanceLodBias < dynamicPerformanceLodBiasNonTerribleMin)
                                {
                                    dynamicPerformanceLodBias = dynamicPerformanceLodBiasNonTerribleMin;
                                }
                                LogUtils.LogDebug("DynamicPerformance: Good FPS (" + currentFPS + ") - Raising lodBias to " + dynamicPerformanceLodBias);
                                QualitySettings.lodBias = dynamicPerformanceLodBias;
                            }
                            // Cleared even at the maximum, so each further upgrade waits a full
                            // dynamicPerformanceTimeBeforeUpgrade.
                            dynamicPerformanceTimeGoodFPSStarted = 0.0f;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// NGUITools.AddMissingComponent reuses an FPSCounter already on the object, so repeated
        /// calls don't stack counters. In VR mode the counter sits on the VR player instance,
        /// otherwise on the GameManager object.
        /// </summary>
        private static void DynamicObjectQualityInit()
        {
            if (_fenneTo.Utilities._7DVRConfig.VRPlayer())
            {
                _fpsCounter = NGUITools.AddMissingComponent<_fenneTo.Utilities.FPSCounter>(instance.gameObject);
            }
            else
            {
                _fpsCounter = NGUITools.AddMissingComponent<_fenneTo.Utilities.FPSCounter>(GameManager.Instance.gameObject);
            }
        }

        /// <summary>
        /// Reloads the three limits from config on every call and, when any changed, keeps Min at
        /// or below NonTerribleMin at or below Max before clamping the live bias.
        /// </summary>
        private static void DynamicObjectQualityUpdateConfigVariables()
        {
            bool configValuesUpdated = false;
            bool lorrenexLODBiasAdjusted = false;

            if (dynamicPerformanceLodBiasMin != _fenneTo.Utilities._7DVRConfig.DynamicObjectQualityPanicMin())
            {
                dynamicPerformanceLodBiasMin = _fenneTo.Utilities._7DVRConfig.DynamicObjectQualityPanicMin();
                _fenneTo.Utilities.LogUtils.LogInfo("Dynamic Object Quality Panic Min set: " + dynamicPerformanceLodBiasMin);
                configValuesUpdated = true;
            }
            if (dynamicPerformanceLodBiasNonTerribleMin != _fenneTo.Utilities._7DVRConfig.DynamicObjectQualityMin())
            {
                dynamicPerformanceLodBiasNonTerribleMin = _fenneTo.Utilities._7DVRConfig.DynamicObjectQualityMin();
                _fenneTo.Utilities.LogUtils.LogInfo("Dynamic Object Quality Min set: " + dynamicPerformanceLodBiasNonTerribleMin);
                configValuesUpdated = true;
            }
            if (dynamicPerformanceLodBiasMax != _fenneTo.Utilities._7DVRConfig.DynamicObjectQualityMax())
            {
                dynamicPerformanceLodBiasMax = _fenneTo.Utilities._7DVRConfig.DynamicObjectQualityMax();
                _fenneTo.Utilities.LogUtils.LogInfo("Dynamic Object Quality Max set: " + dynamicPerformanceLodBiasMax);
                configValuesUpdated = true;
            }

            if (configValuesUpdated)
            {
                // Lower limits win: an inverted setting is raised and written back to config.
                // Example: a panic min of 0.5 with a min of 0.4 saves the min as 0.5, and a max of
                // 0.45 would then also be saved as 0.5.
                if (dynamicPerformanceLodBiasNonTerribleMin < dynamicPerformanceLodBiasMin)
                {
                    dynamicPerformanceLodBiasNonTerribleMin = dynamicPerformanceLodBiasMin;
                    _fenneTo.Utilities._7DVRConfig.SetDynamicObjectQualityMin(dynamicPerformanceLodBiasNonTerribleMin);
                    _fenneTo.Utilities.LogUtils.LogWarning("Dynamic Object Quality Non-Terrible Min set lower than Panic Min.  Setting Non-Terrible Min to Panic Min: " + dynamicPerformanceLodBiasNonTerribleMin);
                }
                if (dynamicPerformanceLodBiasMax < dynamicPerformanceLodBiasNonTerribleMin)
                {
                    dynamicPerformanceLodBiasMax = dynamicPerformanceLodBiasNonTerribleMin;
                    _fenneTo.Utilities._7DVRConfig.SetDynamicObjectQualityMax(dynamicPerformanceLodBiasMax);
                    _fenneTo.Utilities.LogUtils.LogWarning("Dynamic Object Quality Max set lower than Non-Terrible Min.  Setting Max to Non-Terrible Min: " + dynamicPerformanceLodBiasMax);
                }

                // The clamp uses the non-terrible floor, not the panic min, so any limit change
                // lifts a panic-level bias back up to the floor.
                if (dynamicPerformanceLodBias < dynamicPerformanceLodBiasNonTerribleMin)
                {
                    dynamicPerformanceLodBias = dynamicPerformanceLodBiasNonTerribleMin;
                    lorrenexLODBiasAdjusted = true;
                }
                if (dynamicPerformanceLodBias > dynamicPerformanceLodBiasMax)
                {
                    dynamicPerformanceLodBias = dynamicPerformanceLodBiasMax;
                    lorrenexLODBiasAdjusted = true;
                }
            }
            // lodBias is applied and a collection requested only when the clamp actually moved the
            // bias, not for every config change.
            if (lorrenexLODBiasAdjusted)
            {
                QualitySettings.lodBias = dynamicPerformanceLodBias;
                RequestImmediateGarbageCollection(true);
            }
        }

        /// <summary>
        /// Clearing the flag makes UpdateDynamicPerformanceSettings return early, and the fixed
        /// override value replaces whatever dynamic bias was in effect.
        /// </summary>
        private static void ImmediatelyDisableDynamicObjectQuality()
        {
            dynamicPerformanceDynamicObjectQualityEnabled = false;
            QualitySettings.lodBias = _fenneTo.Utilities._7DVRConfig.ObjectQualityOverride();
            RequestImmediateGarbageCollection(true);
        }

        /// <summary>
        /// Enables only when the feature is not disabled and the target FPS is nonzero, so either
        /// CleanUp branch that calls it is checked against the other setting too. On enabling, the
        /// dynamic bias restarts from the override value and the bad and good timers are reset.
        /// </summary>
        private static void MaybeEnableDynamicObjectQuality()
        {
            if (!_fenneTo.Utilities._7DVRConfig.DisableDynamicObjectQuality() &&
                _fenneTo.Utilities._7DVRConfig.DynamicObjectQualityTargetFPS() != 0)
            {
                _fenneTo.Utilities.LogUtils.LogInfo("Enabling Dynamic Object Quality.");
                _fenneTo.Utilities.LogUtils.LogInfo("  Target FPS: " + _fenneTo.Utilities._7DVRConfig.DynamicObjectQualityTargetFPS());
                _fenneTo.Utilities.LogUtils.LogInfo("  Initial lodBias: " + _fenneTo.Utilities._7DVRConfig.ObjectQualityOverride());
                dynamicPerformanceDynamicObjectQualityEnabled = true;
                dynamicPerformanceLodBias = _fenneTo.Utilities._7DVRConfig.ObjectQualityOverride();
                QualitySettings.lodBias = _fenneTo.Utilities._7DVRConfig.ObjectQualityOverride();
                RequestImmediateGarbageCollection(true);
                dynamicPerformanceTimeBadFPSStarted = 0.0f;
                dynamicPerformanceTimeGoodFPSStarted = 0.0f;
            }
        }

        /// <summary>
        /// Re-applies lodBias periodically, using the dynamic bias when the feature is on and the
        /// configured override otherwise.
        /// </summary>
        public static void MaybeUpdateLODBias()
        {
            if (!_fenneTo.Utilities.MiscUtils.isGameFullyLoaded())
            {
                return;
            }

            if (timeOfLastLODBiasUpdate == 0.0f)
            {
                // The first stamp is set 10 seconds ahead, delaying the first re-apply. Example: a
                // first call at 100 s with an interval of 5 s stamps 110, so the first write
                // happens once the time passes 115.
                timeOfLastLODBiasUpdate = Time.unscaledTime + 10.0f;
            }

            if (Time.unscaledTime - timeOfLastLODBiasUpdate > lodBiasUpdateInterval)
            {
                if (dynamicPerformanceDynamicObjectQualityEnabled)
                {
                    QualitySettings.lodBias = dynamicPerformanceLodBias;
                }
                else
                {
                    QualitySettings.lodBias = _fenneTo.Utilities._7DVRConfig.ObjectQualityOverride();
                }

                timeOfLastLODBiasUpdate = Time.unscaledTime;
            }
        }

        /// <summary>
        /// The copy is placed where the right laser ray hits, then pulled back along the cursor's
        /// forward direction.
        /// </summary>
        public void SetGunLaserPointCopyPosition()
        {
            if (gunLaserPointCopy != null && _fenneTo.Utilities.MiscUtils.isGameFullyLoaded())
            {
                Ray ray = new Ray(rightPointer.steamLaserPointer.holder.transform.position, rightPointer.steamLaserPointer.holder.transform.forward);
                RaycastHit hit;
                Physics.Raycast(ray, out hit, float.PositiveInfinity, rightPointer.steamLaserPointer.raycastLayerMask);

                gunLaserPointCopy.transform.position = hit.point;
                // The pull-back is 0.02 times the pointer's local z scale; with a z scale of 2 the
                // copy sits 0.04 units before the hit point.
                gunLaserPointCopy.transform.position -= (rightPointer.vrCursor.transform.forward * 0.02f) * rightPointer.steamLaserPointer.pointer.transform.localScale.z;
            }
        }


        /// <summary>
        /// Compares each option with its optionLastFrame_ cache and acts only on a change. Blocks
        /// run in order, so a later block can overwrite a lodBias set by an earlier one in the same
        /// call.
        /// </summary>
        public void CleanUp()
        {

            if (_fenneTo.Utilities._7DVRConfig.VRPlayer())
            {
                // With physical melee off, the VR held-item copies are destroyed on each call.
                if (!_fenneTo.Utilities._7DVRConfig.PhysicalMeleeEnabled())
                {
                    if (vrHeldItem != null)
                    {
                        UnityEngine.GameObject.DestroyImmediate(vrHeldItem);
                    }

                    if (vrHeldItemProp != null)
                    {
                        UnityEngine.GameObject.DestroyImmediate(vrHeldItemProp);
                    }

                    if (vrHeldItemGameObject != null)
                    {
                        UnityEngine.GameObject.DestroyImmediate(vrHeldItemGameObject);
                        UnityEngine.GameObject.DestroyImmediate(vrHeldItemPropGameObject);
                    }
                }


                if (_fenneTo.Utilities._7DVRConfig.ToggleRun() == "Off")
                {
                    inputRunToggled = false;
                }

                // The cached value updates even when the effect is null, so the effect is not set
                // again until the option changes once more.
                if (_fenneTo.Utilities._7DVRConfig.EnableVRAmbientOcclusion() != optionLastFrame_enableVRAmbientOcclusion)
                {
                    if (amplifyOcclusionEffect != null)
                    {
                        amplifyOcclusionEffect.enabled = _fenneTo.Utilities._7DVRConfig.EnableVRAmbientOcclusion();
                    }

                    optionLastFrame_enableVRAmbientOcclusion = _fenneTo.Utilities._7DVRConfig.EnableVRAmbientOcclusion();
                }

                var configPreferredHand = _fenneTo.Utilities._7DVRConfig.LeftHandedMode() ? LEFT_HAND : RIGHT_HAND;
                // Left-handed mode stays right-handed unless the debug flag allows it.
                if(!debugLeftHandedAllowed) configPreferredHand = RIGHT_HAND;
                // On a hand switch, the held and prop item references are cleared and every
                // hand-bound object is destroyed so they can be rebuilt on the other hand.
                if (configPreferredHand != preferredHand)
                {
                    preferredHand = configPreferredHand;

                    VRPlayer.characterHeldItemGO = null;
                    VRPlayer.characterPropItemGO = null;
                    UnityEngine.GameObject.DestroyImmediate(VRPlayer.vrHeldItemGameObject);
                    UnityEngine.GameObject.DestroyImmediate(VRPlayer.vrHeldItemPropGameObject);

                    UnityEngine.GameObject.DestroyImmediate(VRPlayer.duplicateHeldItemGO);
                    UnityEngine.GameObject.DestroyImmediate(VRPlayer.duplicatePropItemGO);
                    UnityEngine.GameObject.DestroyImmediate(VRPlayer.heldItemPlacementOnVRIKTarget);
                    UnityEngine.GameObject.DestroyImmediate(VRPlayer.propItemPlacementOnVRIKTarget);


                    // Re-equipping and sending the handedness stat happen only in a loaded game;
                    // the shards are destroyed either way.
                    if (MiscUtils.isGameFullyLoaded())
                    {
                        ReEquipCurrentHeldItem();
                        VRNetManager.SendStatUpdate(VRNetManager.VRStatToChange.VRLeftHanded, preferredHand == LEFT_HAND);
                    }

                    VRGUI.DestroyAllShards();
                    SuperShard.DestroyAllSuperShards();
                }

                if (_fenneTo.Utilities._7DVRConfig.EnableFancyCamera() !=  optionLastFrame_enableFancyCamera)
                {
                    // The cache updates only when both managers exist, so the switch is tried
                    // again on each call until they do.
                    if((playerEyeCameraScreenEffectManager != null) && (_vrCamScreenEffectManager != null))
                    {
                        if (_fenneTo.Utilities._7DVRConfig.EnableFancyCamera())
                        {
                            VRPlayer._playerCharacter.ScreenEffectManager = playerEyeCameraScreenEffectManager;
                        }
                        else
                        {
                            VRPlayer._playerCharacter.ScreenEffectManager = _vrCamScreenEffectManager;
                        }

                        optionLastFrame_enableFancyCamera = _fenneTo.Utilities._7DVRConfig.EnableFancyCamera();
                    }
                }

                // A UI mode change destroys all shards; nothing here rebuilds them.
                string currentUIMode = _fenneTo.Utilities._7DVRConfig.UIMode();
                if (currentUIMode != optionLastFrame_uIMode)
                {
                    VRGUI.DestroyAllShards();
                    optionLastFrame_uIMode = currentUIMode;
                }
            }

            // Runs for VR and non-VR players alike.
            CleanupMultiplayer();

            // handledMainMenuCleanup latches the reset so it runs once per stay in the menu;
            // entering a loaded game clears the latch for the next return.
            if (MiscUtils.isGameFullyLoaded())
            {
                handledMainMenuCleanup = false;
            }
            else if (!handledMainMenuCleanup)
            {
                attachedToPlayer = false;
                VRPlayer._playerCharacterLoaded = false;
                VRPlayer.playerVRIKInitialized = false;
                // Marks VRIK, calibration, laser pointers and the VR hello broadcast for setup
                // again on the next load.
                VRPlayer.vrikCalibrationDirty = true;
                VRPlayer.inputRunToggled = false;
                laserPointersInitialized = false;
                matchingHandParts.Clear();
                VRPlayer._shouldBroadcastVRHello = true;

                if (VRPlayer.instance != null)
                {
                    // The VR rig returns to MAIN_MENU_START_POSITION with zero rotation, and the
                    // hands camera is turned off.
                    VRPlayer.instance.transform.position = MAIN_MENU_START_POSITION;
                    VRPlayer.instance.transform.localEulerAngles = Vector3.zero;
                }

                if (VRPlayer._handsCam != null) VRPlayer._handsCam.enabled = false;
                handledMainMenuCleanup = true;
            }

            // The game's own LOD setting only triggers the change; the bias applied comes from
            // CalculateLodBias, which reads the graphics preference, and the dynamic bias is
            // re-seeded from it.
            float settingsCurrentLODBias = GameOptionsManager.GetLODBias();
            if (settingsCurrentLODBias != optionLastFrame_settingsLODBias)
            {
                QualitySettings.lodBias = VRPlayer.CalculateLodBias();
                LogUtils.LogDebug("Changing lodBias...");
                LogUtils.LogDebug("Object Quality default lodBias: " + settingsCurrentLODBias);
                LogUtils.LogDebug("QualitySettings.lodBias: " + QualitySettings.lodBias);
                optionLastFrame_settingsLODBias = settingsCurrentLODBias;

                dynamicPerformanceLodBias = QualitySettings.lodBias;
            }


            bool disableDynamicObjectQuality = _fenneTo.Utilities._7DVRConfig.DisableDynamicObjectQuality();
            // Toggling the disable option switches the feature off at once or tries to enable it,
            // which still needs a nonzero target FPS.
            if (disableDynamicObjectQuality != optionLastFrame_disableDynamicObjectQuality)
            {
                if (_fenneTo.Utilities._7DVRConfig.DisableDynamicObjectQuality())
                {
                    LogUtils.LogDebug("Dynamic Object Quality disabled due to settings in 7DVR Options.");
                    ImmediatelyDisableDynamicObjectQuality();
                }
                else
                {
                    MaybeEnableDynamicObjectQuality();
                }

                optionLastFrame_disableDynamicObjectQuality = disableDynamicObjectQuality;
            }


            float newObjectQualityOverride = _fenneTo.Utilities._7DVRConfig.ObjectQualityOverride();
            if (newObjectQualityOverride != optionLastFrame_objectQualityOverride)
            {
                _fenneTo.Utilities.LogUtils.LogInfo("Object Quality Override set: " + newObjectQualityOverride);
                // While the feature is on, the new override also becomes the dynamic bias, so
                // adjustment resumes from the user's value.
                if (dynamicPerformanceDynamicObjectQualityEnabled)
                {
                    _fenneTo.Utilities.LogUtils.LogInfo("Immediately setting DOQ lodBias: " + newObjectQualityOverride);
                    dynamicPerformanceLodBias = newObjectQualityOverride;
                }

                QualitySettings.lodBias = _fenneTo.Utilities._7DVRConfig.ObjectQualityOverride();
                // Any override change requests a garbage collection, whether or not the feature is
                // on.
                RequestImmediateGarbageCollection(true);
                optionLastFrame_objectQualityOverride = newObjectQualityOverride;
            }

            // The target used by UpdateDynamicPerformanceSettings is set only here, when the
            // option changes; 0 turns the feature off.
            int dynamicObjectQualityTargetFPS = _fenneTo.Utilities._7DVRConfig.DynamicObjectQualityTargetFPS();
            if (dynamicObjectQualityTargetFPS != optionLastFrame_dynamicObjectQualityTargetFPS)
            {
                dynamicPerformanceTargetFPS = dynamicObjectQualityTargetFPS;
                if (dynamicPerformanceTargetFPS == 0)
                {
                    LogUtils.LogDebug("Dynamic Object Quality disabled since Target FPS set to 0.");
                    ImmediatelyDisableDynamicObjectQuality();
                }
                else
                {
                    MaybeEnableDynamicObjectQuality();
                }

                optionLastFrame_dynamicObjectQualityTargetFPS = dynamicObjectQualityTargetFPS;
            }
        }

        /// <summary>
        /// Switching to DUMMY_SLOT_IDX and back, with no holster time, makes the final call a real
        /// change of slot that equips the same item again.
        /// </summary>
        public static void ReEquipCurrentHeldItem()
        {
            int holdingItemIdx = _playerCharacter.inventory.holdingItemIdx;
             _playerCharacter.inventory.SetHoldingItemIdxNoHolsterTime(VRPlayer._playerCharacter.inventory.DUMMY_SLOT_IDX);
             _playerCharacter.inventory.SetHoldingItemIdxNoHolsterTime(holdingItemIdx);
        }

        /// <summary>
        /// Collects departed players first and removes them afterwards, because removing from a
        /// list while a foreach enumerates it throws. playersToRemove is a shared static list and
        /// is emptied after each pass. A null world counts every tracked player as gone.
        /// </summary>
        public static void CleanupMultiplayer()
        {
            foreach (var playerID in VRNetManager.otherVRPlayersList)
            {
                if (GameManager.Instance.World == null || !GameManager.Instance.World.Players.dict.ContainsKey(playerID))
                {
                    VRPlayer.DestroyPlayerVRIKStuff(playerID);
                    playersToRemove.Add(playerID);
                }
            }

            if (playersToRemove.Count > 0)
            {
                foreach (int playerToRemove in playersToRemove)
                {
                    VRPlayer.otherVRPlayers.Remove(playerToRemove);
                    VRNetManager.otherVRPlayersList.Remove(playerToRemove);
                }

                playersToRemove.Clear();
            }
        }

        /// <summary>
        /// Maps the graphics LOD preference to a bias, for example 0 to 0.5 and 3 to 1.2. Any value
        /// outside 0 to 4 falls back to 0.8, the same as level 2.
        /// </summary>
        public static float CalculateLodBias()
        {
            int globalObjectQuality = GamePrefs.GetInt( EnumGamePrefs.OptionsGfxLOD );

            switch (globalObjectQuality)
            {
                case 0:
                    return 0.5f;

                case 1:
                    return 0.65f;

                case 2:
                    return 0.8f;

                case 3:
                    return 1.2f;

                case 4:
                    return 1.7f;
            }

            return 0.8f;
        }

        /// <summary>
        /// Returns a placeholder transform for an empty hand: the right hand uses the held-item
        /// slot and the left uses the prop slot. Each placeholder is created once and cached in a
        /// static field.
        /// </summary>
        private Transform getEmptyHandCharacterHeldItemGO(Transform gunOrPropJoint, bool rightHand)
        {
            Vector3 handPosition = rightHand ? playerRightHand.transform.position : playerLeftHand.transform.position;
            GameObject emptyHandGO = null;

            if ((rightHand == true && VRPlayer.emptyHandCharacterHeldItemGO == null)  ||
                (rightHand == false && VRPlayer.emptyHandCharacterPropItemGO == null) )
            {
                emptyHandGO = new GameObject();
                emptyHandGO.name = rightHand ? "emptyHandCharacterHeldItemGO" : "emptyHandCharacterPropItemGO";
                emptyHandGO.layer = LayerMask.NameToLayer("HoldingItem");
                emptyHandGO.transform.parent = gunOrPropJoint;
                emptyHandGO.transform.position = handPosition;
                emptyHandGO.transform.localEulerAngles = Vector3.zero;

                // The sphere child named LOD0 is scaled to 0.1 on each axis and hidden by
                // disabling its renderer.
                GameObject lod0GO = GameObject.CreatePrimitive(PrimitiveType.Sphere);

                lod0GO.name = "LOD0";

                lod0GO.layer = LayerMask.NameToLayer("HoldingItem");
                lod0GO.transform.parent = emptyHandGO.transform;
                lod0GO.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                lod0GO.transform.localPosition = Vector3.zero;
                lod0GO.transform.localEulerAngles = Vector3.zero;

                lod0GO.GetComponent<Renderer>().enabled = false;

                if (rightHand)
                {
                    VRPlayer.emptyHandCharacterHeldItemGO = emptyHandGO;
                }
                else
                {
                    VRPlayer.emptyHandCharacterPropItemGO = emptyHandGO;
                }
                
            }
            else
            {
                emptyHandGO = rightHand ? VRPlayer.emptyHandCharacterHeldItemGO : VRPlayer.emptyHandCharacterPropItemGO; 
                
                // A cached placeholder is moved under the joint only when the joint has no
                // children; otherwise it keeps its parent and pose.
                if (gunOrPropJoint.transform.childCount == 0)
                {
                    if (emptyHandGO != null)
                    {
                        emptyHandGO.transform.parent = gunOrPropJoint;
                        emptyHandGO.transform.position = handPosition;
                        emptyHandGO.transform.localEulerAngles = Vector3.zero;
                    }
                }
            }

            if (emptyHandGO != null)
            {
                return emptyHandGO.transform;
            }
            else
            {
                _fenneTo.Utilities.LogUtils.LogError("Unable to find or create empty hand GameObject!");
                return null;
            }
        }


        public void updateControlsOnItemChange()
        {
            // While the cursor is hidden, button-up is simulated for primary and secondary, so a
            // press in progress ends when the held item changes.
            if (!Cursor.visible)
            {
                _fenneTo.Utilities.BoundInputSimulator.simulateInput(_fenneTo.Utilities.BoundInputSimulator.ACTIONNAME.PRIMARY,
                                                                     _fenneTo.Utilities.BoundInputSimulator.ACTIONTYPE.BUTTONUP);
                _fenneTo.Utilities.BoundInputSimulator.simulateInput(_fenneTo.Utilities.BoundInputSimulator.ACTIONNAME.SECONDARY,
                                                                     _fenneTo.Utilities.BoundInputSimulator.ACTIONTYPE.BUTTONUP);
            }
        }

        /// <summary>
        /// In VR mode the player counts as loaded only when the character, its VRIK component and
        /// the full-body animator all exist; otherwise the character alone is enough.
        /// </summary>
        public static bool IsPlayerFullyLoaded()
        {
            if (_fenneTo.Utilities._7DVRConfig.VRPlayer())
            {
                return
                    (VRPlayer._playerCharacter != null) &&
                    (VRPlayer.playerVRIK != null) &&
                    (VRPlayer.fullBodyAnimator != null);
            }
            else
            {
                return (_playerCharacter != null);
            }
        }

        /// <summary>
        /// Detects the change in state with deadLastFrame, so astral projection starts and ends
        /// once per death. Nothing changes until the game is fully loaded.
        /// </summary>
        public static void HandlePlayerDead()
        {
            if (MiscUtils.isGameFullyLoaded())
            {
                if (_playerCharacter.IsDead())
                {
                    if (!deadLastFrame)
                    {
                        // Just died.
                        StartAstralProjection();
                        // Time.time is scaled game time, unlike the unscaled clock used by the
                        // performance timers.
                        timeOfDeath = Time.time;
                    }

                    deadLastFrame = true;
                }
                else
                {
                    if (deadLastFrame)
                    {
                        // Just respawned.
                        EndAstralProjection();
                        // The VR position and rotation are reset after the projection ends.
                        ResetVRPositionAndRotation();
                    }

                    deadLastFrame = false;
                }
            }
        }

        /// <summary>
        /// Tears down the VRIK rig of any other VR player who is dead or ragdolled, calling the
        /// teardown only while playerData.vrik is set. The player stays in both lists;
        /// CleanupMultiplayer removes entries only when the player leaves the world.
        /// </summary>
        public static void HandleOtherPlayerRagdollOrDead()
        {
            foreach (var playerID in VRNetManager.otherVRPlayersList)
            {
                OtherPlayerVRData playerData = VRPlayer.otherVRPlayers[playerID];
                EntityPlayer otherPlayer = GetOtherPlayer(playerID);

                if (otherPlayer != null && playerData != null)
                {
                    if (otherPlayer.IsDead() || otherPlayer.emodel.IsRagdollActive)
                    {
                        if (playerData.vrik != null)
                        {
                            VRPlayer.DestroyPlayerVRIKStuff(playerID);
                        }
                    }
                }
            }
        }
    }
}
