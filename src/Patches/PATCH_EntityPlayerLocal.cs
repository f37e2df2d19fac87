/*
 * These Harmony prefixes and postfixes adjust the local player's camera, vehicle, throwing and
 * ragdoll behaviour for VR play, and most return early unless the player is in VR. The
 * weapons-in-vehicles group detaches the player from its vehicle for the length of selected game
 * methods and reattaches it afterwards, so inventory and movement code treat the seated player as
 * on foot. Static fields carry saved attachments and flags from each prefix to its postfix, and
 * between patches whose methods run inside one another. Throw data passes from the throw action to
 * the item drop, and a ragdoll-attack flag passes from the VR player into damage handling.
 */
namespace _fenneTo.Patches
{
    using global::_fenneTo.Utilities;
    using global::_fenneTo.VRCore.Network;
	using HarmonyLib;
    using System;
    using UnityEngine;

	[HarmonyPatch(typeof(EntityPlayerLocal)), HarmonyPatch("SwitchFirstPersonView")]
    class EntityPlayerLocal_SwitchFirstPersonView_Patch
    {
        /// <summary>
        /// Returning false skips the original, so for a VR player the first/third person toggle
        /// never runs.
        /// </summary>
        static bool Prefix()
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return true;
            }
            return false;
        }
    }

	[HarmonyPatch(typeof(EntityPlayerLocal)), HarmonyPatch("SetFirstPersonView")]
    class EntityPlayerLocal_SetFirstPersonView_Patch
    {
        /// <summary>
        /// Forces every view change of a VR player to first person without position interpolation.
        /// </summary>
        static void Prefix(ref bool _bFirstPersonView, ref bool _bLerpPosition)
        {			
            if (!_7DVRConfig.VRPlayer()) { return; }
			_bFirstPersonView = true;
			_bLerpPosition = false;
        }
    }

    #region AllowWeaponsInVehicles Fix

    [HarmonyPatch(typeof(EntityAlive)), HarmonyPatch("AttachToEntity")]
    class EntityAlive_AttachToEntity_Patch
    {
		/// <summary>
		/// Set in the prefix and cleared in the postfix. Other patches therefore see it true only
		/// while AttachToEntity runs for the local or another registered VR player attaching to a
		/// vehicle.
		/// </summary>
		static public bool aVRPlayerIsAttachingToVehicle = false;

		static void Prefix(EntityAlive __instance, Entity _other)
		{
			// IsAssignableFrom also matches subclasses of EntityVehicle. Attaching to anything
			// else returns before the flag is touched.
			if (!typeof(EntityVehicle).IsAssignableFrom(_other.GetType())) { return; }

			if (_7DVRConfig.VRPlayer() && __instance == VRCore.VRPlayer._playerCharacter)
			{
				aVRPlayerIsAttachingToVehicle = true;
			}
			else if (VRNetManager.IsOtherVRPlayer(__instance))
			{
				aVRPlayerIsAttachingToVehicle = true;
			}
			else
			{
				aVRPlayerIsAttachingToVehicle = false;
			}
		}

		static void Postfix() { aVRPlayerIsAttachingToVehicle = false; }
	}

	[HarmonyPatch(typeof(EntityVehicle)), HarmonyPatch("GetAttachedToInfo")]
	class EntityVehicle_GetAttachedToInfo_Patch
	{
		/// <summary>
		/// This needs no local VR check, so it covers remote VR players too. While such a player is
		/// attaching and weapons in vehicles are allowed, the seat info is changed so the rider's
		/// own inventory is not replaced.
		/// </summary>
		static void Postfix(AttachedToEntitySlotInfo __result, EntityVehicle __instance)
		{
			if (_7DVRConfig.AllowWeaponsInVehicles())
			{
				if (EntityAlive_AttachToEntity_Patch.aVRPlayerIsAttachingToVehicle)
				{
					__result.bReplaceLocalInventory = false;
				}
			}
		}
    }


	[HarmonyPatch(typeof(EntityVehicle)), HarmonyPatch("AttachEntityToSelf")]
	class EntityVehicle_AttachEntityToSelf_Patch
	{
		/// <summary>
		/// After the local VR player is attached to a vehicle, its input actions are enabled again.
		/// </summary>
		static void Postfix(Entity _entity)
		{
            if(!_7DVRConfig.VRPlayer()) { return; }

			if(_7DVRConfig.AllowWeaponsInVehicles())
			{
                if(_entity == VRCore.VRPlayer._playerCharacter)
                {
                    LocalPlayerUI uiForPlayer = LocalPlayerUI.GetUIForPlayer(_entity as EntityPlayerLocal);
                    uiForPlayer.playerInput.Enabled = true;
                }
			}
		}
	}

    [HarmonyPatch(typeof(XUiC_ToolbeltWindow)), HarmonyPatch("Update")]
    class XUiC_ToolbeltWindow_Update_Patch
    {
		/// <summary>
		/// Holds the player's attachment between Prefix and Postfix. The toolbelt update runs with
		/// the player unattached, and the vehicle reference is put back afterwards.
		/// </summary>
		static Entity savedAttachedtoEntity;
        static void Prefix()
        {
            if (!_7DVRConfig.VRPlayer()) { return; }

            if (_7DVRConfig.AllowWeaponsInVehicles())
            {
				savedAttachedtoEntity = VRCore.VRPlayer._playerCharacter.AttachedToEntity;
				VRCore.VRPlayer._playerCharacter.AttachedToEntity = null;
            }
        }

        static void Postfix()
        {
            if (!_7DVRConfig.VRPlayer()) { return; }

            if (_7DVRConfig.AllowWeaponsInVehicles())
            {
				VRCore.VRPlayer._playerCharacter.AttachedToEntity = savedAttachedtoEntity;
            }
        }
    }

    [HarmonyPatch(typeof(PlayerMoveController)), HarmonyPatch("Update")]
    class PlayerMoveController_Update_Patch
    {
		/// <summary>
		/// Saved attachment. The MoveByInput patch reads it to reattach the vehicle for its own
		/// call while Update runs with the attachment cleared.
		/// </summary>
		static public Entity savedAttachedtoEntity_PlayerMoveControllerUpdate;
		static public ProjectileMoveScript savedProjectileMoveScript_PlayerMoveControllerUpdate;
		/// <summary>
		/// Sticky flags of projectile and thrown weapon scripts found under the vehicle, saved so
		/// Postfix can restore them after Update has run with them switched off.
		/// </summary>
		static public bool projectileIsSticky_PlayerMoveControllerUpdate;
		static public ThrownWeaponMoveScript savedThrownWeaponMoveScript_PlayerMoveControllerUpdate;
		static public bool itemWeaponIsSticky_PlayerMoveControllerUpdate;

        static void Prefix()
        {
            if(!_7DVRConfig.VRPlayer()) { return; }

            if (_7DVRConfig.AllowWeaponsInVehicles() && VRCore.VRPlayer._playerCharacter != null)
            {
				// The override is set while the player is still attached, before the attachment is
				// cleared below, and Postfix resets it.
				if(VRCore.VRPlayer.isAttachedToVehicle())
				{
					VRCore.VRPlayer.attachedToVehicleOverride = true;
				}
				savedAttachedtoEntity_PlayerMoveControllerUpdate = VRCore.VRPlayer._playerCharacter.AttachedToEntity;
				VRCore.VRPlayer._playerCharacter.AttachedToEntity = null;

				// Any projectile or thrown weapon script in the vehicle's child objects has its
				// sticky flag switched off for the duration of Update; Postfix restores it.
				if(savedAttachedtoEntity_PlayerMoveControllerUpdate != null)
				{
					savedProjectileMoveScript_PlayerMoveControllerUpdate = savedAttachedtoEntity_PlayerMoveControllerUpdate.GetComponentInChildren<ProjectileMoveScript>();
					if (savedProjectileMoveScript_PlayerMoveControllerUpdate != null)
					{
						projectileIsSticky_PlayerMoveControllerUpdate = savedProjectileMoveScript_PlayerMoveControllerUpdate.itemProjectile.IsSticky;
						savedProjectileMoveScript_PlayerMoveControllerUpdate.itemProjectile.IsSticky = false;
					}

					savedThrownWeaponMoveScript_PlayerMoveControllerUpdate = savedAttachedtoEntity_PlayerMoveControllerUpdate.GetComponentInChildren<ThrownWeaponMoveScript>();
					if (savedThrownWeaponMoveScript_PlayerMoveControllerUpdate != null)
					{
						itemWeaponIsSticky_PlayerMoveControllerUpdate = savedThrownWeaponMoveScript_PlayerMoveControllerUpdate.itemWeapon.IsSticky;
						savedThrownWeaponMoveScript_PlayerMoveControllerUpdate.itemWeapon.IsSticky = false;
					}
				}
			}
		}

        static void Postfix()
        {
			if(!_7DVRConfig.VRPlayer()) { return; }

			if(_7DVRConfig.AllowWeaponsInVehicles() && VRCore.VRPlayer._playerCharacter != null)
			{
				// The attachment is restored first, so the vehicle checks below see the player as
				// seated again.
				VRCore.VRPlayer._playerCharacter.AttachedToEntity = savedAttachedtoEntity_PlayerMoveControllerUpdate;

                if (savedProjectileMoveScript_PlayerMoveControllerUpdate != null)
                { savedProjectileMoveScript_PlayerMoveControllerUpdate.itemProjectile.IsSticky = projectileIsSticky_PlayerMoveControllerUpdate; }

                if (savedThrownWeaponMoveScript_PlayerMoveControllerUpdate != null)
                { savedThrownWeaponMoveScript_PlayerMoveControllerUpdate.itemWeapon.IsSticky = itemWeaponIsSticky_PlayerMoveControllerUpdate; }

				VRCore.VRPlayer.attachedToVehicleOverride = false;


                // Vehicle controls for the reattached player are handled here. An activate action
                // with the cursor hidden detaches the player, flashlight toggles the headlight,
                // and the horn action honks.
                if (VRCore.VRPlayer._playerCharacter.AttachedToEntity is EntityVehicle)
				{
					LocalPlayerUI uiForPlayer = LocalPlayerUI.GetUIForPlayer(VRCore.VRPlayer._playerCharacter);
					PlayerActionsLocal playerInput = uiForPlayer.playerInput;
					EntityVehicle entityvehicle = (EntityVehicle)VRCore.VRPlayer._playerCharacter.AttachedToEntity;

                    if ((!Cursor.visible) && ((playerInput.Activate.WasPressed) || (playerInput.VehicleActions.Activate.WasPressed) || (playerInput.PermanentActions.Activate.WasPressed)))
                        { VRCore.VRPlayer._playerCharacter.SendDetach(); }

                    // The single | evaluates both WasPressed properties; for bools the result
                    // equals ||.
                    if (playerInput.PermanentActions.ToggleFlashlight.WasPressed | playerInput.VehicleActions.ToggleFlashlight.WasPressed)
                    {
                        if (entityvehicle.HasHeadlight())
                        {
                            entityvehicle.ToggleHeadlight();
                        }
                        else
                        {
                            // A vehicle without a headlight opens the radial window with the
                            // player's activatable items instead.
                            uiForPlayer.xui.RadialWindow.Open();
                            uiForPlayer.xui.RadialWindow.SetActivatableItemData(VRCore.VRPlayer._playerCharacter);
                        }
                    }

                    if (playerInput.VehicleActions.HonkHorn.WasPressed)
                    {
                        entityvehicle.UseHorn();
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(Inventory)), HarmonyPatch("Execute")]
    class Inventory_Execute_Patch
    {
        /// <summary>
        /// Skips Inventory.Execute while a seated VR player has the cursor visible and weapons in
        /// vehicles are allowed; otherwise the original runs.
        /// </summary>
        static bool Prefix()
        {
            if (!_7DVRConfig.VRPlayer()) { return true; }

            if (_7DVRConfig.AllowWeaponsInVehicles() && VRCore.VRPlayer.isAttachedToVehicle() && Cursor.visible)
            {
                return false;
            }

            return true;
        }
    }

    [HarmonyPatch(typeof(EntityPlayerLocal)), HarmonyPatch("MoveByInput")]
    class EntityPlayerLocal_MoveByInput_Patch
    {

        static Entity savedAttachedToEntity_MoveByInput;

        /// <summary>
        /// True only while MoveByInput runs for the VR player. The AimingGun setter patch checks it
        /// to discard aiming changes made during that call.
        /// </summary>
        static public bool moveByInputMethodRunning = false;

        static void Prefix()
        {
            if (!_7DVRConfig.VRPlayer()) { return; }

            if (_7DVRConfig.AllowWeaponsInVehicles() && VRCore.VRPlayer._playerCharacter != null)
            {
                // If the Update patch has saved a vehicle, it is set back on the player for
                // MoveByInput. Postfix then restores the value the player had before.
                if (PlayerMoveController_Update_Patch.savedAttachedtoEntity_PlayerMoveControllerUpdate != null)
                {
                    savedAttachedToEntity_MoveByInput = VRCore.VRPlayer._playerCharacter.AttachedToEntity;
                    VRCore.VRPlayer._playerCharacter.AttachedToEntity = PlayerMoveController_Update_Patch.savedAttachedtoEntity_PlayerMoveControllerUpdate;
                }

                moveByInputMethodRunning = true;
            }
        }


        static void Postfix()
        {
            if (!_7DVRConfig.VRPlayer()) { return; }

            if (_7DVRConfig.AllowWeaponsInVehicles() && VRCore.VRPlayer._playerCharacter != null)
            {
                VRCore.VRPlayer._playerCharacter.AttachedToEntity = savedAttachedToEntity_MoveByInput;
                moveByInputMethodRunning = false;
            }
        }
    }

    [HarmonyPatch(typeof(GameManager), "updateSendClientPlayerPositionToServer")]
    class GameManager_updateSendClientPlayerPositionToServer_Patch
    {
        static bool originalIsEntityRemote = false;
        /// <summary>
        /// True when the VR player's vehicle had isEntityRemote set.
        /// ConnectionManager_SendToServer_Patch reads it to withhold the player's position
        /// packages.
        /// </summary>
        public static bool playerIsVehiclePassenger = false;

        static void Prefix()
        {
            if (!_7DVRConfig.VRPlayer()) { return; }

            if (_7DVRConfig.AllowWeaponsInVehicles())
            {
                if (VRCore.VRPlayer.isAttachedToVehicle())
                {
                    originalIsEntityRemote = VRCore.VRPlayer._playerCharacter.AttachedToEntity.isEntityRemote;
                    // The vehicle counts as local only during the position update, and Postfix
                    // writes the saved value back.
                    VRCore.VRPlayer._playerCharacter.AttachedToEntity.isEntityRemote = false;
                    playerIsVehiclePassenger = originalIsEntityRemote;
                }
                else
                {
                    playerIsVehiclePassenger = false;
                }
            }
        }

        static void Postfix()
        {
            if (!_7DVRConfig.VRPlayer()) { return; }

            if (_7DVRConfig.AllowWeaponsInVehicles())
            {
                if (VRCore.VRPlayer.isAttachedToVehicle())
                {
                    VRCore.VRPlayer._playerCharacter.AttachedToEntity.isEntityRemote = originalIsEntityRemote;
                }
            }
        }
    }
    
    [HarmonyPatch(typeof(ConnectionManager), "SendToServer")]
    class ConnectionManager_SendToServer_Patch
    {
        /// <summary>
        /// While the VR player is a passenger of a vehicle flagged remote, teleport,
        /// position-and-rotation and relative position-and-rotation packages are dropped. All other
        /// packages are sent.
        /// </summary>
        static bool Prefix(NetPackage _package)
        {
            if (!_7DVRConfig.VRPlayer()) { return true; }

            if (_7DVRConfig.AllowWeaponsInVehicles())
            {
                if (GameManager_updateSendClientPlayerPositionToServer_Patch.playerIsVehiclePassenger)
                {
                    if (typeof(NetPackageEntityTeleport).IsAssignableFrom(_package.GetType()) || 
                        typeof(NetPackageEntityPosAndRot).IsAssignableFrom(_package.GetType()) || 
                        typeof(NetPackageEntityRelPosAndRot).IsAssignableFrom(_package.GetType()))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
    
    [HarmonyPatch(typeof(EntityAlive), "set_AimingGun")]
    class EntityAlive_AimingGun_Set_Patch
    {
        /// <summary>
        /// Returning false discards any assignment to AimingGun made while MoveByInput is running
        /// for the VR player.
        /// </summary>
        static bool Prefix()
        {
            if (!_7DVRConfig.VRPlayer()) { return true; }

            if (_7DVRConfig.AllowWeaponsInVehicles())
            {
                if (EntityPlayerLocal_MoveByInput_Patch.moveByInputMethodRunning)
                {
                    return false;
                }
            }
            return true;
        }
    }

    #endregion

    [HarmonyPatch(typeof(ItemActionThrowAway)), HarmonyPatch("throwAway")]
	class ItemActionThrowAway_throwAway_Patch
	{
        /// <summary>
        /// Marks the next ItemDropServer call as a throw and hands it the action data, whose throw
        /// strength sets the launch speed.
        /// </summary>
        static void Prefix(ItemActionThrowAway.MyInventoryData _actionData)
        {
            if (!_7DVRConfig.VRPlayer()) { return; }

            GameManager_ItemDropServer_Patch.itemBeingThrown = true;
            GameManager_ItemDropServer_Patch._actionData = _actionData;
        }
	}

    [HarmonyPatch(typeof(GameManager), "ItemDropServer")]
    [HarmonyPatch(new Type[] { typeof(ItemStack), typeof(Vector3), typeof(Vector3), typeof(Vector3), typeof(int), typeof(float), typeof(bool), typeof(int) })]
    class GameManager_ItemDropServer_Patch
    {
		static public bool itemBeingThrown = false;
		static public ItemActionThrowAway.MyInventoryData _actionData;
        static void Prefix(ref Vector3 _dropPos, ref Vector3 _initialMotion, ref bool _bDropPosIsRelativeToHead)
        {
			if(!_7DVRConfig.VRPlayer()) { return; }

			if (itemBeingThrown)
			{
				// The drop starts at the preferred hand's pointer holder and moves along its
				// forward direction. For example, a throw strength of 5 gives a motion vector five
				// units long, because forward has length 1.
				if (VRCore.VRPlayer._playerCharacter != null && VRCore.VRPlayer.rightPointer != null && VRCore.VRPlayer.leftPointer != null)
				{
					Valve.VR.Extras.SteamVR_LaserPointer playerPointer = VRCore.VRPlayer.preferredHand == VRCore.VRPlayer.RIGHT_HAND ?
						VRCore.VRPlayer.rightPointer.steamLaserPointer : VRCore.VRPlayer.leftPointer.steamLaserPointer;

					_dropPos = MiscUtils.moveToGlobalCoordinates(playerPointer.holder.transform.position);
					_initialMotion = playerPointer.holder.transform.forward * _actionData.m_ThrowStrength;
					_bDropPosIsRelativeToHead = false;
				}
				// The flag is cleared even when the pointers are missing, so each throw redirects
				// at most one drop.
				itemBeingThrown = false;
			}
        }
    }

    [HarmonyPatch(typeof(EntityAlive)), HarmonyPatch("ProcessDamageResponseLocal")]
    class EntityAlive_ProcessDamageResponseLocal_Patch
    {
		/// <summary>
		/// When a VR attack is flagged to ragdoll, players are exempt and the flag is dropped. Any
		/// other entity kneels for 2 seconds and takes a critical hit.
		/// </summary>
		static void Prefix(ref DamageResponse _dmResponse, EntityAlive __instance)
		{
			if(!_7DVRConfig.VRPlayer()) { return; }

			if (VRCore.VRPlayer.attackShouldCauseRagdoll)
			{
				if (typeof(EntityPlayer).IsAssignableFrom(__instance.GetType()))
				{
					LogUtils.LogDebug("No no no!!!  You can't Epic YEET another player!  Bad!");
					VRCore.VRPlayer.attackShouldCauseRagdoll = false;
				}
				else
				{
					_dmResponse.Stun = EnumEntityStunType.Kneel;
					_dmResponse.StunDuration = 2.0f;
					_dmResponse.Critical = true;
				}
			}
		}

		/// <summary>
		/// Clearing the flag after the damage response limits it to the response being processed.
		/// </summary>
		static void Postfix()
		{
			if (!_7DVRConfig.VRPlayer()) { return; }

			VRCore.VRPlayer.attackShouldCauseRagdoll = false;
		}
	}

	[HarmonyPatch(typeof(EModelBase)), HarmonyPatch("DoRagdoll")]
    [HarmonyPatch(new Type[] { typeof(DamageResponse), typeof(float) })]
    class EModelBase_DoRagdoll_Patch
    {
        // Strength before scaling, restored in Postfix so the caller's DamageResponse ends up
        // unchanged.
        static int originalStrength;
        static void Prefix(ref DamageResponse dr, Entity ___entity)
        {
			if(!_7DVRConfig.VRPlayer()) { return; }

			if (VRCore.VRPlayer.attackShouldCauseRagdoll)
			{
				originalStrength = dr.Strength;
				// Example: a strength of 100 with a ragdollAttackVelocity of 2.5 becomes 250; the
				// int cast truncates any fraction.
				dr.Strength = (int)(dr.Strength * VRCore.VRPlayer.ragdollAttackVelocity);
			}

			// A ragdolling VR player is first detached from any vehicle.
			if (___entity == VRCore.VRPlayer._playerCharacter)
			{
				if (VRCore.VRPlayer.isAttachedToVehicle())
				{
					VRCore.VRPlayer._playerCharacter.SendDetach();
				}
			}
		}

		static void Postfix(ref DamageResponse dr)
		{
            if (!_7DVRConfig.VRPlayer()) { return; }

            if (VRCore.VRPlayer.attackShouldCauseRagdoll)
            {
                dr.Strength = originalStrength;
            }
        }
    }

	[HarmonyPatch(typeof(EModelBase)), HarmonyPatch("DoRagdoll")]
    [HarmonyPatch(new Type[] { typeof(float), typeof(EnumBodyPartHit), typeof(Vector3), typeof(Vector3), typeof(bool) })]
	class EModelBase_DoRagdoll_BodyPartHit_Patch
	{
        // Applies the same vehicle detach as the DamageResponse overload, for the body-part
        // overload of DoRagdoll.
        static void Prefix(Entity ___entity)
        {
			if(!_7DVRConfig.VRPlayer()) { return; }

			if (___entity == VRCore.VRPlayer._playerCharacter)
			{
				if (VRCore.VRPlayer.isAttachedToVehicle())
				{
					VRCore.VRPlayer._playerCharacter.SendDetach();
				}
			}
		}
    }
}
