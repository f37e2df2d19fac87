/*
 * Lets the player detach an object from its parent, reposition it, and reattach it. For held items
 * it then saves the tuned hand, item, laser and hold-type transforms. StartFineTuneMenu records
 * the parent in fineTuneObjectParent, and both End methods restore it. fineTuneModeEnabled keeps a
 * start or end from running twice in a row. fineTuneModeRightHand decides which hand's rotaters
 * and config are written. The rest of the file holds debug loggers for animators, VRIK targets and
 * Harmony patches, plus assorted per-player state fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using _fenneTo.Utilities;
using _fenneTo.VRCore.UI;
using System.Collections;

namespace _fenneTo.VRCore
{
    partial class VRPlayer : MonoBehaviour
    {
        /// <summary>
        /// Reattaches the fine-tuned object to its original parent. If the object is held, the tuned transforms are stored in the held item config.
        /// </summary>
        private void EndFineTuneObject(bool heldObj = false)
        {
            // The guard makes the method do nothing unless a fine-tune session is active, so
            // repeated calls are harmless.
            if (fineTuneModeEnabled)
            {
                // Assigning transform.parent keeps the world pose, so the local values logged
                // below are the tuned offset relative to the restored parent.
                fineTuneObject.transform.parent = fineTuneObjectParent;
                if (rightCustomConfig.attachLaserTo == "Item")
                {
                    // When the laser follows the item, its rotater is moved back under the right
                    // hand, keeping its world pose (the true argument).
                    playerRightLaserRotater.transform.SetParent(_rightHand.transform, true);
                }
                fineTuneModeEnabled = false;

                LogUtils.LogDebug("----------------------------------------");
                LogUtils.LogDebug("Reattaching object: " + fineTuneObject.name);
                LogUtils.LogDebug("Tuned Local Position   :" + fineTuneObject.transform.localPosition.ToString("F4"));
                LogUtils.LogDebug("Tuned Local Rotation   :" + fineTuneObject.transform.localRotation.eulerAngles.ToString("F4"));
                LogUtils.LogDebug("----------------------------------------");

                // Only held items persist their tuning; other objects are just reattached and
                // logged.
                if(heldObj == true)
                {

                    // An empty searchString means no calibration lookup name was found. In that
                    // case the per-item save below is skipped, but the hold-type save and the
                    // in-memory config updates still happen.
                    String searchString = "";
                    GameObject handRotater;
                    GameObject itemRotater;
                    GameObject laserRotater;
                    String attachLaserTo;

                    if(fineTuneModeRightHand == true)
                    {

                        // The right-hand branch always picks the right rotaters, but fetches a
                        // lookup name only when duplicateHeldItemGO exists.
                        if(duplicateHeldItemGO != null) { searchString = GetCalibrationLookupName(true); }
                        handRotater = playerRightHandRotater;
                        itemRotater = duplicateHeldItemRotater;
                        laserRotater = playerRightLaserRotater;
                        attachLaserTo = rightCustomConfig.attachLaserTo;

                    }
                    else if(fineTuneModeRightHand == false && duplicateHeldItemGO != null)
                    {

                        // This branch is entered only when duplicateHeldItemGO exists. The lookup
                        // name is fetched only when duplicatePropItemGO also exists.
                        if(duplicatePropItemGO != null) { searchString = GetCalibrationLookupName(false); }
                        handRotater = playerLeftHandRotater;
                        itemRotater = duplicatePropItemRotater;
                        laserRotater = playerLeftLaserRotater;
                        attachLaserTo = leftCustomConfig.attachLaserTo;

                    }
                    else
                    {
                        // Reached when tuning the left hand with no duplicateHeldItemGO. Returning
                        // here skips the hold-type save, the live config updates and the super
                        // shard CSV write.
                        LogUtils.LogDebug("Not left, not right... does not compute");
                        return;
                    }

                    // Per-item calibration is written only when a lookup name was resolved above.
                    if(searchString != "")
                    {
                        // Stores the local position and Euler rotation of the hand, item and laser
                        // rotaters under the lookup name, together with the laser attachment
                        // setting.
                        _7DVRHeldItemConfig.UpdateCustomRotation
                        (
                            searchString,
                            handRotater.transform.localPosition,
                            handRotater.transform.localRotation.eulerAngles,
                            itemRotater.transform.localPosition,
                            itemRotater.transform.localRotation.eulerAngles,
                            laserRotater.transform.localPosition,
                            laserRotater.transform.localRotation.eulerAngles,
                            attachLaserTo
                        );
                    }


                    // NOTE: The playerLeftHandHoldTypeRotater and playerRightHandHoldTypeRotater actually both have the "LEFT" and "RIGHT" HandHoldTypes.
                    //       This naming convention was poorly thought out.

                    int holdType = _playerCharacter.inventory.holdingItem.HoldType.Value;

                    // The hold type is keyed by the held item's integer HoldType value and the
                    // held object's name. Both hold-type rotaters are saved whichever hand was
                    // tuned.
                    _7DVRHeldItemConfig.UpdateCustomHoldType
                    (
                        holdType,
                        characterHeldItemGO.name,
                        playerLeftHandHoldTypeRotater.transform.localPosition,
                        playerLeftHandHoldTypeRotater.transform.localEulerAngles,
                        playerRightHandHoldTypeRotater.transform.localPosition,
                        playerRightHandHoldTypeRotater.transform.localEulerAngles
                    );



                    //THIS JUST REPLACES THE OLD ITEM CONFIG WITH THE NEW CONFIG
                    if(fineTuneModeRightHand == true)
                    {
                        // Mirrors the values just saved into the live right-hand config.
                        rightCustomConfig.handPosition = handRotater.transform.localPosition;
                        rightCustomConfig.handRotation = handRotater.transform.localEulerAngles;
                        rightCustomConfig.itemPosition = itemRotater.transform.localPosition;
                        rightCustomConfig.itemRotation = itemRotater.transform.localEulerAngles;
                        rightCustomConfig.laserPosition = laserRotater.transform.localPosition;
                        rightCustomConfig.laserRotation = laserRotater.transform.localEulerAngles;
                    }
                    else
                    {
                        // Same mirroring for the left-hand config when the left hand was tuned.
                        leftCustomConfig.handPosition = handRotater.transform.localPosition;
                        leftCustomConfig.handRotation = handRotater.transform.localEulerAngles;
                        leftCustomConfig.itemPosition = itemRotater.transform.localPosition;
                        leftCustomConfig.itemRotation = itemRotater.transform.localEulerAngles;
                        leftCustomConfig.laserPosition = laserRotater.transform.localPosition;
                        leftCustomConfig.laserRotation = laserRotater.transform.localEulerAngles;
                    }

                    //THIS JUST REPLACES THE OLD HOLD TYPE CONFIG WITH THE NEW CONFIG
                    holdTypeCustomConfig.originalItemName = characterHeldItemGO.name;
                    // The live hold-type config receives the same transforms that were passed to
                    // UpdateCustomHoldType above.
                    holdTypeCustomConfig.leftHandPosition = playerLeftHandHoldTypeRotater.transform.localPosition;
                    holdTypeCustomConfig.leftHandRotation = playerLeftHandHoldTypeRotater.transform.localEulerAngles;
                    holdTypeCustomConfig.rightHandPosition = playerRightHandHoldTypeRotater.transform.localPosition;
                    holdTypeCustomConfig.rightHandRotation = playerRightHandHoldTypeRotater.transform.localEulerAngles;
                }

                //For super shards
                SuperShard superShard = fineTuneObject.GetComponent<SuperShard>();
                // The CSV is rewritten only when the tuned object has a SuperShard component that
                // is also registered in the static superShards list.
                if(superShard != null && SuperShard.superShards.Contains(superShard))
                {
                    SuperShard.WriteSuperShardsToCSV();
                }
            }
        }
        /// <summary>
        /// Starts a tuning session for targetObject by detaching it to the scene root and flagging
        /// the session as a menu shard. Calls made while a session is already active are ignored,
        /// so the saved parent of an ongoing session is never overwritten.
        /// </summary>
        private void StartFineTuneMenu(GameObject targetObject, bool rightHand = true)
        {
            if (!fineTuneModeEnabled)
            {
                fineTuneObject = targetObject;

                LogUtils.LogDebug("----------------------------------------");
                LogUtils.LogDebug("Detaching Shard fine tune: " + fineTuneObject.name);
                // The target must have a parent here, because its name is read before the parent
                // is stored.
                LogUtils.LogDebug("Parent object: " + fineTuneObject.transform.parent.name);
                LogUtils.LogDebug("Original Local Position:" + fineTuneObject.transform.localPosition.ToString("F4"));
                LogUtils.LogDebug("Original Local Rotation:" + fineTuneObject.transform.localRotation.eulerAngles.ToString("F4"));
                LogUtils.LogDebug("----------------------------------------");
                // This saved parent is what EndFineTuneObject and EndFineTuneMenu restore.
                fineTuneObjectParent = fineTuneObject.transform.parent;
                // Setting the parent to null moves the object to the scene root while keeping its
                // world pose.
                fineTuneObject.transform.parent = null;
                fineTuneModeEnabled = true;
                // Marks the session as a menu shard; EndFineTuneMenu clears this flag.
                fineTuneMenuShard = true;
                fineTuneModeRightHand = rightHand;
                // Activates the object in case it was inactive when the session began.
                fineTuneObject.SetActive(true);

                // Called with false when tuning starts; EndFineTuneMenu makes the matching call
                // with true.
                GameManager.Instance.Pause(false);
            }
        }
        /// <summary>
        /// Reattaches the object and clears both session flags, then calls Pause(true). Unlike
        /// EndFineTuneObject it writes no configuration.
        /// </summary>
        private void EndFineTuneMenu(bool heldObj = false)
        {
            if (fineTuneModeEnabled)
            {
                fineTuneObject.transform.parent = fineTuneObjectParent;
                fineTuneModeEnabled = false;
                fineTuneMenuShard = false;

                LogUtils.LogDebug("----------------------------------------");
                LogUtils.LogDebug("Reattaching Shard: " + fineTuneObject.name);
                LogUtils.LogDebug("Tuned Local Position   :" + fineTuneObject.transform.localPosition.ToString("F4"));
                LogUtils.LogDebug("Tuned Local Rotation   :" + fineTuneObject.transform.localRotation.eulerAngles.ToString("F4"));
                LogUtils.LogDebug("----------------------------------------");

                GameManager.Instance.Pause(true);
            }
        }

        //To debug
        private int debugLayerNum = 0;
        /// <summary>
        /// Does nothing until the game is fully loaded. The first loaded call caches objects whose
        /// names are like "sign_slow"; later calls log two streaming mipmap quality settings.
        /// </summary>
        private void DebugLookForTestObject()
        {
            if (!MiscUtils.isGameFullyLoaded()) return;

            if(signObjects == null){
                signObjects = MiscUtils.GetAllGameObjectsWithNameLike("sign_slow");

            }else{

                LogUtils.LogDebug("QualitySettings.streamingMipmapsMaxLevelReduction: " + QualitySettings.streamingMipmapsMaxLevelReduction.ToString());
                LogUtils.LogDebug("QualitySettings.streamingMipmapsAddAllCameras: " + QualitySettings.streamingMipmapsAddAllCameras.ToString());

            }
        }
        /// <summary>
        /// Logs animator state on layerToReport by comparing each state's fullPathHash with the
        /// value stored on the previous call. The first-person animator logs on every call, adding
        /// normalizedTime when the state is unchanged. The full-body animator logs only on a
        /// change.
        /// </summary>
        private static void DebugTrackAnimatorChanges()
        {
            if(firstPersonBodyAnimator != null)
            {
                // Pressing K rebinds the animator and updates it with zero delta time, so it
                // re-evaluates at once without advancing time.
                if(UnityEngine.Input.GetKeyDown(KeyCode.K))
                {
                    firstPersonBodyAnimator.Rebind();
                    firstPersonBodyAnimator.Update(0.0f);
                }

                if(firstPersonBodyAnimator.GetCurrentAnimatorStateInfo(layerToReport).fullPathHash != firstPersonAnimatorLastState)
                {
                    LogUtils.LogDebug("*****************");
                    LogUtils.LogDebug("firstPersonBodyAnimator (" + firstPersonBodyAnimator.GetLayerName(layerToReport) + ") new state fullPathHash : " + firstPersonBodyAnimator.GetCurrentAnimatorStateInfo(layerToReport).fullPathHash.ToString());

                }
                else
                {
                    LogUtils.LogDebug("firstPersonBodyAnimator (" + firstPersonBodyAnimator.GetLayerName(layerToReport) + ") state fullPathHash : " + firstPersonBodyAnimator.GetCurrentAnimatorStateInfo(layerToReport).fullPathHash.ToString()+ "  nTime: " + firstPersonBodyAnimator.GetCurrentAnimatorStateInfo(layerToReport).normalizedTime.ToString());
                }

                // Stored so the next call can tell whether the state changed.
                firstPersonAnimatorLastState = firstPersonBodyAnimator.GetCurrentAnimatorStateInfo(layerToReport).fullPathHash;
            }

            if(fullBodyAnimator != null)
            {
                if(fullBodyAnimator.GetCurrentAnimatorStateInfo(layerToReport).fullPathHash != fullBodyAnimatorLastState)
                {
                    LogUtils.LogDebug("*****************");
                    LogUtils.LogDebug("fullBodyAnimator (" + fullBodyAnimator.GetLayerName(layerToReport) + ") new state fullPathHash: " + fullBodyAnimator.GetCurrentAnimatorStateInfo(layerToReport).fullPathHash.ToString());
                }

                // Stored for the next call's comparison, just as for the first-person animator.
                fullBodyAnimatorLastState = fullBodyAnimator.GetCurrentAnimatorStateInfo(layerToReport).fullPathHash;
            }
        }
        /// <summary>
        /// Runs only when VR_DEBUG_VISIBLE_VRIK_TARGETS is true; of the three targets, only the
        /// right hand target's hierarchy is printed, with "F2" formatting.
        /// </summary>
        public static void DebugPrintVRIKData()
        {
            if(VR_DEBUG_VISIBLE_VRIK_TARGETS == true)
            {
                if(vrikLeftHandTarget != null)
                {
                }

                if(vrikRightHandTarget != null)
                {
                    MiscUtils.PrintHierarchyTransformData(vrikRightHandTarget.transform, false, "F2", null);
                }

                if(vrikHeadTarget != null)
                {
                }
            }
        }
        /// <summary>
        /// Lists every method patched by any Harmony instance in the process, as
        /// DeclaringType.Method.
        /// </summary>
        public static void DebugPrintHarmonyPatches()
        {
            LogUtils.LogDebug("-----------------------------------------------------------");
            LogUtils.LogDebug("AllPatchedMethods:");
            foreach (var method in HarmonyLib.Harmony.GetAllPatchedMethods())
            {
                LogUtils.LogDebug("  " + method.DeclaringType.Name + "." + method.Name);
            }
            LogUtils.LogDebug("-----------------------------------------------------------");
        }


        //May be triggered more than once... probably need to disable after a certain number of times
        private bool _phantomItemHandled = false;

        /// <summary>
        /// Range capsule rotation offsets as separate X, Y and Z floats: 0, 70 and 271.
        /// </summary>
        private float rangeCapsuleRotationOffsetX = 0f;
        private float rangeCapsuleRotationOffsetY = 70f;
        private float rangeCapsuleRotationOffsetZ = 271f;
        /// <summary>
        /// Range capsule position offsets as X, Y and Z: 0.13, 0 and -0.23.
        /// </summary>
        private float rangeCapsulePositionOffsetX = 0.13f;
        private float rangeCapsulePositionOffsetY = 0.00f;
        private float rangeCapsulePositionOffsetZ = -0.23f;
        private bool tiring = false;

        public bool laserPointersInitialized = false;

        private bool onGroundLastFrame = true;

        /// <summary>
        /// Every info panel instance is created when the VRPlayer is constructed, so none of these
        /// fields starts out null.
        /// </summary>
        InfoPanel controlsInfoPanel = new InfoPanel();
        InfoPanel thanksInfoPanel = new InfoPanel();
        InfoPanel donateInfoPanel = new InfoPanel();
        InfoPanel patreonInfoPanel = new InfoPanel();
        InfoPanel coffeeInfoPanel = new InfoPanel();
        InfoPanel documentationInfoPanel = new InfoPanel();

        bool mainMenuIsRunning = false; // main menu has been started
        /// <summary>
        /// Readonly, so the main menu move speed stays at 1.0 for the component's lifetime.
        /// </summary>
        readonly float mainMenuMoveSpeed = 1.0f;

        // WARNING giving dynamic resolution a time to adjust after a we have taken some large action (probably not necessary)
        public float scheduledRecalibrationTime = 0f;

        //Option changes
        private bool optionLastFrame_enableVRAmbientOcclusion = false;
        /// <summary>
        /// Stores the option values from the previous check so that a change can be detected by
        /// comparing against them.
        /// </summary>
        private bool optionLastFrame_enableFancyCamera = false;
        private float optionLastFrame_settingsLODBias = 0;
        private bool optionLastFrame_disableDynamicObjectQuality = false;
        private int optionLastFrame_dynamicObjectQualityTargetFPS = -1;
        private float optionLastFrame_objectQualityOverride = -1;
        private String optionLastFrame_uIMode = "";

        private bool handledMainMenuCleanup = false;
    }
}
