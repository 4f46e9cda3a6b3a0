/*
 * Creates game objects from Unity Resources paths and pools them by path for reuse. Every creation
 * method goes through Spawn, which reuses an inactive pooled object or instantiates the prefab,
 * then records the object's path in m_mapPath. Recycle pushes back only objects still recorded
 * there and destroys the rest. BuildNpcBodyAsync drops its body's record, so bodies are never
 * pooled. The Async callbacks run before the method returns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 从 Resources 实例化物体，回收的物体按路径放入对象池再次使用
    /// </summary>
    public class ResourceLoader
    {
        private static ResourceLoader m_Inst;
        public static ResourceLoader Inst
        {
            get
            {
                if (m_Inst == null)
                    m_Inst = new ResourceLoader();
                return m_Inst;
            }
        }

        /// <summary>
        /// For each path, inactive recycled objects waiting for reuse, most recent on top.
        /// </summary>
        private Dictionary<string, Stack<GameObject>> m_mapPool = new Dictionary<string, Stack<GameObject>>();
        /// <summary>
        /// Maps each spawned object to the path it came from; Recycle pools only objects found
        /// here.
        /// </summary>
        private Dictionary<GameObject, string> m_mapPath = new Dictionary<GameObject, string>();

        /// <summary>
        /// 实例化 path 处的预制体；name 不为空时作为物体名
        /// </summary>
        public GameObject NewGameObject(string path, string name = "")
        {
            // A pooled object keeps its earlier name and position unless they are set here;
            // Recycle has already cleared its parent.
            GameObject obj = Spawn(path);
            if (!string.IsNullOrEmpty(name))
                obj.name = name;
            return obj;
        }

        public GameObject NewGameObject(string path, Vector3 pos)
        {
            GameObject obj = Spawn(path);
            obj.transform.position = pos;
            return obj;
        }

        public GameObject NewGameObject(string path, Vector3 pos, Quaternion rot, string name = "")
        {
            GameObject obj = NewGameObject(path, name);
            obj.transform.position = pos;
            obj.transform.rotation = rot;
            return obj;
        }

        /// <summary>
        /// 实例化后回调（资源都在本地，立即完成）；name 不为空时作为物体名
        /// </summary>
        public void NewGameObjectAsync(string path, Action<GameObject> cb = null, string name = "")
        {
            GameObject obj = NewGameObject(path, name);
            if (cb != null)
                cb(obj);
        }

        /// <summary>
        /// 生成角色身体模型：Mod/Npc/{种族}/Body（没有时用 Base）；colors 为衣、裤、肤色，banparts 中的部件（断肢）隐藏；
        /// combine 为真时各部件合成一个蒙皮网格，根节点带 SkinnedMeshRenderer。根节点总带 Animator
        /// </summary>
        public void BuildNpcBodyAsync(string race, g_emNpcBodyType bodytype, g_emNpcSex sex, int clothid, int trousersid, int hairid, int huziid, Action<GameObject> cb, List<Color[]> colors = null, List<string> banparts = null, bool combine = true)
        {
            string path = string.Format("Mod/Npc/{0}/Body", race);
            if (!CheckPath(path))
                path = string.Format("Mod/Npc/{0}/Base", race);
            GameObject obj = Spawn(path);
            // Removing the record means Recycle will destroy this body instead of pooling it with
            // its parts hidden.
            m_mapPath.Remove(obj);
            obj.name = string.Format("{0}_{1}_{2}_{3}_{4}_{5}_{6}", race, bodytype, sex, clothid, trousersid, hairid, huziid);
            if (banparts != null)
            {
                // The true argument includes inactive children, and the root itself is also
                // checked by name.
                foreach (Transform t in obj.GetComponentsInChildren<Transform>(true))
                {
                    if (banparts.Contains(t.name))
                        t.gameObject.SetActive(false);
                }
            }
            if (obj.GetComponent<Animator>() == null)
                obj.AddComponent<Animator>();
            SkinnedMeshRenderer skin = obj.GetComponent<SkinnedMeshRenderer>();
            // A renderer is only added when combine is true. With combine false and no renderer on
            // the root, colors are not applied.
            if (combine && skin == null)
                skin = obj.AddComponent<SkinnedMeshRenderer>();
            if (skin != null && colors != null)
            {
                // Reading material rather than sharedMaterial gives this renderer its own material
                // copy, so the colors do not change other bodies.
                if (skin.sharedMaterial == null)
                    skin.sharedMaterial = new Material(Shader.Find("Npc/Body"));
                string[] names = { "_ClothesColor", "_TrousersColor", "_SkinColor" };
                // Only the first color of each array is used. Null or empty arrays are skipped,
                // and entries after the third are ignored.
                for (int i = 0; i < colors.Count && i < names.Length; i++)
                {
                    if (colors[i] != null && colors[i].Length > 0)
                        skin.material.SetColor(names[i], colors[i][0]);
                }
            }
            if (cb != null)
                cb(obj);
        }

        public bool CheckPath(string path)
        {
            // Loads the prefab to test it, so a path holding an asset that is not a GameObject
            // also returns false.
            return !string.IsNullOrEmpty(path) && Resources.Load<GameObject>(path) != null;
        }

        /// <summary>
        /// 回收：放回对象池；delay 大于 0 时在之后销毁
        /// </summary>
        public void Recycle(GameObject obj, float delay = 0f)
        {
            if (obj == null)
                return;
            string path;
            // Objects with a delay, or not spawned through this loader, are destroyed instead of
            // pooled.
            if (delay > 0f || !m_mapPath.TryGetValue(obj, out path))
            {
                Destroy(obj, delay);
                return;
            }
            obj.SetActive(false);
            obj.transform.SetParent(null);
            Stack<GameObject> pool;
            if (!m_mapPool.TryGetValue(path, out pool))
            {
                pool = new Stack<GameObject>();
                m_mapPool[path] = pool;
            }
            // Skipping a second push means an object recycled twice is not handed out twice. Its
            // m_mapPath record stays for later recycles.
            if (!pool.Contains(obj))
                pool.Push(obj);
        }

        public static void Destroy(GameObject obj, float delay = 0f)
        {
            if (obj == null)
                return;
            if (m_Inst != null)
                m_Inst.m_mapPath.Remove(obj);
            UnityEngine.Object.Destroy(obj, delay);
        }

        private GameObject Spawn(string path)
        {
            Stack<GameObject> pool;
            if (path != null && m_mapPool.TryGetValue(path, out pool))
            {
                // Destroyed objects compare equal to null in Unity, so they are popped and thrown
                // away until a live one is found.
                while (pool.Count > 0)
                {
                    GameObject old = pool.Pop();
                    if (old != null)
                    {
                        old.SetActive(true);
                        return old;
                    }
                }
            }
            GameObject prefab = string.IsNullOrEmpty(path) ? null : Resources.Load<GameObject>(path);
            GameObject obj;
            // A missing prefab still yields an empty object named after the path, which is
            // registered and pooled like any other.
            if (prefab == null)
            {
                KLog.Warn("ResourceLoader: no prefab at " + path);
                obj = new GameObject(path ?? "Empty");
            }
            else
            {
                obj = UnityEngine.Object.Instantiate(prefab);
                obj.name = prefab.name;
            }
            if (path != null)
                m_mapPath[obj] = path;
            return obj;
        }
    }
}
