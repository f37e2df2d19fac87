// Stand-in for UnityEngine's asset access: Resources, AssetBundle (blank placeholders named as asked), PlayerPrefs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources { }
    public class AssetBundle : Object { }
}
