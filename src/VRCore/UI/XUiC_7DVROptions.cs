/*
 * Backs an in-game VR options window whose combo boxes and buttons are tied to the settings that
 * _7DVRConfig reads and writes. Init binds every named child control once, hooks their events and
 * loads the current settings, while OnOpen pauses the game and reloads the settings each time the
 * window is shown. Editing any combo only enables Apply and recomputes which dependent controls
 * are usable, and nothing reaches the config until Apply calls applyChanges. The adjust and reset
 * buttons act straight away on the VR player and on super shards, so they are not covered by
 * Apply.
 */
using _fenneTo.Utilities;

namespace _fenneTo.VRCore.UI
{
    /// <summary>
    /// Each combo field mirrors one getter and setter pair of _7DVRConfig, and updateOptions and
    /// applyChanges must stay in step with that pairing. A new setting needs a field, a lookup in
    /// Init, an event hook, a read in updateOptions and a write in applyChanges. A float setting
    /// can instead go only through _7DVRConfig.bindEntries, which Init binds by key.
    /// </summary>
    public class XUiC_7DVROptions : XUiController
    {

        /// <summary>
        /// Static, so it holds the window group ID of whichever instance ran Init last, and other
        /// code can open or close this window without holding a reference to it.
        /// </summary>
        public static string ID = "";

        /// <summary>
        /// These fields start null. Init fills them, and every other method dereferences them
        /// without a check, so Init must run first.
        /// </summary>
        private XUiC_ComboBoxList<string> comboTurnMode;
        private XUiC_ComboBoxFloat comboSnapTurnAngle;
        private XUiC_ComboBoxFloat comboSmoothTurnSpeed;
        private XUiC_ComboBoxBool comboSeatedModeEnabled;
        private XUiC_ComboBoxBool comboWorkoutModeEnabled;
        private XUiC_ComboBoxList<string> comboMoveDirection;
        private XUiC_ComboBoxList<string> comboToggleRun;
        private XUiC_ComboBoxList<string> comboMenuActionHotkeysMode;
        private XUiC_ComboBoxBool comboGyroSafetyLatch;
        /// <summary>
        /// Found under the child ID "VR_DEBUG_ON" and paired with _7DVRConfig.VRDebugOn and
        /// SetVRDebugOn.
        /// </summary>
        private XUiC_ComboBoxBool comboVR_DEBUG_ON;
        private XUiC_ComboBoxBool comboDebugSteamHands;
        private XUiC_ComboBoxBool comboCompanionCube;
        private XUiC_ComboBoxBool comboBodyVisible;
        private XUiC_ComboBoxBool comboHeadVisible;
        private XUiC_ComboBoxBool comboUseSuperShards;
        private XUiC_ComboBoxBool comboWeaponPointer;
        private XUiC_ComboBoxFloat comboCursorSize;
        /// <summary>
        /// Found under "LowStmAlert" but stored through TiredStatusEffect and SetTiredStatusEffect.
        /// The threshold combo below uses TiredStatusThreshold in the same way.
        /// </summary>
        private XUiC_ComboBoxBool comboLowStmAlert;
        private XUiC_ComboBoxFloat comboLowStmThreshold;
        private XUiC_ComboBoxBool comboPhysicalSneak;
        private XUiC_ComboBoxFloat comboPhysicalSneakThreshold;
        private XUiC_ComboBoxBool comboLeftHandedMode;
        private XUiC_ComboBoxList<string> comboLeftHandedControlMode;
        private XUiC_ComboBoxList<string> comboUIMode;
        private XUiC_ComboBoxInt comboDynamicObjectQualityTargetFPS;
        private XUiC_ComboBoxBool comboImprovedHorns;
        /// <summary>
        /// Loaded from _7DVRConfig.VRPlayerFromConfig and saved with SetVRPlayer.
        /// updateOptionsEnabled instead reads _7DVRConfig.VRPlayer, so a changed value only affects
        /// the adjust buttons once that getter reflects it.
        /// </summary>
        private XUiC_ComboBoxBool comboVRMode;
        private XUiC_ComboBoxBool comboRemoveVehicleSeatTilt;
        private XUiC_ComboBoxBool comboVehicleComfortCameraLock;
        /// <summary>
        /// Holds strings, not a bool, so the vignette setting takes named values chosen in the
        /// window layout.
        /// </summary>
        private XUiC_ComboBoxList<string> comboComfortEnableVignette;
        private XUiC_ComboBoxFloat comboComfortVignetteApertureSize;
        private XUiC_ComboBoxFloat comboComfortVignetteFeatheringEffect;
        /// <summary>
        /// Found under "BrokenItemAlert" but stored through BrokenItemTransparency and
        /// SetBrokenItemTransparency.
        /// </summary>
        private XUiC_ComboBoxBool comboBrokenItemAlert;
        private XUiC_ComboBoxBool comboPreventMenuMove;

        /// <summary>
        /// Each hand button begins a live adjustment on VRPlayer. Right-hand buttons pass true and
        /// left-hand buttons pass false. updateOptionsEnabled enables or disables these six
        /// together.
        /// </summary>
        private XUiC_SimpleButton btnAdjustRightItem;
        private XUiC_SimpleButton btnAdjustRightLaser;
        private XUiC_SimpleButton btnAdjustRightHand;
        private XUiC_SimpleButton btnAdjustLeftItem;
        private XUiC_SimpleButton btnAdjustLeftLaser;
        private XUiC_SimpleButton btnAdjustLeftHand;

        /// <summary>
        /// The six shard buttons share the StartAdjustment handler, which tells them apart by their
        /// label text.
        /// </summary>
        private XUiC_SimpleButton btnAdjuststatsShardGO;
        private XUiC_SimpleButton btnAdjustmpShardGO;
        private XUiC_SimpleButton btnAdjusttoolbeltShardGO;
        private XUiC_SimpleButton btnAdjustquestShardGO;
        private XUiC_SimpleButton btnAdjustlootShardGO;
        private XUiC_SimpleButton btnAdjustmainShardGO;

        /// <summary>
        /// The two hand reset buttons follow the same enable rule as the adjust buttons. The shard
        /// reset button is never disabled by this class.
        /// </summary>
        private XUiC_SimpleButton btnResetRightHand;
        private XUiC_SimpleButton btnResetLeftHand;
        private XUiC_SimpleButton btnResetShards;

        /// <summary>
        /// The Default* combos use the child IDs "WorldPointer_R" to "WorldPointer_A" and map to
        /// DefaultPointer*. The Menu* combos map to MenuPointer*. applyChanges refreshes the
        /// pointer colours after saving them.
        /// </summary>
        private XUiC_ComboBoxFloat comboDefaultR;
        private XUiC_ComboBoxFloat comboDefaultG;
        private XUiC_ComboBoxFloat comboDefaultB;
        private XUiC_ComboBoxFloat comboDefaultA;
        private XUiC_ComboBoxFloat comboMenuR;
        private XUiC_ComboBoxFloat comboMenuG;
        private XUiC_ComboBoxFloat comboMenuB;
        private XUiC_ComboBoxFloat comboMenuA;

        /// <summary>
        /// These two are loaded, hooked and saved like the other bool combos, but no enable rule in
        /// updateOptionsEnabled depends on them.
        /// </summary>
        private XUiC_ComboBoxBool comboDisableDynamicObjectQuality;
        private XUiC_ComboBoxBool comboLockVRUnfriendlyOptions;

        /// <summary>
        /// Enabled by any combo change and disabled again after Init and after a press, so it shows
        /// whether there are unsaved edits.
        /// </summary>
        private XUiC_SimpleButton btnApply;

        /// <summary>
        /// Looks up every control by child ID, subscribes the handlers, binds the generic float
        /// entries and then fills all controls from the config. The lookups chain GetChildByType
        /// directly, or dereference the cast result when subscribing, so a control missing from the
        /// layout throws here rather than being skipped. Only the bindEntries loop tolerates
        /// missing keys.
        /// </summary>
        public override void Init()
        {
            base.Init();
            // Copies the group's ID into the static field so code outside this instance can
            // address the window.
            ID = base.WindowGroup.ID;

            // Each setting is wrapped in a named child element, so GetChildByType finds the combo
            // inside that wrapper. The buttons further down are the named child itself.
            comboTurnMode = base.GetChildById("TurnMode").GetChildByType<XUiC_ComboBoxList<string>>();
            comboSnapTurnAngle = base.GetChildById("SnapTurnAngle").GetChildByType<XUiC_ComboBoxFloat>();
            comboSmoothTurnSpeed = base.GetChildById("SmoothTurnSpeed").GetChildByType<XUiC_ComboBoxFloat>();
            comboSeatedModeEnabled = base.GetChildById("SeatedModeEnabled").GetChildByType<XUiC_ComboBoxBool>();
            comboWorkoutModeEnabled = base.GetChildById("WorkoutModeEnabled").GetChildByType<XUiC_ComboBoxBool>();
            comboMoveDirection = base.GetChildById("MoveDirection").GetChildByType<XUiC_ComboBoxList<string>>();
            comboToggleRun = base.GetChildById("ToggleRun").GetChildByType<XUiC_ComboBoxList<string>>();
            comboMenuActionHotkeysMode = base.GetChildById("MenuActionHotkeysMode").GetChildByType<XUiC_ComboBoxList<string>>();
            comboGyroSafetyLatch = base.GetChildById("GyroSafetyLatch").GetChildByType<XUiC_ComboBoxBool>();
            comboVR_DEBUG_ON = base.GetChildById("VR_DEBUG_ON").GetChildByType<XUiC_ComboBoxBool>();
            comboCompanionCube = base.GetChildById("CompanionCube").GetChildByType<XUiC_ComboBoxBool>();
            comboDebugSteamHands = base.GetChildById("DebugSteamHands").GetChildByType<XUiC_ComboBoxBool>();
            comboHeadVisible = base.GetChildById("HeadVisible").GetChildByType<XUiC_ComboBoxBool>();
            comboBodyVisible = base.GetChildById("BodyVisible").GetChildByType<XUiC_ComboBoxBool>();
            comboUseSuperShards = base.GetChildById("UseSuperShards").GetChildByType<XUiC_ComboBoxBool>();
            comboWeaponPointer = base.GetChildById("WeaponPointer").GetChildByType<XUiC_ComboBoxBool>();
            comboCursorSize = base.GetChildById("CursorSize").GetChildByType<XUiC_ComboBoxFloat>();
            comboLowStmAlert = base.GetChildById("LowStmAlert").GetChildByType<XUiC_ComboBoxBool>();
            comboLowStmThreshold = base.GetChildById("LowStmThreshold").GetChildByType<XUiC_ComboBoxFloat>();
            comboPhysicalSneak = base.GetChildById("PhysicalSneak").GetChildByType<XUiC_ComboBoxBool>();
            comboPhysicalSneakThreshold = base.GetChildById("PhysicalSneakThreshold").GetChildByType<XUiC_ComboBoxFloat>();
            comboLeftHandedMode = base.GetChildById("LeftHandedMode").GetChildByType<XUiC_ComboBoxBool>();
            comboLeftHandedControlMode = base.GetChildById("LeftHandedControlMode").GetChildByType<XUiC_ComboBoxList<string>>();
            comboUIMode = base.GetChildById("UIMode").GetChildByType<XUiC_ComboBoxList<string>>();
            comboDynamicObjectQualityTargetFPS = base.GetChildById("DynamicObjectQualityTargetFPS").GetChildByType<XUiC_ComboBoxInt>();
            comboImprovedHorns = base.GetChildById("ImprovedHorns").GetChildByType<XUiC_ComboBoxBool>();
            comboVRMode = base.GetChildById("VRMode").GetChildByType<XUiC_ComboBoxBool>();
            comboRemoveVehicleSeatTilt = base.GetChildById("RemoveVehicleSeatTilt").GetChildByType<XUiC_ComboBoxBool>();
            comboVehicleComfortCameraLock = base.GetChildById("VehicleComfortCameraLock").GetChildByType<XUiC_ComboBoxBool>();
            comboComfortEnableVignette = base.GetChildById("ComfortEnableVignette").GetChildByType<XUiC_ComboBoxList<string>>();
            comboComfortVignetteApertureSize = base.GetChildById("ComfortVignetteApertureSize").GetChildByType<XUiC_ComboBoxFloat>();
            comboComfortVignetteFeatheringEffect = base.GetChildById("ComfortVignetteFeatheringEffect").GetChildByType<XUiC_ComboBoxFloat>();
            comboBrokenItemAlert = base.GetChildById("BrokenItemAlert").GetChildByType<XUiC_ComboBoxBool>();
            // The pointer colour combos use IDs that differ from their field names:
            // "WorldPointer_*" fills comboDefault*, and "MenuPointer_*" fills comboMenu*.
            comboDefaultR = base.GetChildById("WorldPointer_R").GetChildByType<XUiC_ComboBoxFloat>();
            comboDefaultG = base.GetChildById("WorldPointer_G").GetChildByType<XUiC_ComboBoxFloat>();
            comboDefaultB = base.GetChildById("WorldPointer_B").GetChildByType<XUiC_ComboBoxFloat>();
            comboDefaultA = base.GetChildById("WorldPointer_A").GetChildByType<XUiC_ComboBoxFloat>();
            comboMenuR = base.GetChildById("MenuPointer_R").GetChildByType<XUiC_ComboBoxFloat>();
            comboMenuG = base.GetChildById("MenuPointer_G").GetChildByType<XUiC_ComboBoxFloat>();
            comboMenuB = base.GetChildById("MenuPointer_B").GetChildByType<XUiC_ComboBoxFloat>();
            comboMenuA = base.GetChildById("MenuPointer_A").GetChildByType<XUiC_ComboBoxFloat>();
            comboPreventMenuMove = base.GetChildById("PreventMenuMove").GetChildByType<XUiC_ComboBoxBool>();
            comboDisableDynamicObjectQuality = base.GetChildById("DisableDynamicObjectQuality").GetChildByType<XUiC_ComboBoxBool>();
            comboLockVRUnfriendlyOptions = base.GetChildById("LockVRUnfriendlyOptions").GetChildByType<XUiC_ComboBoxBool>();

            // Apply is found inside its wrapper, but the adjust and reset buttons below are cast
            // from the named child itself. If that child is not an XUiC_SimpleButton, the "as"
            // cast yields null and the OnPressed subscription throws.
            btnApply = base.GetChildById("btnApply").GetChildByType<XUiC_SimpleButton>();

            // These adjust and reset lookups run after Apply, and all of them complete before any
            // handler is attached.
            btnAdjustRightItem = base.GetChildById("btnAdjustRightItem") as XUiC_SimpleButton;
            btnAdjustRightLaser = base.GetChildById("btnAdjustRightLaser") as XUiC_SimpleButton;
            btnAdjustRightHand = base.GetChildById("btnAdjustRightHand") as XUiC_SimpleButton;
            btnAdjustLeftItem = base.GetChildById("btnAdjustLeftItem") as XUiC_SimpleButton;
            btnAdjustLeftLaser = base.GetChildById("btnAdjustLeftLaser") as XUiC_SimpleButton;
            btnAdjustLeftHand = base.GetChildById("btnAdjustLeftHand") as XUiC_SimpleButton;

            btnResetRightHand = base.GetChildById("btnResetRightHand") as XUiC_SimpleButton;
            btnResetLeftHand = base.GetChildById("btnResetLeftHand") as XUiC_SimpleButton;
            btnResetShards = base.GetChildById("btnResetShards") as XUiC_SimpleButton;

            btnAdjuststatsShardGO = base.GetChildById("btnAdjuststatsShardGO") as XUiC_SimpleButton;
            btnAdjustmpShardGO = base.GetChildById("btnAdjustmpShardGO") as XUiC_SimpleButton;
            btnAdjusttoolbeltShardGO = base.GetChildById("btnAdjusttoolbeltShardGO") as XUiC_SimpleButton;
            btnAdjustquestShardGO = base.GetChildById("btnAdjustquestShardGO") as XUiC_SimpleButton;
            btnAdjustlootShardGO = base.GetChildById("btnAdjustlootShardGO") as XUiC_SimpleButton;
            btnAdjustmainShardGO = base.GetChildById("btnAdjustmainShardGO") as XUiC_SimpleButton;

            // Every combo shares one handler, so any edit, whichever control it comes from,
            // enables Apply and re-runs the enable rules.
            comboTurnMode.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboSnapTurnAngle.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboSmoothTurnSpeed.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboSeatedModeEnabled.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboWorkoutModeEnabled.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboMoveDirection.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboToggleRun.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboMenuActionHotkeysMode.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboGyroSafetyLatch.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboVR_DEBUG_ON.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboCompanionCube.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboDebugSteamHands.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboHeadVisible.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboBodyVisible.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboUseSuperShards.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboWeaponPointer.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboCursorSize.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboLowStmAlert.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboLowStmThreshold.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboPhysicalSneak.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboPhysicalSneakThreshold.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboLeftHandedMode.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboLeftHandedControlMode.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboUIMode.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboDynamicObjectQualityTargetFPS.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboImprovedHorns.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboVRMode.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboRemoveVehicleSeatTilt.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboVehicleComfortCameraLock.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboComfortEnableVignette.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboComfortVignetteApertureSize.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboComfortVignetteFeatheringEffect.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboBrokenItemAlert.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboDefaultR.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboDefaultG.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboDefaultB.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboDefaultA.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboMenuR.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboMenuG.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboMenuB.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboMenuA.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboPreventMenuMove.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboDisableDynamicObjectQuality.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            comboLockVRUnfriendlyOptions.OnValueChangedGeneric += Combo_OnValueChangedGeneric;
            // Back is looked up and subscribed in a single expression without keeping a field,
            // because nothing else touches it.
            btnApply.OnPressed += BtnApply_OnPressed;
            btnAdjustRightItem.OnPressed += StartRightItemAdjustment;
            btnAdjustRightLaser.OnPressed += StartRightLaserAdjustment;
            btnAdjustRightHand.OnPressed += StartRightHandAdjustment;
            btnAdjustLeftItem.OnPressed += StartLeftItemAdjustment;
            btnAdjustLeftLaser.OnPressed += StartLeftLaserAdjustment;
            btnAdjustLeftHand.OnPressed += StartLeftHandAdjustment;
            btnResetRightHand.OnPressed += ResetRightHand;
            btnResetLeftHand.OnPressed += ResetLeftHand;
            btnResetShards.OnPressed += ResetShards;
            // Six buttons share one handler. StartAdjustment reads the sender's label to pick the
            // shard, so each button's label text must match a case in its switch.
            btnAdjuststatsShardGO.OnPressed += StartAdjustment;
            btnAdjustmpShardGO.OnPressed += StartAdjustment;
            btnAdjusttoolbeltShardGO.OnPressed += StartAdjustment;
            btnAdjustquestShardGO.OnPressed += StartAdjustment;
            btnAdjustlootShardGO.OnPressed += StartAdjustment;
            btnAdjustmainShardGO.OnPressed += StartAdjustment;
            (GetChildById("btnBack") as XUiC_SimpleButton).OnPressed += BtnBack_OnPressed;

            // Binds float-typed config entries by key without a dedicated field. Entries of any
            // other type fail the "as" cast and are ignored here, in updateOptions and in
            // applyChanges.
            foreach (object bindEntry in _7DVRConfig.bindEntries)
            { // clunky, but still better than what I was doing before...
                // The "as" cast yields null for an entry of another generic type, which is how the
                // loop filters on BindEntry<float>.
                _7DVRConfig.BindEntry<float> floatEntry = bindEntry as _7DVRConfig.BindEntry<float>;
                if (floatEntry != null)
                {
                    // The null-conditional makes a missing key produce null instead of throwing.
                    // The found combo is stored on the entry itself, which is the only link that
                    // updateOptions and applyChanges later use.
                    floatEntry.xUiControllerObject = base.GetChildById(floatEntry.key)?.GetChildByType<XUiC_ComboBoxFloat>();
                    // A key with no matching combo in the layout leaves xUiControllerObject null.
                    // It is logged once here, and later loops skip it through their null check.
                    if (floatEntry.xUiControllerObject == null)
                    {
                        LogUtils.LogWarning("XUiC_7DVROptions: Could not find XUiC_ComboBoxFloat for key " + floatEntry.key);
                        continue;
                    }
                    (floatEntry.xUiControllerObject as XUiC_ComboBoxFloat).OnValueChangedGeneric += Combo_OnValueChangedGeneric;
                    continue;
                }
            }
            // Loads the current config into the controls that were just bound. This must follow
            // both the fixed lookups and the bindEntries loop, or those controls would still be
            // null or unbound.
            updateOptions();
            // Apply is disabled after loading, so the window starts with nothing to save even if
            // loading values through the combos raised the change handler.
            btnApply.Enabled = false;
        }

        /// <summary>
        /// Closes this window group and reopens the main options menu, which is the same place the
        /// Esc key leads after OnOpen sets openWindowOnEsc. Unapplied edits are not saved on the
        /// way out.
        /// </summary>
        private void BtnBack_OnPressed(XUiController _sender, int mouseButton)
        {
            // windowGroup.ID names this instance's own group, not the static ID field.
            this.xui.playerUI.windowManager.Close(windowGroup.ID);
            this.xui.playerUI.windowManager.Open(XUiC_OptionsMenu.ID, true, false, true);
        }

        /// <summary>
        /// Saves every control to the config and then disables Apply until the next edit.
        /// </summary>
        private void BtnApply_OnPressed(XUiController _sender, int _mouseButton)
        {
            applyChanges();
            btnApply.Enabled = false;
        }

        /// <summary>
        /// The adjust handlers are static because they use no window state. Each fetches the VR
        /// player singleton and starts adjusting one rotater object. The result of
        /// GetVRPlayerInstance is used without a null check.
        /// </summary>
        public static void StartRightItemAdjustment(XUiController _sender, int _mouseButton)
        {
            VRPlayer vrPlayerInstance = VRPlayer.GetVRPlayerInstance();
            LogUtils.LogDebug("Going to unattach item now");
            // The second argument is true for every right-hand adjustment and false for every
            // left-hand one.
            vrPlayerInstance.StartAdjustItem(VRPlayer.duplicateHeldItemRotater, true);
        }

        public static void StartRightLaserAdjustment(XUiController _sender, int _mouseButton)
        {
            VRPlayer vrPlayerInstance = VRPlayer.GetVRPlayerInstance();
            LogUtils.LogDebug("Going to unattach laser now");
            vrPlayerInstance.StartAdjustItem(VRPlayer.playerRightLaserRotater, true);
        }

        public static void StartRightHandAdjustment(XUiController _sender, int _mouseButton)
        {
            VRPlayer vrPlayerInstance = VRPlayer.GetVRPlayerInstance();
            LogUtils.LogDebug("Going to unattach Hand now");
            vrPlayerInstance.StartAdjustItem(VRPlayer.playerRightHandHoldTypeRotater, true);
        }

        /// <summary>
        /// The left item uses duplicatePropItemRotater, while the right item uses
        /// duplicateHeldItemRotater.
        /// </summary>
        public static void StartLeftItemAdjustment(XUiController _sender, int _mouseButton)
        {
            VRPlayer vrPlayerInstance = VRPlayer.GetVRPlayerInstance();
            LogUtils.LogDebug("Going to unattach item now");
            // false selects the left hand, matching the other left-hand handlers.
            vrPlayerInstance.StartAdjustItem(VRPlayer.duplicatePropItemRotater, false);
        }

        public static void StartLeftLaserAdjustment(XUiController _sender, int _mouseButton)
        {
            VRPlayer vrPlayerInstance = VRPlayer.GetVRPlayerInstance();
            LogUtils.LogDebug("Going to unattach laser now");
            vrPlayerInstance.StartAdjustItem(VRPlayer.playerLeftLaserRotater, false);
        }

        public static void StartLeftHandAdjustment(XUiController _sender, int _mouseButton)
        {
            VRPlayer vrPlayerInstance = VRPlayer.GetVRPlayerInstance();
            LogUtils.LogDebug("Going to unattach Hand now");
            vrPlayerInstance.StartAdjustItem(VRPlayer.playerLeftHandHoldTypeRotater, false);
        }

        /// <summary>
        /// Removes the custom item setting for one hand. false is the off hand here, and
        /// ResetRightHand passes true for the main hand.
        /// </summary>
        public static void ResetLeftHand(XUiController _sender, int _mouseButton)
        {
            VRPlayer vrPlayerInstance = VRPlayer.GetVRPlayerInstance();
            LogUtils.LogDebug("reset off hand item");
            vrPlayerInstance.RemoveCustomItem(false);
        }

        public static void ResetRightHand(XUiController _sender, int _mouseButton)
        {
            VRPlayer vrPlayerInstance = VRPlayer.GetVRPlayerInstance();
            LogUtils.LogDebug("reset main hand item");
            vrPlayerInstance.RemoveCustomItem(true);
        }

        /// <summary>
        /// Acts at once, with no Apply and no confirmation. It needs no player instance, which fits
        /// this button not being covered by the enable rules in updateOptionsEnabled.
        /// </summary>
        public static void ResetShards(XUiController _sender, int _mouseButton)
        {
            LogUtils.LogDebug("reset super shards");
            // The saved custom shard data is cleared before every live shard is destroyed.
            SuperShard.ClearCustomShardsCSV();
            SuperShard.DestroyAllSuperShards();
        }

        /// <summary>
        /// Picks the shard by comparing the pressed button's Label text with the shard button IDs.
        /// For example, a label "btnAdjustmpShardGO" starts adjusting VRGUI.mpShardGO. Every case
        /// passes false as the second argument.
        /// </summary>
        public static void StartAdjustment(XUiController _sender, int _mouseButton)
        {
            VRPlayer vrPlayerInstance = VRPlayer.GetVRPlayerInstance();
            // The sender is cast to XUiC_SimpleButton without a null check. The shard buttons that
            // subscribe this handler are all simple buttons.
            string buttonLabel = (_sender as XUiC_SimpleButton).Label.ToString();
            switch (buttonLabel)
            {
                case "btnAdjuststatsShardGO":
                    vrPlayerInstance.StartAdjustMenu(VRGUI.statsShardGO, false);
                    break;

                case "btnAdjustmpShardGO":
                    vrPlayerInstance.StartAdjustMenu(VRGUI.mpShardGO, false);
                    break;

                case "btnAdjusttoolbeltShardGO":
                    vrPlayerInstance.StartAdjustMenu(VRGUI.toolbeltShardGO, false);
                    break;

                case "btnAdjustquestShardGO":
                    vrPlayerInstance.StartAdjustMenu(VRGUI.questShardGO, false);
                    break;

                case "btnAdjustlootShardGO":
                    vrPlayerInstance.StartAdjustMenu(VRGUI.lootShardGO, false);
                    break;

                case "btnAdjustmainShardGO":
                    vrPlayerInstance.StartAdjustMenu(VRGUI.mainShardGO, false);
                    break;

                // Any label that matches no case only logs at debug level, and no adjustment is
                // started.
                default:
                    LogUtils.LogDebug("Invalid Shart:: " + buttonLabel);
                    break;
            }
        }

        /// <summary>
        /// Runs for every combo and bound float entry. It only marks the edits as pending and
        /// refreshes the enable rules, and the values stay in the controls until Apply.
        /// </summary>
        private void Combo_OnValueChangedGeneric(XUiController _sender)
        {
            btnApply.Enabled = true;
            // Re-running the rules after each edit makes dependent controls react at once, for
            // example greying out the head option as soon as the body option is turned off.
            updateOptionsEnabled();
        }

        /// <summary>
        /// Pulls every setting from _7DVRConfig into its control and then applies the enable rules.
        /// Init and OnOpen call it, so reopening the window discards unapplied edits, while Apply's
        /// enabled state is left as it was.
        /// </summary>
        private void updateOptions()
        {
            comboTurnMode.Value = _7DVRConfig.TurnMode();
            comboSnapTurnAngle.Value = _7DVRConfig.SnapTurnAngle();
            comboSmoothTurnSpeed.Value = _7DVRConfig.SmoothTurnDegreesPerSecond();
            comboSeatedModeEnabled.Value = _7DVRConfig.SeatedModeEnabled();
            comboWorkoutModeEnabled.Value = _7DVRConfig.WorkoutModeEnabled();
            comboMoveDirection.Value = _7DVRConfig.MoveByMode();
            comboToggleRun.Value = _7DVRConfig.ToggleRun();
            comboMenuActionHotkeysMode.Value = _7DVRConfig.MenuActionHotkeysMode();
            comboGyroSafetyLatch.Value = _7DVRConfig.GyroSafetyLatch();
            comboVR_DEBUG_ON.Value = _7DVRConfig.VRDebugOn();
            comboCompanionCube.Value = _7DVRConfig.CompanionCube();
            comboDebugSteamHands.Value = _7DVRConfig.DebugSteamHands();
            comboHeadVisible.Value = _7DVRConfig.HeadVisibleEnabled();
            comboBodyVisible.Value = _7DVRConfig.BodyVisibleEnabled();
            comboUseSuperShards.Value = _7DVRConfig.UseSuperShards();
            comboWeaponPointer.Value = _7DVRConfig.WeaponPointerEnabled();
            comboCursorSize.Value = _7DVRConfig.CursorScale();
            comboLowStmAlert.Value = _7DVRConfig.TiredStatusEffect();
            comboLowStmThreshold.Value = _7DVRConfig.TiredStatusThreshold();
            comboPhysicalSneak.Value = _7DVRConfig.PhysicalSneak();
            comboPhysicalSneakThreshold.Value = _7DVRConfig.PhysicalSneakThreshold();
            comboLeftHandedMode.Value = _7DVRConfig.LeftHandedMode();
            comboLeftHandedControlMode.Value = _7DVRConfig.LeftHandedControlMode();
            comboUIMode.Value = _7DVRConfig.UIMode();
            comboDynamicObjectQualityTargetFPS.Value = _7DVRConfig.DynamicObjectQualityTargetFPS();
            comboImprovedHorns.Value = _7DVRConfig.ImprovedHorns();
            // Reads VRPlayerFromConfig, which is a different getter from the _7DVRConfig.VRPlayer
            // used by the enable rules.
            comboVRMode.Value = _7DVRConfig.VRPlayerFromConfig();
            comboRemoveVehicleSeatTilt.Value = _7DVRConfig.RemoveVehicleSeatTilt();
            comboVehicleComfortCameraLock.Value = _7DVRConfig.VehicleComfortCameraLock();
            comboComfortEnableVignette.Value = _7DVRConfig.ComfortEnableVignette();
            comboComfortVignetteApertureSize.Value = _7DVRConfig.ComfortVignetteApertureSize();
            comboComfortVignetteFeatheringEffect.Value = _7DVRConfig.ComfortVignetteFeatheringEffect();
            // The broken-item option is loaded from BrokenItemTransparency.
            comboBrokenItemAlert.Value = _7DVRConfig.BrokenItemTransparency();
            comboDefaultR.Value = _7DVRConfig.DefaultPointerR();
            comboDefaultG.Value = _7DVRConfig.DefaultPointerG();
            comboDefaultB.Value = _7DVRConfig.DefaultPointerB();
            comboDefaultA.Value = _7DVRConfig.DefaultPointerA();
            comboMenuR.Value = _7DVRConfig.MenuPointerR();
            comboMenuG.Value = _7DVRConfig.MenuPointerG();
            comboMenuB.Value = _7DVRConfig.MenuPointerB();
            comboMenuA.Value = _7DVRConfig.MenuPointerA();
            comboPreventMenuMove.Value = _7DVRConfig.PreventMenuMovement();
            comboDisableDynamicObjectQuality.Value = _7DVRConfig.DisableDynamicObjectQuality();
            comboLockVRUnfriendlyOptions.Value = _7DVRConfig.LockVRUnfriendlyOptions();

            // Fills the float entries bound in Init by calling each entry's getter and pushing the
            // result into its combo.
            foreach (object bindEntry in _7DVRConfig.bindEntries)
            { // clunky, but still better than what I was doing before...
                _7DVRConfig.BindEntry<float> floatEntry = bindEntry as _7DVRConfig.BindEntry<float>;
                if (floatEntry != null)
                {
                    // The getter's value is cast to float before it is assigned to the combo's
                    // Value.
                    if (floatEntry.xUiControllerObject != null) // skips unbound keys
                    {
                        (floatEntry.xUiControllerObject as XUiC_ComboBoxFloat).Value = (float)floatEntry.getter.Invoke();
                    }
                    continue;
                }
            }

            // Must run after all values are loaded, because the enable rules read the combos'
            // current values.
            updateOptionsEnabled();
        }

        /// <summary>
        /// Recomputes which controls can be used. The first rule reads saved config and game state,
        /// and the remaining rules read the combos' current, possibly unapplied, values.
        /// </summary>
        private void updateOptionsEnabled()
        {

            // The hand adjust and reset buttons need a loaded player character, VR mode on and
            // left-handed mode off. For example, with the character loaded and VR on but
            // left-handed mode saved as true, all eight buttons are disabled. Because this reads
            // the saved config, toggling the left-handed combo changes nothing here until Apply
            // saves it.
            if (!VRPlayer._playerCharacterLoaded || !_7DVRConfig.VRPlayer() || _7DVRConfig.LeftHandedMode())
            { // if the player isn't loaded
                btnAdjustRightItem.Enabled = false;
                btnAdjustRightLaser.Enabled = false;
                btnAdjustRightHand.Enabled = false;
                btnAdjustLeftItem.Enabled = false;
                btnAdjustLeftLaser.Enabled = false;
                btnAdjustLeftHand.Enabled = false;
                btnResetRightHand.Enabled = false;
                btnResetLeftHand.Enabled = false;
            }
            else
            { // if the player is loaded
                btnAdjustRightItem.Enabled = true;
                btnAdjustRightLaser.Enabled = true;
                btnAdjustRightHand.Enabled = true;
                btnAdjustLeftItem.Enabled = true;
                btnAdjustLeftLaser.Enabled = true;
                btnAdjustLeftHand.Enabled = true;
                btnResetRightHand.Enabled = true;
                btnResetLeftHand.Enabled = true;
            }
            // Compares the turn mode string with fixed values. For example, "Smooth" disables the
            // snap angle combo and enables the smooth speed combo, and "Physical" disables both.
            switch (comboTurnMode.Value)
            { // enable the settings of the chosen turning mode
                case "Snap":
                    comboSnapTurnAngle.Enabled = true;
                    comboSmoothTurnSpeed.Enabled = false;
                    break;

                case "Smooth":
                    comboSnapTurnAngle.Enabled = false;
                    comboSmoothTurnSpeed.Enabled = true;
                    break;

                case "Physical":
                    comboSnapTurnAngle.Enabled = false;
                    comboSmoothTurnSpeed.Enabled = false;
                    break;

                // A turn mode string outside the three cases leaves both combos in their previous
                // enabled state.
                default:
                    break;
            }
            // The low-stamina threshold is usable only while the alert combo is on, and the sneak
            // and left-handed control rules below follow the same pattern.
            if (comboLowStmAlert.Value)
            { // if we have low stamina alert enabled
                comboLowStmThreshold.Enabled = true;
            }
            else
            {
                comboLowStmThreshold.Enabled = false;
            }
            if (comboPhysicalSneak.Value)
            { // if we have physical sneak enabled
                comboPhysicalSneakThreshold.Enabled = true;
            }
            else
            {
                comboPhysicalSneakThreshold.Enabled = false;
            }

            if (comboLeftHandedMode.Value)
            { // if we have left handed mode enabled
                comboLeftHandedControlMode.Enabled = true;
            }
            else
            {
                comboLeftHandedControlMode.Enabled = false;
            }

            // Head visibility can only be changed while the body is visible. Turning the body off
            // greys out the head option but keeps its value, which applyChanges still saves.
            if (comboBodyVisible.Value)
            { // if the body is visible
                comboHeadVisible.Enabled = true;
            }
            else
            {
                comboHeadVisible.Enabled = false;
            }
            // This rule is inverted compared with the ones above: super shards on disables the UI
            // mode choice, and off enables it.
            if (comboUseSuperShards.Value)
            { // if we have super shards then update this
                comboUIMode.Enabled = false;
            }
            else
            {
                comboUIMode.Enabled = true;
            }
        }

        /// <summary>
        /// Runs on every show and, unlike Init, also pauses the game and reloads the settings, so
        /// the controls show the saved config rather than edits left over from a previous visit.
        /// </summary>
        public override void OnOpen()
        {
            base.OnOpen();
            // Sends Esc back to the main options menu, the same target the Back button opens.
            windowGroup.openWindowOnEsc = XUiC_OptionsMenu.ID;
            // Pauses the game while the window is open. OnClose calls only the base method.
            GameManager.Instance.Pause(true);
            // Reloading here discards edits that were never applied.
            updateOptions();
        }

        /// <summary>
        /// Adds nothing beyond the base class close.
        /// </summary>
        public override void OnClose()
        {
            base.OnClose();
        }

        /// <summary>
        /// Writes each control back through its matching setter, then the bound float entries, then
        /// refreshes the pointer colours. Float combo values are cast to float before being passed
        /// on.
        /// </summary>
        private void applyChanges()
        {
            // Every setter is called whether or not its control changed, so Apply rewrites the
            // whole set of settings shown in this window.
            _7DVRConfig.SetTurnMode(comboTurnMode.Value);
            _7DVRConfig.SetSnapTurnAngle((float)comboSnapTurnAngle.Value);
            _7DVRConfig.SetSmoothTurnSpeed((float)comboSmoothTurnSpeed.Value);
            _7DVRConfig.SetSeatedModeEnabled(comboSeatedModeEnabled.Value);
            _7DVRConfig.SetWorkoutModeEnabled(comboWorkoutModeEnabled.Value);
            _7DVRConfig.SetMoveByMode(comboMoveDirection.Value);
            _7DVRConfig.SetToggleRun(comboToggleRun.Value);
            _7DVRConfig.SetMenuActionHotkeysMode(comboMenuActionHotkeysMode.Value);
            _7DVRConfig.SetGyroSafetyLatch(comboGyroSafetyLatch.Value);
            _7DVRConfig.SetVRDebugOn(comboVR_DEBUG_ON.Value);
            _7DVRConfig.SetCompanionCube(comboCompanionCube.Value);
            _7DVRConfig.SetDebugSteamHands(comboDebugSteamHands.Value);
            _7DVRConfig.SetHeadVisibleEnabled(comboHeadVisible.Value);
            _7DVRConfig.SetBodyVisibleEnabled(comboBodyVisible.Value);
            _7DVRConfig.SetUseSuperShards(comboUseSuperShards.Value);
            _7DVRConfig.SetWeaponPointerEnabled(comboWeaponPointer.Value);
            _7DVRConfig.SetCursorScale((float)comboCursorSize.Value);
            _7DVRConfig.SetTiredStatusEffect(comboLowStmAlert.Value);
            _7DVRConfig.SetTiredStatusThreshold((float)comboLowStmThreshold.Value);
            _7DVRConfig.SetPhysicalSneak(comboPhysicalSneak.Value);
            _7DVRConfig.SetPhysicalSneakThreshold((float)comboPhysicalSneakThreshold.Value);
            _7DVRConfig.SetLeftHandedMode(comboLeftHandedMode.Value);
            _7DVRConfig.SetLeftHandedControlMode(comboLeftHandedControlMode.Value);
            _7DVRConfig.SetUIMode(comboUIMode.Value);
            // The target FPS combo value is converted to int with an explicit cast before it is
            // stored.
            _7DVRConfig.SetDynamicObjectQualityTargetFPS((int)comboDynamicObjectQualityTargetFPS.Value);
            _7DVRConfig.SetImprovedHorns(comboImprovedHorns.Value);
            _7DVRConfig.SetVRPlayer(comboVRMode.Value);
            _7DVRConfig.SetRemoveVehicleSeatTilt(comboRemoveVehicleSeatTilt.Value);
            _7DVRConfig.SetVehicleComfortCameraLock(comboVehicleComfortCameraLock.Value);
            _7DVRConfig.SetComfortEnableVignette(comboComfortEnableVignette.Value);
            _7DVRConfig.SetComfortVignetteApertureSize((float)comboComfortVignetteApertureSize.Value);
            _7DVRConfig.SetComfortVignetteFeatheringEffect((float)comboComfortVignetteFeatheringEffect.Value);
            _7DVRConfig.SetBrokenItemTransparency(comboBrokenItemAlert.Value);
            _7DVRConfig.SetDefaultPointerR((float)comboDefaultR.Value);
            _7DVRConfig.SetDefaultPointerG((float)comboDefaultG.Value);
            _7DVRConfig.SetDefaultPointerB((float)comboDefaultB.Value);
            _7DVRConfig.SetDefaultPointerA((float)comboDefaultA.Value);
            _7DVRConfig.SetMenuPointerR((float)comboMenuR.Value);
            _7DVRConfig.SetMenuPointerG((float)comboMenuG.Value);
            _7DVRConfig.SetMenuPointerB((float)comboMenuB.Value);
            _7DVRConfig.SetMenuPointerA((float)comboMenuA.Value);
            _7DVRConfig.SetPreventMenuMovement(comboPreventMenuMove.Value);
            _7DVRConfig.SetDisableDynamicObjectQuality(comboDisableDynamicObjectQuality.Value);
            _7DVRConfig.SetLockVRUnfriendlyOptions(comboLockVRUnfriendlyOptions.Value);

            // Writes the bound float entries through their setters, using the combo that Init
            // attached to each entry.
            foreach (object bindEntry in _7DVRConfig.bindEntries)
            { // clunky, but still better than what I was doing before...
                _7DVRConfig.BindEntry<float> floatEntry = bindEntry as _7DVRConfig.BindEntry<float>;
                if (floatEntry != null)
                {
                    if (floatEntry.xUiControllerObject != null) // skips unbound keys
                    {
                        // The combo value is cast to float before the entry's setter stores it.
                        floatEntry.setter.Invoke((float)(floatEntry.xUiControllerObject as XUiC_ComboBoxFloat).Value);
                    }
                    continue;
                }
            }
            // Both colour refreshes run after every write above, so they come after the new R, G,
            // B and A values have been stored.
            VRUniversalPointer.UpdateMenuColors();
            VRUniversalPointer.UpdateDefaultColors();
        }
    }
}
