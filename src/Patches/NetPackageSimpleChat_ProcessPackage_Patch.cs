/*
 * Incoming simple chat packages also carry VR data and VR hello handshakes. A message that starts
 * with the VR data header is decoded, relayed by the server to its recipients, and kept from
 * normal chat handling. A message containing a VR hello footer registers the sender as a VR
 * player, answers with a return hello, and then continues to ordinary processing.
 */
namespace _fenneTo.Patches
{
	using global::_fenneTo.VRCore.Network;
    using global::_fenneTo.Utilities;
	using HarmonyLib;
    using System;
    using System.Collections.Generic;
	using System.Text.RegularExpressions;	

	[HarmonyPatch(typeof(NetPackageSimpleChat)), HarmonyPatch("ProcessPackage")]
	class NetPackageSimpleChat_ProcessPackage_Patch
	{
        /// <summary>
        /// Returning false makes Harmony skip the original ProcessPackage. The triple-underscore
        /// parameters are the package's private msg and recipientEntityIds fields.
        /// </summary>
        static bool Prefix(string ___msg, List<int> ___recipientEntityIds)
        {
			if (___msg.StartsWith(VRNetManager.VR_DATA_HEADER, StringComparison.Ordinal))
			{
				// Everything after the fixed-size header at the start is the encoded payload.
				string message_suffix = ___msg.Substring(VRNetManager.VR_DATA_HEADER_SIZE);
				VRNetManager.DecodeMessage(message_suffix);

				// Only the server relays. It resends the unchanged message, header included, to
				// each listed entity that has a client, and skips ids with no client.
				if (SingletonMonoBehaviour<ConnectionManager>.Instance.IsServer)
				{
					List<int> list = ___recipientEntityIds;
					if (list != null)
					{
						using (List<int>.Enumerator enumerator = list.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								int entityId = enumerator.Current;
								ClientInfo clientInfo = SingletonMonoBehaviour<ConnectionManager>.Instance.Clients.ForEntityId(entityId);
								if (clientInfo != null)
								{
									clientInfo.SendPackage(NetPackageManager.GetPackage<NetPackageSimpleChat>().Setup(___msg));
								}
							}
						}
					}
				}
				return false;
			}
			else 
			{
				if ((___msg.Contains(VRNetManager.VR_HELLO_FOOTER_VRPLAYER)) || (___msg.Contains(VRNetManager.VR_HELLO_FOOTER_VRALLY)))
				{
					// Split entityID embedded in VR HELLO message
					string pattern_entity_id = @"(?<=" + VRNetManager.VR_HELLO_HEADER + @")\d+";
					String entityID_string = Regex.Match(___msg, pattern_entity_id).Value;
					if (entityID_string != null && entityID_string.Length > 0)
					{
						int entityID = Convert.ToInt32(entityID_string);
						LogUtils.LogDebug("Received VRHELLO message from player " + entityID + "! (" + global::_fenneTo.VRCore.VRPlayer.GetOtherPlayer(entityID).entityName + ")");
						VRNetManager.RegisterOtherVRPlayer(entityID);
						VRNetManager.SendVRReturnHello();
						if (_7DVRConfig.VRPlayer())
						{
							VRCore.VRPlayer.scheduleSendBasicInfoToVRPlayers = true;
						}
					}
					else 
					{
						LogUtils.LogWarning("Received faulty VR_HELLO message: " + ___msg);
					}
				}
				return true;
			}
        }
	}
}
