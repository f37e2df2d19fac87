using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Valve.VR;
using Xunit;
using _fenneTo.Utilities;
using _fenneTo.VRCore;
using _fenneTo.VRCore.Network;

namespace fenneTo.Tests
{
    public class BodyTests
    {
        static string F(params float[] values) => string.Join(" ", values.Select(v => v.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)));

        // The VR player in a game (RigFixture's rig and body), headset at 1.8 m.
        public class Body : TestHost
        {
            EntityPlayerLocal player;
            readonly StringWriter log = new StringWriter();
            public string Log => log.ToString();
            static Transform Cam => VRPlayer._vrCam.transform;
            static Transform Rig => VRPlayer.instance.transform;
            static float Pitch(Transform t) => Mathf.DeltaAngle(0f, t.eulerAngles.x);
            static float Flat(Vector3 a, Vector3 b) => new Vector2(a.x - b.x, a.z - b.z).magnitude;
            static void Pose(SteamVR_Input_Sources device, float x, float y, float z) => RigFixture.Pose(device, new Vector3(x, y, z));

            public void Play()
            {
                Console.SetOut(log);
                string root = NewGameFolder();
                RigFixture.SupplyRig(root);
                Pose(SteamVR_Input_Sources.Head, 0f, 1.8f, 0f);
                Start(root, modEnabled: true, vrPlayer: true);
                player = RigFixture.StartGame();
                Cursor.visible = false;
                RunFrames(70);
            }

            // Hand raised 0.2 m: its IK target's rise; the body's hand and head off their targets; the head's scale.
            public string Reach()
            {
                var ik = VRPlayer.playerVRIK;
                Pose(SteamVR_Input_Sources.RightHand, 0.3f, 1.2f, 0.4f);
                RunFrames(1);
                float before = ik.solver.rightArm.target.position.y;
                Pose(SteamVR_Input_Sources.RightHand, 0.3f, 1.4f, 0.4f);
                RunFrames(1);
                return F(ik.solver.rightArm.target.position.y - before, (ik.references.rightHand.position - ik.solver.rightArm.target.position).magnitude,
                    (ik.references.head.position - ik.solver.spine.headTarget.position).magnitude, ik.references.head.localScale.x);
            }

            // The body pushed 0.5 m off (as an animation would): its feet off from under the head on leaving the ground,
            // 0.5 s later, then after 1 s on the ground; the animator each time.
            public string Walk()
            {
                Transform body = VRPlayer.playerRagdollGO.transform, head = VRPlayer.playerVRIK.solver.spine.headTarget;
                float Off() => Flat(body.position, head.position);
                body.position += new Vector3(0.5f, 0f, 0f);
                player.onGround = false;
                RunFrames(1);
                float start = Off();
                RunFrames(30);
                string air = F(start, Off()) + " " + VRPlayer.fullBodyAnimator.enabled;
                player.onGround = true;
                RunFrames(60);
                return air + " " + F(Off()) + " " + VRPlayer.fullBodyAnimator.enabled;
            }

            static EntityVehicle Car(string name)
            {
                var car = new GameObject(name).AddComponent<EntityVehicle>();
                car.transform.position = new Vector3(5f, 0f, 5f);
                car.transform.eulerAngles = new Vector3(15f, 30f, 0f);
                var seat = car.vehicle.GetPropertiesForClass("seat0").Values;
                (seat["position"], seat["rotation"]) = ("0.3, 0.5, 0.2", "-20, 0, 0");
                return car;
            }

            // In a car pitched 15 degrees, seat leaning back 20: the body at the seat; the view's pitch without the seat tilt, then
            // level; inventory kept; the stick drives; use passes, not with a menu's cursor; got out; weapons off: inventory kept.
            public string Ride()
            {
                EntityVehicle car = Car("Car");
                Inventory inventory = player.inventory;
                player.AttachToEntity(car);
                RunFrames(2);
                Vector3 seat = VRPlayer.playerGraphicsGO.transform.localPosition;
                string s = F(seat.x, seat.y, seat.z, Pitch(Rig));
                _7DVRConfig.SetVehicleComfortCameraLock(true);
                RunFrames(1);
                s += " " + F(Pitch(Rig), Pitch(Cam)) + " " + (player.inventory == inventory);
                SteamVR_Actions.main_moveAction.SetAxis(SteamVR_Input_Sources.LeftHand, new Vector2(0f, 1f));
                RunFrames(1);
                SteamVR_Actions.main_moveAction.SetAxis(SteamVR_Input_Sources.LeftHand, Vector2.zero);
                s += " " + F(car.movementInput.moveForward) + " " + (player.AttachedToEntity == car) + " " + player.inventory.Execute(0, true);
                Cursor.visible = true;
                s += " " + player.inventory.Execute(0, true);
                Cursor.visible = false;
                player.SendDetach();
                RunFrames(2);
                s += " " + (Rig.parent == player.transform) + " " + F(Pitch(player.transform), Pitch(Rig));
                _7DVRConfig.SetAllowWeaponsInVehicles(false);
                player.AttachToEntity(Car("Car2"));
                return s + " " + (player.inventory == inventory);
            }

            // On a client: position packages sent in a frame as a passenger (another player drives), then as the driver.
            public string Sent()
            {
                EntityVehicle car = Car("Car0");
                player.AttachToEntity(car);
                ConnectionManager net = ConnectionManager.Instance;
                (net.IsServer, net.IsClient, net.serverInbox) = (false, true, new NetInbox());
                int Count(bool passenger)
                {
                    car.isEntityRemote = passenger;
                    RunFrames(1);
                    return Enumerable.Range(0, 99).Select(_ => net.serverInbox.Next()).TakeWhile(p => p != null).Count(p => p is NetPackageEntityPosAndRot);
                }
                string s = Count(true) + " " + Count(false);
                (net.IsServer, net.IsClient) = (true, false);
                player.SendDetach();
                RunFrames(1);
                return s;
            }

            string View() => (Rig.parent == player.transform ? "body" : Rig.parent.name) + " " + VRPlayer.playerVRIK.enabled + " " + F(VRPlayer.playerVRIK.references.head.localScale.x);

            // A 2 s stun (the headset stepping 0.3 m meanwhile), then death and respawn: where the view is, the IK, the head;
            // the character's move; the headset over the character after. Then a stun while seated: out of the car.
            public string Fall()
            {
                Vector3 start = player.transform.position;
                var stun = new DamageResponse { Strength = 10, Stun = EnumEntityStunType.Kneel, StunDuration = 2f };
                player.ProcessDamageResponseLocal(stun);
                RunFrames(2);
                Pose(SteamVR_Input_Sources.Head, 0.3f, 1.8f, 0f);
                RunFrames(2);
                string s = View() + " " + F((player.transform.position - start).magnitude);
                RunFrames(120);
                s += " | " + View();
                player.ProcessDamageResponseLocal(new DamageResponse { Strength = 200 });
                RunFrames(60);
                s += " | " + View();
                player.Health = 100;
                RunFrames(2);
                s += " | " + View() + " " + F(Flat(Cam.position, player.transform.position));
                player.AttachToEntity(Car("Car"));
                RunFrames(2);
                player.ProcessDamageResponseLocal(stun);
                return s + " | " + (player.AttachedToEntity == null);
            }
        }

        static Isolated<Body> Playing()
        {
            var host = new Isolated<Body>();
            host.Value.Play();
            return host;
        }

        [Fact]
        public void BodyReachesForTheHandsHidesItsHeadAndWalksAfterTheHeadOnTheGround()
        {
            using (var host = Playing())
            {
                Assert.Equal("0.20 0.00 0.00 0.00", host.Value.Reach());
                Assert.Equal("0.48 0.48 False 0.00 True", host.Value.Walk());
                Assert.DoesNotContain("Exception", host.Value.Log);
            }
        }

        [Fact]
        public void SeatedTheViewDropsTheSeatTiltCanKeepLevelAndWeaponsWork()
        {
            using (var host = Playing())
            {
                Assert.Equal("0 1", host.Value.Sent());
                Assert.Equal("0.30 0.50 0.20 15.00 0.00 0.00 True 1.00 True True False True 0.00 0.00 False", host.Value.Ride());
                Assert.DoesNotContain("Exception", host.Value.Log);
            }
        }

        [Fact]
        public void RagdollAndDeathLookOnFromOutsideTheBodyUntilItGetsUpOrRespawns()
        {
            using (var host = Playing())
            {
                Assert.Equal("astralProjectionCameraSpot False 1.00 0.00 | body True 0.00 | astralProjectionCameraSpot False 1.00 | body True 0.00 0.00 | True", host.Value.Fall());
                Assert.DoesNotContain("Exception", host.Value.Log);
            }
        }

        // One player's game (NetworkTests.Side), and what the test needs of other players' games.
        public class Remote : NetworkTests.Side
        {
            static EntityPlayer Other(int id) => VRPlayer.GetOtherPlayer(id);

            // Player id says hello over chat, as its game does once in the world.
            public void Hello(int id) => Inbox.Post(new NetPackageSimpleChat().Setup("P" + id + VRNetManager.VR_HELLO_HEADER + id + " (P" + id + VRNetManager.VR_HELLO_FOOTER_VRPLAYER));

            // The game has not spawned that player's body yet, or spawns it.
            public void Spawned(int id, bool spawned)
            {
                Transform body = RigFixture.Node(Other(id).transform, "Graphics/Model/PlayerRagdoll");
                if (!spawned) { UnityEngine.Object.DestroyImmediate(body.gameObject); return; }
                RigFixture.Node(body, "Origin/Hips/Head");
                body.gameObject.AddComponent<Animator>();
            }

            // What player from sends arrives again as sent by player copy (a second VR player posing alike).
            public void Echo(int from, int copy)
            {
                foreach (NetPackage package in Enumerable.Range(0, 1000).Select(_ => Inbox.Next()).TakeWhile(p => p != null).ToList())
                {
                    Inbox.Post(package);
                    if (!(package is NetPackageSimpleChat chat) || !chat.msg.StartsWith(VRNetManager.VR_DATA_HEADER)) continue;
                    byte[] data = Convert.FromBase64String(chat.msg.Substring(VRNetManager.VR_DATA_HEADER.Length));
                    if (BitConverter.ToInt32(data, 4) != from) continue;
                    BitConverter.GetBytes(copy).CopyTo(data, 4);
                    Inbox.Post(new NetPackageSimpleChat().Setup(VRNetManager.VR_DATA_HEADER + Convert.ToBase64String(data)));
                }
            }

            public bool HasIK(int id) => VRPlayer.otherVRPlayers[id].vrik != null;

            // The player holds an item (the game shows its model in the entity's hand): its distance from the VR hand's hold.
            public float Hold(int id)
            {
                EntityPlayer other = Other(id);
                Transform item = new GameObject("item").transform;
                item.SetParent(other.transform, false);
                other.inventory.itemTransforms[other.inventory.holdingItemIdx] = item;
                RunFrames(2);
                return (item.position - VRPlayer.otherVRPlayers[id].heldItemLocationOnVRIKTarget.transform.position).magnitude;
            }

            public void Dies(int id, bool dead) => Other(id).Health = dead ? 0 : 100;
        }

        static void Frames(int count, Isolated<NetworkTests.Side> vr, Isolated<Remote> ally, Action between = null)
        {
            for (int i = 0; i < count; i++)
            {
                vr.Value.RunFrames(1);
                between?.Invoke();
                ally.Value.RunFrames(1);
            }
        }

        // A VR host (171), an Ally client (172), a third player (173) in both worlds; played until 171's avatar may have its IK.
        static (Isolated<NetworkTests.Side>, Isolated<Remote>) Pair(Action<Remote> before = null)
        {
            var vr = new Isolated<NetworkTests.Side>();
            var ally = new Isolated<Remote>();
            int[] all = { 171, 172, 173 };
            vr.Value.Join(true, 171, all, null);
            ally.Value.Join(false, 172, all, vr.Value.Inbox);
            vr.Value.AddClient(172, ally.Value.Inbox);
            before?.Invoke(ally.Value);
            Frames(80, vr, ally);
            ally.Value.Wait(6f);
            Frames(2, vr, ally);
            return (vr, ally);
        }

        // 173 registers first; its body is not there yet, then it is and it poses as 171 does, empty-handed. 171 holds an item.
        [Fact]
        public void ASecondVRPlayerIsNotIgnoredWhenTheFirstHasNoBodyYetOrNothingInHand()
        {
            var (vr, ally) = Pair(a => { a.Hello(173); a.Spawned(173, false); });
            using (vr)
            using (ally)
            {
                Assert.True(ally.Value.HasIK(171));
                Assert.False(ally.Value.HasIK(173));
                ally.Value.Spawned(173, true);
                Frames(2, vr, ally, () => ally.Value.Echo(171, 173));
                ally.Value.Wait(6f);
                Frames(400, vr, ally, () => ally.Value.Echo(171, 173));
                Assert.True(ally.Value.HasIK(173));
                Assert.True(ally.Value.Hold(171) < 1e-3f);
                Assert.DoesNotContain("Exception", ally.Value.Log);
            }
        }

        [Fact]
        public void AnotherPlayersAvatarLetsGoOfItsIKWhileDeadAndTakesItBackAfterRespawn()
        {
            var (vr, ally) = Pair();
            using (vr)
            using (ally)
            {
                Assert.True(ally.Value.HasIK(171));
                ally.Value.Dies(171, true);
                Frames(2, vr, ally);
                Assert.False(ally.Value.HasIK(171));
                ally.Value.Dies(171, false);
                Frames(2, vr, ally);
                ally.Value.Wait(6f);
                Frames(2, vr, ally);
                Assert.True(ally.Value.HasIK(171));
                Assert.DoesNotContain("Exception", ally.Value.Log);
            }
        }
    }
}
