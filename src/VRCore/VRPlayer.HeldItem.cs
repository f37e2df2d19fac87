/*
 * Keeps a VR copy of the player's held item and prop item in step with the character's gun joint
 * and prop joint, once per frame. updateHeldItem takes the last child of the gun joint as the held
 * item, or an empty-hand placeholder while punching, and lets HandleSpecialOverhaulHeldItem
 * replace it with a mod's first-person model. When that item changes, or the last SetItem failed,
 * it rebuilds hidden duplicates under the hand rotaters. It also strips scripts and lights from
 * the duplicates, finds laser and flashlight attachments, and with physical melee wraps the
 * duplicates in VRHeldItem holders. Every frame it then swaps materials for broken items, calls
 * MoveObjectsHome, swaps rotations for left-handed play and applies queued light and laser
 * toggles. The methods share state through fields of the partial class.
 */
using System;
using System.Timers;
using System.Linq;
using _fenneTo.Utilities;
using UnityEngine;
using UnityEngine.Rendering;
using RootMotion.FinalIK;
using WindowsInput;
using WindowsInput.Native;
using System.Reflection;
using static PlayerMoveController;
using Valve.VR;
using static _fenneTo.Utilities._7DVRConfig;
using static Mod;

namespace _fenneTo.VRCore
{
    internal partial class VRPlayer : MonoBehaviour
    {
		/// <summary>
		/// Returns at once while any core joint is missing or fine-tune mode is on. Each later step
		/// assumes _playerCharacter, both joints and the hand rotater exist.
		/// </summary>
		private void updateHeldItem()
		{
			// Sanity checks:
			if (_playerCharacter == null ||
				playerGunJoint == null ||
				playerPropJoint == null ||
				playerRightHandRotater == null || 
				fineTuneModeEnabled)
				return;

			// Every frame, attempt to recreate anything that has been destroyed:
			if (fakeRightHand == null ||
				fakeGunJoint == null ||
				duplicateHeldItemRotater == null ||
				duplicateHeldItemSouthpawMirrorer == null ||
				fakeLeftHand == null ||
				fakePropJoint == null ||
				duplicatePropItemRotater == null ||
				duplicatePropItemSouthpawMirrorer == null)
			{
				// Called whenever any one of these eight objects is null, so a single destroyed
				// object is enough to trigger it.
				InstantiateFakeHandThings();
			}


			// Both stay null when nothing is found, and a null held item leads to the phantom-item
			// branch further down.
			Transform heldItemGOTransform = null;
			Transform propItemGOTransform = null;

			// Handle EmptyHandGun:
			if (playerGunJoint.transform.childCount > 1)
			{
				// More than one child means something besides the empty-hand placeholder is
				// attached to the joint, so the placeholder is removed.
				UnityEngine.Object.DestroyImmediate(emptyHandCharacterHeldItemGO);
			}

			// Handle empty PropItem:
			if (playerPropJoint.transform.childCount > 1)
			{
				UnityEngine.Object.DestroyImmediate(emptyHandCharacterPropItemGO);
			}

			// Give the emptyHandCharacterHeldItemGO transform to our "Held Item" since we're punching:
			if (_playerCharacter.inventory.holdingItem.Name == "meleeHandPlayer")
			{
				// Called with the gun joint and true here, and with the prop joint and false for
				// the prop further down.
				heldItemGOTransform = getEmptyHandCharacterHeldItemGO(playerGunJoint.transform, true);
			}
			else
			{
				// Make sure it doesn't exist if we don't need it:
				if (emptyHandCharacterHeldItemGO != null)
				{
					// When the player is not punching, neither placeholder is kept.
					GameObject.DestroyImmediate(emptyHandCharacterHeldItemGO);
				}
				if (emptyHandCharacterPropItemGO != null)
				{
					GameObject.DestroyImmediate(emptyHandCharacterPropItemGO);
				}
			}


			// If we're not in punch mode, grab the last child (most recently added item) as the "Held Item"
			if (heldItemGOTransform == null)
			{
				if (playerGunJoint.transform.childCount > 0)
				{
					// Takes the highest index. With 3 children, GetChild(2) is chosen.
					heldItemGOTransform = playerGunJoint.transform.GetChild(playerGunJoint.transform.childCount - 1);
				}
			}

			// Missing item handling:
			if (heldItemGOTransform == null)
			{
				// Runs once per stretch of frames with no item, guarded by _phantomItemHandled.
				// Nulling characterHeldItemGO also makes the change check below fire as soon as an
				// item shows up again.
				if (!_phantomItemHandled)
				{
					LogUtils.LogDebug("Using emptyHandCharacterHeldItemGO for phantom item.");
					characterHeldItemGO = null;
					// The true and false calls update both rotaters, in the same pair as after a
					// rebuild.
					tryUpdateHeldItemRotation(true);
					tryUpdateHeldItemRotation(false);

					// The VRHeldItem holders are destroyed, and the physical-melee block creates
					// them again on the next rebuild.
					GameObject.DestroyImmediate(vrHeldItemGameObject);
					GameObject.DestroyImmediate(vrHeldItemPropGameObject);

					_phantomItemHandled = true;
				}
			}
			else
			{
				// Re-arms the phantom handling, so the next time the joint is empty it runs again.
				_phantomItemHandled = false;

				// Can swap both references for an overhaul mod's model. Because the result is
				// cached, the comparison below sees the same substitute on every frame.
				HandleSpecialOverhaulHeldItem(ref heldItemGOTransform, ref propItemGOTransform);


				// Rebuilds when the held object differs from the one recorded last time, or when
				// SetItem failed. A failed SetItem therefore retries the whole rebuild each frame
				// until it succeeds.
				if ((characterHeldItemGO != heldItemGOTransform.gameObject || !SetItemSuccessful))
				{
					// Cleared so the stabilization this flag tracks starts over for the new item.
					moveObjectsHome_rangedObjectStabilized = false;

					// Get rid of old stuff:
					GameObject.DestroyImmediate(characterTempPropItemGO);
					// Clears the previous prop duplicates, including the wire spool made by
					// HandleSpecialItemsPreDuplication, before a new prop is chosen. The children
					// are listed first, as destroying one moves the next into its place.
					foreach (Transform pickPropJointChild in playerPropJoint.transform.Cast<Transform>().ToList())
					{
						// The list is built first because each destroy removes a child from the
						// transform being enumerated.
						GameObject.DestroyImmediate(pickPropJointChild.gameObject);
					}

					// When fullBodyPropJointGO has children, its last child replaces any prop that
					// HandleSpecialOverhaulHeldItem chose, such as the left gun of a dual weapon.
					if (fullBodyPropJointGO.transform.childCount > 0)
					{
						// pick up the most recently added JointGO child
						propItemGOTransform = fullBodyPropJointGO.transform.GetChild(fullBodyPropJointGO.transform.childCount - 1);
					}

					// Protects against the prefab having no propItem child.
					if (propItemGOTransform != null)
					{
						// keep the item from rendering to your view:
						foreach (Renderer renderer in propItemGOTransform.GetComponentsInChildren<Renderer>())
						{
							// Puts every renderer of the prop on HOLDINGITEM_LAYER.
							renderer.gameObject.layer = HOLDINGITEM_LAYER;
						}
					}

					// Give the emptyHandCharacterHeldItemGO transform to our "Held Item" since we're punching:
					// Do this after our move out of the way.
					if (_playerCharacter.inventory.holdingItem.Name == "meleeHandPlayer")
					{
						// While punching, the prop placeholder overrides any prop found above.
						propItemGOTransform = getEmptyHandCharacterHeldItemGO(playerPropJoint.transform, false);
					}

					// Recorded so the next frame's change check can compare against it.
					characterHeldItemGO = heldItemGOTransform.gameObject;
					if (propItemGOTransform != null)
						characterPropItemGO = propItemGOTransform.gameObject;
					else
						characterPropItemGO = null;

					// Before we perform any modifications to the characterHeldItem, lets capture how it is normally scaled on an axis.
					// We use this when setting the State of the duplicate item, so that the state always represents scale properly.
					if (characterHeldItemGO != null)
						characterHeldItemGOXScaleNormallyPositive = characterHeldItemGO.transform.localScale.x >= 0;
					else
						characterHeldItemGOXScaleNormallyPositive = true;
					// Records only the sign of localScale.x. A scale of -1 gives false, and 0 or
					// more gives true. A missing object defaults to true.
					if (characterPropItemGO != null) 
						characterPropItemGOXScaleNormallyPositive = characterPropItemGO.transform.localScale.x >= 0;
					else
						characterPropItemGOXScaleNormallyPositive = true;

					// With physical melee on, stays false until SetItem confirms the new item. That
					// way a failure anywhere below gets retried next frame.
					SetItemSuccessful = !PhysicalMeleeEnabled();
					// Remembered for the SetItem calls below.
					_heldItem = _playerCharacter.inventory.holdingItem;

					// Old duplicates are removed before new ones are made, so at most one pair
					// exists.
					GameObject.DestroyImmediate(duplicateHeldItemGO);
					GameObject.DestroyImmediate(duplicatePropItemGO);
					if (characterHeldItemGO != null)
					{
						// For wire strippers, this sets characterPropItemGO to a spool copy. It
						// runs before the prop duplicate is made, so that spool is the thing
						// duplicated.
						HandleSpecialItemsPreDuplication();


						characterHeldItemGONormalParent = characterHeldItemGO.transform.parent;
						// Instantiate copies the whole hierarchy with its components, so the
						// item's projectile and thrown-weapon scripts come along.
						// HandleThingsForDuplicateHeldItem removes them.
						duplicateHeldItemGO = GameObject.Instantiate(characterHeldItemGO);
						HandleThingsForDuplicateHeldItem(duplicateHeldItemGO);

						if (characterPropItemGO != null)
						{
							characterPropItemGONormalParent = characterPropItemGO.transform.parent;
							duplicatePropItemGO = GameObject.Instantiate(characterPropItemGO);
						}

						// Strip TorchLight components from the duplicate's LightLOD objects, and disable the original's LightLODs:
						LightLOD[] allLightLODs = duplicateHeldItemGO.GetComponentsInChildren<LightLOD>();
						// Components are matched by the text of their type name, so any type whose
						// name contains TorchLight is destroyed. The LightLOD is switched off
						// while this happens and back on afterwards.
						foreach (LightLOD lightLOD in allLightLODs)
						{
							foreach (Component component in lightLOD.gameObject.GetComponentsInChildren<Component>())
							{
								lightLOD.enabled = false;

								if (component.GetType().ToString().Contains("TorchLight"))
								{
									GameObject.DestroyImmediate(component);
								}

								lightLOD.enabled = true;
							}
						}
						// The original's LightLODs are switched off, while the duplicate's stay
						// enabled.
						allLightLODs = characterHeldItemGO.GetComponentsInChildren<LightLOD>();
						foreach (LightLOD lightLOD in allLightLODs)
						{
							lightLOD.enabled = false;
						}



						ResetWeaponAttachmentData();
						// Needs duplicateHeldItemGO, which exists from this point on.
						LookForGunLaser();
						// Looks for the built-in flashlight name first. If that is missing, it
						// looks for lightSource inside the side-attachment prefab, searching the
						// original and the duplicate separately.
						characterHeldItemGunFlashlightTransform = characterHeldItemGO.transform.FindInChilds("flashlight_lightSource");
						duplicateHeldItemGunFlashlightTransform = duplicateHeldItemGO.transform.FindInChilds("flashlight_lightSource");
						if (characterHeldItemGunFlashlightTransform == null)
						{
							Transform characterHeldItemGunFlashlightTransformAlt = characterHeldItemGO.transform.FindInChilds("tempMod_side_attachment_flashlightPrefab");
							if (characterHeldItemGunFlashlightTransformAlt != null)
							{
								characterHeldItemGunFlashlightTransform = characterHeldItemGunFlashlightTransformAlt.FindInChilds("lightSource");
							}
							Transform duplicateHeldItemGunFlashlightTransformAlt = duplicateHeldItemGO.transform.FindInChilds("tempMod_side_attachment_flashlightPrefab");
							if (duplicateHeldItemGunFlashlightTransformAlt != null)
							{
								duplicateHeldItemGunFlashlightTransform = duplicateHeldItemGunFlashlightTransformAlt.FindInChilds("lightSource");
							}
						}
						if (duplicateHeldItemGunFlashlightTransform != null)
						{
							// disable gun flashlight shine, if it has one built in:
							duplicateHeldItemGunFlashlightTransform.gameObject.SetActive(false);
						}
						// Instantiate keeps the source name with a (Clone) suffix, so this test
						// sees the original item's name.
						if (duplicateHeldItemGO.name.Contains("flashlight")) // it's a flashlight item...
						{
							Transform dupeHeldItemLightSourceTransform = duplicateHeldItemGO.transform.FindInChilds("lightSource");
							if (dupeHeldItemLightSourceTransform != null)
							{
								// disable flashlight shine from dupe item, since we will not
								// have an owner after we put it away
								dupeHeldItemLightSourceTransform.gameObject.SetActive(false);
							}
						}

						

						// Do special handling for changing materials once item is broken
						if (BrokenItemTransparency())
						{
							// Takes a snapshot of each renderer's material before anything can be
							// broken, keyed by GameObject path so the broken-item restore below
							// can find it. Resetting the flag lets the broken check run again for
							// the new item.
							characterHeldItemNormalMaterialsDict.Clear();
							Renderer[] renderers = characterHeldItemGO.GetComponentsInChildren<Renderer>();
							
							if (renderers.Length != 0)
							{
								foreach (Renderer r in renderers)
								{
									characterHeldItemNormalMaterialsDict[r.gameObject.GetGameObjectPath()] = r.material;
								}
							}
							characterHeldItemIsBroken = false;
						}
						


						// Do this after all other nulling operations
						if (duplicateHeldItemGO != null)
						{
							// For the right hand, the held duplicate goes on the held-item rotater
							// and the prop duplicate on the prop rotater. For the left hand they
							// swap. Both are zeroed locally to sit at the rotater's pivot.
							if (preferredHand == RIGHT_HAND)
								duplicateHeldItemGO.transform.parent = duplicateHeldItemRotater.transform;
							else
								duplicateHeldItemGO.transform.parent = duplicatePropItemRotater.transform;
							duplicateHeldItemGO.transform.localPosition = Vector3.zero;
							duplicateHeldItemGO.transform.localEulerAngles = Vector3.zero;
						}
						if (duplicatePropItemGO != null)
						{
							if (preferredHand == RIGHT_HAND)
								duplicatePropItemGO.transform.parent = duplicatePropItemRotater.transform;
							else
								duplicatePropItemGO.transform.parent = duplicateHeldItemRotater.transform;
							duplicatePropItemGO.transform.localPosition = Vector3.zero;
							duplicatePropItemGO.transform.localEulerAngles = Vector3.zero;
						}
						// The duplicates are kept invisible, since only their transforms are used
						// here.
						foreach (Renderer renderer in duplicateHeldItemGO.GetComponentsInChildren<Renderer>())
						{
							renderer.enabled = false;
						}
						if (duplicatePropItemGO != null)
						{
							foreach (Renderer renderer in duplicatePropItemGO.GetComponentsInChildren<Renderer>())
							{
								renderer.enabled = false;
							}
						}
					}

					// Update the item rotaters now that our items are parented to them.
					tryUpdateHeldItemRotation(true);
					// Runs only after the duplicates are parented, so the rotaters act on the new
					// items.
					tryUpdateHeldItemRotation(false);

					// Takes the hand and gun-joint pose at the moment of the item change as the
					// non-aiming reference.
					nonAimingPlayerHandLocalPosition = playerRightHand.transform.localPosition;
					nonAimingPlayerHandLocalRotation = playerRightHand.transform.localRotation;
					nonAimingGunjointLocalPosition = playerGunJoint.transform.localPosition;
					nonAimingGunjointLocalRotation = playerGunJoint.transform.localRotation;

					// Create the getComponent VRHeldItem on our Held Item if physical melee enabled
					if (PhysicalMeleeEnabled())
					{
						// Each holder is created once and then reused across rebuilds. The prop
						// holder is made only when there is a prop duplicate.
						if (vrHeldItemGameObject == null)
						{
							vrHeldItemGameObject = new GameObject("VRHeldItemGO");
							vrHeldItem = vrHeldItemGameObject.AddComponent<VRHeldItem>();
							if (preferredHand == RIGHT_HAND)
								vrHeldItemGameObject.transform.parent = duplicateHeldItemRotater.transform;
							else
								vrHeldItemGameObject.transform.parent = duplicatePropItemRotater.transform;
							vrHeldItemGameObject.transform.localPosition = Vector3.zero;
							vrHeldItemGameObject.transform.localEulerAngles = Vector3.zero;
						}
						if ((vrHeldItemPropGameObject == null) && (duplicatePropItemGO != null))
						{
							vrHeldItemPropGameObject = new GameObject("VRHeldItemPropGO");
							vrHeldItemProp = vrHeldItemPropGameObject.AddComponent<VRHeldItem>();
							if (preferredHand == RIGHT_HAND)
								vrHeldItemPropGameObject.transform.parent = duplicatePropItemRotater.transform;
							else
								vrHeldItemPropGameObject.transform.parent = duplicateHeldItemRotater.transform;
							vrHeldItemPropGameObject.transform.localPosition = Vector3.zero;
							vrHeldItemPropGameObject.transform.localEulerAngles = Vector3.zero;
						}
						// Puts the holder between the rotater and the duplicate. The duplicate's
						// local pose is reset again under its new parent.
						duplicateHeldItemGO.transform.parent = vrHeldItemGameObject.transform;
						duplicateHeldItemGO.transform.localPosition = Vector3.zero;
						duplicateHeldItemGO.transform.localEulerAngles = Vector3.zero;
						if ((duplicatePropItemGO != null) && (vrHeldItemPropGameObject != null))
						{
							duplicatePropItemGO.transform.parent = vrHeldItemPropGameObject.transform;
							duplicatePropItemGO.transform.localPosition = Vector3.zero;
							duplicatePropItemGO.transform.localEulerAngles = Vector3.zero;
						}

						// wait to set this true until this operation is definitely successful
						SetItemSuccessful = vrHeldItem.SetItem(_heldItem, duplicateHeldItemGO, true);
						if (SetItemSuccessful && (duplicatePropItemGO != null))
						{
							// The prop is set only after the main SetItem succeeded, and its
							// result overrides the flag, so a prop failure also forces a retry.
							SetItemSuccessful = vrHeldItemProp.SetItem(_heldItem, duplicatePropItemGO, false);
						}
					}

					// Runs on every rebuild, including retries after a failed SetItem.
					updateControlsOnItemChange();
				}

				// Skipped while a holster or unholster delay is active, so materials are not
				// swapped during those delays.
				if (BrokenItemTransparency() && !_playerCharacter.inventory.IsHolsterDelayActive() && !_playerCharacter.inventory.IsUnholsterDelayActive())
				{
					// Change material to transparent for broken held items
					if (!characterHeldItemIsBroken && _playerCharacter.inventory.holdingItemItemValue.PercentUsesLeft <= 0)
					{
						// The flag makes this run once, when uses first reach 0. Each renderer
						// gets its own copy of its material with a Transparent/Diffuse shader,
						// fade mode and alpha 0.5, keeping the RGB.
						Renderer[] renderers = characterHeldItemGO.GetComponentsInChildren<Renderer>();
						if (renderers.Length != 0)
						{
							LogUtils.LogDebug("Changing materials for broken item (characterHeldItemGO): " + characterHeldItemGO.name);
							foreach (Renderer r in renderers)
							{
								brokenMaterial = new Material(r.material);
								brokenMaterial.shader = Shader.Find("Transparent/Diffuse");
								brokenMaterial.ToFadeMode();
								Color c = brokenMaterial.color;
								brokenMaterial.color = new Color(c.r, c.g, c.b, 0.5f);
								r.material = brokenMaterial;
							}
						}
						characterHeldItemIsBroken = true;
					}
					// Change material back to normal for fixed held items
					else if (characterHeldItemIsBroken && _playerCharacter.inventory.holdingItemItemValue.PercentUsesLeft > 0)
					{
						// Runs when a broken item has more than 0 uses left again. It puts back
						// the materials saved at rebuild time, matched by GameObject path.
						Renderer[] renderers = characterHeldItemGO.GetComponentsInChildren<Renderer>();
						if (renderers.Length != 0)
						{
							LogUtils.LogDebug("Changing materials for fixed item (characterHeldItemGO): " + characterHeldItemGO.name);
							foreach (Renderer r in renderers)
							{
								Material normalMaterial;
								characterHeldItemNormalMaterialsDict.TryGetValue(r.gameObject.GetGameObjectPath(), out normalMaterial);
								if (normalMaterial != null)
								{
									r.material = normalMaterial;
								}
								else
								{
									// A renderer whose path was not saved keeps its transparent
									// material.
									LogUtils.LogDebug("Warning: Could not find expected stored material when repairing item.");
								}
							}
						}
						characterHeldItemIsBroken = false;
					}
				}
			}




			// Move objects home excluding item animation playing, because that needs to be done every frame.
			// This function runs "every frame", but specific things are disabled for specific sections (PhysicalMelee, HandRotation)
			MoveObjectsHome();



			// Let's guarantee joint alignment before proceeding to rotating held item
			if (preferredHand == LEFT_HAND)
			{
				// Applies the rotation swap before the light and laser handling below.
				leftHandedSwapHeldItemRotations();
			}

			



			// Perform asynchronous laser and gun light toggle operations.  It doesn't make sense to do these in Update because
			// it doesn't pertain to an actual move attempt, we just set them "dirty" and then here we perform the operations:
			if (toggleGunLightAttachmentThisFrame)
			{
				// Toggle gun light
				if (characterHeldItemGunFlashlightTransform != null && duplicateHeldItemGunFlashlightTransform != null)
				{
					// Toggles only when both the original and the duplicate have a flashlight. The
					// light position is passed to LightManager with Origin.position added.
					characterHeldItemGunFlashlightTransform.gameObject.SetActive(!characterHeldItemGunFlashlightTransform.gameObject.activeSelf);
					LightManager.LightChanged(characterHeldItemGunFlashlightTransform.position + Origin.position);
				}

				// Toggle gun laser
				if (characterHeldItemGunLaserGO != null && duplicateHeldItemGunLaserGO != null)
				{
					// Flips the tracked state and applies it to the original's laser object only.
					heldItemGunLaserCurrentlyActive = !heldItemGunLaserCurrentlyActive;
					characterHeldItemGunLaserGO.SetActive(heldItemGunLaserCurrentlyActive);
				}
			}
			// Cleared every frame, so a toggle request is dropped when no attachment matched.
			toggleGunLightAttachmentThisFrame = false;



			// Now, finally, we can put away our inventory items without fearing scale flipping, empty object rotation issues
			// when the SetActive switch comes late:
			if (duplicateHeldItemGunLaserGO != null)
			{
				// The duplicate's laser and flashlight are forced off every frame, whatever the
				// toggles did to the original.
				duplicateHeldItemGunLaserGO.SetActive(false);
			}
			if (duplicateHeldItemGunFlashlightTransform != null)
			{
				// disable gun flashlight shine:
				duplicateHeldItemGunFlashlightTransform.gameObject.SetActive(false);
			}
			// See if we should toggle laser point GO:
			if (gunLaserPointCopy != null)
			{
				// Shows the laser point copy only when a laser point was found, either laser
				// object is active in the hierarchy and the player is not reloading. Every other
				// case hides it.
				if (characterHeldItemGunLaserPointTransform != null)
				{
					if (characterHeldItemGunLaserGO != null && characterHeldItemGunLaserGO.activeInHierarchy ||
						duplicateHeldItemGunLaserGO != null && duplicateHeldItemGunLaserGO.activeInHierarchy)
					{
						// This !IsReloading check feels weird, but it was causing laser pollution during reloads, which I didn't like:
						if (!IsReloading())
						{
							gunLaserPointCopy.SetActive(true);
						}
						else
						{
							gunLaserPointCopy.SetActive(false);
						}
					}
					else
					{
						gunLaserPointCopy.SetActive(false);
					}
				}
				else
				{
					gunLaserPointCopy.SetActive(false);
				}
			}
		}

        /// <summary>
        /// Uses GetComponentInChildren, so only the first ProjectileMoveScript and the first
        /// ThrownWeaponMoveScript found in the duplicate are destroyed.
        /// </summary>
        private static void HandleThingsForDuplicateHeldItem(GameObject dupeGO)
        {
            ProjectileMoveScript projMoveScript =
                dupeGO.GetComponentInChildren<ProjectileMoveScript>();
            if (projMoveScript != null)
            {
                GameObject.DestroyImmediate(projMoveScript);
            }
            ThrownWeaponMoveScript thrownMoveScript =
                dupeGO.GetComponentInChildren<ThrownWeaponMoveScript>();
            if (thrownMoveScript != null)
            {
                GameObject.DestroyImmediate(thrownMoveScript);
            }
        }

        /// <summary>
        /// Only acts on the wire strippers prefab. It builds a copy under the prop joint that shows
        /// just the wire spool, and that copy becomes the prop item.
        /// </summary>
        public void HandleSpecialItemsPreDuplication()
        {
            if (characterHeldItemGO == null)
                return;
            if (characterHeldItemGO.name == "wire_strippersPrefab(Clone)")
            {
                characterTempPropItemGO = GameObject.Instantiate(characterHeldItemGO);
                // The longer name keeps the copy from matching the plain prefab name tested above.
                characterTempPropItemGO.name = "wire_strippersPrefab(Clone)__7DVR_WireSpoolPropItem_";
                // Passing false keeps the copy's local position, rotation and scale as they were,
                // relative to the new parent.
                characterTempPropItemGO.transform.SetParent(playerPropJoint.transform, false);

                Transform wireBone = characterTempPropItemGO.transform.FindInChildren("Wire");
                if (wireBone != null)
                {
                    // Sets the wire bone to the stored resting pose.
                    wireBone.localPosition = wireBoneRestingPos;
                    wireBone.localRotation = wireBoneRestingRot;
                }
                // Disables the animator so animation does not overwrite the resting pose set
                // above.
                Animator animator = characterTempPropItemGO.GetComponent<Animator>();
                if (animator != null)
                    animator.GetComponent<Animator>().enabled = false;
                GameObject wireMeshSingleWasteObj = characterHeldItemGO.transform.Find("wire_mesh").gameObject;
                GameObject wireMeshSpooledObj = characterTempPropItemGO.transform.Find("wire_mesh").gameObject;
                GameObject stripperMeshSpooledObj = characterTempPropItemGO.transform.Find("wire_stripper_mesh").gameObject;
                if (wireMeshSingleWasteObj != null && wireMeshSpooledObj != null && stripperMeshSpooledObj != null)
                {
                    // Hides the original's single wire and shows the copy's spooled wire without
                    // the stripper mesh.
                    wireMeshSingleWasteObj.SetActive(false);
                    wireMeshSpooledObj.SetActive(true);
                    stripperMeshSpooledObj.SetActive(false);
                }

                // The copy is destroyed at the next rebuild, together with the prop joint's
                // children.
                characterPropItemGO = characterTempPropItemGO;
            }
        }


        /// <summary>
        /// Logs the transform data of three named parts of the wire spool copy between divider
        /// lines, skipping any that are not found.
        /// </summary>
        public void DebugWireSpool()
        {
            if (characterTempPropItemGO != null)
            {
                Transform stripperHinge = characterTempPropItemGO.transform.FindInChildren("StripperHinge");
                Transform wireAEnd = characterTempPropItemGO.transform.FindInChildren("WireA_2_end");
                Transform wireBEnd = characterTempPropItemGO.transform.FindInChildren("WireB_2_end");
                LogUtils.LogDebug("---------------------------------------------------------------------------");
                if (stripperHinge != null)
                {
                    LogUtils.LogDebug("StripperHinge:");
                    MiscUtils.PrintHierarchyTransformData(stripperHinge);
                }
                if (wireAEnd != null)
                {
                    LogUtils.LogDebug("WireA_2_end:");
                    MiscUtils.PrintHierarchyTransformData(wireAEnd);
                }
                if (wireBEnd != null)
                {
                    LogUtils.LogDebug("WireB_2_end:");
                    MiscUtils.PrintHierarchyTransformData(wireBEnd);
                }
                LogUtils.LogDebug("---------------------------------------------------------------------------");
            }
        }



        /// <summary>
        /// Caches its result per input transform. While the gun joint yields the same transform as
        /// last time, the stored substitutes are returned, and the searches run again only when it
        /// changes.
        /// </summary>
        private static void HandleSpecialOverhaulHeldItem(ref Transform heldItemGOTransform, ref Transform propItemGOTransform)
        {
            if (heldItemGOTransform == origHeldItemGOTransformLastFrame)
            {
                heldItemGOTransform = fixedHeldItemGOTransformLastFrame;
                propItemGOTransform = fixedPropItemGOTransformLastFrame;
            }
            else
            {
                origHeldItemGOTransformLastFrame = heldItemGOTransform;

                bool overhaulModDetected = false;


                // Handle weird model overhaul item situations:
                specialGameObjectTransformForSouthpawMirror = null;
                // Default mirror axis. SetSpecialGOForSouthpawMirror can switch it to up for
                // specific items.
                specialAxisForSouthpawMirror = Vector3.left;
                izyWeaponTransform = null;
                izyArmRenderers.Clear();
                southpawMirrorItemRotater = false;


                // The null-conditional keeps a null input from throwing here, and the empty-hand
                // placeholder is never searched.
                bool gameObjectNotEmpty = heldItemGOTransform?.gameObject != emptyHandCharacterHeldItemGO;
                if (gameObjectNotEmpty)
                {
                    // Tarkov Guns
                    if (modTarkovGunsLoaded)
                    {
                        // Iterate players first person arms bones, find and elect 1st person model of active weapon
                        foreach (Transform rigChild in playerBaseRigFPOuter.transform)
                        {
                            // Only the first active ItemFpv child is examined. The loop breaks
                            // after it whether or not a weapon was found.
                            if (rigChild.name == "ItemFpv" && rigChild.gameObject.activeSelf)
                            {
                                Transform tarkovWeapon;
                                tarkovWeapon = rigChild.FindInChildren("weapon");
                                if (tarkovWeapon == null)
                                {
                                    // Falls back to the name of the first child of a 3rdpv or
                                    // 3RDPV node on the held item, searched for under the rig
                                    // child.
                                    Transform originalPrefab = heldItemGOTransform.FindInChildren("3rdpv");
                                    if (originalPrefab == null)
                                        originalPrefab = heldItemGOTransform.FindInChildren("3RDPV");
                                    if (originalPrefab != null && originalPrefab.childCount > 0)
                                    {
                                        tarkovWeapon = rigChild.FindInChildren(originalPrefab.GetChild(0).name);
                                    }
                                }
                                if (tarkovWeapon != null)
                                {
                                    heldItemGOTransform = tarkovWeapon;
                                    southpawMirrorItemRotater = true;
                                    overhaulModDetected = true;
                                }
                                break;
                            }
                        }
                    }

                    // IZY
                    if (!overhaulModDetected && modIZYWeaponsLoaded)
                    {
                        // For a dual item, GUNRIGHT becomes the held item and GUNLEFT the prop.
                        if (heldItemGOTransform.name.Contains("IZY_DUAL"))
                        {
                            Transform rightGun = heldItemGOTransform.FindInChildren("GUNRIGHT");
                            Transform leftGun = heldItemGOTransform.FindInChildren("GUNLEFT");
                            if (rightGun != null)
                            {
                                izyWeaponTransform = rightGun;
                            }
                            if (leftGun != null)
                            {
                                propItemGOTransform = leftGun;
                            }
                        }
                        if (izyWeaponTransform == null)
                        {
                            // Falls back to the grandparent of the Fancy_shits node, or null when
                            // that node is absent.
                            izyWeaponTransform = heldItemGOTransform.FindInChildren("Fancy_shits")?.parent.parent;
                        }
                        if (izyWeaponTransform != null)
                        {
                            heldItemGOTransform = izyWeaponTransform;
                            southpawMirrorItemRotater = true;
                            overhaulModDetected = true;
                        }
                    }

                }

                // Stores the possibly replaced references, so an unchanged input reuses them next
                // frame.
                fixedHeldItemGOTransformLastFrame = heldItemGOTransform;
                fixedPropItemGOTransformLastFrame = propItemGOTransform;
            }
        }


        /// <summary>
        /// Reads characterHeldItemGO and duplicateHeldItemGO, so it has to run after the duplicate
        /// is made.
        /// </summary>
        private static void LookForGunLaser()
        {
            characterHeldItemGunLaserPointTransform = characterHeldItemGO.transform.FindInChilds("laser");
            if (characterHeldItemGunLaserPointTransform != null)
            {
                Transform cloneToTransformLaserPointTransform = characterHeldItemGunLaserPointTransform.Find("laser(CloneToTransform)");
                // The laser point copy is made only once and then kept across item changes. A
                // CloneToTransform child is cloned when present.
                if (gunLaserPointCopy == null)
                {
                    if (cloneToTransformLaserPointTransform != null)
                    {
                        gunLaserPointCopy = GameObject.Instantiate(cloneToTransformLaserPointTransform.gameObject);
                    }
                    else
                    {
                        gunLaserPointCopy = GameObject.Instantiate(characterHeldItemGunLaserPointTransform.gameObject);

                        // This fixes a weird bug where the copy of the laser moves with your head
                        CloneToTransform cloneTransform = gunLaserPointCopy.GetComponent<CloneToTransform>();
                        if (cloneTransform != null)
                        {
                            LogUtils.LogInfo("Found a copied laser CloneToTransform Component.  Destroying it to prevent wacky head laser.");
                            GameObject.DestroyImmediate(cloneTransform);
                        }
                    }
                }

                // This is 100% necessary to stop a head moving laser attachment:
                CloneToTransform originalCloneTransform = characterHeldItemGunLaserPointTransform.gameObject.GetComponent<CloneToTransform>();
                if (originalCloneTransform != null)
                {
                    originalCloneTransform.enabled = false;
                }

                // The parent of the laser point is the object that the laser toggle switches on
                // and off.
                characterHeldItemGunLaserGO = characterHeldItemGunLaserPointTransform.parent.gameObject;
                // The original's laser point is hidden, and gunLaserPointCopy is shown instead of
                // it.
                characterHeldItemGunLaserPointTransform.gameObject.SetActive(false);
                Renderer renderer = characterHeldItemGunLaserPointTransform.gameObject.GetComponentInChildren<Renderer>();
                if (renderer != null)
                    renderer.enabled = false;
                // The toggle state starts from whether the original's laser object is active now.
                heldItemGunLaserCurrentlyActive = characterHeldItemGunLaserGO.activeSelf;

                duplicateHeldItemGunLaserPointTransform = duplicateHeldItemGO.transform.FindInChilds("laser");
                if (duplicateHeldItemGunLaserPointTransform != null)
                {
                    // The duplicate's laser object and its point are both switched off.
                    duplicateHeldItemGunLaserGO = duplicateHeldItemGunLaserPointTransform.parent.gameObject;
                    duplicateHeldItemGunLaserGO.SetActive(false);
                    duplicateHeldItemGunLaserPointTransform.gameObject.SetActive(false);
                }
            }
        }



        /// <summary>
        /// Turns the hand renderer on, and the body renderer when body visibility is enabled. It
        /// then turns off the arm and glove skinned renderers of the item last seen by
        /// HandleSpecialOverhaulHeldItem.
        /// </summary>
        public static void FixIZYRenderers()
        {
            fullBodyRenderer_hands.gameObject.SetActive(true);
            if (BodyVisibleEnabled())
            {
                fullBodyRenderer_body.gameObject.SetActive(true);
            }

            if (izyArmRenderers.Count == 0)
            {
                // The list is filled only when it is empty, and it is cleared when the held item
                // changes. The true argument includes renderers on inactive objects.
                foreach (SkinnedMeshRenderer skinnedMeshRenderer in origHeldItemGOTransformLastFrame.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    if (skinnedMeshRenderer.name == "HAND_RAW_LEFT" ||
                        skinnedMeshRenderer.name == "HAND_RAW_RIGHT" ||
                        skinnedMeshRenderer.name.Contains("Gloves_BASE"))
                    {
                        izyArmRenderers.Add(skinnedMeshRenderer);
                    }
                }
            }
            foreach (SkinnedMeshRenderer renderer in izyArmRenderers)
            {
                // Entries destroyed since they were collected are skipped.
                if (renderer != null)
                {
                    renderer.enabled = false;
                }
            }
        }

        private static void SetSpecialGOForSouthpawMirror(Transform itemTransform)
        {
            // For these three item names, mirroring uses the tag_weapon child and the up axis
            // instead of the defaults set in HandleSpecialOverhaulHeldItem.
            if (itemTransform.name == "bizon@reloadempty" || itemTransform.name == "bruen@reload" || itemTransform.name == "Thompsonroot")
            {
                specialGameObjectTransformForSouthpawMirror = itemTransform.transform.FindInChildren("tag_weapon");
                specialAxisForSouthpawMirror = Vector3.up;
            }
        }
    }
}
