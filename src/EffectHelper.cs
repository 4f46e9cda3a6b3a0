/*
 * Shows one pooled visual effect under Handle. Init first returns any earlier effect object to
 * ResourceLoader, then loads the prefab at EffectDef.Path asynchronously, parents it to Handle and
 * restarts it. OnDisable hands the current object back, so a disabled helper holds no effect.
 */
using UnityEngine;
using ObnoVo;

public class EffectHelper : MonoBehaviour
{
    public Transform Handle;
    public GameObject effectobj;

    public void Init(EffectPool.EffectDef data)
    {
        if (effectobj!=null)
        {
            ResourceLoader.Inst.Recycle(effectobj);
            effectobj = null;
        }
        // The callback runs only when loading finishes, so effectobj stays null until then.
        ResourceLoader.Inst.NewGameObjectAsync(data.Path, delegate (GameObject obj)
        {
            effectobj = obj;
            effectobj.transform.SetParent(Handle);
            effectobj.transform.localPosition = Vector3.zero;
            effectobj.transform.localRotation = Quaternion.identity;

            var eps = effectobj.GetComponentsInChildren<ParticleSystem>();
            foreach (var ep in eps)
            {
                // Stopping with clear before Play makes a reused instance start from nothing
                // instead of keeping old particles.
                ep.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                ep.Play();
            }
            var trails = effectobj.GetComponentsInChildren<TrailRenderer>();
            foreach (var tr in trails)
            {
                // Clearing drops trail points left from wherever the instance was before, so no
                // streak connects to its old position.
                tr.Clear();
            }
        });
        
    }

    // Use this for initialization
    void Start()
    {

    }

    private void OnDisable()
    {
        if (effectobj != null)
        {
            // ResourceLoader.Inst can already be gone when teardown disables this object, and the
            // reference is dropped either way.
            if (ResourceLoader.Inst != null)
                ResourceLoader.Inst.Recycle(effectobj);
            effectobj = null;

        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
