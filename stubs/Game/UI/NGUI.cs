// Stand-in for NGUI, the game's UI kit: panels group their widgets into draw-call objects once a frame, textures, helpers.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wraps a List&lt;T&gt;, and size here is a read-only count, whereas NGUI's BetterList keeps size
/// as a public field next to a public buffer array.
/// </summary>
public class BetterList<T> : IEnumerable<T>
{
    readonly List<T> items = new List<T>();

    public int size => items.Count;
    public void Add(T _item) => items.Add(_item);
    public bool Remove(T _item) => items.Remove(_item);
    public T[] ToArray() => items.ToArray();
    public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public static class NGUITools
{
    public static T AddMissingComponent<T>(this GameObject go) where T : Component
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        return comp;
    }
}

public class NGUIWindowManager : MonoBehaviour
{
    public bool versionUiVisible = true;

    public void ShowVersionUi(bool _show)
    {
        versionUiVisible = _show;
    }
}

public abstract class UIRect : MonoBehaviour
{
    public GameObject cachedGameObject => gameObject;
    public Transform cachedTransform => transform;
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public UIPanel panel;
    public UIDrawCall drawCall;
    Pivot mPivot = Pivot.Center;
    int mWidth = 100, mHeight = 100;
    Material mMaterial;
    Texture mTexture;

    public Pivot pivot
    {
        get => mPivot;
        set { mPivot = value; MarkAsChanged(); }
    }

    // Another material means another draw call, so the panel regroups its widgets.
    public Material material
    {
        get => mMaterial;
        set { mMaterial = value; if (panel != null) panel.mRebuild = true; }
    }

    public Texture mainTexture
    {
        get => mTexture != null ? mTexture : mMaterial?.mainTexture;
        set { mTexture = value; MarkAsChanged(); }
    }

    public void SetDimensions(int w, int h)
    {
        mWidth = w;
        mHeight = h;
        MarkAsChanged();
    }

    // Bottom-left, top-left, top-right, bottom-right, in world space.
    public Vector3[] worldCorners
    {
        get
        {
            float x0 = -((int)mPivot % 3) * 0.5f * mWidth;
            float y0 = -(1f - ((int)mPivot / 3) * 0.5f) * mHeight;
            float x1 = x0 + mWidth, y1 = y0 + mHeight;
            Transform t = transform;
            return new[] { t.TransformPoint(new Vector3(x0, y0, 0f)), t.TransformPoint(new Vector3(x0, y1, 0f)), t.TransformPoint(new Vector3(x1, y1, 0f)), t.TransformPoint(new Vector3(x1, y0, 0f)) };
        }
    }

    public void MarkAsChanged()
    {
        if (drawCall != null) drawCall.isDirty = true;
        else if (panel != null) panel.mRebuild = true;
    }

    void OnEnable()
    {
        for (Transform t = transform; panel == null && t != null; t = t.parent) panel = t.GetComponent<UIPanel>();
        if (panel == null) return;
        panel.widgets.Add(this);
        panel.mRebuild = true;
    }

    void OnDisable()
    {
        if (drawCall != null) drawCall.isDirty = true;
        panel?.widgets.Remove(this);
        panel = null;
        drawCall = null;
    }
}

public class UITexture : UIWidget { }

public class UIPanel : UIRect
{
    public static List<UIPanel> list = new List<UIPanel>();
    static int mUpdateFrame = -1;
    public List<UIDrawCall> drawCalls = new List<UIDrawCall>();
    public List<UIWidget> widgets = new List<UIWidget>();
    public int depth;
    public bool mRebuild;

    // A panel without clipping covers the screen; NGUI's space under UIRoot is pixels.
    public Vector3[] worldCorners
    {
        get
        {
            float hw = Screen.width * 0.5f, hh = Screen.height * 0.5f;
            Transform t = transform;
            return new[] { t.TransformPoint(new Vector3(-hw, -hh, 0f)), t.TransformPoint(new Vector3(-hw, hh, 0f)), t.TransformPoint(new Vector3(hw, hh, 0f)), t.TransformPoint(new Vector3(hw, -hh, 0f)) };
        }
    }

    void OnEnable()
    {
        list.Add(this);
        mRebuild = true;
    }

    void OnDisable()
    {
        list.Remove(this);
        foreach (UIDrawCall dc in drawCalls) UIDrawCall.Destroy(dc);
        drawCalls.Clear();
    }

    // The first panel to run in a frame updates every panel.
    void LateUpdate()
    {
        if (mUpdateFrame == Time.frameCount) return;
        mUpdateFrame = Time.frameCount;
        foreach (UIPanel p in list.ToArray()) p.UpdateSelf();
    }

    void UpdateSelf()
    {
        if (mRebuild)
        {
            mRebuild = false;
            FillAllDrawCalls();
        }
        else
        {
            for (int i = drawCalls.Count - 1; i >= 0; i--)
            {
                UIDrawCall dc = drawCalls[i];
                if (dc.isDirty && !FillDrawCall(dc, false))
                {
                    UIDrawCall.Destroy(dc);
                    drawCalls.RemoveAt(i);
                }
            }
        }
        // Draw calls live at the scene root and follow their panel.
        Transform t = transform;
        foreach (UIDrawCall dc in drawCalls)
        {
            dc.transform.position = t.position;
            dc.transform.rotation = t.rotation;
            dc.transform.localScale = t.lossyScale;
        }
    }

    // One draw call per run of visible widgets sharing a material.
    public void FillAllDrawCalls()
    {
        foreach (UIDrawCall dc in drawCalls) UIDrawCall.Destroy(dc);
        drawCalls.Clear();
        UIDrawCall current = null;
        foreach (UIWidget w in widgets)
        {
            w.drawCall = null;
            if (!w.enabled || !w.gameObject.activeInHierarchy) continue;
            if (current == null || current.baseMaterial != w.material)
            {
                current = UIDrawCall.Create(this, w.material);
                drawCalls.Add(current);
            }
            w.drawCall = current;
        }
        foreach (UIDrawCall dc in drawCalls) FillDrawCall(dc, false);
    }

    // Refills one draw call from its widgets; false when none is left in it.
    public bool FillDrawCall(UIDrawCall dc, bool alwaysOnScreen)
    {
        // Only the widgets assigned to this draw call are counted, while NGUI's FillDrawCall also
        // has each widget write its vertices, UVs and colours into the draw call's buffers.
        dc.widgetCount = widgets.FindAll(w => w.drawCall == dc).Count;
        dc.alwaysOnScreen = alwaysOnScreen;
        dc.isDirty = false;
        return dc.widgetCount > 0;
    }
}

/// <summary>
/// This draw call only records its panel, base material and widget count: it makes no mesh,
/// renderer or material of its own, so nothing is drawn, unlike NGUI's UIDrawCall, which renders
/// the geometry of its widgets.
/// </summary>
public class UIDrawCall : MonoBehaviour
{
    public static BetterList<UIDrawCall> activeList = new BetterList<UIDrawCall>();
    public UIPanel panel;
    public Material baseMaterial;
    public int widgetCount;
    public bool alwaysOnScreen;
    public bool isDirty;

    // The material and geometry are rebuilt when the draw call is enabled.
    void OnEnable()
    {
        isDirty = true;
    }

    // A disabled draw call lets go of its panel.
    void OnDisable()
    {
        panel = null;
    }

    public static UIDrawCall Create(UIPanel _panel, Material _mat)
    {
        GameObject go = new GameObject("_UIDrawCall [" + (_mat != null ? _mat.name : "") + "]");
        go.layer = _panel.gameObject.layer;
        UIDrawCall dc = go.AddComponent<UIDrawCall>();
        dc.panel = _panel;
        dc.baseMaterial = _mat;
        activeList.Add(dc);
        return dc;
    }

    public static void Destroy(UIDrawCall _dc)
    {
        if (activeList.Remove(_dc)) Object.Destroy(_dc.gameObject);
    }
}
