/*
 * Runs the mod against a simulated SteamVR rig and a game built by RigFixture, with one isolated
 * scenario per test. Play supplies the rig, poses the headset, starts the plug-in and the game,
 * then runs 70 frames before anything is checked. Scenario methods set device poses, press
 * actions, change settings through _7DVRConfig and run frames. Each returns measured values
 * formatted to two decimals, so a test compares one string. One scenario instead uses the mod's
 * own placeholder bundle and counts log messages.
 */
using System;
using System.IO;
using UnityEngine;
using Valve.VR;
using Xunit;
using _fenneTo.Utilities;
using _fenneTo.VRCore;

namespace fenneTo.Tests
{
    public class RigTests
    {
        public class RigScenario : TestHost
        {
            EntityPlayerLocal player;
            /// <summary>
            /// The VR camera's transform; it is the headset's view in the game world.
            /// </summary>
            Transform Cam => VRPlayer._vrCam.transform;
            /// <summary>
            /// Formats each value with two decimals in the invariant culture, space separated; 0.4f
            /// becomes "0.40".
            /// </summary>
            static string F(params float[] values) => string.Join(" ", Array.ConvertAll(values, v => v.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)));
            /// <summary>
            /// Horizontal length ignoring height; (0.3, 1.2, 0.4) gives 0.5.
            /// </summary>
            static float Flat(Vector3 v) => new Vector3(v.x, 0f, v.z).magnitude;
            /// <summary>
            /// Maps the yaw into -180..180, so 350 degrees reads as -10.
            /// </summary>
            static float Yaw(Transform t) => Mathf.DeltaAngle(0f, t.eulerAngles.y);

            /// <summary>
            /// VR start with the test's rig and the headset worn a little off the room's centre and
            /// heading; a game starts, and frames run past the calibration after the body is found.
            /// </summary>
            public void Play(string root)
            {
                // The rig must be supplied before Start, because the plug-in loads its prefabs
                // when it starts.
                RigFixture.SupplyRig(root);
                // The headset starts 0.1 m off centre and turned 10 degrees, so calibration has an
                // offset to remove.
                Head(0.1f, 1.7f, 0.1f, 10f);
                Start(root, modEnabled: true, vrPlayer: true);
                player = RigFixture.StartGame();
                // A hidden cursor stands for playing rather than a menu; Pointers toggles it to
                // compare laser colours.
                Cursor.visible = false;
                RunFrames(70);
            }

            void Head(float x, float y, float z, float yaw) => RigFixture.Pose(SteamVR_Input_Sources.Head, new Vector3(x, y, z), yaw);

            /// <summary>VR start with the mod's own (placeholder) bundle; a game starts and runs.</summary>
            public string PlaceholderRig(string root)
            {
                // Console output is captured so the log messages can be counted, then restored
                // before returning.
                TextWriter console = Console.Out;
                var log = new StringWriter();
                Console.SetOut(log);
                RigFixture.InstallMod(root);
                Start(root, modEnabled: true, vrPlayer: true);
                player = RigFixture.StartGame();
                RunFrames(30);
                Console.SetOut(console);
                // Occurrences are the number of parts minus one; "a x b x" split on "x" gives 3
                // parts, so 2.
                int Count(string what) => log.ToString().Split(new[] { what }, StringSplitOptions.None).Length - 1;
                // Reports whether no VR player exists, whether the game's own camera is still on,
                // the rig-missing message count and the exception count. The test expects "True
                // True 1 0".
                return (VRPlayer.instance == null) + " " + player.cameraTransform.GetComponent<Camera>().enabled + " " + Count("holds no SteamVR rig") + " " + Count("Exception");
            }

            /// <summary>
            /// The rig is parented to the player, and only the VR camera renders.
            /// </summary>
            public bool RigRidesPlayer() => VRPlayer.instance.transform.parent == player.transform && VRPlayer._vrCam.enabled && !player.cameraTransform.GetComponent<Camera>().enabled;

            /// <summary>The player steps 0.4 m sideways in the room and turns the head 30 degrees.</summary>
            public string StepAndTurnHead()
            {
                // Records the player's position and the camera's offset from it before the move.
                Vector3 start = player.transform.position, offset = Cam.position - start;
                // The head moves from x 0.1 to 0.5 (0.4 m) and from yaw 10 to 40 (30 degrees).
                Head(0.5f, 1.7f, 0.1f, 40f);
                RunFrames(3);
                // Returns player yaw, camera yaw, the player's horizontal travel and the
                // horizontal change in the camera's offset. The expected "30.00 30.00 0.40 0.00"
                // means the character follows the head fully and the camera stays at the same
                // offset.
                return F(Yaw(player.transform), Yaw(Cam), Flat(player.transform.position - start), Flat(Cam.position - player.transform.position - offset));
            }

            /// <summary>Headset centred over the character, facing its way; body scale; eye height.</summary>
            public string Calibration() => F(Flat(Cam.position - player.transform.position), Yaw(Cam) - Yaw(player.transform), VRPlayer.playerRagdollGO.transform.localScale.y, Cam.position.y);

            public string SitDown()
            {
                // Seated mode with the head lowered to 1.1 m; the test expects body scale 1.00 and
                // eye height 1.58, against 1.07 and 1.70 standing.
                _7DVRConfig.SetSeatedModeEnabled(true);
                Head(0.1f, 1.1f, 0.1f, 10f);
                RunFrames(2);
                return Calibration();
            }

            public string Pointers()
            {
                RigFixture.Pose(SteamVR_Input_Sources.RightHand, new Vector3(0.3f, 1.2f, 0.4f));
                RunFrames(1);
                VRUniversalPointer left = VRPlayer.leftPointer, right = VRPlayer.rightPointer;
                string parts = (left.gameObject == VRPlayer._leftHand.gameObject) + " " + (right.gameObject == VRPlayer._rightHand.gameObject) + " "
                    + left.steamLaserPointer.holder.transform.parent.name + " " + (right.vrCursor != null) + " " + F(Flat(right.transform.localPosition - new Vector3(0.3f, 0f, 0.4f)));
                Color playing = right.steamLaserPointer.color;
                Cursor.visible = true;
                RunFrames(1);
                Color menu = right.steamLaserPointer.color;
                Cursor.visible = false;
                // With the weapon pointer off, the right laser's alpha is expected to reach 0.
                _7DVRConfig.SetWeaponPointerEnabled(false);
                RunFrames(1);
                return parts + " " + (playing == VRUniversalPointer.LASERPOINTER_DEFAULT_COLOR) + " " + (menu == VRUniversalPointer.LASERPOINTER_MENU_COLOR) + " " + F(right.steamLaserPointer.color.a);
            }

            public string Turn()
            {
                // Snap turns of 30 degrees: right, right, left leaves a net 30 for the player and
                // the camera.
                _7DVRConfig.SetSnapTurnAngle(30f);
                RigFixture.Press(SteamVR_Actions.main_snapTurnRightAction);
                RigFixture.Press(SteamVR_Actions.main_snapTurnRightAction);
                RigFixture.Press(SteamVR_Actions.main_snapTurnLeftAction);
                string snap = F(Yaw(player.transform), Yaw(Cam));
                _7DVRConfig.SetTurnMode("Smooth");
                _7DVRConfig.SetSmoothTurnSpeed(90f);
                // In smooth mode the snap press is expected to add nothing. Half deflection at 90
                // degrees per second for one second adds 45, so 30 becomes 75.
                RigFixture.Press(SteamVR_Actions.main_snapTurnRightAction);
                SteamVR_Actions.main_SmoothTurnAction.SetAxis(SteamVR_Input_Sources.RightHand, new Vector2(0.5f, 0f));
                RunFrames(60);
                SteamVR_Actions.main_SmoothTurnAction.SetAxis(SteamVR_Input_Sources.RightHand, Vector2.zero);
                RunFrames(1);
                return snap + " " + F(Yaw(player.transform), Yaw(Cam));
            }

            /// <summary>
            /// Reads the vignette's aperture from its renderer's material; 1 means fully open.
            /// </summary>
            float Aperture() => VRPlayer.cameraVignetteManager.GetComponentInChildren<MeshRenderer>().material.GetFloat("_ApertureSize");

            /// <summary>The aperture while walking (after 0.1 s and 1 s), then 1 s after stopping.</summary>
            public string Walk(string vignette)
            {
                _7DVRConfig.SetComfortEnableVignette(vignette);
                // Full forward stick on the left hand; the aperture is read after 8 and 62 frames,
                // then 62 frames after release.
                SteamVR_Actions.main_moveAction.SetAxis(SteamVR_Input_Sources.LeftHand, new Vector2(0f, 1f));
                RunFrames(8);
                float early = Aperture();
                RunFrames(54);
                float moving = Aperture();
                SteamVR_Actions.main_moveAction.SetAxis(SteamVR_Input_Sources.LeftHand, Vector2.zero);
                RunFrames(62);
                return F(early, moving, Aperture());
            }

            /// <summary>The cursor wandered off the 1920x1080 window; the next controller action sends a key.</summary>
            public string CursorAfterInput(int x, int y)
            {
                // The wrap subtracts the window size: (2500, 1300) becomes (580, 220), and x equal
                // to the width, 1920, becomes 0.
                MouseOperations.SetCursorPosition(x, y);
                RigFixture.Press(SteamVR_Actions.main_jumpAction);
                MouseOperations.MousePoint p = MouseOperations.GetCursorPosition();
                return p.X + " " + p.Y;
            }
        }

        /// <summary>
        /// Returns a host already playing; the caller disposes it with using.
        /// </summary>
        static Isolated<RigScenario> Playing()
        {
            var host = new Isolated<RigScenario>();
            host.Value.Play(TestHost.NewGameFolder());
            return host;
        }

        [Fact]
        public void PlaceholderPrefabLeavesTheGameViewWithOneErrorAndNoException()
        {
            using (var host = new Isolated<RigScenario>())
                Assert.Equal("True True 1 0", host.Value.PlaceholderRig(TestHost.NewGameFolder()));
        }

        [Fact]
        public void RigFollowsTheHeadsetAndDrivesTheCharacter()
        {
            using (var host = Playing())
            {
                Assert.True(host.Value.RigRidesPlayer());
                Assert.Equal("30.00 30.00 0.40 0.00", host.Value.StepAndTurnHead());
            }
        }

        [Fact]
        public void CalibrationRecentersAndSizesStandingAndSeated()
        {
            using (var host = Playing())
            {
                Assert.Equal("0.00 0.00 1.07 1.70", host.Value.Calibration());
                Assert.Equal("0.00 0.00 1.00 1.58", host.Value.SitDown());
            }
        }

        [Fact]
        public void HandsCarryPointersWhoseColourFollowsMenuAndWeaponSetting()
        {
            using (var host = Playing())
                Assert.Equal("True True playerLeftLaserRotater True 0.00 True True 0.00", host.Value.Pointers());
        }

        [Fact]
        public void SnapAndSmoothTurningUseTheSettings()
        {
            using (var host = Playing())
                Assert.Equal("30.00 30.00 75.00 75.00", host.Value.Turn());
        }

        [Fact]
        public void VignetteEasesInWhileWalkingAndOutAfter()
        {
            // Each Playing starts a fresh game, so the disabled run does not inherit the first
            // run's vignette state.
            using (var host = Playing())
                Assert.Equal("0.90 0.60 1.00", host.Value.Walk("Enabled For All Movement"));
            using (var host = Playing())
                Assert.Equal("1.00 1.00 1.00", host.Value.Walk("Disabled"));
        }

        [Fact]
        public void CursorOutsideTheWindowIsWrappedBackIn()
        {
            using (var host = Playing())
            {
                Assert.Equal("580 220", host.Value.CursorAfterInput(2500, 1300));
                Assert.Equal("0 1079", host.Value.CursorAfterInput(1920, 1079));
            }
        }
    }
}
