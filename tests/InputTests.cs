/*
 * Tests feed simulated SteamVR actions and controller poses to a running VR player and check what
 * reaches the game. Each test gets a freshly started game from Playing(): a rig is supplied, the
 * headset posed, the mod started for a VR player, a game started and 70 frames run. A scenario
 * method then sets action states, axes or poses, runs frames and returns one space-separated
 * string. The test compares that string with its expected string. Keys and mouse buttons are read
 * from WindowsInput.InputSimulator.Sent, and angles and distances come from F.
 */
using System;
using System.Globalization;
using InControl;
using UnityEngine;
using Valve.VR;
using Xunit;
using _fenneTo.Utilities;
using _fenneTo.VRCore;

namespace fenneTo.Tests
{
    public class InputTests
    {
        public class InputScenario : TestHost
        {
            /// <summary>
            /// Set by Play; every scenario method reads it, so Play must run first.
            /// </summary>
            EntityPlayerLocal player;
            /// <summary>
            /// Formats each value with one decimal in the invariant culture, joined by spaces, so
            /// expected strings don't vary with locale; e.g. F(30f, -90f) gives "30.0 -90.0".
            /// </summary>
            static string F(params float[] values) => string.Join(" ", Array.ConvertAll(values, v => v.ToString("0.0", CultureInfo.InvariantCulture)));
            /// <summary>
            /// Heading of a vector in degrees about the up axis, measured from +z toward +x:
            /// (0,0,1) gives 0 and (1,0,0) gives 90.
            /// </summary>
            static float Yaw(Vector3 v) => (float)(Math.Atan2(v.x, v.z) * 180 / Math.PI);

            /// <summary>VR start with the test's rig; a game starts with the player in play (no menu open).</summary>
            public void Play(string root)
            {
                // The rig and head pose are set up before Start; the game starts after it, and 70
                // frames run before any scenario method sets input.
                RigFixture.SupplyRig(root);
                RigFixture.Pose(SteamVR_Input_Sources.Head, new Vector3(0f, 1.7f, 0f));
                Start(root, modEnabled: true, vrPlayer: true);
                player = RigFixture.StartGame();
                Cursor.visible = false;
                RunFrames(70);
            }

            /// <summary>
            /// The player holds a gun: its model in the first-person hand's weapon joint. (Bare hands
            /// would do, but the stand-in's bare-hand item has no stats, so the held item is rebuilt,
            /// and primary and secondary released, every frame.)
            /// </summary>
            void HoldGun()
            {
                // A pistol whose first action is ranged goes into slot 0, and an empty object
                // named after it is put under the right hand's weapon joint as its model; two
                // frames then run.
                ItemClass gun = new ItemClass("gunPistol");
                gun.Actions[0] = new ItemActionRanged();
                player.inventory.SetItem(0, new ItemStack(new ItemValue(gun.Id), 1));
                new GameObject("gunPistol").transform.SetParent(RigFixture.Node(player.transform, "Camera/baseRigFP/baseRigFP/RightHand/RightWeapon"), false);
                RunFrames(2);
            }

            /// <summary>What the simulated keyboard and mouse received while the button was held and after its release.</summary>
            string Sent(SteamVR_Action_Boolean action, int heldFrames = 1)
            {
                // Cleared first so the returned list holds only this press's events.
                WindowsInput.InputSimulator.Sent.Clear();
                // Pressed on the right hand, held for heldFrames, released, then two more frames
                // run so the release's events are recorded too.
                action.SetState(SteamVR_Input_Sources.RightHand, true);
                RunFrames(heldFrames);
                action.SetState(SteamVR_Input_Sources.RightHand, false);
                RunFrames(2);
                return string.Join(",", WindowsInput.InputSimulator.Sent);
            }

            /// <summary>Jump held for 5 frames, the trigger, the trigger while the grip aims, and snap-turn right held for 5 frames.</summary>
            public string Buttons()
            {
                HoldGun();
                // Held for 5 frames, yet the test expects a single "KeyDown SPACE,KeyUp SPACE".
                string jump = Sent(SteamVR_Actions.main_jumpAction, 5);
                string trigger = Sent(SteamVR_Actions.main_primaryAction);
                VRPlayer.mapAreaGO.SetActive(false); // the map closed
                // The grip stays held across the second trigger press; the test expects the same
                // LeftButtonDown,LeftButtonUp as without it.
                SteamVR_Actions.main_secondaryAction.SetState(SteamVR_Input_Sources.RightHand, true);
                RunFrames(1);
                trigger += " " + Sent(SteamVR_Actions.main_primaryAction);
                SteamVR_Actions.main_secondaryAction.SetState(SteamVR_Input_Sources.RightHand, false);
                RunFrames(1);
                _7DVRConfig.SetSnapTurnAngle(30f);
                // DeltaAngle gives the signed shortest turn from before to after; with a 30-degree
                // snap angle and the button held 5 frames, the test expects 30.0, one turn per
                // press.
                float before = player.transform.eulerAngles.y;
                Sent(SteamVR_Actions.main_snapTurnRightAction, 5);
                return jump + " " + trigger + " " + F(Mathf.DeltaAngle(before, player.transform.eulerAngles.y));
            }

            /// <summary>The player cleared the jump binding.</summary>
            public string Unbound()
            {
                HoldGun();
                PlayerActionsLocal actions = player.GetComponent<PlayerMoveController>().playerInput;
                // A fresh PlayerAction with no bindings replaces Jump; the test expects
                // "XButtonDown 2,XButtonUp 2" for the jump press.
                actions.Jump = new PlayerAction("Jump", actions);
                return Sent(SteamVR_Actions.main_jumpAction);
            }

            /// <summary>The walking direction against the headset's and the right hand's (turned 90 degrees) with the stick pushed forward.</summary>
            public string Walk(string moveBy)
            {
                _7DVRConfig.SetMoveByMode(moveBy);
                // The right hand is held at (0.3, 1.2, 0.3) and turned 90 degrees, so the headset
                // and the hand point in different directions.
                RigFixture.Pose(SteamVR_Input_Sources.RightHand, new Vector3(0.3f, 1.2f, 0.3f), 90f);
                RunFrames(1);
                Vector3 start = player.position;
                SteamVR_Actions.main_moveAction.SetAxis(SteamVR_Input_Sources.LeftHand, new Vector2(0f, 1f));
                RunFrames(10);
                float moved = Yaw(player.position - start);
                // Each value is the walking heading minus a forward heading: with "Headset" the
                // test expects 0.0 -90.0 (walks along the camera), with "RightHand" 90.0 0.0
                // (walks along the hand).
                return F(Mathf.DeltaAngle(Yaw(VRPlayer._vrCam.transform.forward), moved), Mathf.DeltaAngle(Yaw(VRPlayer._rightHand.transform.forward), moved));
            }

            public string Drive()
            {
                EntityVehicle vehicle = new GameObject("vehicleMinibike").AddComponent<EntityVehicle>();
                player.AttachToEntity(vehicle);
                // With turn speed 0.5 and the stick at (0.6, 0.8), the test expects "0.3 0.8
                // False": strafe 0.6 × 0.5 = 0.3, forward 0.8 unchanged, and no turning toward the
                // look direction.
                _7DVRConfig.SetVehicleTurnSpeed(0.5f);
                SteamVR_Actions.main_moveAction.SetAxis(SteamVR_Input_Sources.LeftHand, new Vector2(0.6f, 0.8f));
                RunFrames(2);
                return F(vehicle.movementInput.moveStrafe, vehicle.movementInput.moveForward) + " " + vehicle.isTurnTowardsLook;
            }

            /// <summary>
            /// Hands held out and turned: the look ray (against the pointer and the eye camera), a
            /// shot's pulse, a thrown item; then the look ray once the player is left-handed.
            /// </summary>
            public string Aim()
            {
                // Both hands held out and turned 60 degrees outward, away from the head's forward.
                RigFixture.Pose(SteamVR_Input_Sources.RightHand, new Vector3(0.3f, 1.2f, 0.3f), 60f);
                RigFixture.Pose(SteamVR_Input_Sources.LeftHand, new Vector3(-0.3f, 1.2f, 0.3f), -60f);
                HoldGun();
                string Look(VRUniversalPointer pointer)
                {
                    Transform holder = pointer.steamLaserPointer.holder.transform;
                    Ray ray = player.GetLookRay();
                    // Distance from the ray's origin to the pointer holder, with the holder
                    // shifted by the gap between player.position and the transform's position,
                    // then the ray's angle to the holder and to the camera; the test expects 0.0
                    // 0.0 60.7.
                    return F(Vector3.Distance(ray.origin, holder.position + player.position - player.transform.position), Vector3.Angle(ray.direction, holder.forward), Vector3.Angle(ray.direction, player.cameraTransform.forward));
                }
                string right = Look(VRPlayer.rightPointer);

                player.inventory.Execute(0);
                // Firing slot 0 should add a haptic pulse; the last one's source is reported, and
                // the test expects RightHand.
                string pulse = SteamVR_Actions.default_Haptic.executed[SteamVR_Actions.default_Haptic.executed.Count - 1].source.ToString();

                ItemClass grenade = new ItemClass("thrownGrenade");
                grenade.Actions[0] = new ItemActionThrowAway();
                player.inventory.SetItem(0, new ItemStack(new ItemValue(grenade.Id), 1));
                // The throw action is executed directly on slot 0's action data, not through a
                // button.
                grenade.Actions[0].ExecuteAction(player.inventory.holdingItemData.actionData[0], true);
                GameManager game = GameManager.Instance;
                Transform rightHolder = VRPlayer.rightPointer.steamLaserPointer.holder.transform;
                // Where and how the item was dropped, against the right pointer: the test expects
                // "0.0 0.0 5.0 False", dropped at the pointer and moving along it with speed 5,
                // not relative to the head.
                string thrown = F(Vector3.Distance(game.lastDropPosition, rightHolder.position + player.position - player.transform.position), Vector3.Angle(game.lastDropMotion, rightHolder.forward), game.lastDropMotion.magnitude) + " " + game.lastDropRelativeToHead;

                _7DVRConfig.SetLeftHandedMode(true);
                // After two frames in left-handed mode the look ray is checked against the left
                // pointer; the test expects the same 0.0 0.0 60.7.
                RunFrames(2);
                return right + " " + pulse + " " + thrown + " " + Look(VRPlayer.leftPointer);
            }
        }

        /// <summary>
        /// Each call gives a new isolated scenario in a fresh game folder that is already playing;
        /// callers dispose it with using.
        /// </summary>
        static Isolated<InputScenario> Playing()
        {
            var host = new Isolated<InputScenario>();
            host.Value.Play(TestHost.NewGameFolder());
            return host;
        }

        [Fact]
        public void ControllerButtonsSendTheBoundKeyAndMouseButtonOncePerPress()
        {
            using (var host = Playing())
                Assert.Equal("KeyDown SPACE,KeyUp SPACE LeftButtonDown,LeftButtonUp LeftButtonDown,LeftButtonUp 30.0", host.Value.Buttons());
        }

        [Fact]
        public void UnboundActionFallsBackToReloadsControllerBinding()
        {
            using (var host = Playing())
                Assert.Equal("XButtonDown 2,XButtonUp 2", host.Value.Unbound());
        }

        [Fact]
        public void StickWalksAlongTheHeadsetOrTheHandAsMoveByModeSays()
        {
            // Each move-by mode gets its own freshly started game.
            using (var host = Playing())
                Assert.Equal("0.0 -90.0", host.Value.Walk("Headset"));
            using (var host = Playing())
                Assert.Equal("90.0 0.0", host.Value.Walk("RightHand"));
        }

        [Fact]
        public void StickDrivesTheVehicleWithTurnScaledByVehicleTurnSpeed()
        {
            using (var host = Playing())
                Assert.Equal("0.3 0.8 False", host.Value.Drive());
        }

        [Fact]
        public void AimShotAndThrowFollowThePreferredHandsPointer()
        {
            using (var host = Playing())
                Assert.Equal("0.0 0.0 60.7 RightHand 0.0 0.0 5.0 False 0.0 0.0 60.7", host.Value.Aim());
        }
    }
}
