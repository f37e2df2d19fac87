/*
 * Runs VR held-item scenarios: where the copy of an equipped item sits on a controller, fine
 * tuning and reset of its placement, physical melee swings and left-handed mode. Playing creates
 * an Isolated host and calls Play; each test then calls Equip before any query. The queries read
 * the player, item and root fields set by those two calls, plus the held-item objects on VRPlayer.
 * Results come back as text with two decimals in invariant culture, so the assertions compare
 * plain strings.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Valve.VR;
using Xunit;
using _fenneTo.Utilities;
using _fenneTo.VRCore;
using _fenneTo.VRCore.UI;

namespace fenneTo.Tests
{
    public class HeldItemTests
    {
        public class HeldScenario : TestHost
        {
            EntityPlayerLocal player;
            ItemClass item;
            string root;
            /// <summary>
            /// The bone path from the player root to the third spine bone. Finger and
            /// UncalibratedPose append shoulder-to-hand paths to it.
            /// </summary>
            const string Body = "Graphics/Model/playerRagdoll/Origin/Hips/Spine/Spine3/";
            /// <summary>
            /// The invariant culture keeps a dot as the decimal sign whatever the current culture.
            /// For example, 0.099999994 prints as 0.10.
            /// </summary>
            static string F(params float[] values) => string.Join(" ", values.Select(v => v.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)));
            static string F(Vector3 v) => F(v.x, v.y, v.z);
            /// <summary>
            /// Walks up the parent chain. It is true when t is the parent itself or lies anywhere
            /// below it; reaching a null parent ends the walk with false.
            /// </summary>
            static bool Under(Transform t, Transform parent) => t != null && (t == parent || Under(t.parent, parent));
            string HeldItemCfg() => File.ReadAllText(Path.Combine(root, "BepInEx", "config", "7DVR_3.0_HeldItemCustom.cfg"));

            /// <summary>VR start (held-item defaults in the config folder), a game with the local player (avatar controller, index fingers).</summary>
            public void Play(string gameRoot, string heldItemDefaults, bool physicalMelee)
            {
                root = gameRoot;
                // The section header is prepended so the given key lines land in
                // HeldItemCustomization. An empty string leaves only the header.
                File.WriteAllText(Path.Combine(root, "BepInEx", "config", "7DVR_3.0_HeldItemDefaults.cfg"), "[HeldItemCustomization]\n" + heldItemDefaults);
                RigFixture.SupplyRig(root);
                RigFixture.Pose(SteamVR_Input_Sources.Head, new Vector3(0f, 1.7f, 0f));
                // The right hand starts at 0.3, 1.2, 0.3. Swing starts from this point and
                // FineTuneThenReset moves it to x 0.2.
                RigFixture.Pose(SteamVR_Input_Sources.RightHand, new Vector3(0.3f, 1.2f, 0.3f));
                Start(root, modEnabled: true, vrPlayer: true);
                _7DVRConfig.SetPhysicalMeleeEnabled(physicalMelee);
                player = RigFixture.StartGame();
                player.emodel.avatarController = player.gameObject.AddComponent<AvatarMultiBodyController>();
                foreach (string side in new[] { "Left", "Right" })
                {
                    RigFixture.Node(Finger(side), side + "HandIndex2/" + side + "HandIndex3/" + side + "HandIndex4");
                    // The two sides get different finger angles, left 10 and right 30, so
                    // LeftHanded can tell from the numbers whether the hands were swapped.
                    Finger(side).localEulerAngles = new Vector3(side == "Left" ? 10f : 30f, 0f, 0f);
                }
                RunFrames(70);
            }

            /// <summary>The player takes a melee item (or repair tool) with its stats per action; its model (a cube, or two skinned parts) on the first-person gun joint.</summary>
            public void Equip(string name, bool repair = false, float localZ = 0f, bool skinned = false)
            {
                item = new ItemClass(name);
                // Sets up two actions, index 0 tagged primary and 1 tagged secondary, each with
                // its own effect group. Each sets damage 20, 60 attacks per minute and stamina
                // loss 10. Swing reads the primary's damage and stamina back, so "20.00 10.00"
                // means the values are unchanged.
                for (int i = 0; i < 2; i++)
                {
                    item.Actions[i] = repair ? (ItemAction)new ItemActionRepair { Delay = 0.5f } : new ItemActionDynamicMelee();
                    var group = new MinEffectGroup();
                    var tags = FastTags<TagGroup.Global>.Parse(i == 0 ? "primary" : "secondary");
                    foreach (var (stat, value) in new[] { (PassiveEffects.EntityDamage, 20f), (PassiveEffects.AttacksPerMinute, 60f), (PassiveEffects.StaminaLoss, 10f) })
                        group.PassiveEffects.Add(new PassiveEffect(stat, PassiveEffect.ValueModifierTypes.base_set, value) { Tags = tags });
                    item.Effects.EffectGroups.Add(group);
                }
                // The item goes in slot 0, the one Attack executes.
                player.inventory.SetItem(0, new ItemStack(new ItemValue(item.Id), 1));
                // A skinned model is an empty object with two child parts, blade and handle, that
                // carry SkinnedMeshRenderers, instead of a cube with a mesh.
                var model = skinned ? new GameObject() : GameObject.CreatePrimitive(PrimitiveType.Cube);
                // The model is named from the item, which gives the key prefix in the held-item
                // config. For example, "club" becomes "clubPrefab", matching the defaults passed
                // to Playing.
                model.name = name + "Prefab";
                if (skinned)
                    foreach (string part in new[] { "blade", "handle" })
                        RigFixture.Node(model.transform, part).gameObject.AddComponent<SkinnedMeshRenderer>();
                // Passing false to SetParent keeps local values, so localZ is an offset from the
                // first-person right weapon joint itself; UncalibratedPose uses 0.3.
                model.transform.SetParent(RigFixture.Node(player.transform, "Camera/baseRigFP/baseRigFP/RightHand/RightWeapon"), false);
                model.transform.localPosition = new Vector3(0f, 0f, localZ);
                RunFrames(40);
            }

            /// <summary>The first-person prop joint holds two props when the player takes another item: what it holds after.</summary>
            public string PropsAfterSwitchingTo(string name)
            {
                Transform propJoint = RigFixture.Node(player.transform, "Camera/baseRigFP/baseRigFP/LeftHand/LeftWeapon");
                // Two props sit on the left prop joint before the switch. The test expects an
                // empty string, meaning neither is left after equipping the new item.
                RigFixture.Node(propJoint, "prop1");
                RigFixture.Node(propJoint, "prop2");
                Equip(name);
                return string.Join(" ", propJoint.Cast<Transform>().Select(t => t.name));
            }

            /// <summary>Where the held copy sits: under which controller, its rotater's offset.</summary>
            public string Placement() => (Under(VRPlayer.duplicateHeldItemGO.transform, VRPlayer._rightHand.transform) ? "right " : "left ")
                + F(VRPlayer.duplicateHeldItemRotater.transform.localPosition) + " " + F(VRPlayer.duplicateHeldItemRotater.transform.localEulerAngles.x);

            /// <summary>Options' adjust-right-item button; the controller moves 10 cm left; jump (cursor shown) saves; then reset.</summary>
            public string FineTuneThenReset()
            {
                XUiC_7DVROptions.StartRightItemAdjustment(null, 0);
                // Moving the controller from x 0.3 to 0.2 is 10 cm. The saved ItemPosition x goes
                // from 0.01 to 0.11, so the copy's offset changes by the same 0.1.
                RigFixture.Pose(SteamVR_Input_Sources.RightHand, new Vector3(0.2f, 1.2f, 0.3f));
                RunFrames(1);
                // The cursor is shown only around the jump press, then hidden again so later
                // frames run as play.
                Cursor.visible = true;
                RigFixture.Press(SteamVR_Actions.main_jumpAction);
                Cursor.visible = false;
                // Takes the first saved line for the club's item position, or null if there is
                // none. Its raw float text, such as 0.01999998, is kept as written.
                string saved = HeldItemCfg().Split('\n').FirstOrDefault(l => l.StartsWith("clubPrefab_ItemPosition")) + " | " + Placement();
                XUiC_7DVROptions.ResetRightHand(null, 0);
                RunFrames(1);
                // After reset the key is gone from the custom file, so Contains gives False, and
                // Placement returns to the default 0.01, 0.02, 0.10.
                return saved + " | " + HeldItemCfg().Contains("clubPrefab_ItemPosition") + " " + Placement();
            }

            /// <summary>Whether the held copy of the last frame is still the one held after the next.</summary>
            public bool CopyKept()
            {
                // The reference is taken before the frame. Unity's == treats a destroyed
                // GameObject as null, so a copy destroyed or replaced during the frame gives
                // false.
                GameObject copy = VRPlayer.duplicateHeldItemGO;
                RunFrames(1);
                return copy != null && copy == VRPlayer.duplicateHeldItemGO;
            }

            /// <summary>The player attacks (the game executes the primary action): the body's layer after it.</summary>
            public string Attack()
            {
                // Any exception is returned as its type name, so a throw shows up as a readable
                // mismatch in the assertion instead of ending the test.
                try { player.inventory.Execute(0); }
                catch (Exception e) { return e.GetType().Name; }
                return "layer " + player.GetModelLayer();
            }

            /// <summary>Animation turns the body's gun joint: distance of an uncalibrated item's copy from the item's pose on it.</summary>
            public string UncalibratedPose()
            {
                Transform joint = RigFixture.Node(player.transform, Body + "RightShoulder/RightArm/RightForeArm/RightHand/RightWeapon");
                // Turns the third-person right weapon joint 90 degrees about y, then runs a frame
                // before the joint pose is read.
                joint.localEulerAngles = new Vector3(0f, 90f, 0f);
                RunFrames(1);
                // Maps the held item's local position onto the turned joint. With localZ 0.3, the
                // copy's rotater is expected to sit exactly there, at distance 0.00.
                Vector3 onJoint = joint.position + joint.rotation * VRPlayer.characterHeldItemGO.transform.localPosition;
                return F(Vector3.Distance(VRPlayer.duplicateHeldItemRotater.transform.position, onJoint));
            }

            /// <summary>Debug: Right Shift+J disallows left-handed mode; then the setting is turned on.</summary>
            public string LeftHandedDisallowed()
            {
                _7DVRConfig.SetVRDebugOn(true);
                // Right Shift and J are held for a single frame and released before left-handed
                // mode is turned on, so only that one frame sees the combination.
                Input.SetKey(KeyCode.RightShift, true);
                Input.SetKey(KeyCode.J, true);
                RunFrames(1);
                Input.SetKey(KeyCode.RightShift, false);
                Input.SetKey(KeyCode.J, false);
                _7DVRConfig.SetLeftHandedMode(true);
                RunFrames(2);
                // True means the preferred hand stayed right. CopyKept then runs one more frame
                // and checks the copy was not rebuilt.
                return (VRPlayer.preferredHand == VRPlayer.RIGHT_HAND) + " " + CopyKept();
            }

            /// <summary>
            /// The controller swings at a target; the physics reports the item's collision (twice).
            /// The primary action's executions, and the damage and stamina cost the item now carries.
            /// </summary>
            public string Swing(float speed, bool workout = false)
            {
                _7DVRConfig.SetWorkoutModeEnabled(workout);
                var target = GameObject.CreatePrimitive(PrimitiveType.Cube);
                target.name = "zombie";
                Vector3 local = new Vector3(0.3f, 1.2f, 0.3f);
                for (int i = 0; i < 6; i++)
                {
                    // On each of six frames the hand moves speed/60 along z and reports a velocity
                    // of speed along z. At 2.5 each step is about 0.042 m, 0.25 m in all.
                    local += new Vector3(0f, 0f, speed / 60f);
                    SteamVR_Actions.default_Pose.SetPose(SteamVR_Input_Sources.RightHand, local, Quaternion.identity, new Vector3(0f, 0f, speed));
                    RunFrames(1);
                }
                Vector3 contact = VRPlayer.duplicateHeldItemGO.transform.position;
                Vector3 dir = VRPlayer.vrHeldItem.GetComponent<Rigidbody>().velocity.normalized;
                // The contact is at the copy's position. The target is placed 0.5 m further along
                // the held item's rigidbody velocity, with the contact normal pointing back toward
                // the hand.
                target.transform.position = contact + dir * 0.5f;
                var hit = new Collision { collider = target.GetComponent<Collider>(), contacts = new[] { new ContactPoint { point = contact, normal = -dir } } };
                // The same collision is sent twice. A fast swing must still count one primary
                // execution, and a slow one none.
                EngineLoop.Send(VRPlayer.vrHeldItem, "OnCollisionEnter", hit);
                EngineLoop.Send(VRPlayer.vrHeldItem, "OnCollisionEnter", hit);
                var primary = FastTags<TagGroup.Global>.Parse("primary");
                // Reports the primary action's execution count, then the damage and stamina the
                // item's primary-tagged effects now give. For example, "1 10.00 5.00" at speed 2.5
                // with workout on is half of 20 and 10.
                return item.Actions[0].executions + " " + F(EffectManager.GetValue(PassiveEffects.EntityDamage, new ItemValue(item.Id), 0f, player, null, primary),
                    EffectManager.GetValue(PassiveEffects.StaminaLoss, new ItemValue(item.Id), 0f, player, null, primary));
            }

            /// <summary>A physical repair hit; the next frame runs the repair: its executions, primary released.</summary>
            public string RepairHit()
            {
                // A speed-3 swing makes the repair hit, and its return value is not used. The next
                // frame must leave one execution and the primary action marked released.
                Swing(3f);
                RunFrames(1);
                return item.Actions[0].executions + " " + player.inventory.holdingItemData.actionData[0].released;
            }

            Transform Finger(string side) => RigFixture.Node(player.transform, Body + side + "Shoulder/" + side + "Arm/" + side + "ForeArm/" + side + "Hand/" + side + "HandIndex1");

            /// <summary>
            /// Reports the left finger x angle, the right finger x angle, the held item's x scale
            /// and its parent's name. Outside rendering this reads "10.00 30.00 1.00 RightWeapon".
            /// </summary>
            string HandsAndItem() => F(Finger("Left").localEulerAngles.x, Finger("Right").localEulerAngles.x, VRPlayer.characterHeldItemGO.transform.localScale.x)
                + " " + VRPlayer.characterHeldItemGO.transform.parent.name;

            /// <summary>Left-handed mode on: the hands and held item as rendered, and after the frame.</summary>
            public string LeftHanded()
            {
                _7DVRConfig.SetLeftHandedMode(true);
                // Rendered, the fingers read 30 and 10, the scale is -1 and the parent is
                // duplicatePropItemSouthpawMirrorer. Outside rendering they are back to 10, 30, 1
                // and RightWeapon, with the copy under the left controller.
                RunFrames(2);
                return Rendered(HandsAndItem) + " | " + HandsAndItem() + " | " + (Under(VRPlayer.duplicateHeldItemGO.transform, VRPlayer._leftHand.transform) ? "left" : "right");
            }
        }

        /// <summary>
        /// Returns the host after Play so each test disposes it with using. The defaults "" add no
        /// held-item lines, and physical melee is on.
        /// </summary>
        static Isolated<HeldScenario> Playing(string defaults = "", bool physicalMelee = true)
        {
            var host = new Isolated<HeldScenario>();
            host.Value.Play(TestHost.NewGameFolder(), defaults, physicalMelee);
            return host;
        }

        [Fact]
        public void HeldItemSitsOnTheHandAtItsPlacementFineTuneSavesAndResetRemoves()
        {
            // The club's defaults put the item at 0.01, 0.02, 0.1 with x rotation 10, which
            // Placement reads back as "right 0.01 0.02 0.10 10.00".
            using (var host = Playing("clubPrefab_HandPosition = 0, 0, 0\nclubPrefab_HandRotation = 0, 0, 0\nclubPrefab_ItemPosition = 0.01, 0.02, 0.1\nclubPrefab_ItemRotation = 10, 0, 0\n"
                + "clubPrefab_LaserPosition = 0, 0, 0\nclubPrefab_LaserRotation = 0, 0, 0\nclubPrefab_AttachLaserTo = MotionController\n"))
            {
                host.Value.Equip("club");
                Assert.Equal("right 0.01 0.02 0.10 10.00", host.Value.Placement());
                Assert.Equal("clubPrefab_ItemPosition = 0.11, 0.01999998, 0.099999994 | right 0.11 0.02 0.10 10.00 | False right 0.01 0.02 0.10 10.00", host.Value.FineTuneThenReset());
                Assert.Equal("", host.Value.PropsAfterSwitchingTo("axe"));
                // A skinned model with two parts still ends up on the right controller.
                host.Value.Equip("scythe", skinned: true);
                Assert.StartsWith("right", host.Value.Placement());
            }
        }

        [Fact]
        public void FastSwingHitsOnceWithDamageScaledByHandSpeedSlowTouchDoesNothing()
        {
            // Separate hosts keep the two swing speeds from sharing any player or config state.
            using (var host = Playing())
            {
                host.Value.Equip("club");
                Assert.Equal("1 10.00 5.00", host.Value.Swing(2.5f, workout: true));
            }
            using (var host = Playing())
            {
                host.Value.Equip("club");
                // A 0.5 swing makes no execution and leaves damage and stamina at the base 20 and
                // 10.
                Assert.Equal("0 20.00 10.00", host.Value.Swing(0.5f));
            }
        }

        [Fact]
        public void LeftHandedModeSwapsHandsForTheRenderedFrameOnly()
        {
            using (var host = Playing())
            {
                host.Value.Equip("club");
                Assert.Equal("30.00 10.00 -1.00 duplicatePropItemSouthpawMirrorer | 10.00 30.00 1.00 RightWeapon | left", host.Value.LeftHanded());
            }
        }

        [Fact]
        public void RepairHitReleasesThePrimaryRepair()
        {
            using (var host = Playing())
            {
                host.Value.Equip("repairTool", repair: true);
                // One execution, with the primary released after the following frame.
                Assert.Equal("1 True", host.Value.RepairHit());
            }
        }

        [Fact]
        public void WithPhysicalMeleeOffTheCopyIsBuiltOnceAndAnAttackRestoresLayers()
        {
            using (var host = Playing(physicalMelee: false))
            {
                host.Value.Equip("club");
                // With physical melee off, the copy survives a frame unchanged, and an attack
                // leaves the body on layer 0.
                Assert.True(host.Value.CopyKept());
                Assert.Equal("layer 0", host.Value.Attack());
            }
        }

        [Fact]
        public void UncalibratedItemFollowsItsPoseOnTheTurnedJoint()
        {
            using (var host = Playing())
            {
                host.Value.Equip("club", localZ: 0.3f);
                // An item offset 0.3 along z on the first-person joint still follows its pose when
                // the body's joint turns.
                Assert.Equal("0.00", host.Value.UncalibratedPose());
            }
        }

        [Fact]
        public void LeftHandedModeDisallowedByDebugKeepsTheRightHandAndTheCopy()
        {
            using (var host = Playing())
            {
                host.Value.Equip("club");
                // After Right Shift+J, turning on left-handed mode keeps the right hand preferred
                // and the same copy.
                Assert.Equal("True True", host.Value.LeftHandedDisallowed());
            }
        }
    }
}
