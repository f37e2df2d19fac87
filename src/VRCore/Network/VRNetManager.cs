/*
 * Carries VR pose and settings data between players by riding on the game's simple chat packages.
 * Outgoing data is written field by field into the one shared SafeMemoryStream, then
 * SendVRDATAMessage Base64-encodes it behind the VRDATA: header, sends it and clears the stream.
 * Incoming payloads reach DecodeMessage without the header; it loads them into the same stream,
 * reads a leading message-type int and dispatches to the matching Receive method, which must read
 * fields in exactly the order its Send counterpart wrote them. The plain-text hello line is
 * broadcast to all players, while VRDATA messages go only to the ids registered in
 * otherVRPlayersList.
 */
using System;
using System.Collections.Generic;
using _fenneTo.Utilities;
using UnityEngine;

namespace _fenneTo.VRCore.Network
{
    public static class VRNetManager
    {
        //Tags to make sure the message is really from a 7DTDVR player
        public static readonly string VR_DATA_HEADER = "VRDATA:";
        /// <summary>
        /// Length of the data header, 7 characters, usable to cut the prefix off a received chat
        /// line before Base64 decoding.
        /// </summary>
        public static readonly int VR_DATA_HEADER_SIZE = VR_DATA_HEADER.Length;
        /// <summary>
        /// A hello line is built as header + entity id + " (" + entity name + one of the two
        /// footers, e.g. " says that Player #42 (name) is a VR player!"; the footer tells a VR
        /// player from an ally.
        /// </summary>
        public static readonly string VR_HELLO_HEADER = " says that Player #";
        public static readonly string VR_HELLO_FOOTER_VRPLAYER = ") is a VR player!";
        public static readonly string VR_HELLO_FOOTER_VRALLY = ") is a VR ally!";

        /// <summary>
        /// The stream serves both directions: Send methods append to it and SendVRDATAMessage
        /// empties it, while DecodeMessage refills and empties it, so a send must finish before a
        /// decode starts.
        /// </summary>
        private static SafeMemoryStream safeStream = new SafeMemoryStream(); //Making one big stream instead of using messages to save overhead

        /// <summary>
        /// Target list for every non-broadcast message; RegisterOtherVRPlayer adds ids without
        /// duplicates and nothing here removes them.
        /// </summary>
        public static List<int> otherVRPlayersList = new List<int>(); //This list is persistent from match to match to save on sends
        /// <summary>
        /// Rebuilt from scratch on every broadcast in SendMessage.
        /// </summary>
        public static List<int> allPlayersList = new List<int>(); //We keep this one just to avoid unnecessary re-allocations

        /// <summary>
        /// Helper objects created on first use in SendVRIKUpdate and reparented to the current
        /// vehicle each call, so world poses can be read back in vehicle-local space.
        /// </summary>
        public static GameObject vehicleVRIKLocalHeadTarget;
        public static GameObject vehicleVRIKLocalLeftArmTarget;
        public static GameObject vehicleVRIKLocalRightArmTarget;
        public static GameObject heldItemLocationOnVRIKTarget;
        public static GameObject propItemLocationOnVRIKTarget;

        /// <summary>
        /// Written as the first int of every VRDATA payload; members take implicit values 0 to 3,
        /// so their order is part of the wire format shared by sender and receiver.
        /// </summary>
        private enum VRDATAMessageTypeEnum
        {
            VRReturnHello
            ,VRIKUpdate
            ,VRHeldItemTranformUpdate
            ,VRChangeStat
        }

        /// <summary>
        /// Sent as an int after the entity id; each member carries its own value type: bool for
        /// handedness, float for height scale, Vector3 for origin position.
        /// </summary>
        public enum VRStatToChange
        {
            VRLeftHanded
            ,VRPlayerHeightScale
            ,VRPlayerOriginPosition
        }

        /// <summary>
        /// Sent as plain chat text rather than a VRDATA payload, so players not yet registered can
        /// still see it; the footer depends on whether this client itself runs in VR.
        /// </summary>
        public static void BroadcastVRHello()
        {
            string sayHelloMsg;

            if (_7DVRConfig.VRPlayer())
            {
                sayHelloMsg = VR_HELLO_HEADER + VRPlayer._playerCharacter.entityId.ToString() + " (" + VRPlayer._playerCharacter.entityName + VR_HELLO_FOOTER_VRPLAYER;
            }
            else
            {
                sayHelloMsg = VR_HELLO_HEADER + VRPlayer._playerCharacter.entityId.ToString() + " (" + VRPlayer._playerCharacter.entityName + VR_HELLO_FOOTER_VRALLY;
            }

            LogUtils.LogDebug("Broadcasting VRHello message to ALL players!");


            // broadcast: true makes SendMessage rebuild allPlayersList, so the hello reaches
            // everyone, not just known VR players.
            SendMessage(sayHelloMsg, broadcast: true);
        }

        /// <summary>
        /// Payload is the type int followed by our entity id; it goes only to players already in
        /// otherVRPlayersList.
        /// </summary>
        public static void SendVRReturnHello()
        {
            safeStream.WriteInt((int)VRDATAMessageTypeEnum.VRReturnHello);
            safeStream.WriteInt(VRPlayer._playerCharacter.entityId);

            LogUtils.LogDebug("Sending VRReturnHello message to other VR players and Allies.");
            
            SendVRDATAMessage();                  
        }
        
        /// <summary>
        /// DecodeMessage has already read the type int, so the stream is positioned at the entity
        /// id.
        /// </summary>
        public static void ReceiveVRReturnHello()
        {
            safeStream.ReadInt(out int receivedEntityId);
            EntityPlayer receivedOtherPlayer = VRPlayer.GetOtherPlayer(receivedEntityId);

            // An id the world does not know yet registers nothing; the reply is simply dropped.
            if (receivedOtherPlayer == null)
            {
                LogUtils.LogDebug("Received VRReturnHello for unknown player #" + receivedEntityId.ToString() + ", ignoring.");
                return;
            }

            LogUtils.LogDebug("Received VRReturnHello from player #" + receivedEntityId.ToString() + ": " + receivedOtherPlayer.entityName);

            // Registering creates default per-player data, which the IK, held-item and stat
            // receivers need before they act on that player's messages.
            RegisterOtherVRPlayer(receivedEntityId);

            VRPlayer.scheduleSendBasicInfoToVRPlayers = true; //vrplayer update loop will wait till this player object is spawned - that's the point when it'll get our specific update - this is a pretty lazy way to do this but it works. Players will be up to ~1 sec off when joining so might be better to make /that/ the trigger somehow... But the messages don't seem to get sent for another like 5 seconds - so no point)
        }

        /// <summary>
        /// Payload: type, entity id, six Vector3s (head position and angles, left hand position and
        /// angles, right hand position and angles), then a bool saying whether the vectors are
        /// vehicle-local or world values.
        /// </summary>
        public static void SendVRIKUpdate()
        {
            safeStream.WriteInt((int)VRDATAMessageTypeEnum.VRIKUpdate);
            safeStream.WriteInt(VRPlayer._playerCharacter.entityId);

            if (VRPlayer.isAttachedToVehicle())
            {
                Entity attachedToVehicleEntity = VRPlayer._playerCharacter.AttachedToEntity;

                // Each helper is created once and kept; the parent is set again every call so it
                // follows whatever vehicle the player is on now.
                if (VRNetManager.vehicleVRIKLocalHeadTarget == null) { VRNetManager.vehicleVRIKLocalHeadTarget  = new GameObject("vehicleVRIKLocalHeadTarget"); }
                if (VRNetManager.vehicleVRIKLocalLeftArmTarget == null) { VRNetManager.vehicleVRIKLocalLeftArmTarget = new GameObject("vehicleVRIKLocalLeftArmTarget"); }
                if (VRNetManager.vehicleVRIKLocalRightArmTarget == null) { VRNetManager.vehicleVRIKLocalRightArmTarget = new GameObject("vehicleVRIKLocalRightArmTarget"); }
                VRNetManager.vehicleVRIKLocalHeadTarget.transform.parent = attachedToVehicleEntity.transform;
                VRNetManager.vehicleVRIKLocalLeftArmTarget.transform.parent = attachedToVehicleEntity.transform;
                VRNetManager.vehicleVRIKLocalRightArmTarget.transform.parent = attachedToVehicleEntity.transform;

                // Setting the world pose on a vehicle child and then reading localPosition
                // converts it into vehicle space; e.g. vehicle at (10,0,0), unrotated, scale 1,
                // head at (11,2,0) gives localPosition (1,2,0).
                VRNetManager.vehicleVRIKLocalHeadTarget.transform.position = VRPlayer.playerVRIK.solver.spine.headTarget.transform.position;
                VRNetManager.vehicleVRIKLocalHeadTarget.transform.eulerAngles = VRPlayer.playerVRIK.solver.spine.headTarget.transform.eulerAngles;

                VRNetManager.vehicleVRIKLocalLeftArmTarget.transform.position = VRPlayer.playerVRIK.solver.leftArm.target.transform.position;
                VRNetManager.vehicleVRIKLocalLeftArmTarget.transform.eulerAngles = VRPlayer.playerVRIK.solver.leftArm.target.transform.eulerAngles;

                VRNetManager.vehicleVRIKLocalRightArmTarget.transform.position = VRPlayer.playerVRIK.solver.rightArm.target.transform.position;
                VRNetManager.vehicleVRIKLocalRightArmTarget.transform.eulerAngles = VRPlayer.playerVRIK.solver.rightArm.target.transform.eulerAngles;

                safeStream.WriteVector3(VRNetManager.vehicleVRIKLocalHeadTarget.transform.localPosition);
                safeStream.WriteVector3(VRNetManager.vehicleVRIKLocalHeadTarget.transform.localEulerAngles);
                safeStream.WriteVector3(VRNetManager.vehicleVRIKLocalLeftArmTarget.transform.localPosition);
                safeStream.WriteVector3(VRNetManager.vehicleVRIKLocalLeftArmTarget.transform.localEulerAngles);
                safeStream.WriteVector3(VRNetManager.vehicleVRIKLocalRightArmTarget.transform.localPosition);
                safeStream.WriteVector3(VRNetManager.vehicleVRIKLocalRightArmTarget.transform.localEulerAngles);
                // true tells ReceiveVRIKUpdate to apply the six vectors as local values under the
                // sender's vehicle.
                safeStream.WriteBool(true);
            }
            else
            {
                // Off a vehicle, world positions and angles are sent as they are; the receiver
                // shifts positions by the origin offset.
                safeStream.WriteVector3(VRPlayer.playerVRIK.solver.spine.headTarget.transform.position); //NOTE: I originally used the VRPlayer.playerVRIK.references.head positions to determine player position instead, but this RESULTS IN LAG! playerVRIK.references.head.transform.position - So do this instead
                safeStream.WriteVector3(VRPlayer.playerVRIK.solver.spine.headTarget.transform.eulerAngles);
                safeStream.WriteVector3(VRPlayer.playerVRIK.solver.leftArm.target.transform.position);
                safeStream.WriteVector3(VRPlayer.playerVRIK.solver.leftArm.target.transform.eulerAngles);
                safeStream.WriteVector3(VRPlayer.playerVRIK.solver.rightArm.target.transform.position);
                safeStream.WriteVector3(VRPlayer.playerVRIK.solver.rightArm.target.transform.eulerAngles);
                safeStream.WriteBool(false);
            }

            SendVRDATAMessage();
        }

        /// <summary>
        /// Every field is read before the registration check; data from an unregistered sender is
        /// then dropped.
        /// </summary>
        public static void ReceiveVRIKUpdate()
        {
            safeStream.ReadInt(out int receivedEntityId);

            safeStream.ReadVector3(out Vector3 receivedHeadPosition);
            safeStream.ReadVector3(out Vector3 receivedHeadEulerAngles);
            safeStream.ReadVector3(out Vector3 receivedLeftArmPosition);
            safeStream.ReadVector3(out Vector3 receivedLeftArmEulerAngles);
            safeStream.ReadVector3(out Vector3 receivedRightArmPosition);
            safeStream.ReadVector3(out Vector3 receivedRightArmEulerAngles);

            safeStream.ReadBool(out bool isAttachedToVehicle);
            //Check registration
            if (VRPlayer.otherVRPlayers.ContainsKey(receivedEntityId))
            {
                VRPlayer.OtherPlayerVRData receivedPlayerData = VRPlayer.otherVRPlayers[receivedEntityId];

                //Also maybe spawn IK if it's missing (for instance the other player joined the instance after us)
                if (!receivedPlayerData.vrik)
                {
                    // If the call still leaves vrik unset, the block below is skipped and this
                    // update is lost.
                    VRPlayer.maybeAddOtherPlayerVRIK(receivedEntityId); //Lazy Evaluation
                }

                if (receivedPlayerData.vrik)
                {
                    VRPlayer.CheckAndCreateOtherPlayerVRIKTargetGOs(receivedEntityId);

                    //Parent to vehicle if other player is on vehicle
                    if (isAttachedToVehicle && VRPlayer.isOtherPlayerAttachedToVehicle(VRPlayer.GetOtherPlayer(receivedEntityId)))
                    {
                        Entity attachedToVehicleEntity = VRPlayer.GetOtherPlayer(receivedEntityId).AttachedToEntity;

                        receivedPlayerData.receivedHeadGO.transform.parent = attachedToVehicleEntity.transform;
                        receivedPlayerData.receivedLeftArmGO.transform.parent = attachedToVehicleEntity.transform;
                        receivedPlayerData.receivedRightArmGO.transform.parent = attachedToVehicleEntity.transform;

                        receivedPlayerData.receivedHeadGO.transform.localPosition = receivedHeadPosition;
                        receivedPlayerData.receivedHeadGO.transform.localEulerAngles = receivedHeadEulerAngles;

                        receivedPlayerData.receivedLeftArmGO.transform.localPosition = receivedLeftArmPosition;
                        receivedPlayerData.receivedLeftArmGO.transform.localEulerAngles = receivedLeftArmEulerAngles;

                        receivedPlayerData.receivedRightArmGO.transform.localPosition = receivedRightArmPosition;
                        receivedPlayerData.receivedRightArmGO.transform.localEulerAngles = receivedRightArmEulerAngles;
                    }
                    else
                    {
                        //...otherwise just deparent in case the last update was parented
                        receivedPlayerData.receivedHeadGO.transform.parent = null;
                        receivedPlayerData.receivedLeftArmGO.transform.parent = null;
                        receivedPlayerData.receivedRightArmGO.transform.parent = null;

                        //Difference vector from the receiving player's Unity origin to the sender's In-Game Player origin
                        Vector3 in_gamePlayerOriginOffset = receivedPlayerData.playerOriginPosition - Origin.position;

                        // Only positions are shifted, angles are used as received; e.g. sender
                        // origin (100,0,0) and our Origin (40,0,0) give offset (60,0,0), so a head
                        // at (1,2,3) lands at (61,2,3).
                        receivedPlayerData.receivedHeadGO.transform.position = receivedHeadPosition + in_gamePlayerOriginOffset;
                        receivedPlayerData.receivedHeadGO.transform.eulerAngles = receivedHeadEulerAngles;

                        receivedPlayerData.receivedLeftArmGO.transform.position = receivedLeftArmPosition + in_gamePlayerOriginOffset;
                        receivedPlayerData.receivedLeftArmGO.transform.eulerAngles = receivedLeftArmEulerAngles;

                        receivedPlayerData.receivedRightArmGO.transform.position = receivedRightArmPosition + in_gamePlayerOriginOffset;
                        receivedPlayerData.receivedRightArmGO.transform.eulerAngles = receivedRightArmEulerAngles;
                    }
                    
                }
            }
        }

        public static void SendHeldItemTransformUpdate()
        {
            // Returns before writing anything when the IK rig is not ready, so no half-written
            // payload is left in the shared stream.
            if ((VRPlayer.playerVRIK == null) || (VRPlayer.playerVRIK.solver == null) || (VRPlayer.playerVRIK.solver.rightArm.target == null) || (VRPlayer.playerVRIK.solver.leftArm.target == null))
            {
                return;
            }
            
            // Payload: type, entity id, held-item local position and angles, then prop-item local
            // position and angles.
            safeStream.WriteInt((int)VRDATAMessageTypeEnum.VRHeldItemTranformUpdate);
            safeStream.WriteInt(VRPlayer._playerCharacter.entityId);

            safeStream.WriteVector3(VRPlayer.heldItemPlacementOnVRIKTarget.transform.localPosition);
            safeStream.WriteVector3(VRPlayer.heldItemPlacementOnVRIKTarget.transform.localEulerAngles);

            safeStream.WriteVector3(VRPlayer.propItemPlacementOnVRIKTarget.transform.localPosition);
            safeStream.WriteVector3(VRPlayer.propItemPlacementOnVRIKTarget.transform.localEulerAngles);

            SendVRDATAMessage();
        }

        public static void ReceiveHeldItemTransformUpdate()
        {
            // All four vectors are read before checks, matching the write order in
            // SendHeldItemTransformUpdate.
            safeStream.ReadInt(out int receivedEntityId);
            safeStream.ReadVector3(out Vector3 receivedHeldItemPosition);
            safeStream.ReadVector3(out Vector3 receivedHeldItemEulerAngles);
            safeStream.ReadVector3(out Vector3 receivedPropItemPosition);
            safeStream.ReadVector3(out Vector3 receivedPropItemEulerAngles);

            //Check registration
            if (VRPlayer.otherVRPlayers.ContainsKey(receivedEntityId))
            {
                VRPlayer.OtherPlayerVRData receivedPlayerData = VRPlayer.otherVRPlayers[receivedEntityId];

                if (!receivedPlayerData.vrik)
                {
                    // Without an IK rig there are no hand objects to parent the anchors to, so the
                    // update is dropped.
                    return;
                }

                VRPlayer.CheckAndCreateOtherPlayerVRIKTargetGOs(receivedEntityId);

                //Activate remote held item hand transform updating
                receivedPlayerData.heldItemTransformDataReceived = true;

                //We don't need to create GOs unless we're received items, heldItemPlacementOnVRIKTarget and propItemPlacementOnVRIKTarget and that path, or not received items - so should we check there? - just make the GOs here I suppose
                if (receivedPlayerData.heldItemLocationOnVRIKTarget == null)
                {
                    // Each anchor is created once per player and its parent hand is fixed at
                    // creation by leftHanded: right-handed puts the held item on the right hand
                    // and the prop on the left, left-handed swaps them. ReceiveStatUpdate destroys
                    // both anchors when handedness changes, so the next update here rebuilds them
                    // under the swapped hands.
                    receivedPlayerData.heldItemLocationOnVRIKTarget = new GameObject("Player" + receivedEntityId + "_heldItemLocationOnVRIKTarget");
                    
                    //The sender's left hand is our right
                    if(!receivedPlayerData.leftHanded)
                    {
                        receivedPlayerData.heldItemLocationOnVRIKTarget.transform.parent = receivedPlayerData.receivedRightArmGO.transform;
                    }
                    else
                    {
                        receivedPlayerData.heldItemLocationOnVRIKTarget.transform.parent = receivedPlayerData.receivedLeftArmGO.transform;
                    }
                    
                }
                // Values are local to the hand object, matching the localPosition the sender read
                // from its own placement objects.
                receivedPlayerData.heldItemLocationOnVRIKTarget.transform.localPosition = receivedHeldItemPosition;
                receivedPlayerData.heldItemLocationOnVRIKTarget.transform.localEulerAngles = receivedHeldItemEulerAngles;

                if (receivedPlayerData.propItemLocationOnVRIKTarget == null)
                {
                    receivedPlayerData.propItemLocationOnVRIKTarget = new GameObject("Player" + receivedEntityId + "_propItemLocationOnVRIKTarget");
                    
                    //The sender's left hand is our right
                    if(!receivedPlayerData.leftHanded)
                    {
                        receivedPlayerData.propItemLocationOnVRIKTarget.transform.parent = receivedPlayerData.receivedLeftArmGO.transform;
                    }
                    else
                    {
                        receivedPlayerData.propItemLocationOnVRIKTarget.transform.parent = receivedPlayerData.receivedRightArmGO.transform;
                    }
                }
                receivedPlayerData.propItemLocationOnVRIKTarget.transform.localPosition = receivedPropItemPosition;
                receivedPlayerData.propItemLocationOnVRIKTarget.transform.localEulerAngles = receivedPropItemEulerAngles;

            }
        }

        /// <summary>
        /// Payload: type, entity id, stat int, then the value; T has to match what
        /// ReceiveStatUpdate reads for that stat: bool for VRLeftHanded, float for
        /// VRPlayerHeightScale, Vector3 for VRPlayerOriginPosition.
        /// </summary>
        public static void SendStatUpdate<T>(VRStatToChange statToChange, T newValue) where T : new()
        {
            safeStream.WriteInt((int)VRDATAMessageTypeEnum.VRChangeStat);
            safeStream.WriteInt(VRPlayer._playerCharacter.entityId);
            safeStream.WriteInt((int)statToChange);

            if(typeof(T) == typeof(bool))
            {
                safeStream.WriteBool(Convert.ToBoolean(newValue));
            }
            else if (typeof(T) == typeof(float))
            {
                safeStream.WriteFloat((float)Convert.ToDouble(newValue));
            }
            else if(typeof(T) == typeof(Vector3))
            {
                safeStream.WriteVector3((Vector3)Convert.ChangeType(newValue, typeof(Vector3)));
            }
            
            SendVRDATAMessage();
        }

        /// <summary>
        /// The value type read depends on the stat id, so the stat int has to be read first; a read
        /// that reports failure drops the whole message.
        /// </summary>
        public static void ReceiveStatUpdate()
        {
            bool receivedBool = false;
            float receivedFloat = 0f;
            Vector3 receivedVector3 = Vector3.zero;

            safeStream.ReadInt(out int receivedEntityId);
            safeStream.ReadInt(out int receivedStatInt);
            VRStatToChange receivedStatToChange = (VRStatToChange)receivedStatInt;

            switch (receivedStatToChange)
            {
                case VRStatToChange.VRLeftHanded:
                    if (!safeStream.ReadBool(out receivedBool)) { return; }
                    break;
                case VRStatToChange.VRPlayerHeightScale:
                    if(!safeStream.ReadFloat(out receivedFloat)) { return; }
                    break;
                case VRStatToChange.VRPlayerOriginPosition:
                    if (!safeStream.ReadVector3(out receivedVector3)) { return; }
                    break;
            }

            // The value is read even for unregistered senders, then ignored.
            if(VRPlayer.otherVRPlayers.ContainsKey(receivedEntityId))
            {
                VRPlayer.OtherPlayerVRData receivedPlayerData = VRPlayer.otherVRPlayers[receivedEntityId];

                switch(receivedStatToChange)
                {
                    case VRStatToChange.VRLeftHanded:
                        // Only a real change does anything; destroying both anchors makes
                        // ReceiveHeldItemTransformUpdate recreate them on the opposite hands.
                        if (receivedPlayerData.leftHanded != receivedBool)                            
                        {
                            //This will prompt the prop and held hand process to rebuild the object
                            UnityEngine.Object.DestroyImmediate(receivedPlayerData.heldItemLocationOnVRIKTarget);
                            UnityEngine.Object.DestroyImmediate(receivedPlayerData.propItemLocationOnVRIKTarget);

                            receivedPlayerData.leftHanded = receivedBool;
                        }
                        break;

                    case VRStatToChange.VRPlayerHeightScale:
                        // E.g. 0.15 becomes 1.0, while 0.5 is kept.
                        if (receivedFloat < 0.2f) receivedFloat = 1.0f; //0.2 to catch boots mod at 0.15
                        if (receivedPlayerData.playerHeightScale != receivedFloat)
                        {
                            receivedPlayerData.playerHeightScale = receivedFloat;
                            // Until the player's objects are located, only the stored value
                            // changes and the ragdoll is not rescaled here.
                            if (receivedPlayerData.allObjectsLocated)
                            {
                                // Scale is uniform on all three axes; the IK solver is then reset
                                // and its transforms fixed so it works from the rescaled body.
                                receivedPlayerData.playerRagdollGO.transform.localScale = new Vector3(receivedPlayerData.playerHeightScale, receivedPlayerData.playerHeightScale, receivedPlayerData.playerHeightScale);
                                if (receivedPlayerData.vrik != null)
                                {
                                    receivedPlayerData.vrik.solver.Reset();
                                    receivedPlayerData.vrik.solver.FixTransforms();
                                }
                            }
                        }
                        break;
                    case VRStatToChange.VRPlayerOriginPosition:
                        // ReceiveVRIKUpdate subtracts our Origin.position from this value to place
                        // the sender's world-space hands.
                        receivedPlayerData.playerOriginPosition = receivedVector3;
                        break;
                }
            }
        }

        /// <summary>
        /// Repeated calls for the same id neither duplicate the list entry nor overwrite existing
        /// data; the first call creates defaults with height scale 1 and no vehicle seat offset.
        /// </summary>
        public static void RegisterOtherVRPlayer(int playerEntityID)
        {
            if (!otherVRPlayersList.Contains(playerEntityID))
            {
                otherVRPlayersList.Add(playerEntityID);

                //Setup default datamap for other player
                VRPlayer.OtherPlayerVRData otherPlayerVRData = new VRPlayer.OtherPlayerVRData();
                {
                    otherPlayerVRData.attachedToVehicleLastFrame = false;
                    otherPlayerVRData.vehicleSeatPosition = Vector3.zero;
                    otherPlayerVRData.vehicleSeatEulerAngles = Vector3.zero;
                    otherPlayerVRData.playerHeightScale = 1.0f;
                }

                VRPlayer.otherVRPlayers[playerEntityID] = otherPlayerVRData;
            }

            LogUtils.LogDebug("Registered player " + playerEntityID + " (" + VRPlayer.GetOtherPlayer(playerEntityID).entityName + ") as another VR player or Ally!");
        }

        /// <summary>
        /// Membership is a linear search of otherVRPlayersList by entity id.
        /// </summary>
        public static bool IsOtherVRPlayer(EntityAlive entityAlive)
        {
            if (otherVRPlayersList.Contains(entityAlive.entityId))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Whatever the Send method wrote becomes the payload; it goes only to otherVRPlayersList,
        /// and clearing afterwards makes the next Send start from an empty stream.
        /// </summary>
        public static void SendVRDATAMessage()
        {
            //Encode and transmit / send as packet or broadcast - REMEMBER TO USE THE VR_DATA_HEADER FOR ALL MESSAGES!
            SendMessage(VR_DATA_HEADER + System.Convert.ToBase64String(safeStream.ReadByteArray()), broadcast: false);

            //Clear the stream when data is sent
            safeStream.Clear();
        }

        /// <summary>
        /// As server, one package is sent directly to each target's client; as client, one package
        /// with the target id list goes to the server.
        /// </summary>
        public static void SendMessage(string messageToSend, bool broadcast = false)
        {
            //Broadcast means we send to the server if the client is a client or somehow send to the all connected players if they're a server
            if (broadcast)
            {
                allPlayersList.Clear();
                foreach (var personPair in GameManager.Instance.World.Players.dict)
                {
                    // With VR_NETWORK_DEBUG_ON our own id is included, so our own broadcasts come
                    // back to us.
                    if (personPair.Key != VRPlayer._playerCharacter.entityId || VRPlayer.VR_NETWORK_DEBUG_ON)
                    {
                        allPlayersList.Add(personPair.Key);
                    }
                }
            }

            if (SingletonMonoBehaviour<ConnectionManager>.Instance.IsServer)
            {
                foreach (int netPlayerEntityId in (broadcast ? allPlayersList : otherVRPlayersList))
                {
                    ClientInfo cInfo = SingletonMonoBehaviour<ConnectionManager>.Instance.Clients.ForEntityId(netPlayerEntityId);
                    // An id with no matching client gets no package.
                    cInfo?.SendPackage(NetPackageManager.GetPackage<NetPackageSimpleChat>().Setup(messageToSend));
                }
            }
            else //IsClient
            {
                SingletonMonoBehaviour<ConnectionManager>.Instance.SendToServer(NetPackageManager.GetPackage<NetPackageSimpleChat>().Setup(messageToSend, broadcast ? allPlayersList : otherVRPlayersList), _onlyClientsAttachedToAnEntity: false);
            }
        }

        /// <summary>
        /// Expects Base64 text with the VRDATA header already removed; malformed text is logged and
        /// ignored without touching the stream.
        /// </summary>
        public static void DecodeMessage(string encodedMsg)
        {
            //Decode message
            byte[] decoded;
            try
            {
                decoded = Convert.FromBase64String(encodedMsg);
            }
            catch (FormatException)
            {
                LogUtils.LogDebug("Received malformed VRDATA message, ignoring.");
                return;
            }

            //Write data to our safe stream but make sure to seek to the beginning before we read incoming data
            safeStream.Clear();
            safeStream.WriteByteArrayAndSeekToBeginning(decoded);
                                    
            safeStream.ReadInt(out int receivedMsgInt);

            // An unknown type value matches no case and is ignored; the stream is cleared
            // afterwards either way.
            switch ((VRDATAMessageTypeEnum)receivedMsgInt)
            {
                case VRDATAMessageTypeEnum.VRReturnHello:
                    ReceiveVRReturnHello();
                    break;

                case VRDATAMessageTypeEnum.VRIKUpdate:
                    ReceiveVRIKUpdate();
                    break;

                case VRDATAMessageTypeEnum.VRHeldItemTranformUpdate:
                    ReceiveHeldItemTransformUpdate();
                    break;

                case VRDATAMessageTypeEnum.VRChangeStat:
                    ReceiveStatUpdate();
                    break;
            }

            //Make sure to clear after read to prepare for another packet
            safeStream.Clear();
        }
    }
}
