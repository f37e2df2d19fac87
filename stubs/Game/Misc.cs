// Stand-in for assorted game behaviours the plug-in patches or reads: screen effects, splash, music, temporary objects, model stitching, render and option helpers, animator states, small containers.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DictionaryList<TKey, TValue>
{
    public readonly Dictionary<TKey, TValue> dict = new Dictionary<TKey, TValue>();
    public readonly List<TValue> list = new List<TValue>();

    public void Add(TKey _key, TValue _value)
    {
        dict.Add(_key, _value);
        list.Add(_value);
    }

    public bool Remove(TKey _key)
    {
        if (!dict.TryGetValue(_key, out TValue value)) return false;
        dict.Remove(_key);
        list.Remove(value);
        return true;
    }
}

public class DynamicProperties
{
    public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

    public void ParseVec(string _propName, ref Vector3 _value)
    {
        if (!Values.TryGetValue(_propName, out string text)) return;
        string[] parts = text.Split(',');
        if (parts.Length != 3) return;
        _value = new Vector3(float.Parse(parts[0].Trim(), System.Globalization.CultureInfo.InvariantCulture), float.Parse(parts[1].Trim(), System.Globalization.CultureInfo.InvariantCulture), float.Parse(parts[2].Trim(), System.Globalization.CultureInfo.InvariantCulture));
    }
}

public class FPS
{
    public float Counter;
    readonly float interval;
    float timeLeft;
    int frames;

    public FPS(float _interval)
    {
        interval = _interval;
        timeLeft = _interval;
    }

    public bool Update()
    {
        timeLeft -= Time.unscaledDeltaTime;
        frames++;
        if (timeLeft > 0f) return false;
        Counter = frames / (interval - timeLeft);
        timeLeft = interval;
        frames = 0;
        return true;
    }
}

public class ScreenEffects : MonoBehaviour
{
    public class ScreenEffect
    {
        public string Name;
        public float Intensity;
        public float FadeTime;
        public GameObject particlePrefab;
    }

    public readonly Dictionary<string, GameObject> particlePrefabs = new Dictionary<string, GameObject>();
    public readonly List<ScreenEffect> activeEffects = new List<ScreenEffect>();

    public void SetScreenEffect(string _name, float _intensity = 1f, float _fadeTime = 4f)
    {
        ScreenEffect effect = activeEffects.Find(e => e.Name == _name);
        if (_intensity <= 0f)
        {
            if (effect != null) activeEffects.Remove(effect);
            return;
        }
        if (effect == null)
        {
            particlePrefabs.TryGetValue(_name, out GameObject particles);
            effect = new ScreenEffect { Name = _name, particlePrefab = particles };
            activeEffects.Add(effect);
        }
        effect.Intensity = _intensity;
        effect.FadeTime = _fadeTime;
    }
}

public static class GameEntrypoint
{
    public static bool EntrypointSuccess = true;
}

public class SplashScreenScript : MonoBehaviour
{
    public string MainSceneName = "SceneGame";
    public bool splashPlayed;

    /// <summary>
    /// Marks the splash as played and loads MainSceneName at once, without showing anything; the
    /// game's splash screen shows its splash before moving on to the main scene.
    /// </summary>
    void Awake()
    {
        splashPlayed = true;
        SceneManager.LoadScene(MainSceneName);
    }
}

public class BackgroundMusicMono : MonoBehaviour
{
    public enum MusicTrack { None, Title1 }
    public MusicTrack currentTrack;
    public bool isPlaying;

    public void Play(MusicTrack _track) { currentTrack = _track; }

    /// <summary>
    /// Only sets fields and never produces sound: the first Update with no track chosen picks
    /// Title1 and sets isPlaying. The game's component plays the music itself.
    /// </summary>
    void Update()
    {
        if (isPlaying) return;
        if (currentTrack == MusicTrack.None) currentTrack = MusicTrack.Title1;
        isPlaying = true;
    }
}

public class TemporaryObject : MonoBehaviour
{
    public float life = 2f;

    void Start() { DestroyLater(); }

    public void DestroyLater() { Destroy(gameObject, life); }
}

public static class SDCSUtils
{
    /// <summary>
    /// Only clones sourceObj under parentObj, keeping its local transform, and ignores emodel.
    /// Stitching in the game also binds the clone's skinned meshes to the matching bones under
    /// parentObj.
    /// </summary>
    public static GameObject Stitch(GameObject sourceObj, GameObject parentObj, EModelSDCS emodel = null)
    {
        GameObject stitched = UnityEngine.Object.Instantiate(sourceObj);
        stitched.name = sourceObj.name;
        stitched.transform.SetParent(parentObj.transform, false);
        return stitched;
    }
}

public class BlockShapeModelEntity
{
    public string modelNameWithPath;
    public Transform prefab;

    public BlockShapeModelEntity(string _modelNameWithPath) { modelNameWithPath = _modelNameWithPath; }

    public Transform getPrefab()
    {
        if (prefab == null) prefab = new GameObject(Path.GetFileNameWithoutExtension(modelNameWithPath)).transform;
        return prefab;
    }
}

public class GameRenderManager
{
    public float dynamicResolutionScale = 1f;
    public bool dynamicResolutionEnabled;

    public void SetDynamicResolution(float scale)
    {
        dynamicResolutionScale = scale;
        dynamicResolutionEnabled = scale >= 0f;
    }
}

public static class GameOptionsPlatforms
{
    public static int DefaultUpscalerMode => 1;
}

public class AnimationEventBridge : MonoBehaviour
{
    public void PlaySound(string _soundName) { Audio.Manager.Play(gameObject, _soundName); }
}

public class AnimatorRangedReloadState : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { SetReloading(animator, true); }
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { SetReloading(animator, false); }

    static void SetReloading(Animator animator, bool _reloading)
    {
        EntityAlive entity = EntityOf(animator);
        if (entity?.inventory == null) return;
        foreach (ItemActionData data in entity.inventory.holdingItemData.actionData)
            if (data is ItemActionRanged.ItemActionDataRanged ranged) ranged.isReloading = _reloading;
    }

    public static EntityAlive EntityOf(Animator animator)
    {
        for (Transform t = animator.transform; t != null; t = t.parent)
        {
            EntityAlive entity = t.GetComponent<EntityAlive>();
            if (entity != null) return entity;
        }
        return null;
    }
}

public class AnimatorMeleeAttackState : StateMachineBehaviour
{
    public bool attacking;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { attacking = true; }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        attacking = false;
        EntityAlive entity = AnimatorRangedReloadState.EntityOf(animator);
        if (entity?.inventory == null) return;
        ItemInventoryData data = entity.inventory.holdingItemData;
        for (int i = 0; i < data.actionData.Count; i++)
            if (data.item.Actions[i] is ItemActionDynamicMelee melee) melee.SetAttackFinished(data.actionData[i]);
    }
}

public class CameraMatrixOverride : MonoBehaviour
{
}

public class LightLOD : MonoBehaviour
{
}

public class CharacterGazeController : MonoBehaviour
{
}

public class CloneToTransform : MonoBehaviour
{
    public Transform cloneFrom;

    void LateUpdate()
    {
        if (cloneFrom == null) return;
        transform.position = cloneFrom.position;
        transform.rotation = cloneFrom.rotation;
    }
}

public static class TransformExtensions
{
    public static Transform FindInChilds(this Transform _t, string _name, bool _onlyActive = false)
    {
        foreach (Transform child in _t)
        {
            if (_onlyActive && !child.gameObject.activeSelf) continue;
            if (child.name == _name) return child;
            Transform found = child.FindInChilds(_name, _onlyActive);
            if (found != null) return found;
        }
        return null;
    }
}

namespace Audio
{
    public static class Manager
    {
        public static readonly List<string> played = new List<string>();

        /// <summary>
        /// Both methods only add a name to played: the sound group name here, and the clip's name
        /// in PlayXUiSound, which ignores _volume. Nothing is heard, whereas the game's manager
        /// plays the sound.
        /// </summary>
        public static void Play(GameObject _source, string _soundGroupName) { played.Add(_soundGroupName); }
        public static void PlayXUiSound(AudioClip _sound, float _volume) { if (_sound != null) played.Add(_sound.name); }
    }
}
