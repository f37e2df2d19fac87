/*
 * Stores and looks up per-item grip offsets and per-hold-type hand poses in four BepInEx config
 * files: one custom and one default file for items, and the same pair for hold types, with the
 * custom file taking precedence. Entries are keyed by the item name or the hold type number plus a
 * fixed suffix. A key becomes visible to TryGetEntry only after it has been bound, so the Check
 * methods bind a sentinel vector to probe whether the file on disk already holds a value.
 * InitializeConfiguration must run before any other static method, because they all read the four
 * ConfigFile fields. The usual flow is: Check to detect and bind a group, Get to copy it into an
 * ItemData or HoldTypeData, Init or Update to write custom values, Remove to drop them, and
 * CleanFiles to strip entries still holding the sentinel.
 */
using BepInEx;
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace _fenneTo.Utilities
{
    /// <summary>
    /// Holds only static state, so the four files and the cached entries are shared by every caller
    /// in the process. Item groups have seven entries (six vectors and one string). Hold type
    /// groups have five (four vectors and one string).
    /// </summary>
    class _7DVRHeldItemConfig
    {

        //we have a customization folder readable by the user. 
        //structure is as follows:

        // Section:  HeldItemCustomization
        // {ItemName}HandPosition
        // {ItemName}HandRotation
        // {ItemName}ItemPosition
        // {ItemName}ItemRotation
        // {ItemName}LaserPosition
        // {ItemName}LaserRotation
        // {ItemName}AttachLaserTo

        //We look for their custom config in:
        //  - the CUSTOM ITEM CONFIGURATION file
        //  - the DEFAULT ITEM CONFIG file
        //to allow people to tweak placement on a per-item basis


        private static readonly string HELD_ITEM_CUSTOMIZATION_STRING = "HeldItemCustomization";
        /// <summary>
        /// Suffixes appended to the item name to form keys in the HeldItemCustomization section.
        /// For example, an item named "A" uses keys "A_HandPosition", "A_HandRotation" and so on.
        /// The leading underscore is part of every key.
        /// </summary>
        private static readonly string HAND_POSITION_STRING = "_HandPosition";
        private static readonly string HAND_ROTATION_STRING = "_HandRotation";
        private static readonly string ITEM_POSITION_STRING = "_ItemPosition";
        private static readonly string ITEM_ROTATION_STRING = "_ItemRotation";
        private static readonly string LASER_POSITION_STRING = "_LaserPosition";
        private static readonly string LASER_ROTATION_STRING = "_LaserRotation";
        private static readonly string ATTACH_LASER_TO_STRING = "_AttachLaserTo";



        /// <summary>
        /// Hold type keys live in the HoldTypeCustomization section and start with the hold type
        /// number's ToString. For example, hold type 3 gives "3_LeftHandPosition" and
        /// "3_OriginalItemName".
        /// </summary>
        private static readonly string HOLD_TYPE_CUSTOMIZATION_STRING = "HoldTypeCustomization";
        private static readonly string LEFT_HAND_POSITION_STRING = "_LeftHandPosition";
        private static readonly string LEFT_HAND_ROTATION_STRING = "_LeftHandRotation";
        private static readonly string RIGHT_HAND_POSITION_STRING = "_RightHandPosition";
        private static readonly string RIGHT_HAND_ROTATION_STRING = "_RightHandRotation";
        private static readonly string ORIGINAL_ITEM_NAME_STRING = "_OriginalItemName";

        /// <summary>
        /// These stay null until InitializeConfiguration assigns them. Every lookup, bind and
        /// remove below dereferences them.
        /// </summary>
        private static ConfigFile _defaultConfigFile;
        private static ConfigFile _customConfigFile;
        private static ConfigFile _defaultHoldTypeConfigFile;
        private static ConfigFile _customHoldTypeConfigFile;

        /// <summary>
        /// Sentinel used as the Bind default when probing. If the value read back differs from it,
        /// that value came from the file. CleanFiles deletes any entry whose value still equals it.
        /// </summary>
        private static Vector3 _testBindVector = new Vector3(86f, 75f, 309f);

        /// <summary>
        /// Only UpdateCustomRotation assigns these. After each call they point at the entries of
        /// the item updated last. All other methods use local variables instead.
        /// </summary>
        private static ConfigEntry<Vector3> _customHandPosition;
        private static ConfigEntry<Vector3> _customHandRotation;
        private static ConfigEntry<Vector3> _customItemPosition;
        private static ConfigEntry<Vector3> _customItemRotation;
        private static ConfigEntry<Vector3> _customLaserPosition;
        private static ConfigEntry<Vector3> _customLaserRotation;
        private static ConfigEntry<string> _customAttachLaserTo;




        public static ConfigEntry<ItemData> ItemDataSetting { get; set; }


 

        /// <summary>
        /// Creates the four ConfigFile objects from fixed file names in the BepInEx config folder.
        /// A second call replaces the objects, and the new ones start with no bound entries, so
        /// groups bound through the old objects must be bound again through Check or Init.
        /// </summary>
        public static void InitializeConfiguration()
        {


            string DEFAULT_ITEM_CONFIG_FILE_NAME = Path.Combine(Paths.ConfigPath, "7DVR_3.0_HeldItemDefaults.cfg");
            string CUSTOM_ITEM_CONFIG_FILE_NAME = Path.Combine(Paths.ConfigPath, "7DVR_3.0_HeldItemCustom.cfg");
            string CUSTOM_HOLD_TYPE_CONFIG_FILE_NAME = Path.Combine(Paths.ConfigPath, "7DVR_3.0_HoldTypeCustom.cfg");
            string DEFAULT_HOLD_TYPE_CONFIG_FILE_NAME = Path.Combine(Paths.ConfigPath, "7DVR_3.0_HoldTypeDefaults.cfg");

            // The second argument is saveOnInit, so each file is written out when it is
            // constructed. Values already on disk are loaded at construction, but they only become
            // entries once something binds their keys.
            _defaultConfigFile = new ConfigFile(DEFAULT_ITEM_CONFIG_FILE_NAME, true);
            _customConfigFile = new ConfigFile(CUSTOM_ITEM_CONFIG_FILE_NAME, true);

            _defaultHoldTypeConfigFile = new ConfigFile(DEFAULT_HOLD_TYPE_CONFIG_FILE_NAME, true);
            _customHoldTypeConfigFile = new ConfigFile(CUSTOM_HOLD_TYPE_CONFIG_FILE_NAME, true);

           
        }


        /// <summary>
        /// Uses the hand position key as the marker for the whole seven-entry group. TryGetEntry
        /// leaves the out value null when the key is not bound. A key that sits in the file but has
        /// not been bound is therefore reported as absent, which is why CheckCustomRotation probes
        /// with Bind.
        /// </summary>
        private static bool inCustom(string name)
        {
            ConfigEntry<Vector3> _CustomHandPosition;


            _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_POSITION_STRING, out _CustomHandPosition);

            if (_CustomHandPosition != null)
            {
                LogUtils.LogDebug("HELDITEM - found in custom:" + name);
                return true;
            }
            return false;

        }
        /// <summary>
        /// Same marker test as the string overload of inCustom, but against the default item file.
        /// Callers only reach it after the custom test fails.
        /// </summary>
        private static bool inDefault(string name)
        {
            ConfigEntry<Vector3> _DefaultHandPosition;


            _defaultConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_POSITION_STRING, out _DefaultHandPosition);

            if (_DefaultHandPosition != null)
            {
                LogUtils.LogDebug("HELDITEM - found in default:" + name);
                return true;
            }

            return false;

        }

        /// <summary>
        /// The hold type overloads use the left hand position key as the group marker, built from
        /// the number's string form, e.g. "7_LeftHandPosition".
        /// </summary>
        private static bool inCustom(int holdTypeID)
        {
            ConfigEntry<Vector3> _CustomLeftHandPosition;
            _customHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + LEFT_HAND_POSITION_STRING, out _CustomLeftHandPosition);

            if (_CustomLeftHandPosition != null)
            {
                LogUtils.LogDebug("HOLDTYPE - found in custom: " + holdTypeID.ToString());
                return true;
            }
            return false;

        }
        private static bool inDefault(int holdTypeID)
        {
            ConfigEntry<Vector3> _DefaultLeftHandPosition;
            _defaultHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + LEFT_HAND_POSITION_STRING, out _DefaultLeftHandPosition);

            if (_DefaultLeftHandPosition != null)
            {
                LogUtils.LogDebug("HOLDTYPE - found in default: " + holdTypeID.ToString());
                return true;
            }

            return false;

        }

        /// <summary>
        /// Removes every bound entry whose value equals the sentinel from all four files. These are
        /// typically keys that a Check method bound while the file lacked them. String entries
        /// never match, because a boxed string is not equal to a Vector3.
        /// </summary>
        public static void CleanFiles()
        {
            // ToList snapshots the pairs first, because removing from the ConfigFile while
            // enumerating it directly would invalidate the enumerator. The same pattern repeats
            // for the other three files.
            foreach (var pair in _customConfigFile.ToList())
            {
                if (pair.Value.BoxedValue.Equals(_testBindVector))
                {
                    LogUtils.LogDebug($"Found testvalue in config file for Key {pair.Key}. Removing");
                    _customConfigFile.Remove(pair.Key);
                }
            }
            foreach (var pair in _defaultConfigFile.ToList())
            {
                if (pair.Value.BoxedValue.Equals(_testBindVector))
                {
                    LogUtils.LogDebug($"Found testvalue in config file for Key {pair.Key}. Removing");
                    _defaultConfigFile.Remove(pair.Key);
                }
            }
            foreach (var pair in _customHoldTypeConfigFile.ToList())
            {
                if (pair.Value.BoxedValue.Equals(_testBindVector))
                {
                    LogUtils.LogDebug($"Found testvalue in config file for Key {pair.Key}. Removing");
                    _customHoldTypeConfigFile.Remove(pair.Key);
                }
            }
            foreach (var pair in _defaultHoldTypeConfigFile.ToList())
            {
                if (pair.Value.BoxedValue.Equals(_testBindVector))
                {
                    LogUtils.LogDebug($"Found testvalue in config file for Key {pair.Key}. Removing");
                    _defaultHoldTypeConfigFile.Remove(pair.Key);
                }
            }


        }

        /// <summary>
        /// Drops the seven custom entries of an item and leaves the default file untouched. After a
        /// successful removal, GetCustomRotation falls back to the default file for that name. Once
        /// the hand position is bound, all seven keys are expected to be bound, since each
        /// Definition is read without a null check.
        /// </summary>
        public static void RemoveCustomRotation(string name)
        {
            if (inCustom(name))
            {
                ConfigEntry<Vector3> _CustomHandPosition;
                _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_POSITION_STRING, out _CustomHandPosition);

                ConfigEntry<Vector3> _CustomHandRotation;
                _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_ROTATION_STRING, out _CustomHandRotation);

                ConfigEntry<Vector3> _CustomItemPosition;
                _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + ITEM_POSITION_STRING, out _CustomItemPosition);

                ConfigEntry<Vector3> _CustomItemRotation;
                _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + ITEM_ROTATION_STRING, out _CustomItemRotation);

                ConfigEntry<Vector3> _CustomLaserPosition;
                _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + LASER_POSITION_STRING, out _CustomLaserPosition);

                ConfigEntry<Vector3> _CustomLaserRotation;
                _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + LASER_ROTATION_STRING, out _CustomLaserRotation);

                ConfigEntry< string> _CustomAttachLaserTo;
                _customConfigFile.TryGetEntry<string>(HELD_ITEM_CUSTOMIZATION_STRING, name + ATTACH_LASER_TO_STRING, out _CustomAttachLaserTo);

                // The && chain short-circuits. The first Remove that returns false stops the
                // chain, so the entries after it stay bound and result is false.
                bool result = _customConfigFile.Remove(_CustomHandPosition.Definition) &&
                    _customConfigFile.Remove(_CustomHandRotation.Definition) &&
                    _customConfigFile.Remove(_CustomItemPosition.Definition) &&
                    _customConfigFile.Remove(_CustomItemRotation.Definition) &&
                    _customConfigFile.Remove(_CustomLaserPosition.Definition) &&
                    _customConfigFile.Remove(_CustomLaserRotation.Definition) &&
                    _customConfigFile.Remove(_CustomAttachLaserTo.Definition);

                if (result)
                {
                    LogUtils.LogDebug("RemoveCustom:: " + name + " Removed.");
                }
                else
                {
                    LogUtils.LogDebug("RemoveCustom:: " + name + " Removal FAILED. Not Very Effective.");
                }
                
            }
            else
            {
                LogUtils.LogDebug("RemoveCustom:: " + name + " Not found in custom file. Nothing to remove");
            }
        }

        /// <summary>
        /// Hold type counterpart of RemoveCustomRotation. It covers five entries, including the
        /// original item name, and relies on the same rule that the whole group is bound once the
        /// left hand position is.
        /// </summary>
        public static void RemoveCustomHoldType(int holdTypeID)
        {
            if (inCustom(holdTypeID))
            {
                ConfigEntry<Vector3> LeftHandPosition;
                _customHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString()+ LEFT_HAND_POSITION_STRING, out LeftHandPosition);

                ConfigEntry<Vector3> RightHandRotation;
                _customHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + RIGHT_HAND_ROTATION_STRING, out RightHandRotation);

                ConfigEntry<Vector3> LeftHandRotation;
                _customHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + LEFT_HAND_ROTATION_STRING, out LeftHandRotation);

                ConfigEntry<Vector3> RightHandPosition;
                _customHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + RIGHT_HAND_POSITION_STRING, out RightHandPosition);

                ConfigEntry<string> OriginalItemName;
                _customHoldTypeConfigFile.TryGetEntry<string>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + ORIGINAL_ITEM_NAME_STRING, out OriginalItemName);

                // The removal order here differs from the binding order but does not matter for
                // the result. As above, the first failing Remove leaves the later entries bound.
                bool result = _customHoldTypeConfigFile.Remove(LeftHandPosition.Definition) &&
                    _customHoldTypeConfigFile.Remove(RightHandRotation.Definition) &&
                    _customHoldTypeConfigFile.Remove(LeftHandRotation.Definition) &&
                    _customHoldTypeConfigFile.Remove(RightHandPosition.Definition) &&
                    _customHoldTypeConfigFile.Remove(OriginalItemName.Definition);

                if (result)
                {
                    LogUtils.LogDebug("RemoveCustomHoldType:: " + holdTypeID.ToString() + " Removed.");
                }
                else
                {
                    LogUtils.LogDebug("RemoveCustomHoldType:: " + holdTypeID.ToString() + " Removal FAILED. Not Very Effective.");
                }

            }
            else
            {
                LogUtils.LogDebug("RemoveCustomHoldType:: " + holdTypeID.ToString() + " Not found in custom HoldType file. Nothing to remove");
            }
        }
        /// <summary>
        /// Returns true when the item has config in either item file, and binds the group as a side
        /// effect so later TryGetEntry calls find it. It tries four steps in order: already bound
        /// in custom or default, then a probe of the custom file, then a probe of the default file,
        /// and finally false. Because the custom file is probed first, a custom group shadows the
        /// default one.
        /// </summary>
        public static bool CheckCustomRotation(string name)
        {
            if (inCustom(name) || inDefault(name))
            {
                return true;
            }

            // Bind yields the value stored on disk when the key exists there, otherwise the
            // sentinel. So reading back anything but the sentinel means the custom file holds this
            // item. A stored value exactly equal to the sentinel is treated as absent.
            ConfigEntry<Vector3> _testGetEntryVector;
            _customConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_POSITION_STRING, _testBindVector);
            _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_POSITION_STRING, out _testGetEntryVector);
            if (!_testGetEntryVector.Value.Equals(_testBindVector))
            {
                // Binding the other six keys makes them reachable for GetCustomRotation. Any key
                // missing on disk comes back with the sentinel, or "MotionController" for the
                // laser target, rather than as a null entry.
                _customConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_ROTATION_STRING, _testBindVector);
                _customConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + ITEM_POSITION_STRING, _testBindVector);
                _customConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + ITEM_ROTATION_STRING, _testBindVector);
                _customConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + LASER_POSITION_STRING, _testBindVector);
                _customConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + LASER_ROTATION_STRING, _testBindVector);
                _customConfigFile.Bind<string>(HELD_ITEM_CUSTOMIZATION_STRING, name + ATTACH_LASER_TO_STRING, "MotionController");
                LogUtils.LogDebug("HELDITEM - EVENTUALLY found in custom:" + name);
                return true;
            }
            // Unbinds the probe so a miss leaves nothing bound under this name. If the removal
            // fails, the sentinel entry stays, and inCustom will report this name as present until
            // CleanFiles removes it.
            if (!_customConfigFile.Remove(_testGetEntryVector.Definition))
            {
                LogUtils.LogDebug("DEBUG--- did not manage to clean up our mess. look forward to future problems!!");
            }

            // The default file is probed only after the custom probe missed. It uses the same
            // sentinel comparison and the same follow-up binding of the remaining keys.
            _defaultConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_POSITION_STRING, _testBindVector);
            _defaultConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_POSITION_STRING, out _testGetEntryVector);
            if (!_testGetEntryVector.Value.Equals(_testBindVector))
            {
                _defaultConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_ROTATION_STRING, _testBindVector);
                _defaultConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + ITEM_POSITION_STRING, _testBindVector);
                _defaultConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + ITEM_ROTATION_STRING, _testBindVector);
                _defaultConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + LASER_POSITION_STRING, _testBindVector);
                _defaultConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + LASER_ROTATION_STRING, _testBindVector);
                _defaultConfigFile.Bind<string>(HELD_ITEM_CUSTOMIZATION_STRING, name + ATTACH_LASER_TO_STRING, "MotionController");
                LogUtils.LogDebug("HELDITEM - EVENTUALLY found in default:" + name);
                return true;
            }
            if (!_defaultConfigFile.Remove(_testGetEntryVector.Definition))
            {
                LogUtils.LogDebug("DEBUG--- did not manage to clean up our mess. look forward to future problems!!");
            }
            // Reaching this point means neither file had a stored hand position for the name. Both
            // probe entries have been removed again, so no group is bound and GetCustomRotation
            // must not be called for this name.
            LogUtils.LogDebug("HELDITEM - not found despite our best efforts:" + name);
            return false;


        }

        /// <summary>
        /// Hold type counterpart of CheckCustomRotation. The left hand position is the probed key.
        /// On a hit, the remaining three vectors are bound with the sentinel as default and the
        /// original item name with "SampleItem".
        /// </summary>
        public static bool CheckCustomHoldType(int holdTypeID)
        {
            if (inCustom(holdTypeID) || inDefault(holdTypeID))
            {
                return true;
            }

            ConfigEntry<Vector3> _testGetEntryVector;
            // As with items, a stored value that reads back unchanged as the sentinel is
            // indistinguishable from a missing key.
            _customHoldTypeConfigFile.Bind<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + LEFT_HAND_POSITION_STRING, _testBindVector);
            _customHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + LEFT_HAND_POSITION_STRING, out _testGetEntryVector);
            if (!_testGetEntryVector.Value.Equals(_testBindVector))
            {
                _customHoldTypeConfigFile.Bind<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + LEFT_HAND_ROTATION_STRING, _testBindVector);
                _customHoldTypeConfigFile.Bind<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + RIGHT_HAND_POSITION_STRING, _testBindVector);
                _customHoldTypeConfigFile.Bind<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + RIGHT_HAND_ROTATION_STRING, _testBindVector);
                _customHoldTypeConfigFile.Bind<string>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + ORIGINAL_ITEM_NAME_STRING, "SampleItem");
                LogUtils.LogDebug("HOLDTYPE - EVENTUALLY found in custom: " + holdTypeID.ToString());
                return true;
            }
            if (!_customHoldTypeConfigFile.Remove(_testGetEntryVector.Definition))
            {
                LogUtils.LogDebug("DEBUG--- did not manage to clean up our mess. look forward to future problems!!");
            }

            // Probed only after the custom hold type file missed and its probe entry was removed.
            _defaultHoldTypeConfigFile.Bind<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + LEFT_HAND_POSITION_STRING, _testBindVector);
            _defaultHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + LEFT_HAND_POSITION_STRING, out _testGetEntryVector);
            if (!_testGetEntryVector.Value.Equals(_testBindVector))
            {
                _defaultHoldTypeConfigFile.Bind<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + LEFT_HAND_ROTATION_STRING, _testBindVector);
                _defaultHoldTypeConfigFile.Bind<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + RIGHT_HAND_POSITION_STRING, _testBindVector);
                _defaultHoldTypeConfigFile.Bind<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + RIGHT_HAND_ROTATION_STRING, _testBindVector);
                _defaultHoldTypeConfigFile.Bind<string>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + ORIGINAL_ITEM_NAME_STRING, "SampleItem");
                LogUtils.LogDebug("HOLDTYPE - EVENTUALLY found in default: " + holdTypeID.ToString());                
                return true;
            }
            if (!_defaultHoldTypeConfigFile.Remove(_testGetEntryVector.Definition))
            {
                LogUtils.LogDebug("DEBUG--- did not manage to clean up our mess. look forward to future problems!!");
            }

            LogUtils.LogDebug("Wow!  HOLDTYPE - not found despite our best efforts:" + holdTypeID.ToString());
            return false;


        }

        /// <summary>
        /// Copies one item group into a fresh ItemData. The whole group comes from the custom file
        /// when its marker is bound, otherwise from the default file. Callers are expected to have
        /// had CheckCustomRotation return true first. Otherwise the default-branch entries are null
        /// and reading Value throws a NullReferenceException.
        /// </summary>
        public static ItemData GetCustomRotation(string name)
        {
            ItemData itemData = new ItemData();
            ConfigEntry<Vector3> _CustomHandPosition;
            ConfigEntry<Vector3> _CustomHandRotation;
            ConfigEntry<Vector3> _CustomItemPosition;
            ConfigEntry<Vector3> _CustomItemRotation;
            ConfigEntry<Vector3> _CustomLaserPosition;
            ConfigEntry<Vector3> _CustomLaserRotation;
            ConfigEntry<string> _CustomAttachLaserTo;

            // The choice is made once for all seven fields. A custom group with a key missing is
            // not filled in from the default file.
            if (inCustom(name))
            {
                _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_POSITION_STRING, out _CustomHandPosition);
                _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_ROTATION_STRING, out _CustomHandRotation);
                _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + ITEM_POSITION_STRING, out _CustomItemPosition); 
                _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + ITEM_ROTATION_STRING, out _CustomItemRotation);
                _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + LASER_POSITION_STRING, out _CustomLaserPosition);
                _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + LASER_ROTATION_STRING, out _CustomLaserRotation);
                _customConfigFile.TryGetEntry<string>(HELD_ITEM_CUSTOMIZATION_STRING, name + ATTACH_LASER_TO_STRING, out _CustomAttachLaserTo);
            }
            else
            {
                _defaultConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_POSITION_STRING, out _CustomHandPosition);
                _defaultConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_ROTATION_STRING, out _CustomHandRotation);
                _defaultConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + ITEM_POSITION_STRING, out _CustomItemPosition);
                _defaultConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + ITEM_ROTATION_STRING, out _CustomItemRotation);
                _defaultConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + LASER_POSITION_STRING, out _CustomLaserPosition);
                _defaultConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + LASER_ROTATION_STRING, out _CustomLaserRotation);
                _defaultConfigFile.TryGetEntry<string>(HELD_ITEM_CUSTOMIZATION_STRING, name + ATTACH_LASER_TO_STRING, out _CustomAttachLaserTo);
            }

            // The out variables are assigned on both branches, which satisfies definite
            // assignment. Their values may still be null if a key was never bound.
            itemData.handPosition = _CustomHandPosition.Value;
            itemData.handRotation = _CustomHandRotation.Value;
            itemData.itemPosition = _CustomItemPosition.Value;
            itemData.itemRotation = _CustomItemRotation.Value;
            itemData.laserPosition = _CustomLaserPosition.Value;
            itemData.laserRotation = _CustomLaserRotation.Value;
            itemData.attachLaserTo = _CustomAttachLaserTo.Value;

            return itemData;
        }
        /// <summary>
        /// Same file choice as GetCustomRotation, keyed by the left hand position marker. It
        /// expects CheckCustomHoldType to have bound the group beforehand.
        /// </summary>
        public static HoldTypeData GetCustomHoldType(int holdTypeID)
        {
            HoldTypeData holdTypeData = new HoldTypeData();
            ConfigEntry<Vector3> _CustomleftHandPosition;
            ConfigEntry<Vector3> _CustomleftHandRotation;
            ConfigEntry<Vector3> _CustomrightHandPosition;
            ConfigEntry<Vector3> _CustomrightHandRotation;

            if (inCustom(holdTypeID))
            {
                _customHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + LEFT_HAND_POSITION_STRING, out _CustomleftHandPosition);
                _customHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + LEFT_HAND_ROTATION_STRING, out _CustomleftHandRotation);
                _customHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + RIGHT_HAND_POSITION_STRING, out _CustomrightHandPosition);
                _customHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + RIGHT_HAND_ROTATION_STRING, out _CustomrightHandRotation);
            }
            else
            {
                _defaultHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + LEFT_HAND_POSITION_STRING, out _CustomleftHandPosition);
                _defaultHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + LEFT_HAND_ROTATION_STRING, out _CustomleftHandRotation);
                _defaultHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + RIGHT_HAND_POSITION_STRING, out _CustomrightHandPosition);
                _defaultHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + RIGHT_HAND_ROTATION_STRING, out _CustomrightHandRotation);
            }


            // Only the four vectors are copied. originalItemName in the returned struct keeps its
            // default of null.
            holdTypeData.leftHandPosition = _CustomleftHandPosition.Value;
            holdTypeData.leftHandRotation = _CustomleftHandRotation.Value;
            holdTypeData.rightHandPosition = _CustomrightHandPosition.Value;
            holdTypeData.rightHandRotation = _CustomrightHandRotation.Value;


            return holdTypeData;
        }

        /// <summary>
        /// Bind only supplies a default. If the file already stores a value for a key, that stored
        /// value wins over the argument. If the key is already bound, Bind returns the existing
        /// entry unchanged. Use UpdateCustomRotation to overwrite an existing group.
        /// </summary>
        public static void InitCustomRotation(string name,
            Vector3 hPos, Vector3 hRot, Vector3 iPos, Vector3 iRot, Vector3 lPos, Vector3 lRot, string inAttachLaserTo)
        {

            LogUtils.LogDebug("HELDITEM -- Storing new custom config:" + name);
            _customConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_POSITION_STRING, hPos);
            _customConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_ROTATION_STRING, hRot);
            _customConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + ITEM_POSITION_STRING, iPos);
            _customConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + ITEM_ROTATION_STRING, iRot);
            _customConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + LASER_POSITION_STRING, lPos);
            _customConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + LASER_ROTATION_STRING, lRot);
            _customConfigFile.Bind<string>(HELD_ITEM_CUSTOMIZATION_STRING, name + ATTACH_LASER_TO_STRING, inAttachLaserTo);
        }
        /// <summary>
        /// Creates a group whose vectors are all zero, except the laser offsets, which take the
        /// ranged-item defaults when the attach target is "Item".
        /// </summary>
        public static void InitCustomRotation(string name,string inAttachLaserTo)
        {
            LogUtils.LogDebug("HELDITEM -- Storing new custom config:" + name);
           _customConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_POSITION_STRING, Vector3.zero);
            _customConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_ROTATION_STRING, Vector3.zero);
            _customConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + ITEM_POSITION_STRING, Vector3.zero);
            _customConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + ITEM_ROTATION_STRING, Vector3.zero);
            // The comparison is exact and case-sensitive. "Item" gives laser position (0,
            // 0.07376531, 0.10300463) and rotation (328.5187, 13.091526, 354.02142). "item" or
            // "MotionController" gives zero for both.
            _customConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + LASER_POSITION_STRING, inAttachLaserTo=="Item" ? laserDefaultPosForRangedItem : Vector3.zero);
            _customConfigFile.Bind<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + LASER_ROTATION_STRING, inAttachLaserTo == "Item" ? laserDefaultEulForRangedItem : Vector3.zero);
            _customConfigFile.Bind<string>(HELD_ITEM_CUSTOMIZATION_STRING, name + ATTACH_LASER_TO_STRING, inAttachLaserTo);
        }
        /// <summary>
        /// Binds a five-entry hold type group under the same Bind rule: values already stored on
        /// disk or entries already bound take precedence over the arguments.
        /// </summary>
        public static void InitCustomHoldType(int holdTypeID, string originalItemName, Vector3 leftHandPosition, Vector3 leftHandRotation, Vector3 rightHandPosition, Vector3 rightHandRotation)
        {
            LogUtils.LogDebug("HELDITEM -- Storing new holdType custom config: " + holdTypeID.ToString() + " for " + originalItemName);
            _customHoldTypeConfigFile.Bind<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString()+ LEFT_HAND_POSITION_STRING, leftHandPosition);
            _customHoldTypeConfigFile.Bind<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + LEFT_HAND_ROTATION_STRING, leftHandRotation);
            _customHoldTypeConfigFile.Bind<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + RIGHT_HAND_POSITION_STRING, rightHandPosition);
            _customHoldTypeConfigFile.Bind<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + RIGHT_HAND_ROTATION_STRING, rightHandRotation);
            _customHoldTypeConfigFile.Bind<string>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + ORIGINAL_ITEM_NAME_STRING, originalItemName);
        }
        /// <summary>
        /// Same as the overload above with all four hand vectors set to zero. Only the original
        /// item name comes from the caller.
        /// </summary>
        public static void InitCustomHoldType(int holdTypeID, string originalItemName)
        {

            LogUtils.LogDebug("HELDITEM -- Storing new holdType custom config: " + holdTypeID.ToString() + " for " + originalItemName);
            _customHoldTypeConfigFile.Bind<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + LEFT_HAND_POSITION_STRING, Vector3.zero);
            _customHoldTypeConfigFile.Bind<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + LEFT_HAND_ROTATION_STRING, Vector3.zero);
            _customHoldTypeConfigFile.Bind<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + RIGHT_HAND_POSITION_STRING, Vector3.zero);
            _customHoldTypeConfigFile.Bind<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + RIGHT_HAND_ROTATION_STRING, Vector3.zero);
            _customHoldTypeConfigFile.Bind<string>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + ORIGINAL_ITEM_NAME_STRING, originalItemName);
        }

        /// <summary>
        /// If the custom group is bound, its seven entries are overwritten in place. Otherwise
        /// InitCustomRotation binds a new group. In that case, keys already stored in the custom
        /// file but not yet bound keep their stored values, and the arguments are not applied to
        /// them.
        /// </summary>
        public static void UpdateCustomRotation(string name, Vector3 hPos, Vector3 hRot, Vector3 iPos, Vector3 iRot, Vector3 lPos, Vector3 lRot, string inAttachLaserTo)
        {
            if (inCustom(name))
            {
                LogUtils.LogDebug("HELDITEM -- updating custom config:" + name);

                // Fills the shared static fields rather than locals. Setting Value on them below
                // changes the same entries that later GetCustomRotation calls read.
                _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_POSITION_STRING, out _customHandPosition);
                _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + HAND_ROTATION_STRING, out _customHandRotation);
                _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + ITEM_POSITION_STRING, out _customItemPosition);
                _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + ITEM_ROTATION_STRING, out _customItemRotation);
                _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + LASER_POSITION_STRING, out _customLaserPosition);
                _customConfigFile.TryGetEntry<Vector3>(HELD_ITEM_CUSTOMIZATION_STRING, name + LASER_ROTATION_STRING, out _customLaserRotation);
                _customConfigFile.TryGetEntry<string>(HELD_ITEM_CUSTOMIZATION_STRING, name + ATTACH_LASER_TO_STRING, out _customAttachLaserTo);

                _customHandPosition.Value = hPos;
                _customHandRotation.Value = hRot;
                _customItemPosition.Value = iPos;
                _customItemRotation.Value = iRot;
                _customLaserPosition.Value = lPos;
                _customLaserRotation.Value = lRot;
                _customAttachLaserTo.Value = inAttachLaserTo;
            }
            else
            {
                InitCustomRotation(name, hPos, hRot, iPos, iRot, lPos, lRot, inAttachLaserTo);
            }
        }

        /// <summary>
        /// Hold type counterpart of UpdateCustomRotation. It uses local entries and, unlike
        /// GetCustomHoldType, also writes the original item name.
        /// </summary>
        public static void UpdateCustomHoldType(int holdTypeID, string originalItemName, Vector3 leftHandPosition, Vector3 leftHandRotation, Vector3 rightHandPosition, Vector3 rightHandRotation)
        {
            if (inCustom(holdTypeID))
            {
                LogUtils.LogDebug("HOLDTYPE -- updating custom config: " + holdTypeID.ToString());
                // The locals shadow nothing shared. Each call looks the five entries up again by
                // key.
                ConfigEntry<Vector3> _customLeftHandPosition;
                ConfigEntry<Vector3> _customLeftHandRotation;
                ConfigEntry<Vector3> _customRightHandPosition;
                ConfigEntry<Vector3> _customRightHandRotation;
                ConfigEntry<string> _customOriginalItemName;

                _customHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + LEFT_HAND_POSITION_STRING, out _customLeftHandPosition);
                _customHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + LEFT_HAND_ROTATION_STRING, out _customLeftHandRotation);
                _customHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + RIGHT_HAND_POSITION_STRING, out _customRightHandPosition);
                _customHoldTypeConfigFile.TryGetEntry<Vector3>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + RIGHT_HAND_ROTATION_STRING, out _customRightHandRotation);
                _customHoldTypeConfigFile.TryGetEntry<string>(HOLD_TYPE_CUSTOMIZATION_STRING, holdTypeID.ToString() + ORIGINAL_ITEM_NAME_STRING, out _customOriginalItemName);

                _customLeftHandPosition.Value = leftHandPosition;
                _customLeftHandRotation.Value = leftHandRotation;
                _customRightHandPosition.Value = rightHandPosition;
                _customRightHandRotation.Value = rightHandRotation;
                _customOriginalItemName.Value = originalItemName;

            }
            else
            {
                InitCustomHoldType(holdTypeID, originalItemName, leftHandPosition, leftHandRotation, rightHandPosition, rightHandRotation);
            }


        }



        /// <summary>
        /// A plain value copy of one item group. Changing an ItemData does not touch the config.
        /// Values are written back through UpdateCustomRotation or InitCustomRotation.
        /// </summary>
        public struct ItemData
        {
            public Vector3 handPosition;
            public Vector3 handRotation;
            public Vector3 itemPosition;
            public Vector3 itemRotation;
            public Vector3 laserPosition;
            public Vector3 laserRotation;
            public string attachLaserTo;
            /// <summary>
            /// A struct constructor must assign every field, so all seven are set directly from the
            /// arguments in the same order as the config suffixes.
            /// </summary>
            public ItemData(Vector3 hpos, Vector3 hRot, Vector3 ipos, Vector3 iRot, Vector3 lpos, Vector3 lRot, string inAttachLaserTo)
            {
                handPosition = hpos;
                handRotation = hRot;
                itemPosition = ipos;
                itemRotation = iRot;
                laserPosition = lpos;
                laserRotation = lRot;
                attachLaserTo = inAttachLaserTo;

            }

        }
        /// <summary>
        /// A value copy of one hold type group. GetCustomHoldType leaves originalItemName null, so
        /// only the four vectors are meaningful when read from config.
        /// </summary>
        public struct HoldTypeData
        {
            public Vector3 leftHandPosition;
            public Vector3 leftHandRotation;
            public Vector3 rightHandPosition;
            public Vector3 rightHandRotation;
            public string originalItemName; 

        }

        /// <summary>
        /// Used only by the two-argument InitCustomRotation when the attach target is "Item". They
        /// are initialized with the class, before any method runs.
        /// </summary>
        static Vector3 laserDefaultPosForRangedItem = new Vector3(0, 0.07376531f, 0.10300463f);
        static Vector3 laserDefaultEulForRangedItem = new Vector3(328.5187f, 13.091526f, 354.02142f);


    }
}
