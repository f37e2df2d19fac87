/*
 * Tests how VR data reaches other players by running each player's game in its own Isolated Side
 * with a ConnectionManager. A client side is given the server side's inbox, and the server side
 * registers each client's inbox with AddClient, so messages move only through those inboxes as
 * frames run. Pair() joins a VR host and a flat client and runs 80 frames so both exchange hellos;
 * tests then compare registrations, chat, poses and stats. VR data travels as chat packages whose
 * text is VR_DATA_HEADER followed by base64, which TruncateNextMessage cuts. Each side captures
 * its console output so tests can assert no "Exception" was printed.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Valve.VR;
using Xunit;
using _fenneTo.VRCore;
using _fenneTo.VRCore.Network;

namespace fenneTo.Tests
{
    public class NetworkTests
    {
        // One player's game in its own AppDomain (as on its own machine): the plug-in, a ConnectionManager, a World of every player.
        public class Side : TestHost
        {
            /// <summary>
            /// Receives this side's console output from Join onward; Log returns it.
            /// </summary>
            private readonly StringWriter _log = new StringWriter();
            /// <summary>
            /// Set in Join; Inbox, AddClient and TruncateNextMessage need Join to have run.
            /// </summary>
            private ConnectionManager _net;

            public NetInbox Inbox => _net.inbox;
            public string Log => _log.ToString();

            // The VR player (id 171) brings the rig and body of RigFixture; the others are flat players.
            public void Join(bool vrPlayer, int localId, int[] playerIds, NetInbox server)
            {
                Console.SetOut(_log);
                string root = NewGameFolder();
                if (vrPlayer)
                {
                    RigFixture.SupplyRig(root);
                    MoveHeadset(0f, 1.7f, 0f, 0f);
                }
                Start(root, modEnabled: true, vrPlayer: vrPlayer);
                // Cleared after Start, so Log holds only output from the network phase on.
                _log.GetStringBuilder().Clear();
                _net = new GameObject("ConnectionManager").AddComponent<ConnectionManager>();
                // A side is the server when no server inbox is given; a client keeps the server's
                // inbox to send through.
                _net.IsServer = server == null;
                _net.IsClient = server != null;
                _net.serverInbox = server;
                // The VR side's game comes from RigFixture with its own local player; a flat side
                // starts an empty world and adds its local player in the loop below.
                if (vrPlayer) RigFixture.StartGame();
                else GameManager.Instance.StartGame(new World());
                // Every other id becomes a remote player; the local id adds a local player only on
                // a flat side.
                foreach (int id in playerIds)
                    if (id != localId) GameManager.Instance.World.AddPlayer(RemotePlayer(id));
                    else if (!vrPlayer) GameManager.Instance.World.AddPlayer(LocalPlayer(id));
            }

            /// <summary>
            /// Used on the server side: registers a client's entity id with the inbox that client
            /// reads.
            /// </summary>
            public void AddClient(int entityId, NetInbox inbox) => _net.Clients.Add(new ClientInfo { entityId = entityId, inbox = inbox });

            private static EntityPlayerLocal LocalPlayer(int id)
            {
                EntityPlayerLocal player = new GameObject("Player").AddComponent<EntityPlayerLocal>();
                player.entityId = id;
                // Named "P" plus the id, which the hello chat shows, e.g. "#172 (P172)".
                player.entityName = "P" + id;
                player.cameraTransform = new GameObject("Camera").transform;
                player.cameraTransform.SetParent(player.transform, false);
                player.cameraTransform.gameObject.AddComponent<Camera>();
                return player;
            }

            // A remote player as the game spawns it: Physics beside the entity, a ragdoll model with bones under Graphics.
            private static EntityPlayer RemotePlayer(int id)
            {
                // Root Player_id holds Physics and Entity side by side; under Entity,
                // Graphics/Model carries the EModelBase, and PlayerRagdoll carries an Animator and
                // an Origin/Hips/Head chain.
                Transform root = new GameObject("Player_" + id).transform;
                new GameObject("Physics").transform.SetParent(root, false);
                EntityPlayer player = new GameObject("Entity").AddComponent<EntityPlayer>();
                player.transform.SetParent(root, false);
                player.entityId = id;
                player.entityName = "P" + id;
                Transform model = Child(Child(player.transform, "Graphics"), "Model");
                player.emodel = model.gameObject.AddComponent<EModelBase>();
                Transform ragdoll = Child(model, "PlayerRagdoll");
                ragdoll.gameObject.AddComponent<Animator>();
                Child(Child(Child(ragdoll, "Origin"), "Hips"), "Head");
                return player;
            }

            /// <summary>
            /// Creates a named child under parent, keeping its local position (worldPositionStays
            /// false).
            /// </summary>
            private static Transform Child(Transform parent, string name)
            {
                Transform child = new GameObject(name).transform;
                child.SetParent(parent, false);
                return child;
            }

            public void Wait(float seconds)
            {
                // Runs frames of 0.1 seconds until the total reaches seconds, so Wait(6f) is about
                // 60 frames.
                for (float t = 0f; t < seconds; t += 0.1f) EngineLoop.RunFrame(0.1f);
            }

            /// <summary>
            /// A copy of the ids of other VR players this side has registered.
            /// </summary>
            public int[] Registered() => VRNetManager.otherVRPlayersList.ToArray();

            public bool ChatContains(string text) => GameManager.Instance.chatMessages.Any(m => m.Contains(text));

            // Head, left and right hand IK targets of the local avatar, each as position then euler angles.
            public float[] LocalPose() => Pose(VRPlayer.playerVRIK.solver.spine.headTarget, VRPlayer.playerVRIK.solver.leftArm.target, VRPlayer.playerVRIK.solver.rightArm.target);

            private static float[] Pose(params Transform[] targets) =>
                targets.SelectMany(t => new[] { t.position, t.eulerAngles }).SelectMany(v => new[] { v.x, v.y, v.z }).ToArray();

            public void MoveHeadset(float x, float y, float z, float yaw) => RigFixture.Pose(SteamVR_Input_Sources.Head, new Vector3(x, y, z), yaw);

            // What the hand switch and a recalibration send (frames keep the right hand unless a debug flag allows the left).
            public void SendHandAndHeight(bool leftHanded, float heightScale)
            {
                VRNetManager.SendStatUpdate(VRNetManager.VRStatToChange.VRLeftHanded, leftHanded);
                VRNetManager.SendStatUpdate(VRNetManager.VRStatToChange.VRPlayerHeightScale, heightScale);
            }

            // The other player's pose as received, then as its avatar's IK head target holds it.
            public float[] ReceivedPose(int id)
            {
                VRPlayer.OtherPlayerVRData data = VRPlayer.otherVRPlayers[id];
                // Twenty-four floats: the received head, left and right hand, then the avatar's IK
                // head target; the pose test expects the first 18 to match the sender's LocalPose
                // and the last six to match its head, within 1e-3.
                return Pose(data.receivedHeadGO.transform, data.receivedLeftArmGO.transform, data.receivedRightArmGO.transform, data.vrik.solver.spine.headTarget);
            }

            /// <summary>
            /// Returns the same scale twice, to match HandAndHeight's last two values when the
            /// ragdoll's y scale equals the stored height scale.
            /// </summary>
            public string HeightScale() => VRPlayer.playerHeightScale + " " + VRPlayer.playerHeightScale;

            public string HandAndHeight(int id)
            {
                VRPlayer.OtherPlayerVRData data = VRPlayer.otherVRPlayers[id];
                // Left-handed flag, stored height scale, and the ragdoll's y scale.
                return data.leftHanded + " " + data.playerHeightScale + " " + data.playerRagdollGO.transform.localScale.y;
            }

            // Cuts the last bytes off the next VRDATA message waiting in this side's inbox.
            public void TruncateNextMessage(int bytes)
            {
                // The next package must be chat, and bytes must not exceed its decoded length; the
                // shortened message is re-encoded with the header and posted back to this inbox.
                NetPackageSimpleChat package = (NetPackageSimpleChat)Inbox.Next();
                byte[] data = Convert.FromBase64String(package.msg.Substring(VRNetManager.VR_DATA_HEADER.Length));
                package.msg = VRNetManager.VR_DATA_HEADER + Convert.ToBase64String(data, 0, data.Length - bytes);
                Inbox.Post(package);
            }
        }

        /// <summary>
        /// The VR player is 171, the id RigFixture's player has, so the chat shows "#171 (Player)".
        /// </summary>
        private const int Vr = 171, Ally = 172, Third = 173;

        /// <summary>
        /// Each round runs one frame on every side in the order given.
        /// </summary>
        private static void Frames(int count, params Isolated<Side>[] sides)
        {
            for (int i = 0; i < count; i++)
                foreach (var side in sides) side.Value.RunFrames(1);
        }

        // A VR host and an Ally client play: once loaded, each says hello and answers the other's.
        private static (Isolated<Side> vr, Isolated<Side> ally) Pair()
        {
            var vr = new Isolated<Side>();
            var ally = new Isolated<Side>();
            // The VR host joins with no server inbox; the ally joins as its client with the host's
            // inbox, and the host then registers the ally's inbox.
            vr.Value.Join(true, Vr, new[] { Vr, Ally }, null);
            ally.Value.Join(false, Ally, new[] { Vr, Ally }, vr.Value.Inbox);
            vr.Value.AddClient(Ally, ally.Value.Inbox);
            // 80 frames on both sides, enough for the hellos in the tests that follow.
            Frames(80, vr, ally);
            return (vr, ally);
        }

        [Fact]
        public void VRPlayerAndAllyExchangeHellosAndRegisterEachOther()
        {
            var (vr, ally) = Pair();
            using (vr)
            using (ally)
            {
                // Each side has registered only the other, and each shows the other's hello in
                // chat.
                Assert.Equal(new[] { Ally }, vr.Value.Registered());
                Assert.Equal(new[] { Vr }, ally.Value.Registered());
                Assert.True(vr.Value.ChatContains("#172 (P172) is a VR ally!"));
                Assert.True(ally.Value.ChatContains("#171 (Player) is a VR player!"));
                Assert.DoesNotContain("Exception", vr.Value.Log + ally.Value.Log);
            }
        }

        [Fact]
        public void PoseOfTheVRPlayerArrivesDecodedAtItsAvatarsIKWithoutShowingAsChat()
        {
            var (vr, ally) = Pair();
            using (vr)
            using (ally)
            {
                // The other player's avatar gets its IK a few seconds after the first pose.
                ally.Value.Wait(6f);
                // The headset moves and turns 25 degrees; two frames let the pose be sent and
                // received.
                vr.Value.MoveHeadset(0.3f, 1.6f, 0.2f, 25f);
                Frames(2, vr, ally);

                float[] sent = vr.Value.LocalPose(), received = ally.Value.ReceivedPose(Vr);
                float[] expected = sent.Concat(sent.Take(6)).ToArray();
                for (int i = 0; i < expected.Length; i++)
                    Assert.True(Math.Abs(expected[i] - received[i]) < 1e-3f, i + ": " + expected[i] + " != " + received[i]);
                // The VR data message must not appear among the chat messages.
                Assert.False(ally.Value.ChatContains(VRNetManager.VR_DATA_HEADER));
                Assert.DoesNotContain("Exception", vr.Value.Log + ally.Value.Log);
            }
        }

        [Fact]
        public void StatChangesUpdateTheOtherSidesDataAndABogusHeightResetsToOne()
        {
            var (vr, ally) = Pair();
            using (vr)
            using (ally)
            {
                // Before any change the ally holds not left-handed and the VR side's own height
                // scale.
                Assert.Equal("False " + vr.Value.HeightScale(), ally.Value.HandAndHeight(Vr));
                vr.Value.SendHandAndHeight(true, 1.25f);
                ally.Value.RunFrames(1);
                Assert.Equal("True 1.25 1.25", ally.Value.HandAndHeight(Vr));

                // A height scale of 0.1 is expected to be replaced by 1, both stored and on the
                // ragdoll.
                vr.Value.SendHandAndHeight(false, 0.1f);
                ally.Value.RunFrames(1);
                Assert.Equal("False 1 1", ally.Value.HandAndHeight(Vr));
            }
        }

        [Fact]
        public void TruncatedMessageIsRejectedWithoutExceptionAndTheNextOneStillApplies()
        {
            var (vr, ally) = Pair();
            using (vr)
            using (ally)
            {
                string before = ally.Value.HandAndHeight(Vr);
                vr.Value.SendHandAndHeight(true, 1.5f);
                // Both messages from SendHandAndHeight are cut, one by 1 byte and one by 2, before
                // the ally reads them.
                ally.Value.TruncateNextMessage(1);
                ally.Value.TruncateNextMessage(2);
                ally.Value.RunFrames(1);
                // Nothing applied from the cut messages, and nothing logged as an exception.
                Assert.Equal(before, ally.Value.HandAndHeight(Vr));
                Assert.DoesNotContain("Exception", ally.Value.Log);

                // The same values resent whole do apply.
                vr.Value.SendHandAndHeight(true, 1.5f);
                ally.Value.RunFrames(1);
                Assert.Equal("True 1.5 1.5", ally.Value.HandAndHeight(Vr));
            }
        }

        [Fact]
        public void ClientMessagesReachAThirdPlayerThroughTheHostsRelay()
        {
            using (var host = new Isolated<Side>())
            using (var vr = new Isolated<Side>())
            using (var third = new Isolated<Side>())
            {
                int[] all = { Vr, Ally, Third };
                // Here the host is the flat Ally (172); the VR player and Third are both its
                // clients.
                host.Value.Join(false, Ally, all, null);
                vr.Value.Join(true, Vr, all, host.Value.Inbox);
                third.Value.Join(false, Third, all, host.Value.Inbox);
                host.Value.AddClient(Vr, vr.Value.Inbox);
                host.Value.AddClient(Third, third.Value.Inbox);
                Frames(80, host, vr, third);
                // The VR client has registered both others, sorted because the order isn't fixed.
                Assert.Equal(new[] { Ally, Third }, vr.Value.Registered().OrderBy(i => i));
                Assert.Contains(Vr, third.Value.Registered());

                vr.Value.SendHandAndHeight(true, 1.3f);
                // One host frame relays the VR client's stats, and one frame on Third applies
                // them.
                host.Value.RunFrames(1);
                third.Value.RunFrames(1);
                Assert.Equal("True 1.3 1.3", third.Value.HandAndHeight(Vr));
            }
        }
    }
}
