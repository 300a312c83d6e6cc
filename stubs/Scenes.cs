// Stand-in for UnityEngine.SceneManagement: scenes are built by registered code builders instead of scene files (no engine on this machine).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Builds scenes by running code given to RegisterScene, which Unity's SceneManager lacks: a
    /// load destroys roots not kept across loads, runs the builder with the player loop held, then
    /// fills empty slots of the new roots. An async load gains 0.45 progress per frame end, so it
    /// activates at the second.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;

        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        internal AsyncOperation()
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly string sceneName;

        internal Scene(string name)
        {
            sceneName = name;
        }

        public string name
        {
            get { return sceneName ?? ""; }
        }
    }

    public class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        private static Scene active;
        private static string pending;
        private static bool loading;

        public static void RegisterScene(string name, Action build)
        {
            builders[name] = build;
        }

        public static Scene GetActiveScene()
        {
            return active;
        }

        /// <summary>
        /// Outside a frame this loads at once, unlike Unity, which finishes LoadScene in the next
        /// frame.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            pending = sceneName;
            if (!PlayerLoop.inFrame && !loading) LoadPending();
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation { sceneName = sceneName };
            operations.Add(op);
            return op;
        }

        internal static void EndOfFrame()
        {
            foreach (AsyncOperation op in operations.ToArray())
            {
                op.progress = Math.Min(0.9f, op.progress + 0.45f);
                if (op.progress >= 0.9f && op.allowSceneActivation)
                {
                    operations.Remove(op);
                    pending = op.sceneName;
                    LoadPending();
                    op.progress = 1f;
                    op.isDone = true;
                }
            }
            LoadPending();
        }

        internal static void Clear()
        {
            operations.Clear();
            active = default(Scene);
            pending = null;
            loading = false;
        }

        private static void LoadPending()
        {
            while (pending != null && !loading)
            {
                string name = pending;
                pending = null;
                Load(name);
            }
        }

        private static void Load(string name)
        {
            Action build;
            if (!builders.TryGetValue(name, out build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered with SceneManager.RegisterScene.");
                return;
            }
            loading = true;
            try
            {
                foreach (GameObject root in Roots())
                {
                    if (!root.dontDestroy) PlayerLoop.DestroyNow(root);
                }
                active = new Scene(name);
                var before = new HashSet<GameObject>(Roots());
                var newRoots = new List<GameObject>();
                int from = PlayerLoop.Hold();
                try
                {
                    build();
                    newRoots = Roots().Where(r => !before.Contains(r)).ToList();
                    SlotFiller.FillScene(newRoots);
                }
                finally
                {
                    PlayerLoop.Release(from, newRoots);
                }
            }
            finally
            {
                loading = false;
            }
        }

        private static List<GameObject> Roots()
        {
            return PlayerLoop.liveObjects.Where(g => !g.destroyed && g.tr.parentTr is null).ToList();
        }
    }
}
