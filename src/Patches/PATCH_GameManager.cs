/*
 * Game-level events are hooked for the VR mod. Leaving a game clears VR player and VR GUI state,
 * and the options menu gets a button handler that opens the VR options window. XML patches from
 * the mod are rewritten to fit a recognized menu mod.
 */
namespace _fenneTo.Patches
{
    using _fenneTo.Utilities;
	using global::_fenneTo.VRCore;
    using global::_fenneTo.VRCore.UI;
    using HarmonyLib;
	using System.Linq;
	using System.Xml.Linq;

	[HarmonyPatch(typeof(GameManager), "Disconnect")]
	class PatchGameManagerDisconnect
	{
		private static void Prefix()
		{
			LogUtils.LogDebug("Clean up VR entities");
			VRPlayer.CleanupDisconnect();
			VRGUI.CleanupDisconnect();
		}
	}

	[HarmonyPatch(typeof(XUiC_OptionsMenu), "Init")]
	class XUiC_OptionsMenuInitHook
	{
		/// <summary>
		/// Expects the options menu to have a child button with id btnVROptions, and subscribes the
		/// handler each time Init runs.
		/// </summary>
		static void Postfix(XUiC_OptionsMenu __instance)
		{
			((XUiC_SimpleButton)__instance.GetChildById("btnVROptions")).OnPressed += XUiC_OptionsMenuInitHook_OnPressed;
		}

		private static void XUiC_OptionsMenuInitHook_OnPressed(XUiController _sender, int _mouseButton)
		{
			// Opens the window registered under XUiC_7DVROptions.ID in the pressing player's
			// window manager.
			_sender.xui.playerUI.windowManager.Open(XUiC_7DVROptions.ID, true, false, true);
		}
	}

    [HarmonyPatch(typeof(XmlPatchMethods), "InsertBeforeByXPath")]
    class Prefix_InsertBeforeByXPath_Patch
	{
		/// <summary>
		/// Changes only insert-before patches from the mod itself that target the options menu's
		/// profiles button. The xpath and each inserted mainmenubutton element are renamed to the
		/// menu mod's button type, keeping the attributes and setting a size.
		/// </summary>
		static void Prefix(ref string _xpath, ref XElement _patchSourceElement, ref XmlFile _patchFile, ref Mod _patchingMod)
		{
			if(!_patchingMod.Name.Equals("7DVR")) { return; }
			switch (_7DVRConfig.GetRecognizedMenuMod())
			{
				case "ZMX_menu_WAIOCP":
				case "zSMXmenu":
					if (_xpath.Contains("/windows/window[@name='optionsMenu']/grid/mainmenubutton[@name='btnProfiles']"))
					{
						_xpath = _xpath.Replace("mainmenubutton", "smx_menu_button");
						// ToList copies the children before the loop, since ReplaceWith changes
						// the element tree being enumerated.
						foreach (XElement element in _patchSourceElement.Elements().ToList())
						{
							if (element.ToString().Contains("mainmenubutton"))
							{
								XElement newElement = new XElement("smx_menu_button", element.Attributes());
								newElement.SetAttributeValue("width", "230");
								newElement.SetAttributeValue("height", "65");
								newElement.SetAttributeValue("font_size", 28);
								newElement.SetAttributeValue("overflow", "ShrinkContent");
								element.ReplaceWith(newElement);
								LogUtils.LogDebug("7DVR & SMXmenu found: replacing mainmenubutton with smx_menu_button");
							}
						}
					}
					break;
				case "CCXUi_MainMenu":
					if (_xpath.Contains("/windows/window[@name='optionsMenu']/grid/mainmenubutton[@name='btnProfiles']"))
					{
						_xpath = _xpath.Replace("mainmenubutton", "ccmainmenubutton");
						foreach (XElement element in _patchSourceElement.Elements().ToList())
						{
							if (element.ToString().Contains("mainmenubutton"))
							{
								XElement newElement = new XElement("ccmainmenubutton", element.Attributes());
								newElement.SetAttributeValue("width", "300");
								newElement.SetAttributeValue("height", "50");
								element.ReplaceWith(newElement);
								LogUtils.LogDebug("7DVR & ccxui_menu found: replacing mainmenubutton with ccmainmenubutton");
							}
						}
					}
					break;
				default:
					break;
			}
		}
    }

	[HarmonyPatch(typeof(XmlPatcher), "PatchXml")]
	class XmlPatcher_PatchXml_Patch
	{
		static string xmlPatchLogDirectory = "XMLPatchLog";

		static void Postfix(XmlFile _xmlFile, Mod _patchingMod)
		{
		}
	}
}
