/*
 * Turns a held VR item into a physics body that can strike the world and start the game's own
 * melee or repair attack. SetItem decides whether the item can hit, sizes the debug range shapes,
 * builds a collider cube on VRHELDITEM_LAYER and caches the item's base stats by name in
 * normalItemValues. FixedUpdate keeps a ten-sample average of linear and angular velocity and
 * feeds it to the Rigidbody, so OnCollisionEnter can read the swing speed at the contact point. A
 * contact is traced back with voxel raycasts to find a look ray. The item's effect values are then
 * rewritten (near-instant attack speed, damage and stamina scaled by recovery time and hand speed)
 * around inventory.Execute, and ResetItemData, called directly or from a delayed coroutine, writes
 * the cached base values back. Most of this state is static, so every instance shares the cache,
 * the in-progress flags and the global layer collision settings.
 */
using _fenneTo.Utilities;
using System.Collections;
using System.Collections.Generic;
using Unity.XR.OpenVR;
using UnityEngine;
using Valve.VR;

namespace _fenneTo.VRCore
{
    /// <summary>
    /// VRPlayer refers to instances as vrHeldItem and vrHeldItemProp. This object's own transform
    /// is the reference for the range shapes and the velocity tracking, while the visible item
    /// model is _heldItemGO.
    /// </summary>
    class VRHeldItem : MonoBehaviour
    {
        /// <summary>
        /// Set by SetItem, together with _heldItemGO and _itemIsInRightHand. A null item ends
        /// SetItem straight after these three are stored.
        /// </summary>
        private ItemClass _heldItem = null;
        private GameObject _heldItemGO = null;
        /// <summary>
        /// Chooses which tracked controller's velocity OnCollisionEnter reads and which controller
        /// gets the haptic pulse. Both choices are swapped when VRPlayer.preferredHand is the left
        /// hand.
        /// </summary>
        private bool _itemIsInRightHand = false;
        /// <summary>
        /// BoxCollider on or under the item model whose size and center shape the collider cube.
        /// SetItem returns false when none can be found or made.
        /// </summary>
        private BoxCollider _heldItemBoxCollider = null;
        /// <summary>
        /// Cache keyed by item name and shared by every instance. It holds base values read once
        /// from the item's base_set effects, plus modified values that are refreshed on each
        /// SetItem. ItemValues is a struct, so TryGetValue hands out a copy and any change must be
        /// stored back through the indexer.
        /// </summary>
        private static Dictionary<string, ItemValues> normalItemValues = new Dictionary<string, ItemValues>();

        /// <summary>
        /// Cube built by InstantiateVRHeldItemColliderGO, placed on VRHELDITEM_LAYER and parented
        /// under the item's box collider. It is destroyed and rebuilt on each SetItem that prepares
        /// a hitting item.
        /// </summary>
        public GameObject _VRHeldItemColliderGO = null;
        /// <summary>
        /// BoxCollider of that cube. Disable/EnableVRHeldItemCollider toggle it, and it stays null
        /// until a melee or repair item has built its cube.
        /// </summary>
        private Collider _VRHeldItemCollider = null;

        /// <summary>
        /// Hidden, translucent children of this object. The near sphere shows the hit radius at the
        /// hand, the far sphere shows it at _range along local Z, and the cylinder joins the two.
        /// </summary>
        private GameObject _nearSphere = null; //Temporary items for testing
        private GameObject _farSphere = null;
        private GameObject _cylinder = null;
        /// <summary>
        /// Rigidbody found or added by SetItem. FixedUpdate drives it only once it exists.
        /// </summary>
        private Rigidbody _myRigidBody = null;

        /// <summary>
        /// _radius is the primary action's SphereRadius. _range and _blockRange are the MaxRange
        /// and BlockRange effect values, with 2.0 as the fallback, all read in SetItem.
        /// </summary>
        private float _radius = 0.0f;
        private float _range = 0.0f;
        private float _blockRange = 0.0f;

        /// <summary>
        /// Pools of 100 collider-less markers, created only when _DEBUG_HIT_RAYS is on.
        /// testCollisionSphereCounter is the next slot for both pools and wraps from 99 back to 0.
        /// </summary>
        private GameObject[] testCollisionSpheres = null;
        private GameObject[] testCollisionRays = null;
        private int testCollisionSphereCounter = 0;

        /// <summary>
        /// Hand-speed thresholds in world units per second. A hit needs more than the minimum; in
        /// workout mode the average maps to damage scale 1 and the maximum maps to scale 2 and can
        /// trigger a ragdoll attack.
        /// </summary>
        private static readonly float _physicalMeleeMinHitVelocity = 1.0f;
        private static readonly float _physicalMeleeMaxHitVelocity = 8.0f;
        private static readonly float _physicalMeleeAverageHitVelocity = 4.0f;
        /// <summary>
        /// Fixed switches: debug hit markers, a test cube that mirrors the averaged velocities, and
        /// the mesh collider path in place of box colliders.
        /// </summary>
        private static readonly bool _DEBUG_HIT_RAYS = false;
        private static readonly bool _DEBUG_ANGULAR_VELOCITY_TEST_CUBE = false;
        private static readonly bool _USE_MESH_COLLIDERS = false;

        /// <summary>
        /// Length of both velocity ring buffers. At a 0.02 s fixed step the average covers the last
        /// 0.2 s of motion.
        /// </summary>
        private static readonly int _NUM_VELOCITIES_FOR_AVERAGE = 10;

        /// <summary>
        /// Haptic pulse settings. OnCollisionEnter overwrites frequency and amplitude for each kind
        /// of hit, so a hit that sets neither reuses the last values.
        /// </summary>
        private float hapticDuration = 0.1f;
        private float hapticFrequency = 160.0f;
        private float hapticAmplitude = 0.5f;
        
        /// <summary>
        /// Layer used by the collider cube and, during the look-ray search, by the player model and
        /// item objects. The mask is 1 &lt;&lt; 2 = 4.
        /// </summary>
        public static readonly int VRHELDITEM_LAYER = 2;
        public static readonly int VRHELDITEM_LAYER_MASK = 1 << VRHELDITEM_LAYER;
        /// <summary>
        /// Look rays published by OnCollisionEnter. The melee ray is written for dynamic melee hits
        /// and the repair ray for repair hits. Each *RaySet flag turns true with every write and is
        /// not cleared in this class.
        /// </summary>
        public static Ray meleeCollisionLookRay = new Ray();
        public static bool meleeCollisionRaySet = false;
        public static bool useMeleeCollisionRayThisFrame = false;
        public static Ray repairCollisionLookRay = new Ray();
        public static bool repairCollisionRaySet = false;
        public static bool useRepairCollisionRayThisFrame = false;

        // Physical Melee Hitting
        public static bool executedPhysicalPrimary = false;        //applies to primary actions (including repair)
        public static bool executedPhysicalSecondary = false;      //applies to secondary actions (including repair)
        public static bool executedPhysicalRepair = false;         //applies to primary or secondary repair actions
        /// <summary>
        /// Delay before ScheduleResetItemData restores the item's stats after a physical attack
        /// starts.
        /// </summary>
        private static readonly float _PHYSICAL_MELEE_MAX_TIME_BEFORE_RESET = 0.5f;
        public static bool stopRepairUseAfterNextHoldingUpdate = false;
        public static bool repairBlockUpgradeInProgress = false;
        /// <summary>
        /// physicalAttackInProgress blocks new physical hits in OnCollisionEnter until
        /// ResetItemData clears it. physicalAttackInProgressTimeStart ties a pending reset
        /// coroutine to the attack that started it.
        /// </summary>
        public static bool physicalAttackInProgress = false;
        public static float physicalAttackInProgressTimeStart = 0.0f;
        public static bool physicalAttackAnimationStarted = false;
        /// <summary>
        /// Time.time recorded by ActivateAttackDelayForWeaponSwap. Contacts are ignored for
        /// ATTACK_DELAY_FOR_WEAPON_SWAP_SECONDS after it.
        /// </summary>
        public static float AttackDelayForWeaponSwapStartTime = 0f;
        public static readonly float ATTACK_DELAY_FOR_WEAPON_SWAP_SECONDS = 0.4f;

        /// <summary>
        /// Layers saved by SetLayersForPhysicalMeleeHit and restored by
        /// SetNormalLayersAfterPhysicalMeleeHit. They are static, so the two calls must stay
        /// paired: a second Set before the restore would save the already-changed layer.
        /// </summary>
        private static int normalPlayerLayer = 0;
        private static int normalHeldItemLayer = 0;
        private static int normalPropItemLayer = 0;

        /// <summary>
        /// Markers meaning a stat has no base_set value. Damage and stamina use 0, which
        /// getBaseItemValue also reports for a found value of 0, while attacks per minute uses
        /// 100000. setBaseItemValue refuses to write a value equal to the marker, and the scaling
        /// and speed setters skip fields that hold it.
        /// </summary>
        public static readonly float ATTACKS_PER_MINUTE_NOVALUE = 100000;
        public static readonly float ENTITY_DAMAGE_NOVALUE = 0;
        public static readonly float BLOCK_DAMAGE_NOVALUE = 0;
        public static readonly float STAMINA_LOSS_NOVALUE = 0;

        // Mod Compatibility
        public static readonly string AFTERLIFE_ITEMACTIONUSETIMED_TYPENAME = "AL.ItemActions.ItemActionUseTimed";
        /// <summary>
        /// Full type names of action classes from another mod. When VRPlayer.modAfterlifeLoaded is
        /// set and either action's runtime type matches one of them, SetItem treats the item as not
        /// hitting.
        /// </summary>
        public static readonly string AFTERLIFE_ITEMACTIONQUANTITYINTERACTION_TYPENAME = "AL.Features.QuantityStorage.ItemActionQuantityInteraction";
        public static readonly string AFTERLIFE_ITEMACTIONQUANTITYINTERACTIONV2_TYPENAME = "AL.Features.QuantityStorage.ItemActionQuantityInteractionV2";

        public void Awake()
        {
            // Creates the three range shapes, hidden and parented to this object. Awake then
            // enables collisions for VRHELDITEM_LAYER and, with _DEBUG_HIT_RAYS, fills the marker
            // pools.
            _nearSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            _farSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            _cylinder = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            _radius = 0.0f;
            _range = 0.0f;
            _blockRange = 0.0f;

            _nearSphere.SetActive(false);
            _farSphere.SetActive(false);
            _cylinder.SetActive(false);
            _nearSphere.transform.parent = gameObject.transform;
            _farSphere.transform.parent = gameObject.transform;
            _cylinder.transform.parent = gameObject.transform;
            // Setting position is world space, so the shapes start at the world origin. SetItem
            // later sets the far sphere's and cylinder's local positions and the scale of all
            // three.
            _nearSphere.transform.position = new Vector3(0, 0, 0);
            _farSphere.transform.position = new Vector3(0, 0, 0);
            _cylinder.transform.position = new Vector3(0, 0, 0);
            // Unity's cylinder primitive stands along local Y and is 2 units tall. Turning it 90
            // degrees about X lays it along this object's Z axis, which SetItem's range scaling
            // relies on.
            _cylinder.transform.localEulerAngles = new Vector3(90.0f, 0f, 0f);

            // Each shape gets a green colour with alpha 0.05 and is switched to fade mode, so the
            // shapes stay see-through when shown.
            Renderer renderer = _nearSphere.GetComponent<Renderer>();
            renderer.material.SetColor("_Color", new Color(0.0f, 1.0f, 0.0f, 0.05f));
            renderer.material.ToFadeMode();
            renderer = _farSphere.GetComponent<Renderer>();
            renderer.material.SetColor("_Color", new Color(0.0f, 1.0f, 0.0f, 0.05f));
            renderer.material.ToFadeMode();
            renderer = _cylinder.GetComponent<Renderer>();
            renderer.material.SetColor("_Color", new Color(0.0f, 1.0f, 0.0f, 0.05f));
            renderer.material.ToFadeMode();

            // Global physics setting that lets VRHELDITEM_LAYER collide with the terrain, tree,
            // grass and other listed layers. OnDestroy turns it off again.
            SetPhysicalMeleeLayerCollisionChanges();

            if (_DEBUG_HIT_RAYS)
            {
                testCollisionSpheres = new GameObject[100];
                testCollisionRays = new GameObject[100];
                for (int i = 0; i < 100; i++)
                {
                    testCollisionSpheres[i] = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    testCollisionSpheres[i].name = "testCollisionSpheres[" + i.ToString() + "]";
                    testCollisionSpheres[i].transform.position = new Vector3(0f, 0f, 0f);
                    testCollisionSpheres[i].transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                    testCollisionSpheres[i].SetActive(false);
                    // DestroyImmediate removes each marker's primitive collider at once, so the
                    // markers take no part in physics and the held item cannot collide with them.
                    DestroyImmediate(testCollisionSpheres[i].GetComponent<Collider>());

                    testCollisionRays[i] = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    testCollisionRays[i].name = "testCollisionRays[" + i.ToString() + "]";
                    testCollisionRays[i].transform.position = new Vector3(0f, 0f, 0f);
                    testCollisionRays[i].transform.localScale = new Vector3(0.02f, 0.02f, 0.02f);
                    testCollisionRays[i].SetActive(false);
                    DestroyImmediate(testCollisionRays[i].GetComponent<Collider>());
                }
            }
            
        }

        public void OnDestroy()
        {
            // Reverting the layer pairs is a global change, so destroying any instance turns these
            // collisions off for every other instance too.
            DestroyImmediate(_VRHeldItemColliderGO);
            RevertPhysicalMeleeLayerCollisionChanges();
        }

        // I love me some hacky band-aids
        public void Update()
        {
            // Pins this object to its parent's pose every frame by clearing its local position and
            // rotation. This undoes any motion, such as the Rigidbody moving under the velocity
            // FixedUpdate gives it.
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localEulerAngles = Vector3.zero;
        }

        public void FixedUpdate()
        {
            
            // Finite-difference velocity: a move of 0.02 units over a 0.02 s fixed step gives 1
            // unit per second.
            _currentVelocity = (transform.position - _lastPosition) / Time.fixedDeltaTime;

            // Rotation change since the last step. DeltaAngle maps each Euler angle into
            // -180..180, so 350 degrees becomes -10, before the result is turned into radians per
            // second.
            Quaternion deltaRotation = transform.rotation * Quaternion.Inverse(_lastRotation);
            Vector3 deltaEulers = new Vector3(Mathf.DeltaAngle(0, deltaRotation.eulerAngles.x), Mathf.DeltaAngle(0, deltaRotation.eulerAngles.y), Mathf.DeltaAngle(0, deltaRotation.eulerAngles.z));
            _currentAngularVelocity = (deltaEulers * Mathf.Deg2Rad) / Time.fixedDeltaTime;

            // The ring buffers are created on the first physics step, sized
            // _NUM_VELOCITIES_FOR_AVERAGE, and passed to MiscUtils.InitializeVector3Array before
            // first use.
            if(_recentVelocities == null)
            {
                _recentVelocities = new Vector3[_NUM_VELOCITIES_FOR_AVERAGE];
                MiscUtils.InitializeVector3Array(_recentVelocities);
            }
            if (_recentAngularVelocities == null)
            {
                _recentAngularVelocities = new Vector3[_NUM_VELOCITIES_FOR_AVERAGE];
                MiscUtils.InitializeVector3Array(_recentAngularVelocities);
            }

            // Each step overwrites the slot at the shared counter and recomputes the average over
            // all 10 slots, so one sharp spike is diluted tenfold.
            _recentVelocities[_recentVelocitiesCounter] = _currentVelocity;
            _averageVelocity = MiscUtils.GetAverageVector3(_recentVelocities);

            _recentAngularVelocities[_recentVelocitiesCounter] = _currentAngularVelocity;
            _averageAngularVelocity = MiscUtils.GetAverageVector3(_recentAngularVelocities);

            // The counter goes 9, then 10, then 0, so both buffers always write the same slot.
            _recentVelocitiesCounter++;
            _recentVelocitiesCounter %= _NUM_VELOCITIES_FOR_AVERAGE;

            // Driving the Rigidbody with averaged rather than instant velocity smooths tracking
            // jitter. OnCollisionEnter sets the same values again right before sampling the
            // contact point.
            if(_myRigidBody != null)
            {
                _myRigidBody.velocity = _averageVelocity;
                _myRigidBody.angularVelocity = _averageAngularVelocity;
            }
            
            // Debug only: a gravity-free cube under the player takes the averaged velocities. It
            // is moved to 2 up and 3 forward of the player, along world axes, whenever the average
            // is exactly zero.
            if (_7DVRConfig.VRDebugOn() && _DEBUG_ANGULAR_VELOCITY_TEST_CUBE)
            {
                if (_angularVelocityTestCube == null && VRPlayer.instance != null)
                {
                    _angularVelocityTestCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    _angularVelocityTestCube.transform.parent = VRPlayer.instance.transform;
                    _angularVelocityTestCubeRB = _angularVelocityTestCube.AddComponent<Rigidbody>();
                    _angularVelocityTestCubeRB.useGravity = false;
                    _angularVelocityTestCubeRB.maxAngularVelocity = 100f;
                }
                else
                {
                    if (_averageVelocity == Vector3.zero)
                    {
                        _angularVelocityTestCube.transform.position = VRPlayer.instance.transform.position + new Vector3(0.0f, 2.0f, 3.0f);
                    }
                    _angularVelocityTestCubeRB.angularVelocity = _averageAngularVelocity;
                    _angularVelocityTestCubeRB.velocity = _averageVelocity;
                }
            }

            // Stored after every use in this step, so the next step's deltas span exactly one
            // fixed step.
            _lastPosition = transform.position;
            _lastRotation = transform.rotation;
            _lastRotationEulers = transform.eulerAngles;
        }

        /// <summary>
        /// State carried between FixedUpdate calls. The averages are what OnCollisionEnter pushes
        /// into the Rigidbody before it reads the point velocity.
        /// </summary>
        private Vector3 _lastPosition;
        private Quaternion _lastRotation;
        private Vector3 _lastRotationEulers;
        private Vector3 _currentVelocity;
        private Vector3[] _recentVelocities;
        private Vector3 _averageVelocity;
        private Vector3 _currentAngularVelocity;
        private Vector3[] _recentAngularVelocities;
        private Vector3 _averageAngularVelocity;
        private int _recentVelocitiesCounter = 0;

        private GameObject _angularVelocityTestCube = null;
        private Rigidbody _angularVelocityTestCubeRB = null;


        /// <summary>
        /// Stores the new item and prepares it for physical hits when either action is dynamic
        /// melee or repair. Returns true for no item, a missing action, or a ranged or other item
        /// that does not hit. Returns false when the range shapes are missing, no box collider can
        /// be made, or the item has no primary attack stats (the named nail gun aside).
        /// </summary>
        public bool SetItem(ItemClass item, GameObject itemGO, bool rightHand)
        {
            _heldItem = item;
            _heldItemGO = itemGO;
            _itemIsInRightHand = rightHand;

            if (_heldItem == null)
            {
                return true;
            }

            // Only action slots 0 and 1 are read. If either is null, setup ends with true and the
            // previous Rigidbody and collider cube stay in place.
            ItemAction itemAction = _heldItem.Actions[0];
            ItemAction itemActionAlt = _heldItem.Actions[1];
            if (itemAction == null || itemActionAlt == null)
            {
                LogUtils.LogDebug("Can't find a primary (or secondary) action for the current held item.");
                return true;
            }

            bool willHitWithHeldItem = false;
            // One qualifying slot is enough: an item whose primary is dynamic melee and whose
            // secondary is something else still hits.
            if ((itemAction is ItemActionDynamicMelee)
                || (itemActionAlt is ItemActionDynamicMelee)
                || (itemAction is ItemActionRepair)
                || (itemActionAlt is ItemActionRepair)
                )
            {
                willHitWithHeldItem = true;
            }

            // Mod Compatibility
            // QuantityStorage Mod
            if (VRPlayer.modAfterlifeLoaded && 
                (itemAction.GetType().FullName == AFTERLIFE_ITEMACTIONUSETIMED_TYPENAME
                || itemActionAlt.GetType().FullName == AFTERLIFE_ITEMACTIONUSETIMED_TYPENAME
                || itemAction.GetType().FullName == AFTERLIFE_ITEMACTIONQUANTITYINTERACTION_TYPENAME
                || itemActionAlt.GetType().FullName == AFTERLIFE_ITEMACTIONQUANTITYINTERACTION_TYPENAME
                || itemAction.GetType().FullName == AFTERLIFE_ITEMACTIONQUANTITYINTERACTIONV2_TYPENAME
                || itemActionAlt.GetType().FullName == AFTERLIFE_ITEMACTIONQUANTITYINTERACTIONV2_TYPENAME
                )
               )
            {
                // The check compares GetType().FullName strings, so it needs no reference to the
                // mod's types. A match on either slot turns off physical hits even when the other
                // slot is melee.
                willHitWithHeldItem = false;
            }

            if (willHitWithHeldItem)
            {
                // An existing Rigidbody is reused. A new one gets mass 5, no gravity, and
                // ContinuousDynamic detection, which lowers the chance that fast swings pass
                // through thin colliders.
                _myRigidBody = gameObject.GetComponent<Rigidbody>();
                if(_myRigidBody == null)
                {
                    _myRigidBody = gameObject.AddComponent<Rigidbody>();
                    _myRigidBody.mass = 5.0f;
                    _myRigidBody.useGravity = false;
                    _myRigidBody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                }

                // The radius comes from the primary action even when power mode later uses the
                // secondary, so these shapes always show the primary's radius.
                _radius = itemAction.SphereRadius;

                ItemValue itemValue = new ItemValue(_heldItem.Id, false);
                // EffectManager evaluates MaxRange and BlockRange for a fresh ItemValue of this
                // item, with the player as context and 2.0 as the fallback.
                _range = EffectManager.GetValue(PassiveEffects.MaxRange, itemValue, 2.0f, VRPlayer._playerCharacter);
                _blockRange = EffectManager.GetValue(PassiveEffects.BlockRange, itemValue, 2.0f, VRPlayer._playerCharacter);

                if (_nearSphere == null || _farSphere == null)
                {
                    LogUtils.LogError("VRHeld Item sphere does not EXIST!!!!");
                    return false;
                }

                // The sphere primitive is 1 unit across, so a scale of 2r gives radius r. The
                // cylinder is 2 units tall, so a Y scale of range/2 makes it range long, centred
                // at range/2. With r 0.1 and range 2: both spheres are 0.2 wide, the far sphere
                // sits at z 2, and the cylinder has Y scale 1 at z 1.
                _nearSphere.transform.localScale = new Vector3(_radius * 2, _radius * 2, _radius * 2);
                _farSphere.transform.localScale = new Vector3(_radius * 2, _radius * 2, _radius * 2);
                _farSphere.transform.localPosition = new Vector3(0f, 0f, _range);
                _cylinder.transform.localScale = new Vector3(_radius * 2, _range / 2.0f, _radius * 2);
                _cylinder.transform.localPosition = new Vector3(0.0f, 0f, _range / 2.0f);

                // Rebuilds the collider cube and looks up or creates _heldItemBoxCollider. A null
                // result means no shape could be found, so setup fails.
                InstantiateVRHeldItemColliderGO();
                if(_heldItemBoxCollider == null)
                {
                    return false;
                }
                // worldPositionStays false keeps the cube's local transform under the box
                // collider's object. A unit cube scaled by size and moved to center then covers
                // the box exactly.
                _VRHeldItemColliderGO.transform.SetParent(_heldItemBoxCollider.transform,false);
                if (!_USE_MESH_COLLIDERS)
                {
                    _VRHeldItemColliderGO.transform.localScale = _heldItemBoxCollider.size;
                    _VRHeldItemColliderGO.transform.localPosition = _heldItemBoxCollider.center;
                }

                ItemValues itemValuesToModify;
                if (normalItemValues.TryGetValue(item.Name, out itemValuesToModify)) // item was previously loaded, just update cached item values which will be used when resetting values later
                {
                    CheckValidNormalItemValues(_heldItem); // some items don't have an ItemValue to start, so if the ItemValue hasn't been loaded previously, it needs to be checked right now
                    // The copy fetched before CheckValidNormalItemValues is stale once that method
                    // stores its update, so the entry is read again before the modified values are
                    // written into it.
                    normalItemValues.TryGetValue(_heldItem.Name, out itemValuesToModify);
                    // Modified values depend on the player as well as the item, so they are
                    // recomputed on every SetItem, while the base values are kept from the first
                    // load.
                    itemValuesToModify.modifiedAttacksPerMinutePrimary = GetModifiedAttacksPerMinute(_heldItem, true);
                    itemValuesToModify.modifiedAttacksPerMinuteSecondary = GetModifiedAttacksPerMinute(_heldItem, false);
                    itemValuesToModify.modifiedStaminaLossPrimary = GetModifiedStaminaLoss(_heldItem, true);
                    itemValuesToModify.modifiedStaminaLossSecondary = GetModifiedStaminaLoss(_heldItem, false);
                }
                else // item was not previously loaded, set all values for it and store in dictionary
                {
                    itemValuesToModify = new ItemValues();
                    // Base values come from the base_set effect in effect group 0 (primary) or 1
                    // (secondary), then from later groups. Each stat that is missing is stored as
                    // its NOVALUE marker.
                    itemValuesToModify.baseAttacksPerMinutePrimary = getBaseItemValue(_heldItem,"AttacksPerMinute", ATTACKS_PER_MINUTE_NOVALUE, true);
                    itemValuesToModify.baseAttacksPerMinuteSecondary = getBaseItemValue(_heldItem, "AttacksPerMinute", ATTACKS_PER_MINUTE_NOVALUE, false);
                    itemValuesToModify.baseEntityDamagePrimary = getBaseItemValue(_heldItem, "EntityDamage", ENTITY_DAMAGE_NOVALUE, true);
                    itemValuesToModify.baseEntityDamageSecondary = getBaseItemValue(_heldItem, "EntityDamage", ENTITY_DAMAGE_NOVALUE, false);
                    itemValuesToModify.baseBlockDamagePrimary = getBaseItemValue(_heldItem, "BlockDamage", BLOCK_DAMAGE_NOVALUE, true);
                    itemValuesToModify.baseBlockDamageSecondary = getBaseItemValue(_heldItem, "BlockDamage", BLOCK_DAMAGE_NOVALUE, false);
                    itemValuesToModify.baseStaminaLossPrimary = getBaseItemValue(_heldItem, "StaminaLoss", STAMINA_LOSS_NOVALUE, true);
                    itemValuesToModify.baseStaminaLossSecondary = getBaseItemValue(_heldItem, "StaminaLoss", STAMINA_LOSS_NOVALUE, false);

                    // some items aren't actually something we should modify damage for (mainly for Repair item with only Block Repair effects)
                    if (itemValuesToModify.baseAttacksPerMinutePrimary == ATTACKS_PER_MINUTE_NOVALUE
                        && itemValuesToModify.baseEntityDamagePrimary == ENTITY_DAMAGE_NOVALUE
                        && itemValuesToModify.baseBlockDamagePrimary == BLOCK_DAMAGE_NOVALUE
                        && itemValuesToModify.baseStaminaLossPrimary == STAMINA_LOSS_NOVALUE)
                    {
                        if (_heldItem.Name != "meleeToolRepairT3Nailgun") // The Nail Gun is an exception because it only has Block Repair, but we still want to track its item values (edge case, but can prevent some bugs)
                        {
                            return false;
                        }
                    }

                    itemValuesToModify.modifiedAttacksPerMinutePrimary = GetModifiedAttacksPerMinute(_heldItem, true);
                    itemValuesToModify.modifiedAttacksPerMinuteSecondary = GetModifiedAttacksPerMinute(_heldItem, false);
                    itemValuesToModify.modifiedStaminaLossPrimary = GetModifiedStaminaLoss(_heldItem, true);
                    itemValuesToModify.modifiedStaminaLossSecondary = GetModifiedStaminaLoss(_heldItem, false);
                    itemValuesToModify.weaponStatsEffectGroupNum = 0;
                }
                // The indexer adds or replaces the entry. It is needed because ItemValues is a
                // struct and the local variable is a copy.
                normalItemValues[_heldItem.Name] = itemValuesToModify;
                LogUtils.LogDebug("Held Item: " + _heldItem.Name + "   Sphere radius: " + _radius + "   Range: " + _range + "   Block range: " + _blockRange);
            }
            else
            {
                // Ranged items only get _range refreshed and their MaxRange and FalloffRange
                // logged. No Rigidbody or collider is set up for them.
                if (itemAction is ItemActionRanged)
                {
                    ItemValue itemValue = new ItemValue(_heldItem.Id, false);
                    _range = EffectManager.GetValue(PassiveEffects.MaxRange, itemValue, 2.0f, VRPlayer._playerCharacter);
                    float falloff = EffectManager.GetValue(PassiveEffects.FalloffRange, itemValue, 0.0f, VRPlayer._playerCharacter);
                    LogUtils.LogDebug("Held Item: " + _heldItem.Name + "   Range: " + _range + "   Falloff: " + falloff);
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a fresh collider cube and a BoxCollider describing the held model. The sources
        /// are tried in order: a hand-made box for known items, an existing BoxCollider on the
        /// item, one fitted next to a CapsuleCollider, the LOD0 child's BoxCollider or a new one
        /// there, a collider on the single non-particle renderer, and finally a box enclosing every
        /// mesh. _heldItemBoxCollider stays null when all of them fail.
        /// </summary>
        private void InstantiateVRHeldItemColliderGO()
        {
            // Cleared first, so a failure below reaches SetItem as null rather than as the
            // previous item's collider.
            _heldItemBoxCollider = null;
            if (_VRHeldItemColliderGO != null)
            {
                DestroyImmediate(_VRHeldItemColliderGO);
            }

            GameObject heldItemLOD0GO = null;
            // Keeps the last direct child whose name contains LOD0. Deeper descendants are not
            // searched.
            for (int i = 0; i < _heldItemGO.transform.childCount; i++)
            {
                if (_heldItemGO.transform.GetChild(i).gameObject.name.Contains("LOD0"))
                {
                    heldItemLOD0GO = _heldItemGO.transform.GetChild(i).gameObject;
                }
            }

            if (heldItemLOD0GO == null)
            {
                LogUtils.LogDebug("Could not find the LOD0 Game Object for the 7 Days heldItem.  This is okay for some items.");
            }

            if (!_USE_MESH_COLLIDERS)
            {
                // A cube primitive comes with a BoxCollider and a renderer. SetItem later scales
                // it to the item's box.
                _VRHeldItemColliderGO = GameObject.CreatePrimitive(PrimitiveType.Cube);
                _VRHeldItemColliderGO.name = "VRHeldItemColliderGO";
            }
            else
            {
                _VRHeldItemColliderGO = Instantiate(heldItemLOD0GO);
                MeshFilter meshFilter = heldItemLOD0GO.GetComponent<MeshFilter>();
                VRPlayer.meshHelper.MakeReadableMeshCopy(meshFilter.sharedMesh);
                VRPlayer.meshHelper.GetReadableMesh(out Mesh readableMesh);
            }

            if (_VRHeldItemColliderGO == null)
            {
                LogUtils.LogError("Unable to create _VRHeldItemColliderGO!");
            }
            else
            {
                _VRHeldItemColliderGO.name = "VRHeldItemColliderGO";
                Renderer renderer = _VRHeldItemColliderGO.GetComponent<Renderer>();
                if (renderer != null)
                {
                    renderer.material.shader = Shader.Find("Transparent/Diffuse");
                    renderer.material.SetColor("_Color", new Color(0.0f, 1.0f, 0.0f, 0.05f));
                    renderer.material.ToFadeMode();
                }

                // Outside debug mode the cube is invisible but still collides.
                if (!_7DVRConfig.VRDebugOn())
                {
                    renderer.enabled = false;
                }
                // The cube goes on VRHELDITEM_LAYER, the layer that
                // SetPhysicalMeleeLayerCollisionChanges lets collide with the terrain-type layers.
                _VRHeldItemColliderGO.layer = VRHELDITEM_LAYER;

                if (!_USE_MESH_COLLIDERS)
                {
                    // Overrides chosen by item name take priority over any collider the item
                    // already has.
                    _heldItemBoxCollider = MaybeAddCustomBoxColliderToBadMeshItem(_heldItemGO);

                    if (_heldItemBoxCollider == null)
                    {
                        _heldItemBoxCollider = _heldItemGO.GetComponent<BoxCollider>();
                    }

                    if (_heldItemBoxCollider == null)
                    {
                        CapsuleCollider capsuleCollider = _heldItemGO.GetComponent<CapsuleCollider>();
                        if(capsuleCollider != null)
                        {
                            // A new BoxCollider whose size is exactly (1,1,1), the default, is
                            // treated as not fitted to the model and is removed again.
                            _heldItemBoxCollider = _heldItemGO.AddComponent<BoxCollider>();
                            if (_heldItemBoxCollider.size == Vector3.one)
                            {
                                DestroyImmediate(_heldItemBoxCollider);
                            }
                        }
                        if (_heldItemBoxCollider == null)
                        {
                            if (heldItemLOD0GO != null)
                            {
                                _heldItemBoxCollider = heldItemLOD0GO.GetComponent<BoxCollider>();
                            }

                            if (_heldItemBoxCollider == null)
                            {
                                if (heldItemLOD0GO != null)
                                {
                                    _heldItemBoxCollider = heldItemLOD0GO.AddComponent<BoxCollider>();
                                }
                                else
                                {
                                    // Particle system renderers are left out, so only the
                                    // remaining renderers decide between the single and multiple
                                    // cases.
                                    Renderer[] allRenderers = _heldItemGO.GetComponentsInChildren<Renderer>();
                                    List<Renderer> regularRenderers = new List<Renderer>();

                                    for (int i = 0; i < allRenderers.Length; i++)
                                    {
                                        if (!(typeof(ParticleSystemRenderer).IsAssignableFrom(allRenderers[i].GetType())))
                                        {
                                            regularRenderers.Add(allRenderers[i]);
                                        }
                                    }

                                    if (regularRenderers.Count == 1)
                                    {
                                        // The collider goes on the renderer's own object rather
                                        // than on _heldItemGO, so its box sits in that object's
                                        // local space.
                                        _heldItemBoxCollider = regularRenderers[0].gameObject.AddMissingComponent<BoxCollider>();
                                    }
                                    else if (regularRenderers.Count > 1)
                                    {
                                        LogUtils.LogDebug("Unusual item found with multiple renderers--attempting to encapsulate with a BoxCollider.");
                                        MeshFilter[] meshFilters = _heldItemGO.GetComponentsInChildren<MeshFilter>();
                                        List<GameObject> tempColliderGOs = new List<GameObject>();
                                        Bounds itemBounds = new Bounds();

                                        // The item is detached and given an identity transform
                                        // while the bounds are measured. World-space renderer
                                        // bounds then equal the item's local space and can serve
                                        // directly as the BoxCollider's center and size. The saved
                                        // parent and local transform are put back afterwards,
                                        // whether or not any MeshFilter was found.
                                        Transform heldItemGOParent = _heldItemGO.transform.parent;
                                        Vector3 heldItemGOLocalPosition = _heldItemGO.transform.localPosition;
                                        Vector3 heldItemGOLocalEulerAngles = _heldItemGO.transform.localEulerAngles;
                                        Vector3 heldItemGOLocalScale = _heldItemGO.transform.localScale;
                                        _heldItemGO.transform.parent = null;
                                        _heldItemGO.transform.localPosition = Vector3.zero;
                                        _heldItemGO.transform.localEulerAngles = Vector3.zero;
                                        _heldItemGO.transform.localScale = Vector3.one;

                                        if (meshFilters.Length != 0)
                                        {
                                            foreach(MeshFilter mesh in meshFilters)
                                            {
                                                if(mesh.sharedMesh != null)
                                                {
                                                    // Each mesh gets a temporary cube matching its mesh
                                                    // bounds in its own space. Unparenting with
                                                    // worldPositionStays true keeps its world pose, so
                                                    // its renderer bounds give that mesh's box in item
                                                    // space.
                                                    GameObject tempCollider = GameObject.CreatePrimitive(PrimitiveType.Cube);
                                                    tempCollider.transform.parent = mesh.gameObject.transform;
                                                    tempCollider.transform.localScale = mesh.sharedMesh.bounds.size;
                                                    tempCollider.transform.localPosition = mesh.sharedMesh.bounds.center;
                                                    tempCollider.transform.localEulerAngles = Vector3.zero;
                                                    tempCollider.transform.SetParent(null, true);
                                                    tempColliderGOs.Add(tempCollider);
                                                }
                                            }

                                            if(tempColliderGOs.Count != 0)
                                            {
                                                // Bounds start from the first cube, so the default
                                                // Bounds at the origin is not included.
                                                // Encapsulating the first cube again changes
                                                // nothing, and each cube is destroyed once measured.
                                                itemBounds = tempColliderGOs[0].GetComponent<Renderer>().bounds;
                                                foreach (GameObject tempCollider in tempColliderGOs)
                                                {
                                                    itemBounds.Encapsulate(tempCollider.GetComponent<Renderer>().bounds);
                                                    DestroyImmediate(tempCollider);
                                                }
                                            }
                                            tempColliderGOs.Clear();

                                            // If no mesh had a sharedMesh, the bounds are still
                                            // the default, and the collider gets zero center and
                                            // size.
                                            _heldItemBoxCollider = _heldItemGO.AddMissingComponent<BoxCollider>();
                                            _heldItemBoxCollider.center = itemBounds.center;
                                            _heldItemBoxCollider.size = itemBounds.size;
                                        }
                                        else
                                        {
                                            LogUtils.LogError("Could not encapsulate multiple-renderer item.  No MeshFilters found.");
                                        }

                                        // The transform is restored whether or not MeshFilters
                                        // were found.
                                        _heldItemGO.transform.parent = heldItemGOParent;
                                        _heldItemGO.transform.localPosition = heldItemGOLocalPosition;
                                        _heldItemGO.transform.localEulerAngles = heldItemGOLocalEulerAngles;
                                        _heldItemGO.transform.localScale = heldItemGOLocalScale;
                                    }
                                    else
                                    {
                                        LogUtils.LogError("This item has NO renderers!  Cannot create BoxCollider!");
                                    }

                                    regularRenderers.Clear();
                                    if (_heldItemBoxCollider == null)
                                    {
                                        LogUtils.LogError("Could not find or create a BoxCollider for the 7 Days heldItem!");
                                    }
                                }
                            }
                        }
                    }
                    // The cube's BoxCollider is the one that produces this object's collision
                    // events.
                    _VRHeldItemCollider = _VRHeldItemColliderGO.GetComponent<BoxCollider>();

                    // Remove Rigidbody from items to avoid weirdness with our own Rigidbody
                    Rigidbody[] rigidbodies = _heldItemGO.GetComponentsInChildren<Rigidbody>();

                    foreach(Rigidbody rigidbody in rigidbodies)
                    {
                        DestroyImmediate(rigidbody);
                    }
                }
                else // also currently abandoned as a functioning solution
                {
                    _VRHeldItemCollider = _VRHeldItemColliderGO.GetComponent<MeshCollider>();
                }

                if (_VRHeldItemCollider == null)
                {
                    LogUtils.LogError("Could not find/add a Collider component to the _VRHeldItemColliderGO!!!");
                }
            }
        }

        /// <summary>
        /// For items whose GameObject name contains FusionClub or ScrapSpear, adds an invisible
        /// cube child with a fixed local pose and scale and returns its BoxCollider; otherwise
        /// returns null. If a name contains both, both cubes are created and the second one's
        /// collider is returned.
        /// </summary>
        private static BoxCollider MaybeAddCustomBoxColliderToBadMeshItem(GameObject itemGO)
        {
            BoxCollider customBoxCollider = null;

            // Fusion Club
            if(itemGO.name.Contains("FusionClub"))
            {
                GameObject tempCollider = GameObject.CreatePrimitive(PrimitiveType.Cube);
                // Only the renderer is turned off. The cube's BoxCollider stays and becomes the
                // shape that the collider cube copies.
                tempCollider.GetComponent<Renderer>().enabled = false;
                tempCollider.transform.parent = itemGO.transform;
                tempCollider.transform.localPosition = new Vector3(0.008f, 0.304f, 0f);
                tempCollider.transform.localEulerAngles = Vector3.zero;
                tempCollider.transform.localScale = new Vector3(0.1755f, 0.7688673f, 0.16125f);
                customBoxCollider = tempCollider.GetComponent<BoxCollider>();
            }
            // Spear
            if (itemGO.name.Contains("ScrapSpear"))
            {
                GameObject tempCollider = GameObject.CreatePrimitive(PrimitiveType.Cube);
                tempCollider.GetComponent<Renderer>().enabled = false;
                tempCollider.transform.parent = itemGO.transform;
                tempCollider.transform.localPosition = new Vector3(0f, 0.603f, 0.012f);
                tempCollider.transform.localEulerAngles = Vector3.zero;
                tempCollider.transform.localScale = new Vector3(0.07152721f, 1.686096f, 0.1398576f);

                customBoxCollider = tempCollider.GetComponent<BoxCollider>();
            }

            return customBoxCollider;
        }

        /// <summary>
        /// Unity calls this when this object's Rigidbody starts touching another collider. After
        /// the guards, it works out swing speed and a look ray, and checks that the hand is fast
        /// enough and that no physical attack or action is already running. It then scales stats
        /// from recovery time and workout settings, runs the primary or secondary action through
        /// inventory.Execute, publishes the melee ray and arms a delayed reset. Repair hits instead
        /// publish the repair ray and restore stats at once.
        /// </summary>
        public void OnCollisionEnter(Collision collision)
        {
            // The character's held item object and its duplicate must both exist, because the
            // layer swap below changes them.
            if (VRPlayer.characterHeldItemGO == null || VRPlayer.duplicateHeldItemGO == null || _heldItemGO == null)
            {
                return;
            }

            // Contacts with the player's own body or character controller are ignored, matched by
            // layer name.
            if (collision.collider.gameObject.layer == LayerMask.NameToLayer("LocalPlayer")    //ignore player layer collisions
                || collision.collider.gameObject.layer == LayerMask.NameToLayer("CC Local Physics"))    //ignore players VR character controller
            {
                return;
            }

            // Contacts are ignored while the holster delay runs or within 0.4 s of
            // ActivateAttackDelayForWeaponSwap.
            if (VRPlayer._playerCharacter.inventory.IsHolsterDelayActive() || IsAttackDelayForWeaponSwapActive())
            {
                return;
            }

            ItemAction itemAction = null;
            ItemAction itemActionAlt = null;
            ItemActionData itemActionData = null;
            ItemActionData itemActionDataAlt = null;
            ItemActionDynamicMelee.ItemActionDynamicMeleeData itemActionDataDynamicMelee = null;
            ItemActionDynamicMelee.ItemActionDynamicMeleeData itemActionDataAltDynamicMelee = null;


            // The executed flags are cleared on every contact that passes the guards, even one
            // that returns early later, so they only ever describe the latest contact.
            VRHeldItem.executedPhysicalPrimary = false;
            VRHeldItem.executedPhysicalSecondary = false;
            VRHeldItem.executedPhysicalRepair = false;

            // Action data comes from the inventory's holding item by index, while the actions come
            // from _heldItem, so both must describe the same item.
            if (VRPlayer._playerCharacter.inventory.holdingItemData.actionData.Count >= 1)
            {
                itemAction = _heldItem.Actions[0];
                itemActionData = VRPlayer._playerCharacter.inventory.holdingItemData.actionData[0];
                if (_heldItem.Actions[0] is ItemActionDynamicMelee)
                {
                    itemActionDataDynamicMelee = itemActionData as ItemActionDynamicMelee.ItemActionDynamicMeleeData;
                }
            }
            if (VRPlayer._playerCharacter.inventory.holdingItemData.actionData.Count >= 2)
            {
                itemActionAlt = _heldItem.Actions[1];
                itemActionDataAlt = VRPlayer._playerCharacter.inventory.holdingItemData.actionData[1];
                if (_heldItem.Actions[1] is ItemActionDynamicMelee)
                {
                    itemActionDataAltDynamicMelee = itemActionDataAlt as ItemActionDynamicMelee.ItemActionDynamicMeleeData;
                }
            }

            // If Power mode is disabled and the primary action is not supported
            // Or if Power mode is enabled and the secondary action is not supported (hammmer has a supported primary for basic swings)
            // then cancel melee to avoid IndexOutOfRangeException in below code
            if (!VRPlayer.meleePowerEnabled && itemActionData == null)
            {
                return;
            }
            
            if (VRPlayer.meleePowerEnabled && itemActionDataAlt == null)
            {
                return;
            }

            // Power mode uses the secondary action's sphere radius for the ray search, otherwise
            // the primary's. For the hand velocity, a left-preferred player gets the mapping
            // swapped, so _itemIsInRightHand true then reads the left controller.
            float sphereRadius = !VRPlayer.meleePowerEnabled ? itemAction.SphereRadius : itemActionAlt.SphereRadius;
            Vector3 handVelocity;

            if (VRPlayer.preferredHand == VRPlayer.RIGHT_HAND)
                handVelocity = _itemIsInRightHand ? VRPlayer._rightHand.GetTrackedObjectVelocity() : VRPlayer._leftHand.GetTrackedObjectVelocity();
            else
                handVelocity = _itemIsInRightHand ? VRPlayer._leftHand.GetTrackedObjectVelocity() : VRPlayer._rightHand.GetTrackedObjectVelocity();

            // Update RigidBody to accurately record collision impact velocity
            _myRigidBody.velocity = _averageVelocity;
            _myRigidBody.angularVelocity = _averageAngularVelocity;
            
            // GetPointVelocity adds rotation to linear motion, so the far end of a swung item
            // reports more speed than its grip. At 5 rad/s, a point 0.6 units from the center
            // gains up to 3 units/s.
            Vector3 vrHeldObjectCollisionVelocity = _myRigidBody.GetPointVelocity(collision.GetContact(0).point);
            float hitVelocity = vrHeldObjectCollisionVelocity.magnitude;

            if (VRPlayer.VR_DEBUG_LOG_COLLISION_DATA && _7DVRConfig.VRDebugOn())
            {
                DebugLogCollisionData(collision, hitVelocity);
            }

            // The raycasts run with the player model and items moved to VRHELDITEM_LAYER, and the
            // layers are restored straight after. The two calls must stay paired because the saved
            // layers are static.
            SetLayersForPhysicalMeleeHit();
            // The search direction is the contact point's velocity direction, so the first
            // attempts cast along the swing into the contact.
            Ray lookRay = FindBestCollisionLookRay(collision.GetContact(0).point, collision.collider, vrHeldObjectCollisionVelocity.normalized, sphereRadius);
            SetNormalLayersAfterPhysicalMeleeHit();

            // Couldn't find a valid ray for this collision (usually happens when in-between animations or when ground is collided with at a steep angle)
            if (lookRay.direction == Vector3.zero)
            {
                return;
            }

            // Hand speed, not contact-point speed, gates the hit: it must exceed 1 unit/s, and no
            // earlier physical attack may still be waiting for its reset.
            if (handVelocity.magnitude > _physicalMeleeMinHitVelocity && !physicalAttackInProgress)
            {
                bool isValidMeleeHitResult = false;
                bool isValidRepairHitResult = false;

                // The action data class names confirm that the data belongs to a dynamic melee or
                // repair action. Power mode checks slot 1, otherwise slot 0.
                if (((VRPlayer.meleePowerEnabled == false && _heldItem.Actions[0] is ItemActionDynamicMelee && (itemActionData.GetType().Name == "ItemActionDynamicMeleeData" || itemActionData.GetType().Name == "DynamicMeleeExplicitData"))
                    || (VRPlayer.meleePowerEnabled && _heldItem.Actions[1] is ItemActionDynamicMelee && (itemActionDataAlt.GetType().Name == "ItemActionDynamicMeleeData" || itemActionDataAlt.GetType().Name == "DynamicMeleeExplicitData")))
                    )
                {
                    isValidMeleeHitResult = true;
                }
                else if ((VRPlayer.meleePowerEnabled == false && _heldItem.Actions[0] is ItemActionRepair && itemActionData.GetType().Name == "InventoryDataRepair")
                    || (VRPlayer.meleePowerEnabled && _heldItem.Actions[1] is ItemActionRepair && itemActionDataAlt.GetType().Name == "InventoryDataRepair"))
                {
                    isValidRepairHitResult = true;
                }

                if(isValidMeleeHitResult || isValidRepairHitResult) // Passed initial check to modfy item stats via collision
                {
                    // If either action is still running the hit is dropped, so a physical hit
                    // never starts on top of a running action.
                    bool isItemActionRunning = false;
                    if (itemAction != null)
                    {
                        if (itemAction.IsActionRunning(itemActionData))
                        {
                            isItemActionRunning = true;
                        }
                    }
                    if (itemActionAlt != null)
                    {
                        if (itemActionAlt.IsActionRunning(itemActionDataAlt))
                        {
                            isItemActionRunning = true;
                        }
                    }

                    if (!isItemActionRunning) // Last stop before damaging and reducing stamina of attacks
                    {
                        // The cache entry made by SetItem supplies the modified attacks per minute
                        // and stamina loss for the slot chosen by power mode.
                        float lastUseTime = getLastUseTime();
                        ItemValues itemValuesCache;
                        normalItemValues.TryGetValue(_heldItem.Name, out itemValuesCache);
                        float attacksPerMinute, staminaLossRunningTotal;

                        if (!VRPlayer.meleePowerEnabled)
                        {
                            attacksPerMinute = itemValuesCache.modifiedAttacksPerMinutePrimary;
                            staminaLossRunningTotal = itemValuesCache.modifiedStaminaLossPrimary;
                        }
                        else
                        {
                            attacksPerMinute = itemValuesCache.modifiedAttacksPerMinuteSecondary;
                            staminaLossRunningTotal = itemValuesCache.modifiedStaminaLossSecondary;
                        }

                        // Recovery time is 60 / attacks per minute: at 60 per minute it is 1 s.
                        // getLastUseTime gives 0 when nothing has been used, so the time since
                        // last use is then Time.time itself.
                        float attackRecoverTime = 60f / attacksPerMinute;
                        float timeSinceLastUse = Time.time - lastUseTime;

                        // Should this hit only damage targets/create new attacks? Or is it a valid swing, modified by hitVelocity?
                        // (don't check Power mode check here, because player can mix and match modes while holding button)
                        bool shouldUseScaledBaseDamageValue = false;
                        // Example: recovery 1 s and a hit 0.25 s after the last use gives
                        // damageScale 0.25, and the hit is marked scaled.
                        float damageScale = 1f;
                        // Repair actions are not scaled: a repair hit made before recovery ends
                        // the collision instead.
                        if (timeSinceLastUse < attackRecoverTime)
                        {
                            if (!VRPlayer.meleePowerEnabled && _heldItem.Actions[0] is ItemActionRepair)
                            {
                                return;
                            }
                            if (VRPlayer.meleePowerEnabled && _heldItem.Actions[1] is ItemActionRepair)
                            {
                                return;
                            }

                            shouldUseScaledBaseDamageValue = true;
                            damageScale = (timeSinceLastUse / attackRecoverTime);
                        }

                        // Workout mode scales by hand speed v around 4. Below it the factor is 1 -
                        // (4 - v)/3, so v 2.5 gives 0.5. Above it the factor is 1 + (1 - (8 -
                        // v)/4), so v 6 gives 1.5, v 8 gives 2 and v 10 gives 2.5. The factor
                        // multiplies any recovery scale already set.
                        if (_7DVRConfig.WorkoutModeEnabled())
                        {
                            // Hitting at lower velocity, scale damage down
                            if (handVelocity.magnitude <= _physicalMeleeAverageHitVelocity)
                            {
                                damageScale *= 1f - ((_physicalMeleeAverageHitVelocity - handVelocity.magnitude) / (_physicalMeleeAverageHitVelocity - _physicalMeleeMinHitVelocity));
                                shouldUseScaledBaseDamageValue = true;
                            }
                            // Hitting at higher velocity, scale damage up
                            else
                            {
                                damageScale *= 1f + (1f - ((_physicalMeleeMaxHitVelocity - handVelocity.magnitude) / (_physicalMeleeMaxHitVelocity - _physicalMeleeAverageHitVelocity)));

                                // Maxed velocity while attacking, cause a PMStrong attack to ensue!
                                if (handVelocity.magnitude >= _physicalMeleeMaxHitVelocity && VRPlayer.meleePowerEnabled && !shouldUseScaledBaseDamageValue && _heldItem.Actions[1] is ItemActionDynamicMelee)
                                {
                                    VRPlayer.attackShouldCauseRagdoll = true;
                                    VRPlayer.ragdollAttackVelocity = handVelocity.magnitude;
                                }

                                // Stamina cap: with 10 stamina, a loss of 20 and scale 1.5 (a cost
                                // of 30), the scale becomes 10/20 × 0.999 = 0.4995, keeping the
                                // cost just under the stamina left.
                                float playerStaminaVal = VRPlayer._playerCharacter.Stats.Stamina.Value;
                                if (playerStaminaVal < (damageScale * staminaLossRunningTotal))
                                {
                                    damageScale = (playerStaminaVal / staminaLossRunningTotal) * 0.999f;
                                }
                            }

                            if (_7DVRConfig.VRDebugOn())
                            {
                                LogUtils.LogDebug("Workout Mode: Hand velocity is " + handVelocity.magnitude + ".  Damage/Stamina scale: " + damageScale);
                                LogUtils.LogDebug("Normal Stamina Loss: " + staminaLossRunningTotal);
                            }
                        }

                        // Stamina loss is rewritten before Execute, so the scaled value is in
                        // place when the action starts. Workout mode rewrites it even at scale 1.
                        if (shouldUseScaledBaseDamageValue || _7DVRConfig.WorkoutModeEnabled())
                        {
                            setScaledStaminaLoss(_heldItem, damageScale);
                        }

                        // Without power mode every hit uses slot 0. With power mode, a hit made
                        // during recovery, or slowed by workout mode, drops to slot 0, and only a
                        // full hit uses slot 1.
                        if ((!VRPlayer.meleePowerEnabled || (VRPlayer.meleePowerEnabled & shouldUseScaledBaseDamageValue))
                            && (_heldItem.Actions[0] is ItemActionDynamicMelee || _heldItem.Actions[0] is ItemActionRepair))
                        {
                            if (_heldItem.Actions[0] is ItemActionDynamicMelee)
                            {
                                // Attack speed is set very fast before Execute.
                                // setNormalAttackSpeed restores it, either just below or in
                                // ResetItemData.
                                setSuperFastAttackSpeed(_heldItem, true);
                            }
                            
                            if (isValidMeleeHitResult) // we have an adequate hit, defer to action.Execute that allows for normal operation & avoids bugs
                            {
                                VRPlayer._playerCharacter.inventory.Execute(0);
                                hapticAmplitude = 0.5f;
                                hapticFrequency = 160f;
                            }

                            // The flags are set for melee and repair hits alike. Only melee hits
                            // call Execute here; repair hits go on to publish the repair ray
                            // below.
                            VRHeldItem.executedPhysicalPrimary = true;
                            if (_heldItem.Actions[0] is ItemActionRepair)
                            {
                                VRHeldItem.executedPhysicalRepair = true;
                            }
                        }
                        else if (VRPlayer.meleePowerEnabled && !shouldUseScaledBaseDamageValue
                             && (_heldItem.Actions[1] is ItemActionDynamicMelee || _heldItem.Actions[1] is ItemActionRepair))
                        {
                            if (_heldItem.Actions[1] is ItemActionDynamicMelee)
                            {
                                setSuperFastAttackSpeed(_heldItem, false);
                            }

                            if (isValidMeleeHitResult) // we have an adequate hit, defer to action.Execute that allows for normal operation & avoids bugs
                            {
                                VRPlayer._playerCharacter.inventory.Execute(1);
                                hapticAmplitude = 0.75f;
                                hapticFrequency = 300f;
                            }

                            VRHeldItem.executedPhysicalSecondary = true;
                            if (_heldItem.Actions[1] is ItemActionRepair)
                            {
                                VRHeldItem.executedPhysicalRepair = true;
                                hapticAmplitude = 0.5f;
                                hapticFrequency = 120f;
                            }
                        }

                        // After Execute, a melee action that is not yet running gets its attack
                        // speed back, plus its stamina loss if the hit was scaled. The contact
                        // then ends here with no ray published. The code goes on to store the ray,
                        // scale damage and arm the reset only while the action is running.
                        if (isValidMeleeHitResult)
                        {
                            // To avoid errors, must wait for game to recognize we are executing a non-scaled attack and to go into its autopilot pendulum swing, 
                            // meaning don't follow through with damage modifications until we actually execute through action.Execute() at some point
                            if ((executedPhysicalPrimary && !itemAction.IsActionRunning(itemActionData)) 
                                || (executedPhysicalSecondary && !itemActionAlt.IsActionRunning(itemActionDataAlt)))
                            {
                                if(executedPhysicalPrimary)
                                    setNormalAttackSpeed(_heldItem, true);
                                else if(executedPhysicalSecondary)
                                    setNormalAttackSpeed(_heldItem, false);

                                if (shouldUseScaledBaseDamageValue)
                                {
                                    setNormalStaminaLoss(_heldItem);
                                }

                                return;
                            }
                        }

                        // Dynamic melee hits publish the melee ray. Anything else that reaches
                        // this point is a repair hit.
                        if ((executedPhysicalPrimary && _heldItem.Actions[0] is ItemActionDynamicMelee) 
                            || (executedPhysicalSecondary && _heldItem.Actions[1] is ItemActionDynamicMelee)) // valid melee swing that passed an event(), store a copy of the ray that hit
                        {
                            meleeCollisionLookRay.origin = lookRay.origin;
                            meleeCollisionLookRay.direction = lookRay.direction;
                            meleeCollisionRaySet = true;

                            // Damage is scaled after Execute has started the action. These values
                            // stay until ResetItemData restores the cached base values.
                            if (shouldUseScaledBaseDamageValue || _7DVRConfig.WorkoutModeEnabled())
                            {
                                setScaledAttackValues(_heldItem, damageScale);
                                
                                // DEBUG
                                if (_7DVRConfig.VRDebugOn())
                                {
                                    LogUtils.LogDebug("timeSinceLastUse: " + timeSinceLastUse);
                                    LogUtils.LogDebug("attackRecoverTime: " + attackRecoverTime);
                                    LogUtils.LogDebug("damageScale: " + damageScale);
                                    LogUtils.LogDebug("Scaled Base EntityDamage: " + getBaseItemValue(_heldItem, "EntityDamage", 0f, true));
                                    LogUtils.LogDebug("Scaled Base BlockDamage: " + getBaseItemValue(_heldItem, "BlockDamage", 0f, true));
                                    LogUtils.LogDebug("Scaled Base StaminaLoss: " + getBaseItemValue(_heldItem, "StaminaLoss", 0f, true));
                                }
                            }

                            // The flag blocks further physical hits until a reset. The start time
                            // passed to the coroutine lets it recognise whether this attack is
                            // still the current one.
                            physicalAttackInProgress = true;
                            physicalAttackInProgressTimeStart = Time.time;
                            StartCoroutine(ScheduleResetItemData(_heldItem, physicalAttackInProgressTimeStart)); // to reset attackValues, damageScale, Normal attackspeed, etc at some point if the attack gets interrupted weirdly by something or fails to start somehow

                        }
                        else // ItemActionRepair collision ray defer to ItemActionRepair script
                        {
                            // Repair hits publish their ray and then restore all stats at once,
                            // including the very short Delay set above.
                            repairCollisionLookRay.origin = lookRay.origin;
                            repairCollisionLookRay.direction = lookRay.direction;
                            repairCollisionRaySet = true;

                            ResetItemData(_heldItem);
                        }

                        // isPrimaryHand true sends the pulse to the right controller. The flip for
                        // a left-preferred player mirrors the hand velocity mapping used above.
                        bool isPrimaryHand = _itemIsInRightHand;
                        if (VRPlayer.preferredHand == VRPlayer.LEFT_HAND)
                        {
                            isPrimaryHand = !isPrimaryHand;
                        }
                        // The pulse starts now and lasts hapticDuration, using the frequency and
                        // amplitude chosen by the branch that ran.
                        SteamVR_Actions.default_Haptic.Execute(0f, hapticDuration, hapticFrequency, hapticAmplitude, isPrimaryHand ? SteamVR_Input_Sources.RightHand : SteamVR_Input_Sources.LeftHand);
                    }
                }
                // Debug markers: red is hitVelocity / 3, so 3 units/s or more is full red. The bar
                // is hitVelocity × 0.5 long and shifted back half its length along the swing, so
                // it ends at the contact: at 2 units/s it is 1 unit long. Slots are reused after
                // 100 hits.
                if (_DEBUG_HIT_RAYS)
                {
                    Color newColor = new Color((hitVelocity / 3f), 0.0f, 0.0f, 0.0f);
                    testCollisionSpheres[testCollisionSphereCounter].transform.position = collision.contacts[0].point;
                    testCollisionSpheres[testCollisionSphereCounter].SetActive(true);
                    Renderer renderer = testCollisionSpheres[testCollisionSphereCounter].GetComponent<Renderer>();
                    renderer.material.SetColor("_Color", newColor);

                    testCollisionRays[testCollisionSphereCounter].transform.position = collision.contacts[0].point;
                    testCollisionRays[testCollisionSphereCounter].SetActive(true);
                    renderer = testCollisionRays[testCollisionSphereCounter].GetComponent<Renderer>();
                    renderer.material.SetColor("_Color", newColor);

                    float lineLength = hitVelocity * 0.5f;

                    testCollisionRays[testCollisionSphereCounter].transform.localScale = new Vector3(0.01f, 0.01f, lineLength);
                    testCollisionRays[testCollisionSphereCounter].transform.rotation = Quaternion.LookRotation(vrHeldObjectCollisionVelocity.normalized);
                    testCollisionRays[testCollisionSphereCounter].transform.position = (testCollisionRays[testCollisionSphereCounter].transform.position - (testCollisionRays[testCollisionSphereCounter].transform.forward * lineLength * 0.5f));

                    testCollisionSphereCounter++;
                    testCollisionSphereCounter %= 100;
                }
            }

        }

        /// <summary>
        /// Saves the player model's and the character held item's layers, then moves the model, the
        /// character and duplicate held items and, when both exist, the prop items, recursively, to
        /// VRHELDITEM_LAYER. Only the character objects' layers are saved, so the duplicates are
        /// later restored to those same values.
        /// </summary>
        public static void SetLayersForPhysicalMeleeHit()
        {
            normalPlayerLayer = VRPlayer._playerCharacter.GetModelLayer();
            VRPlayer._playerCharacter.SetModelLayer(VRHELDITEM_LAYER);
            normalHeldItemLayer = VRPlayer.characterHeldItemGO.layer;

            VRPlayer.characterHeldItemGO.RecursiveChangeLayer(VRHELDITEM_LAYER);
            VRPlayer.duplicateHeldItemGO.RecursiveChangeLayer(VRHELDITEM_LAYER);

            if (VRPlayer.characterPropItemGO != null && VRPlayer.duplicatePropItemGO != null)
            {
                normalPropItemLayer = VRPlayer.characterPropItemGO.layer;
                VRPlayer.characterPropItemGO.RecursiveChangeLayer(VRHELDITEM_LAYER);
                VRPlayer.duplicatePropItemGO.RecursiveChangeLayer(VRHELDITEM_LAYER);
            }
        }

        /// <summary>
        /// Restores what SetLayersForPhysicalMeleeHit saved. Without that call first, it applies
        /// whatever was last saved, which is 0 before any save.
        /// </summary>
        public static void SetNormalLayersAfterPhysicalMeleeHit()
        {
            VRPlayer._playerCharacter.SetModelLayer(normalPlayerLayer);
            VRPlayer.characterHeldItemGO.RecursiveChangeLayer(normalHeldItemLayer);
            VRPlayer.duplicateHeldItemGO.RecursiveChangeLayer(normalHeldItemLayer);
            // The collider GameObjects sit under the item objects, so the recursive change also
            // moved them. They are set back to the VR held item layer here (they exist only with
            // physical melee on).
            if (VRPlayer.vrHeldItem != null)
                VRPlayer.vrHeldItem._VRHeldItemColliderGO.layer = VRHELDITEM_LAYER;

            if (VRPlayer.characterPropItemGO != null && VRPlayer.duplicatePropItemGO != null)
            {
                VRPlayer.characterPropItemGO.RecursiveChangeLayer(normalPropItemLayer);
                VRPlayer.duplicatePropItemGO.RecursiveChangeLayer(normalPropItemLayer);
                if (VRPlayer.vrHeldItemProp != null)
                    VRPlayer.vrHeldItemProp._VRHeldItemColliderGO.layer = VRHELDITEM_LAYER;
            }
        }

        // Return Ray that points backwards at engine-based collision
        private Ray FindBestCollisionLookRay(Vector3 collisionPoint, Collider collisionCollider, Vector3 collisionDirection, float sphereCastRadius)
        {
            // Tries up to five rays and returns the first whose voxel raycast hits the same
            // collider within sphere radius + 0.5 of the contact. A zero ray means none did. With
            // radius 0.1 the tolerance is 0.6. The same masks, distance and radius are used for
            // every attempt.
            int layerMask = -538488837;
            int hitMask = 128;
            float voxelCheckDistance = 50f;

            float realisticMaxError = sphereCastRadius + 0.5f; // allow up to arm's length of error between collision check and raycast result

            Ray testRay = new Ray();
            Ray lookRay = new Ray();

            // First attempt: it starts radius + 0.1 behind the contact along the swing, so 0.2
            // back for radius 0.1.
            testRay.origin = collisionPoint - (collisionDirection * (sphereCastRadius + 0.1f));
            testRay.direction = collisionDirection;

            // The ray handed to the voxel raycast has its origin converted with
            // moveToGlobalCoordinates. AttemptVoxelRaycast converts the expected point the same
            // way before comparing.
            lookRay.origin = MiscUtils.moveToGlobalCoordinates(testRay.origin);
            lookRay.direction = testRay.direction;

            if (AttemptVoxelRaycast(1, collisionPoint, collisionCollider, realisticMaxError,
                lookRay, voxelCheckDistance, layerMask, hitMask, sphereCastRadius))
            {
                return lookRay;
            }
            // Second attempt: it starts 3 × radius + 0.1 back, so 0.4 back for radius 0.1.
            testRay.origin = collisionPoint - (collisionDirection * ((sphereCastRadius) * 3f + 0.10f));
            testRay.direction = collisionDirection;

            lookRay.origin = MiscUtils.moveToGlobalCoordinates(testRay.origin);
            lookRay.direction = testRay.direction;
            Voxel.Raycast(VRPlayer._gameManager.World, lookRay, voxelCheckDistance, layerMask, hitMask, sphereCastRadius);

            if (AttemptVoxelRaycast(2, collisionPoint, collisionCollider, realisticMaxError,
                lookRay, voxelCheckDistance, layerMask, hitMask, sphereCastRadius))
            {
                return lookRay;
            }
            // Third attempt: it starts a fixed 2 units behind the contact.
            testRay.origin = collisionPoint - (collisionDirection * 2f);
            testRay.direction = collisionDirection;

            lookRay.origin = MiscUtils.moveToGlobalCoordinates(testRay.origin);
            lookRay.direction = testRay.direction;
            Voxel.Raycast(VRPlayer._gameManager.World, lookRay, voxelCheckDistance, layerMask, hitMask, sphereCastRadius);

            if (AttemptVoxelRaycast(3, collisionPoint, collisionCollider, realisticMaxError,
                lookRay, voxelCheckDistance, layerMask, hitMask, sphereCastRadius))
            {
                return lookRay;
            }

            // Fourth attempt: it starts 1 unit past the contact and casts back toward it.
            testRay.origin = collisionPoint + (collisionDirection * 1f);
            testRay.direction = collisionDirection * -1f;

            lookRay.origin = MiscUtils.moveToGlobalCoordinates(testRay.origin);
            lookRay.direction = testRay.direction;
            Voxel.Raycast(VRPlayer._gameManager.World, lookRay, voxelCheckDistance, layerMask, hitMask, sphereCastRadius);

            if (AttemptVoxelRaycast(4, collisionPoint, collisionCollider, realisticMaxError,
                lookRay, voxelCheckDistance, layerMask, hitMask, sphereCastRadius))
            {
                return lookRay;
            }

            // Last attempt: from the player camera straight at the contact point.
            testRay.origin = (VRPlayer._playerCharacter.cameraTransform.position);
            testRay.direction = (collisionPoint - VRPlayer._playerCharacter.cameraTransform.position).normalized;

            lookRay.origin = MiscUtils.moveToGlobalCoordinates(testRay.origin);
            lookRay.direction = testRay.direction;
            Voxel.Raycast(VRPlayer._gameManager.World, lookRay, voxelCheckDistance, layerMask, hitMask, sphereCastRadius);

            if (AttemptVoxelRaycast(5, collisionPoint, collisionCollider, realisticMaxError,
                lookRay, voxelCheckDistance, layerMask, hitMask, sphereCastRadius))
            {
                return lookRay;
            }

            // A zero direction is the not-found signal that OnCollisionEnter checks.
            lookRay.origin = Vector3.zero;
            lookRay.direction = Vector3.zero;
            return lookRay;
        }

        /// <summary>
        /// Runs one Voxel.Raycast and judges the shared Voxel.voxelRayHitInfo it leaves behind. The
        /// ray counts only when something was hit, the hit lies within errorTolerance of the
        /// converted expected point, and the hit collider is the one Unity reported. Ray is a
        /// struct passed by value, so the caller's ray is not changed, and attemptNum only labels
        /// the debug log.
        /// </summary>
        private bool AttemptVoxelRaycast(int attemptNum, Vector3 expectedHitPoint, Collider expectedCollider, float errorTolerance,
            Ray ray, float distance, int layerMask, int hitMask, float sphereCastRadius)
        {
            bool voxelRaycastHitNothing = false;
            // The results are read from the static voxelRayHitInfo straight after the call, before
            // another raycast can replace them.
            Voxel.Raycast(VRPlayer._gameManager.World, ray, distance, layerMask, hitMask, sphereCastRadius);

            LogUtils.VRDebugLogDebug("----------------------------------------", VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
            LogUtils.VRDebugLogDebug("----------------------------------------", VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
            LogUtils.VRDebugLogDebug("----------------------------------------", VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
            LogUtils.VRDebugLogDebug("Voxel.Raycast Attempt #" + attemptNum, VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
            if (Voxel.voxelRayHitInfo != null && Voxel.voxelRayHitInfo.hitCollider != null)
            {
                LogUtils.VRDebugLogDebug("Voxel.Raycast collider:", VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
                LogUtils.VRDebugLogDebug(Voxel.voxelRayHitInfo.hitCollider.ToString(), VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
                LogUtils.VRDebugLogDebug("----------------------------------------", VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
                LogUtils.VRDebugLogDebug("Voxel.Raycast hit:" + Voxel.voxelRayHitInfo.hit.pos, VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
                LogUtils.VRDebugLogDebug("----------------------------------------", VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
                LogUtils.VRDebugLogDebug("Expecting to hit point: " + MiscUtils.moveToGlobalCoordinates(expectedHitPoint), VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
            }
            else
            {
                voxelRaycastHitNothing = true;
            }

            LogUtils.VRDebugLogDebug("----------------------------------------", VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
            LogUtils.VRDebugLogDebug("----------------------------------------", VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
            LogUtils.VRDebugLogDebug("----------------------------------------", VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);

            if (voxelRaycastHitNothing)
            {
                LogUtils.VRDebugLogDebug("Voxel.Raycast: Ray is not valid: Voxel.Raycast DID NOT HIT ANYTHING!!!!", VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
                LogUtils.VRDebugLogDebug("----------------------------------------", VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
                return false;
            }

            // With a tolerance of 0.6, a hit 0.5 from the contact passes and one 0.7 away fails.
            if (Vector3.Distance(Voxel.voxelRayHitInfo.hit.pos, MiscUtils.moveToGlobalCoordinates(expectedHitPoint)) > errorTolerance)
            {
                LogUtils.VRDebugLogDebug("Voxel.Raycast: Ray is not valid: Distance to collision point is too great.", VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
                LogUtils.VRDebugLogDebug("----------------------------------------", VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
                return false;
            }

            if (Voxel.voxelRayHitInfo.hitCollider != expectedCollider)
            {
                LogUtils.VRDebugLogDebug("Voxel.Raycast: Ray is not valid: Wrong collider hit.", VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
                LogUtils.VRDebugLogDebug("----------------------------------------", VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
                return false;
            }

            LogUtils.VRDebugLogDebug("Voxel.Raycast: Ray is valid!", VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
            LogUtils.VRDebugLogDebug("----------------------------------------", VRPlayer.VR_DEBUG_LOG_COLLISION_DATA);
            return true;
        }

        /// <summary>
        /// Reads Values[0] of the base_set effect for propertyName. It searches group 0 for primary
        /// or group 1 for secondary, then the group number cached for this item, then groups 2 and
        /// up, and caches the first of those that has it. Returns defaultValue when the item has no
        /// effects, too few groups or no match, or when the value found is exactly 0.
        /// </summary>
        private static float getBaseItemValue(ItemClass item, string propertyName, float defaultValue, bool isPrimary)
        {
            // A secondary lookup needs at least two groups; with one group it returns
            // defaultValue.
            int effectGroupNum = isPrimary ? 0 : 1;

            if (item.Effects == null || item.Effects.EffectGroups.Count < effectGroupNum + 1)
                return defaultValue;

            float returnVal = 0f;
            // Matching compares the effect type's and modifier's names as strings, so propertyName
            // must spell a PassiveEffects member exactly, such as AttacksPerMinute.
            PassiveEffect itemValueBaseEffect = item.Effects.EffectGroups[effectGroupNum].PassiveEffects.Find(effect => effect.Type.ToString().Equals(propertyName) && effect.Modifier.ToString().Equals("base_set"));
            if (itemValueBaseEffect == null) // some items have weapon stat effects in different groups, like a second effectgroup for tool abilities like block damage/block speed.  Save their number if so.
            {
                // A missing cache entry gives the default struct, whose group number 0 skips the
                // cached-group lookup.
                ItemValues itemValuesCache;
                normalItemValues.TryGetValue(item.Name, out itemValuesCache);

                if (itemValuesCache.weaponStatsEffectGroupNum != 0) // 0 is the default/standard EffectGroup with weapon stat effects for most vanilla items
                {
                    itemValueBaseEffect = item.Effects.EffectGroups[itemValuesCache.weaponStatsEffectGroupNum].PassiveEffects.Find(effect => effect.Type.ToString().Equals(propertyName) && effect.Modifier.ToString().Equals("base_set"));
                }

                // search through Effect Groups for weapon stats until it's found
                if (itemValueBaseEffect == null)
                {
                    for (int i = 2; i < item.Effects.EffectGroups.Count; i++) // start at 2, as search is only now needed for items whose stats aren't in either Effect Group 0 or 1
                    {
                        itemValueBaseEffect = item.Effects.EffectGroups[i].PassiveEffects.Find(effect => effect.Type.ToString().Equals(propertyName) && effect.Modifier.ToString().Equals("base_set"));
                        if (itemValueBaseEffect != null)
                        {
                            // The copy is stored back, so later lookups for this item try that
                            // group before scanning.
                            itemValuesCache.weaponStatsEffectGroupNum = i;
                            normalItemValues[item.Name] = itemValuesCache;
                            break;
                        }
                                
                    }
                }                
            }
             
            if (itemValueBaseEffect != null)
            {
                returnVal = itemValueBaseEffect.Values[0];
            }

            if (returnVal == 0f)
            {
                if(_7DVRConfig.VRDebugOn()) LogUtils.LogDebug("Couldn't find " + propertyName + " for item " + item.Name + " for EffectGroup number " + effectGroupNum);
                return defaultValue;
            }

            return returnVal;
        }

        /// <summary>
        /// Overwrites Values[0] of the matching base_set effect directly in the ItemClass's effect
        /// data. It writes only when the new value differs from defaultValue and a non-zero current
        /// value is found in group 0 or 1 or in the cached group. Unlike getBaseItemValue, it does
        /// not scan groups 2 and up.
        /// </summary>
        private static void setBaseItemValue(ItemClass item, string propertyName, float value, bool isPrimary, float defaultValue)
        {
            // An extra guardrail: never call this with the defaultValue as the value, only explicit stuff worth knowing about should call this with defaultValue.
            if (value == defaultValue)
            {
                // Only primary attempts log a warning. Secondary attempts with the marker, as
                // happens for items without secondary stats, return silently.
                if (isPrimary)
                {
                    LogUtils.LogWarning("Warning: Just attempted to set defaultValue for Primary " + propertyName + " for item " + item.Name);
                    LogUtils.LogWarning("Skipped to avoid 0-stat scenario!");
                }
                return;
            }

            int effectGroupNum = isPrimary ? 0 : 1;

            if (item.Effects == null || item.Effects.EffectGroups.Count < effectGroupNum + 1)
                return;

            float currentValue = 0f;
            PassiveEffect itemValueBaseEffect = item.Effects.EffectGroups[effectGroupNum].PassiveEffects.Find(effect => effect.Type.ToString().Equals(propertyName) && effect.Modifier.ToString().Equals("base_set"));
            if (itemValueBaseEffect == null)
            {
                ItemValues itemValuesCache;
                normalItemValues.TryGetValue(item.Name, out itemValuesCache);

                if (itemValuesCache.weaponStatsEffectGroupNum != 0) // 0 is the default value
                {
                    itemValueBaseEffect = item.Effects.EffectGroups[itemValuesCache.weaponStatsEffectGroupNum].PassiveEffects.Find(effect => effect.Type.ToString().Equals(propertyName) && effect.Modifier.ToString().Equals("base_set"));
                    // effectGroupNum follows the cached group, so the final write targets the
                    // group the value was read from.
                    effectGroupNum = itemValuesCache.weaponStatsEffectGroupNum;
                }
            }
            if (itemValueBaseEffect != null)
            {
                currentValue = itemValueBaseEffect.Values[0];
            }

            // A current value of 0 counts as absent, so a stat that is exactly 0 is never
            // overwritten.
            if (currentValue == 0f)
            {
                if(_7DVRConfig.VRDebugOn()) LogUtils.LogDebug("Couldn't find " + propertyName + " for item " + item.Name + " for EffectGroup number " + effectGroupNum);
                return;
            }

            item.Effects.EffectGroups[effectGroupNum].PassiveEffects.Find(effect => effect.Type.ToString().Equals(propertyName) && effect.Modifier.ToString().Equals("base_set")).Values[0] = value;
        }

        /// <summary>
        /// Gives the player-adjusted attack rate for one slot. Dynamic melee evaluates
        /// AttacksPerMinute through EffectManager with the slot tag merged into the item's tags.
        /// Repair converts its Delay instead: 0.5 s gives 120 per minute, and a Delay of 0 is
        /// raised to 0.0001, giving 600000. Any other action returns 60.
        /// </summary>
        private float GetModifiedAttacksPerMinute(ItemClass item, bool isPrimary)
        {
            // The slot tag is combined with the item's own tags, so EffectManager evaluates with
            // both.
            FastTags<TagGroup.Global> tags = FastTags<TagGroup.Global>.Parse(isPrimary ? "primary" : "secondary");
            tags |= item.ItemTags;

            if (item.Actions[isPrimary ? 0 : 1] is ItemActionDynamicMelee)
            {
                return EffectManager.GetValue(PassiveEffects.AttacksPerMinute, new ItemValue(item.Id), 0.0f, VRPlayer._playerCharacter, null, tags);
            }
            else if (item.Actions[isPrimary ? 0 : 1] is ItemActionRepair)
            {
                float actionDelay = item.Actions[isPrimary ? 0 : 1].Delay;
                if(actionDelay == 0f)
                {
                    actionDelay = 0.0001f;
                }
                return 60.0f / actionDelay; // repair has no AttacksPerMinute and must be calculated differently
            }
            return 60.0f; // fallback default, mainly for handled ItemActionDynamicMelee and ItemActionRepair edge cases like Chainsaw's ActionAlt
        }

        private float GetModifiedStaminaLoss(ItemClass item, bool isPrimary)
        {
            // Melee and repair actions read StaminaLoss through EffectManager with the same merged
            // tags and a base of 0. Any other action gets 20.
            FastTags<TagGroup.Global> tags = FastTags<TagGroup.Global>.Parse(isPrimary ? "primary" : "secondary");
            tags |= item.ItemTags;

            if ((item.Actions[isPrimary ? 0 : 1] is ItemActionDynamicMelee) || (item.Actions[isPrimary ? 0 : 1] is ItemActionRepair))
            {
                return EffectManager.GetValue(PassiveEffects.StaminaLoss, new ItemValue(item.Id), 0.0f, VRPlayer._playerCharacter, null, tags);
            }
            return 20.0f; // no StaminaLossValue is found if isPrimary isn't true for some reason.  think this is primarily for ItemActionDynamicMelee when passed an empty item
        }

        // VRHeldItem Physical Hitting Utility Functions //
        // Physical hitting applies the following values to get PMStrong-level damage, and the superfast attackspeed allows us to bypass
        // MinEventTypes and such, since our collision will desync the thread the weapon is running enough to output the wrong animation events
        public static void setSuperFastAttackSpeed(ItemClass item, bool isPrimary)
        {
            // For melee, AttacksPerMinute becomes 10000000 for both slots, whichever slot is
            // passed, skipping slots whose cached base is the marker. The check above 10000 only
            // logs a warning. For repair, only the given slot's Delay becomes 0.0000001 s.
            if (item.Actions[isPrimary ? 0 : 1] is ItemActionDynamicMelee)
            {
                if (getBaseItemValue(item, "AttacksPerMinute", 60.0f, true) > 10000)    // sanity check, ultrafast value can never be normal value
                {
                    LogUtils.LogWarning("Warning: Trying to set super fast attacks/minute when it is already set!");
                }
                ItemValues itemValuesCache;
                normalItemValues.TryGetValue(item.Name, out itemValuesCache);

                if(itemValuesCache.baseAttacksPerMinutePrimary != ATTACKS_PER_MINUTE_NOVALUE)
                    setBaseItemValue(item, "AttacksPerMinute", 10000000.0f, true, ATTACKS_PER_MINUTE_NOVALUE);
                if (itemValuesCache.baseAttacksPerMinuteSecondary != ATTACKS_PER_MINUTE_NOVALUE)
                    setBaseItemValue(item, "AttacksPerMinute", 10000000.0f, false, ATTACKS_PER_MINUTE_NOVALUE);
            }
            else if (item.Actions[isPrimary ? 0 : 1] is ItemActionRepair)
            {
                item.Actions[isPrimary ? 0 : 1].Delay = 0.0000001f; // ludicrous speed
            }
        }

        // Called in assumption we've succesfully continued follow-through with a non-scaled Execute() swing from a physical hit
        public static void setNormalAttackSpeed(ItemClass item, bool isPrimary)
        {
            // Melee restores AttacksPerMinute for both slots from the cached base values, and
            // setBaseItemValue skips markers. Repair rebuilds the slot's Delay from the cached
            // modified rate: 120 per minute gives 0.5 s, and 0 is treated as 0.0001, giving 600000
            // s.
            ItemValues itemValuesCache;
            normalItemValues.TryGetValue(item.Name, out itemValuesCache);

            if (item.Actions[isPrimary ? 0 : 1] is ItemActionDynamicMelee)
            {
                setBaseItemValue(item, "AttacksPerMinute", itemValuesCache.baseAttacksPerMinutePrimary, true, ATTACKS_PER_MINUTE_NOVALUE);
                setBaseItemValue(item, "AttacksPerMinute", itemValuesCache.baseAttacksPerMinuteSecondary, false, ATTACKS_PER_MINUTE_NOVALUE);
            }
            else if (item.Actions[isPrimary ? 0 : 1] is ItemActionRepair)
            {
                // ActiveRepair scales with active agility, so getting the current Modified Agility value every time and storing it seems to work well
                float modifiedAttacksPerMinuteValue = isPrimary ? itemValuesCache.modifiedAttacksPerMinutePrimary : itemValuesCache.modifiedAttacksPerMinuteSecondary;
                if(modifiedAttacksPerMinuteValue == 0f)
                {
                    modifiedAttacksPerMinuteValue = 0.0001f;
                }
                item.Actions[isPrimary ? 0 : 1].Delay = 60.0f / modifiedAttacksPerMinuteValue;
            }
        }

        // Called when we're getting ready to make a physicalHit collision ray, so that its event will lead to our custom scaled value swing
        public static void setScaledAttackValues(ItemClass item, float scale)
        {
            // Sets entity and block damage for both slots to scale × cached base, skipping
            // markers: scale 0.5 on a base of 40 writes 20. A result equal to the marker, such as
            // scale 0 giving 0, is refused by setBaseItemValue, and the current value stays.
            ItemValues itemValuesCache;
            normalItemValues.TryGetValue(item.Name, out itemValuesCache);

            if(itemValuesCache.baseEntityDamagePrimary != ENTITY_DAMAGE_NOVALUE)
                setBaseItemValue(item, "EntityDamage", scale * itemValuesCache.baseEntityDamagePrimary, true, ENTITY_DAMAGE_NOVALUE);
            if (itemValuesCache.baseEntityDamageSecondary != ENTITY_DAMAGE_NOVALUE)
                setBaseItemValue(item, "EntityDamage", scale * itemValuesCache.baseEntityDamageSecondary, false, ENTITY_DAMAGE_NOVALUE);

            if (itemValuesCache.baseBlockDamagePrimary != BLOCK_DAMAGE_NOVALUE)
                setBaseItemValue(item, "BlockDamage", scale * itemValuesCache.baseBlockDamagePrimary, true, BLOCK_DAMAGE_NOVALUE);
            if (itemValuesCache.baseBlockDamageSecondary != BLOCK_DAMAGE_NOVALUE)
                setBaseItemValue(item, "BlockDamage", scale * itemValuesCache.baseBlockDamageSecondary, false, BLOCK_DAMAGE_NOVALUE);
        }

        public static void setScaledStaminaLoss(ItemClass item, float scale)
        {
            // Scales the cached base rather than the current value, so repeated calls do not
            // compound: scale 0.5 on a base of 20 writes 10 each time.
            ItemValues itemValuesCache;
            normalItemValues.TryGetValue(item.Name, out itemValuesCache);

            if (itemValuesCache.baseStaminaLossPrimary != STAMINA_LOSS_NOVALUE)
                setBaseItemValue(item, "StaminaLoss", scale * itemValuesCache.baseStaminaLossPrimary, true, STAMINA_LOSS_NOVALUE);
            if (itemValuesCache.baseStaminaLossSecondary != STAMINA_LOSS_NOVALUE)
                setBaseItemValue(item, "StaminaLoss", scale * itemValuesCache.baseStaminaLossSecondary, false, STAMINA_LOSS_NOVALUE);
        }


        public static void setNormalAttackValues(ItemClass item)
        {
            // Writes the cached base damage and stamina back for both slots. Marker values are
            // skipped by setBaseItemValue, so stats the item never had are left untouched.
            ItemValues itemValuesCache;
            normalItemValues.TryGetValue(item.Name, out itemValuesCache);

            setBaseItemValue(item, "EntityDamage", itemValuesCache.baseEntityDamagePrimary, true, ENTITY_DAMAGE_NOVALUE);
            setBaseItemValue(item, "EntityDamage", itemValuesCache.baseEntityDamageSecondary, false, ENTITY_DAMAGE_NOVALUE);

            setBaseItemValue(item, "BlockDamage", itemValuesCache.baseBlockDamagePrimary, true, BLOCK_DAMAGE_NOVALUE);
            setBaseItemValue(item, "BlockDamage", itemValuesCache.baseBlockDamageSecondary, false, BLOCK_DAMAGE_NOVALUE);

            setBaseItemValue(item, "StaminaLoss", itemValuesCache.baseStaminaLossPrimary, true, STAMINA_LOSS_NOVALUE);
            setBaseItemValue(item, "StaminaLoss", itemValuesCache.baseStaminaLossSecondary, false, STAMINA_LOSS_NOVALUE);
        }

        public static void setNormalStaminaLoss(ItemClass item)
        {
            // Restores stamina loss only. Used after a scaled hit that ends before a ray is
            // published, and as part of ResetItemData.
            ItemValues itemValuesCache;
            normalItemValues.TryGetValue(item.Name, out itemValuesCache);

            setBaseItemValue(item, "StaminaLoss", itemValuesCache.baseStaminaLossPrimary, true, STAMINA_LOSS_NOVALUE);
            setBaseItemValue(item, "StaminaLoss", itemValuesCache.baseStaminaLossSecondary, false, STAMINA_LOSS_NOVALUE);
        }

        private float getLastUseTime()
        {
            // Returns the largest lastUseTime among the holding item's action data, ignoring null
            // slots, and 0 when there is none.
            float lastUseTime = 0f;

            for (int i = 0; i < VRPlayer._playerCharacter.inventory.holdingItemData.actionData.Count; i++)
            {
                if (VRPlayer._playerCharacter.inventory.holdingItemData.actionData[i] != null
                    && VRPlayer._playerCharacter.inventory.holdingItemData.actionData[i].lastUseTime > lastUseTime)
                {
                    lastUseTime = VRPlayer._playerCharacter.inventory.holdingItemData.actionData[i].lastUseTime;
                }
            }

            return lastUseTime;
        }

        public static void ResetItemData(ItemClass item) // when physical attack should no longer damage/mod values: things like attackspeed, damage, stamina loss, needs to be revised
        {
            // Base values still at their markers are re-read first, so the writes below use the
            // best cached values. Speed, damage and stamina are then restored for both slots, and
            // the physical attack flags are cleared, which lets the next contact start a new
            // attack.
            CheckValidNormalItemValues(item);
            setNormalAttackSpeed(item, true);
            setNormalAttackSpeed(item, false);
            setNormalAttackValues(item);
            setNormalStaminaLoss(item);

            physicalAttackInProgress = false;
            physicalAttackInProgressTimeStart = 0f;
            physicalAttackAnimationStarted = false;
            VRPlayer.attackShouldCauseRagdoll = false;

            (VRPlayer._playerCharacter.emodel.avatarController as AvatarMultiBodyController).timeHarestingAnimationPlaying = 0f; // ...Sometimes prevents eating minor PMStrong attacking damage, and/or a bug with breaking blocks when using weapons
        }
        /// <summary>
        /// Re-reads each base stat that still equals its marker and stores the entry back; values
        /// already found are kept. SetItem calls it for items that already have an entry, and
        /// ResetItemData calls it before restoring stats.
        /// </summary>
        public static void CheckValidNormalItemValues(ItemClass item)
        {
            ItemValues itemValuesCache;
            normalItemValues.TryGetValue(item.Name, out itemValuesCache);

            // we don't want to initialize a default value of NOVALUE and read it as such if we accidentally try when the item has none for a value like attacksPerMin, so stats
            // are re-fetched here in case the item was previously loaded & cached, but since used by an unupdated item script that did't set some of the ItemValues saved here & on Resets
            if (itemValuesCache.baseAttacksPerMinutePrimary == ATTACKS_PER_MINUTE_NOVALUE)
                itemValuesCache.baseAttacksPerMinutePrimary = getBaseItemValue(item, "AttacksPerMinute", ATTACKS_PER_MINUTE_NOVALUE, true);
            if (itemValuesCache.baseAttacksPerMinuteSecondary == ATTACKS_PER_MINUTE_NOVALUE)
                itemValuesCache.baseAttacksPerMinuteSecondary = getBaseItemValue(item, "AttacksPerMinute", ATTACKS_PER_MINUTE_NOVALUE, false);

            if (itemValuesCache.baseEntityDamagePrimary == ENTITY_DAMAGE_NOVALUE)
                itemValuesCache.baseEntityDamagePrimary = getBaseItemValue(item, "EntityDamage", ENTITY_DAMAGE_NOVALUE, true);
            if (itemValuesCache.baseEntityDamageSecondary == ENTITY_DAMAGE_NOVALUE)
                itemValuesCache.baseEntityDamageSecondary = getBaseItemValue(item, "EntityDamage", ENTITY_DAMAGE_NOVALUE, false);

            if (itemValuesCache.baseBlockDamagePrimary == BLOCK_DAMAGE_NOVALUE)
                itemValuesCache.baseBlockDamagePrimary = getBaseItemValue(item, "BlockDamage", BLOCK_DAMAGE_NOVALUE, true);
            if (itemValuesCache.baseBlockDamageSecondary == BLOCK_DAMAGE_NOVALUE)
                itemValuesCache.baseBlockDamageSecondary = getBaseItemValue(item, "BlockDamage", BLOCK_DAMAGE_NOVALUE, false);

            if (itemValuesCache.baseStaminaLossPrimary == STAMINA_LOSS_NOVALUE)
                itemValuesCache.baseStaminaLossPrimary = getBaseItemValue(item, "StaminaLoss", STAMINA_LOSS_NOVALUE, true);
            if (itemValuesCache.baseStaminaLossSecondary == STAMINA_LOSS_NOVALUE)
                itemValuesCache.baseStaminaLossSecondary = getBaseItemValue(item, "StaminaLoss", STAMINA_LOSS_NOVALUE, false);
            
            normalItemValues[item.Name] = itemValuesCache;
        }

        private void DebugShowItemStats()
        {
            // Logs EffectManager's view of the held item: attacks per minute with no tags, then
            // each stat with primary and with secondary tags merged with the item's tags. Primary
            // stamina loss is also evaluated with a base of 2 instead of 0 for comparison.
            float testAttacksPerMinute = EffectManager.GetValue(PassiveEffects.AttacksPerMinute, new ItemValue(_heldItem.Id), 0.0f, VRPlayer._playerCharacter, null, new FastTags<TagGroup.Global>());
            LogUtils.LogDebug("testAttacksPerMinute: " + testAttacksPerMinute);

            FastTags<TagGroup.Global> tags = FastTags<TagGroup.Global>.Parse("primary");
            tags |= _heldItem.ItemTags;
            float testStaminaLossPrimary = EffectManager.GetValue(PassiveEffects.StaminaLoss, new ItemValue(_heldItem.Id), 0.0f, VRPlayer._playerCharacter, null, tags);
            float testStaminaLossPrimaryScaled = EffectManager.GetValue(PassiveEffects.StaminaLoss, new ItemValue(_heldItem.Id), 2.0f, VRPlayer._playerCharacter, null, tags);
            float testAttacksPerMinutePrimary = EffectManager.GetValue(PassiveEffects.AttacksPerMinute, new ItemValue(_heldItem.Id), 0.0f, VRPlayer._playerCharacter, null, tags);
            float testEntityDamagePrimary = EffectManager.GetValue(PassiveEffects.EntityDamage, new ItemValue(_heldItem.Id), 0.0f, VRPlayer._playerCharacter, null, tags);
            float testBlockDamagePrimary = EffectManager.GetValue(PassiveEffects.BlockDamage, new ItemValue(_heldItem.Id), 0.0f, VRPlayer._playerCharacter, null, tags);
            LogUtils.LogDebug("testStaminaLossPrimary: " + testStaminaLossPrimary);
            LogUtils.LogDebug("testStaminaLossPrimaryScaled: " + testStaminaLossPrimaryScaled);
            LogUtils.LogDebug("testAttacksPerMinutePrimary: " + testAttacksPerMinutePrimary);
            LogUtils.LogDebug("testEntityDamagePrimary: " + testEntityDamagePrimary);
            LogUtils.LogDebug("testBlockDamagePrimary: " + testBlockDamagePrimary);

            tags = FastTags<TagGroup.Global>.Parse("secondary");
            tags |= _heldItem.ItemTags;
            float testStaminaLossSecondary = EffectManager.GetValue(PassiveEffects.StaminaLoss, new ItemValue(_heldItem.Id), 0.0f, VRPlayer._playerCharacter, null, tags);
            float testAttacksPerMinuteSecondary = EffectManager.GetValue(PassiveEffects.AttacksPerMinute, new ItemValue(_heldItem.Id), 0.0f, VRPlayer._playerCharacter, null, tags);
            float testEntityDamageSecondary = EffectManager.GetValue(PassiveEffects.EntityDamage, new ItemValue(_heldItem.Id), 0.0f, VRPlayer._playerCharacter, null, tags);
            float testBlockDamageSecondary = EffectManager.GetValue(PassiveEffects.BlockDamage, new ItemValue(_heldItem.Id), 0.0f, VRPlayer._playerCharacter, null, tags);
            LogUtils.LogDebug("testStaminaLossSecondary: " + testStaminaLossSecondary);
            LogUtils.LogDebug("testAttacksPerMinuteSeconary: " + testAttacksPerMinuteSecondary);
            LogUtils.LogDebug("testEntityDamageSecondary: " + testEntityDamageSecondary);
            LogUtils.LogDebug("testBlockDamageSecondary: " + testBlockDamageSecondary);
        }

        /// <summary>
        /// Per-item snapshot. The base fields hold the item's own base_set values or markers, and
        /// the modified fields hold player-adjusted values from EffectManager.
        /// weaponStatsEffectGroupNum is a group of index 2 or more found to hold stats, or 0 when
        /// none has been found. Being a value type, it must be written back to normalItemValues
        /// after any change.
        /// </summary>
        public struct ItemValues
        {
            public float baseAttacksPerMinutePrimary;
            public float baseAttacksPerMinuteSecondary;

            public float baseEntityDamagePrimary;
            public float baseEntityDamageSecondary;

            public float baseBlockDamagePrimary;
            public float baseBlockDamageSecondary;

            public float baseStaminaLossPrimary;
            public float baseStaminaLossSecondary;

            public float modifiedAttacksPerMinutePrimary;
            public float modifiedAttacksPerMinuteSecondary;

            public float modifiedStaminaLossPrimary;
            public float modifiedStaminaLossSecondary;

            public int weaponStatsEffectGroupNum;
        }

        /// <summary>
        /// Started by OnCollisionEnter with the attack's start time. It waits 0.5 s of scaled game
        /// time and then resets only if that time is still current: 0 after a reset, or a later
        /// time after a newer attack, makes it do nothing.
        /// </summary>
        public static IEnumerator ScheduleResetItemData(ItemClass item, float physicalAttackStartTime)
        {
            yield return new WaitForSeconds(_PHYSICAL_MELEE_MAX_TIME_BEFORE_RESET);

            if(physicalAttackInProgressTimeStart == physicalAttackStartTime) // check for the start of the next attack, which sets a new startTime & has its own sceduled coroutine. Won't be the same because propertly reset to 0f at end of ResetItemData()
            {
                ResetItemData(item);
            }
        }

        public static void ActivateAttackDelayForWeaponSwap()
        {
            // Starts the window in which OnCollisionEnter ignores contacts.
            AttackDelayForWeaponSwapStartTime = Time.time;
        }

        public static bool IsAttackDelayForWeaponSwapActive()
        {
            // Started at Time.time 10, the delay is active while Time.time is below 10.4. Before
            // any activation the start is 0, so it is active for the first 0.4 s of game time.
            return Time.time < (AttackDelayForWeaponSwapStartTime + ATTACK_DELAY_FOR_WEAPON_SWAP_SECONDS);
        }

        /// <param name="isPrimary">false=Secondary True=Primary.(Primary will be automatically swapped to Secondary if Power mode enabled to match the player's input handling)</param>
        public static void StopRepair(bool isPrimary)
        {
            // Acts only when the chosen slot exists and holds a repair action: it calls
            // inventory.Execute for that slot with true and clears the matching executed flag. It
            // reads VRPlayer._heldItem, not this instance's item.
            if (isPrimary)
            {
                if (VRPlayer._heldItem.Actions.Length > 0 && VRPlayer._heldItem.Actions[0] is ItemActionRepair)
                {
                    VRPlayer._playerCharacter.inventory.Execute(0, true);
                    VRHeldItem.executedPhysicalPrimary = false;
                }
            }
            else
            {
                if (VRPlayer._heldItem.Actions.Length > 1 && VRPlayer._heldItem.Actions[1] is ItemActionRepair)
                {
                    VRPlayer._playerCharacter.inventory.Execute(1, true);
                    VRHeldItem.executedPhysicalSecondary = false;
                }
            }
        }

        public void DisableVRHeldItemCollider()
        {
            // Only the cube's collider is toggled; the cube keeps its layer and parent.
            _VRHeldItemCollider.enabled = false;
        }

        public void EnableVRHeldItemCollider()
        {
            _VRHeldItemCollider.enabled = true;
        }

        public static void SetPhysicalMeleeLayerCollisionChanges()
        {
            // Passing false lets VRHELDITEM_LAYER collide with each named layer. These pairs are
            // project-wide physics settings shared by every instance.
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Terrain"), VRHELDITEM_LAYER, false);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Trees"), VRHELDITEM_LAYER, false);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Grass"), VRHELDITEM_LAYER, false);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Physics Dead"), VRHELDITEM_LAYER, false);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("TerrainCollision"), VRHELDITEM_LAYER, false);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("NoCollision"), VRHELDITEM_LAYER, false);
        }

        public static void RevertPhysicalMeleeLayerCollisionChanges()
        {
            // The same six layer pairs are set back to ignoring VRHELDITEM_LAYER.
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Terrain"), VRHELDITEM_LAYER, true);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Trees"), VRHELDITEM_LAYER, true);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Grass"), VRHELDITEM_LAYER, true);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Physics Dead"), VRHELDITEM_LAYER, true);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("TerrainCollision"), VRHELDITEM_LAYER, true);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("NoCollision"), VRHELDITEM_LAYER, true);
        }

        /// <summary>
        /// Logs the other object, its layer number padded to two digits with its name, the contact
        /// point and speed, and this Rigidbody's own and contact-point velocity. The hand velocity
        /// line reads the right controller whichever hand holds the item.
        /// </summary>
        private void DebugLogCollisionData(Collision collision, float hitVelocity)
        {
            LogUtils.LogDebug("------------------------------------------------------------------");
            LogUtils.LogDebug("------------------------------------------------------------------");
            LogUtils.LogDebug("------------------------------------------------------------------");
            LogUtils.LogDebug("------------------------------------------------------------------");
            LogUtils.LogDebug("------------------------------------------------------------------");
            LogUtils.LogDebug("Collision:" + (collision.gameObject));
            LogUtils.LogDebug("  Object Layer: " + collision.gameObject.layer.ToString().PadLeft(2, '0') + " - " + LayerMask.LayerToName(collision.gameObject.layer));
            LogUtils.LogDebug("  Impact:" + collision.GetContact(0).point + "  hitVelocity: " + hitVelocity);
            LogUtils.LogDebug("  VRHeldObject Velocity: " + _myRigidBody.velocity);
            LogUtils.LogDebug("  VRHeldObject Collision Point Velocity: " + _myRigidBody.GetPointVelocity(collision.GetContact(0).point));
            LogUtils.LogDebug("  Hand Velocity: " + VRPlayer._rightHand.GetTrackedObjectVelocity());
            LogUtils.LogDebug("------------------------------------------------------------------");
            LogUtils.LogDebug("------------------------------------------------------------------");
            LogUtils.LogDebug("------------------------------------------------------------------");
            LogUtils.LogDebug("------------------------------------------------------------------");
            LogUtils.LogDebug("------------------------------------------------------------------");
            LogUtils.LogDebug("------------------------------------------------------------------");
        }
    }
}
