/*
 * Presents one NPC in the scene: it builds the body model asynchronously, mirrors it into a shadow
 * copy, and keeps the two in step for animation, facing, scale and visibility. Model builds are
 * requested by setting needUpdateMod, which Update consumes. The load callback rebuilds the bone
 * map, sets inited and reattaches props, so binding calls must come after that point or be queued
 * by StaticBindAsync. Animation requests are only stored by PlayAnimation and are turned into
 * animator states by DoPlayAnimation and _PlayAnimation during Update. Game events registered in
 * OnInit drive weapon, shield, vision and practice effects until OnPickUp removes them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using ObnoVo;
using DG.Tweening;
using UnityEngine.Rendering;

public class NpcView : ThingViewBase
{
    public FoW.FogOfWarUnit fogunit;
    public Transform ShadowHandle;
    public Transform RotHandle;
    public LineView LineView;

    public int ID;
    public float targetdir;
    public Npc npc;

    private Animator mainanir;
    private Animator shadowanir;

	private Animation mainani;
	private Animation shadowani;

	/// <summary>
	/// Maps bone and attach-point names to transforms of the current model. UpdateBip replaces it
	/// on every rebuild, and GetBip reads it, so lookups before the first build return null.
	/// </summary>
	private Dictionary<string, Transform> Bipmap = new Dictionary<string, Transform>();
    /// <summary>
    /// Props bound for the current animation. ClearAniBinds recycles and empties them on every
    /// _PlayAnimation call.
    /// </summary>
    private Dictionary<string, GameObject> BipBind = new Dictionary<string, GameObject>();
    /// <summary>
    /// Props that outlive animation changes, such as weapons, the umbrella and leg braces. RestBind
    /// moves them onto the new bones after a rebuild. StaticUnBind leaves the key with a null
    /// value, so readers skip null entries.
    /// </summary>
    private Dictionary<string, GameObject> StaticBipBind = new Dictionary<string, GameObject>();

	public SkinnedMeshRenderer skinrender;
    private SkinnedMeshRenderer shaderrender;

    /// <summary>
    /// The name last passed to DoPlayAnimation. The model callbacks replay it after a rebuild.
    /// </summary>
    private string LastAni;
    /// <summary>
    /// The requested name before it is mapped to a clip. SetSpeed and SetMoveSpeed compare it with
    /// "Run".
    /// </summary>
    private string RealAni;

    public float Zoffset = 0;

    /// <summary>
    /// Render layer override. At 0 bound props and new models keep their default layer, and any
    /// positive value is applied to them.
    /// </summary>
    private int layerid = 0;

    private Transform Rhand;
    private Transform Spine;
    public Transform ShieldRoot;
    private ShieldHelper Shield;


    /// <summary>
    /// True until the first wisdom-body build finishes. That build then runs OnUpdateNpcWeapon
    /// once, so the weapon appears without waiting for an event.
    /// </summary>
    bool bfrist = true;
    /// <summary>
    /// Set by the model load callbacks. BindMod, BindModAsync and StaticBind assert it, and
    /// EnterFly and LeaveFly only record a flag while it is false.
    /// </summary>
    private bool inited;

    /// <summary>
    /// Fly request made before the first model finished loading. The wisdom-body callback turns it
    /// into an EnterFly call.
    /// </summary>
    private bool flying;

    private Sequence eyetween;

    private bool visable = true; 

	public Camera ViewCamera;

    public bool needUpdateMod;

    public AudioSource Audio;

    public bool JustShow = false;

    public System.Action OnRenderFinished;

    private GameObject taskflagobj;

    /// <summary>
    /// Starts positive so the first OnUpdate enables the fog unit once, and only for player-owned
    /// NPCs.
    /// </summary>
    private float fogwait = 1;

    private GameObject GongEffect;

    /// <summary>
    /// World time of the last talk icon. AddTalk uses it to allow at most one icon every 3 seconds.
    /// </summary>
    private float icontime = 0;

    private GameObject flyobj;

    /// <summary>
    /// Animation queued by PlayAnimation and consumed by DoPlayAnimation in Update. Null means
    /// nothing is pending.
    /// </summary>
    private string nextAni;
    private float nextNt = 0;

    private GameObject sanobj;

    /// <summary>
    /// Animator or clip speed saved by PauseAni so ContinueAni can restore it. Only the value from
    /// the most recent PauseAni is kept.
    /// </summary>
    private float oldspeed;

    private List<GameObject> GodBall = new List<GameObject>();

    private int lastteachflag = 0;

    /// <summary>
    /// Shared by every NpcView. It counts wisdom-body builds so unused assets are unloaded once per
    /// 20 builds across all NPCs.
    /// </summary>
    private static int UnloadCount = 0;

    /// <summary>
    /// Skin tone palette indexed by npc.BodyColor, so that value must lie between 0 and 4.
    /// </summary>
    private Color[] BodyColor = new Color[] {
        new Color(122/255.0f, 71/255.0f, 43/255.0f),
        new Color(112/255.0f, 82/255.0f, 54/255.0f),
        new Color(81/255.0f, 44/255.0f, 21/255.0f),
        new Color(75/255.0f, 63/255.0f, 39/255.0f),
        new Color(64/255.0f, 59/255.0f, 55/255.0f),
    };

    /// <summary>
    /// Practice level of the effects currently shown. UpdateGongEffect compares against it to skip
    /// redundant rebuilds.
    /// </summary>
    private g_emGongStageLevel lastgonglevel = g_emGongStageLevel.None;

    /// <summary>
    /// Set after the first hair colour update. While the main manager is not running, hair is then
    /// coloured only once.
    /// </summary>
    private bool updatehair = false;

    void Start()
    {
    }

    /// <summary>
    /// Falls back to Pos, which drops z, when the spine bone is not yet known.
    /// </summary>
    public Vector3 SpinePos { get { 
            if (Spine != null) return Spine.position;
            return Pos;
        } }

    /// <summary>
    /// A null or empty path stops playback and clears the clip. Any other path is loaded from
    /// Resources and played from the start with the given loop setting.
    /// </summary>
    public void PlayAudio(string path, bool loop = false)
    {
        if (Audio == null) return;
        if (string.IsNullOrEmpty(path))
        {
            this.Audio.Stop();
            this.Audio.clip = null;
        } else
        {
            this.Audio.clip = Resources.Load(path) as AudioClip;
            this.Audio.loop = loop;
            this.Audio.Play();
        }
    }

    /// <summary>
    /// Fog stays disabled here and OnUpdate enables it later. Setting needUpdateMod makes the next
    /// Update build the model. Each of the five events registered here is removed again in
    /// OnPickUp.
    /// </summary>
    protected override void OnInit(Thing t)
    {
        ID = t.ID;
        this.LineView.View = this;
        this.npc = t as Npc;

        this.fogunit.enabled = false;
        fogunit.OwnerID = t.ID;

        this.ViewCamera.targetTexture = RenderPool.Instance.NpcViewTex;

        needUpdateMod = true;

        TrunOnLight();

        EventMgr.Instance.RegisterEvent(g_emEvent.NpcPropertyChange, OnNpcPropertyModifier);

        EventMgr.Instance.RegisterEvent(g_emEvent.UpdateNpcView, OnUpdateNpcView);

        EventMgr.Instance.RegisterEvent(g_emEvent.UpdateNpcWeapon, OnUpdateNpcWeapon);

        EventMgr.Instance.RegisterEvent(g_emEvent.FightBodyBeHit, OnFightBodyBeHit);

        EventMgr.Instance.RegisterEvent(g_emEvent.NpcPracticeChange, OnNpcPracticeChange);

        this.enabled = true;
    }

    /// <summary>
    /// Think and talk use different icon effects. The icon is parented to the Dummy001 point, so
    /// nothing visible appears before the model has loaded.
    /// </summary>
    public void AddTalk(bool think = false)
    {
        // Example: an icon shown at world second 10 blocks further icons until second 13.
        if (World.Instance.TolSecond - this.icontime >= 3)
        {
            icontime = World.Instance.TolSecond;

            var icon = EffectPool.Instance.GetEffect(think ? 90019 : 90018, null, 5f, true);
            icon.transform.SetParent(GetBip("Dummy001"));
            icon.transform.localPosition = Vector3.zero;
            icon.transform.localRotation = Quaternion.identity;
        }
    }
    /// <summary>
    /// Creates the shield effect lazily, the first time it is needed while npc.LingV is positive.
    /// Returns whether a shield exists, so callers can skip Show or BeHit without one.
    /// </summary>
    private bool CheckShield()
    {
        if (this.Shield == null && npc.LingV > 0)
        {
            var shieldid = npc.PropertyMgr.Practice.ShieldID;
            // A practice shield ID of 0 falls back to a fixed effect ID. Negative IDs skip
            // creation, and CheckShield then returns false.
            if (shieldid == 0) shieldid = 90011;
            if(shieldid > 0)
            {
                var shield = EffectPool.Instance.GetEffect(shieldid, null, 0f, false);
                Shield = shield.AddMissingComponent<ShieldHelper>();
                shield.transform.SetParent(ShieldRoot);
                shield.transform.localPosition = Vector3.zero;
                shield.transform.localRotation = Quaternion.identity;
            }
           
        }
        return Shield != null;
    }
    /// <summary>
    /// The shield reacts only if it exists or can be created. The hit effect is spawned regardless,
    /// at the given position or, with no position, at Pos.
    /// </summary>
    public void ShieldHit(Vector3? pos = null, bool effect = true)
    {
        if (CheckShield()) Shield.BeHit();
        if (effect)
        {
            var hiteff = EffectPool.Instance.GetEffect(10000, pos != null ? pos : Pos, 2, false);
        }
        
    }

    public void OpenShield()
    {
        if (CheckShield()) Shield.Show();
    }

    public void CloseShield()
    {
        if (this.Shield == null) return;
        Shield.Hide();
    }

    /// <summary>
    /// Unlike CloseShield, this calls SetShow(false) instead of Hide. Neither one creates a shield.
    /// </summary>
    public void HideShield()
    {
        if (this.Shield == null) return;
        Shield.SetShow(false);
    }

    /// <summary>
    /// Only marks the model dirty, so several updates within one frame lead to a single rebuild in
    /// Update.
    /// </summary>
    void OnUpdateNpcView(Thing t, object[] objs)
    {
        Npc npc = this.npc;
        if (t != npc || (npc as Npc).SelfDestroyFlag) return;

        needUpdateMod = true;
    }

    /// <summary>
    /// Ignored until the model has loaded, because HandWeapon binds props to bones.
    /// </summary>
    void OnUpdateNpcWeapon(Thing t, object[] objs)
    {
        if (t == null || this.npc == null) return;
        if (t != this.npc || !inited || (t as Npc).SelfDestroyFlag) return;

        // The weapon goes in hand only while fighting and able to act. In every other case it is
        // stowed on the back points.
        if (this.npc.FightBody != null && this.npc.FightBody.IsFighting && this.npc.CanDoAction)
            HandWeapon(true);
        else
            HandWeapon(false);
    }

    public void SetAniState(g_emNpcAniKind kind)
    {
        if (mainanir == null || !visable) return;
        mainanir.SetInteger("State", (int)kind);
        shadowanir.SetInteger("State", (int)kind);
    }

    public void SetAniFloat(string key, float v)
    {
        if (mainanir == null || !visable) return;

        if(mainanir.runtimeAnimatorController != null)
            mainanir.SetFloat(key, v);

        if(shadowanir.runtimeAnimatorController != null)
            shadowanir.SetFloat(key, v);
    }

    public void SetAniBool(string key,bool v)
    {
        if (mainanir == null || !visable) return;

        mainanir.SetBool(key, v);
        if(shadowanir.runtimeAnimatorController != null)
            shadowanir.SetBool(key, v);
    }

    /// <summary>
    /// Ignored while running, because SetMoveSpeed then sets the animator speed itself.
    /// </summary>
    public void SetSpeed(float v)
    {
        if (!visable) return;

        if (this.mainanir == null) return;

        if (this.RealAni == "Run") return;

        this.mainanir.speed = v;
        this.shadowanir.speed = v;
    }

    /// <summary>
    /// Does nothing for races whose AutoAniSpeed is 0. For legacy Animation models, v goes straight
    /// to the Run clip speed.
    /// </summary>
    public void SetMoveSpeed(float v)
    {
        if (!visable) return;

        if (npc.Race.AutoAniSpeed == 0) return;

        if (this.mainani != null)
        {
            mainani["Run"].speed = v;
            shadowani["Run"].speed = v;
        }

        //ani state
        if (this.mainanir == null) return;

		if (this.RealAni == "Run")
        {
            SetAniFloat("Speed", v);
            // While running, v drives the animator's Speed parameter and the playback rate is
            // scaled by body size. Example: Scale 1.2 gives speed 0.8, and Scale 0.8 gives 1.2.
            this.mainanir.speed = 2 - npc.Scale;
            this.shadowanir.speed = 2 - npc.Scale;
        }
        else
        {
            this.mainanir.speed = 1;
            this.shadowanir.speed = 1;
        }
    }

    /// <summary>
    /// Composes a humanoid body from the clothes and trousers model indices, their colour sets,
    /// skin tone, hair and beard. The async callback replaces the previous "Mod" and "Shadow"
    /// children, rebuilds the bone map, reattaches props and replays the last animation.
    /// </summary>
    public void UpdateWisdomModeModel()
    {
        int clothecolor = 0;
        int tousercolor = 0;

        int modclothid = 0;
        var clothe = npc.Equip.GetEquip(g_emEquipType.Clothes);
        if (clothe != null)
        {
            modclothid = ThingMgr.Instance.GetClothesModIndex(clothe.def.Item.Equip.ModelID, npc.Sex);

            clothecolor = clothe.StuffDef.Item.BeMaterial.ClothesColorID;
        }


        int modtousid = 0;
        var touse = npc.Equip.GetEquip(g_emEquipType.Trousers);
        if (touse != null)
        {
            modtousid = ThingMgr.Instance.GetClothesModIndex(touse.def.Item.Equip.ModelID, npc.Sex);
            tousercolor = touse.StuffDef.Item.BeMaterial.ClothesColorID;
        }

        g_emNpcSex sex = npc.Sex;

        // Model part names hidden because the matching bone is broken. A broken tibia hides both
        // foot parts and the leg.
        List<string> banparts = new List<string>();

        if (npc.PropertyMgr.BodyData.PartIsBroken("LeftMetacarpal")) banparts.Add("Lhands");
        if (npc.PropertyMgr.BodyData.PartIsBroken("RightMetacarpal")) banparts.Add("Rhands");
        if (npc.PropertyMgr.BodyData.PartIsBroken("LeftRadiusAndUlna")) banparts.Add("Larms");
        if (npc.PropertyMgr.BodyData.PartIsBroken("RightRadiusAndUlna")) banparts.Add("Rarms");

        if (npc.PropertyMgr.BodyData.PartIsBroken("LeftTibia"))
        {
            banparts.Add("Lfoot1");
            banparts.Add("Lfoot2");
            banparts.Add("Llegs");
        }

        if (npc.PropertyMgr.BodyData.PartIsBroken("RightTibia"))
        {
            banparts.Add("Rfoot1");
            banparts.Add("Rfoot2");
            banparts.Add("Rlegs");
        }


        // Colour sets in the order clothes, trousers, body. The body set pairs the skin tone with
        // white.
        List<Color[]> modcolors = new List<Color[]>
        {
            ThingMgr.Instance.GetClothesColor(clothecolor, npc.Sex, modclothid),
            ThingMgr.Instance.GetClothesColor(tousercolor, npc.Sex, modtousid),
            new Color[]{BodyColor[npc.BodyColor], Color.white },
        };

        ResourceLoader.Inst.BuildNpcBodyAsync(npc.Race.Name, npc.BodyType, sex, modclothid, modtousid, npc.HairID, npc.HuziID, (obj) => {
            // RotHandle reads null once this view has been destroyed before the async build
            // returned, so the new object is discarded instead of being attached.
            if (this.RotHandle == null) { GameObject.Destroy(obj); return; }

            float ani_normaltime = 0;
            //apply ani
            this.mainanir = obj.GetComponent<Animator>();
            // The animator controller is taken over from the previous model before that model is
            // destroyed. The normalized time read after the swap is passed to PlayAnimation below.
            if (RotHandle.transform.childCount > 0)
            {
                var mod = RotHandle.transform.Find("Mod");
                if (mod != null)
                {
                    mainanir.runtimeAnimatorController = mod.GetComponent<Animator>().runtimeAnimatorController;
                    ani_normaltime = mainanir.GetCurrentAnimatorStateInfo(0).normalizedTime;
                    GameObject.Destroy(mod.gameObject);
                }
            }

            obj.name = "Mod";
            obj.transform.SetParent(RotHandle.transform);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            obj.transform.localScale = Vector3.one;

            this.skinrender = obj.GetComponent<SkinnedMeshRenderer>();
            this.skinrender.gameObject.layer = 10;
            this.skinrender.receiveShadows = false;
            this.skinrender.shadowCastingMode = ShadowCastingMode.Off;

            if (this.layerid > 0)
            {
                obj.layer = layerid;
            }

            // The previous shadow is found by the name "Shadow", which the copy below receives.
            if (ShadowHandle.transform.childCount > 0)
            {
                var shadow = ShadowHandle.transform.Find("Shadow");
                if (shadow != null)
                    GameObject.Destroy(shadow.gameObject);
            }

            // The shadow is a full clone of the new model, animated in parallel through
            // shadowanir. It casts two-sided shadows with the pool's shadow material on layer 8,
            // while the visible mesh casts none.
            var shadowcopy = GameObject.Instantiate(obj);

            // In show-only mode the shadow copy is created but stays inactive.
            if (this.JustShow)
            {
                shadowcopy.SetActive(false);
            }

            shadowcopy.name = "Shadow";
            shadowcopy.transform.SetParent(ShadowHandle.transform);
            shadowcopy.transform.localPosition = Vector3.zero;
            shadowcopy.transform.localRotation = Quaternion.identity;
            shadowcopy.transform.localScale = Vector3.one;

            this.shadowanir = shadowcopy.GetComponent<Animator>();
            this.shaderrender = shadowanir.GetComponent<SkinnedMeshRenderer>();
            this.shaderrender.receiveShadows = false;
            this.shaderrender.shadowCastingMode = ShadowCastingMode.TwoSided;
            this.shaderrender.quality = SkinQuality.Auto;

            this.shaderrender.sharedMaterial = RenderPool.Instance.ShadowMat;
            this.shaderrender.gameObject.layer = 8;

            // The bone map must be rebuilt before anything below calls GetBip.
            UpdateBip(obj);

            // inited is set first because EnterFly would otherwise only record the flag again.
            if (!inited && flying)
            {
                this.inited = true;
                EnterFly();
            }
            this.inited = true;

            //NPC级别的ani绑定
            this.StaticUnBind("Bip001 L Calf");
            this.StaticUnBind("Bip001 R Calf");
            // Moves surviving static props onto the new skeleton's bones after the old calf braces
            // are removed.
            RestBind();

            Rhand = GetBip("Bip001 R Hand");

            Spine = GetBip("Bip001 Spine");

            // Broken tibias, recorded as "Llegs" or "Rlegs" in banparts, get a brace prop on that
            // calf. StaticBindAsync can bind at once here because inited is already true.
            if(banparts.Contains("Llegs"))
                StaticBindAsync("Mod/Prop/Other/mod_jiatui001", "Bip001 L Calf");
            if (banparts.Contains("Rlegs"))
                StaticBindAsync("Mod/Prop/Other/mod_jiatui001", "Bip001 R Calf");

            if (bfrist)
            {
                bfrist = false;
                OnUpdateNpcWeapon(npc, null);
            }

            //眼睛动画
            if (this.eyetween != null) eyetween.Kill(false);
            this.eyetween = null;
            // The blink sequence targets the old model's eye point, so it is discarded and rebuilt
            // for the new bone.
            BeginEye();

            // Show-only views skip this, so their animator keeps whatever state the copied
            // controller starts in.
            if (!JustShow)
                PlayAnimation(LastAni, ani_normaltime);

            SetVisable(visable);

            if (JustShow) UpdateHair();

            // Example: the 20th build across all views unloads unused assets and resets the shared
            // count to 0.
            UnloadCount++;

            if (UnloadCount == 20)
            {
                Resources.UnloadUnusedAssets();
                UnloadCount = 0;
            }

            UpdateGongEffect();

            if (OnRenderFinished != null) OnRenderFinished();
        }, modcolors, banparts, true);
    }

    /// <summary>
    /// Pauses blinking and pins the eye point at the open position. Without an eye bone or a blink
    /// sequence it does nothing.
    /// </summary>
    public void OpenEye()
    {
        var eye = GetBip("point eyes");
        if (eye != null && this.eyetween != null)
        {
            this.eyetween.Pause();
            eye.transform.localPosition = new Vector3(-0.1092795f, 0, 0);
        }
    }

    public void CloseEye()
    {
        var eye = GetBip("point eyes");
        if (eye != null && this.eyetween != null)
        {
            this.eyetween.Pause();
            eye.transform.localPosition = new Vector3(-0.0519f, 0.0151f, 0);
        }
    }

    /// <summary>
    /// The first call builds an endless blink loop. Later calls reopen the eye and restart that
    /// loop.
    /// </summary>
    public void BeginEye()
    {
        if (this.eyetween == null)
        {
            var eye = GetBip("point eyes");
            if (eye != null)
            {
                this.eyetween = DOTween.Sequence();

                // Each cycle waits 4 s, closes over 0.2 s and opens over 0.2 s.
                this.eyetween.Append(eye.DOLocalMove(new Vector3(-0.0519f, 0.0151f, 0), 0.2f).SetDelay(4f));
                this.eyetween.Append(eye.DOLocalMove(new Vector3(-0.1092795f, 0, 0), 0.2f));
                this.eyetween.SetLoops(-1);
                this.eyetween.Play();
            }
        } else
        {
            var eye = GetBip("point eyes");
            if (eye != null)
            {
                eye.transform.localPosition = new Vector3(-0.1092795f, 0, 0);
            }
            this.eyetween.Restart();
        } 
    }

    /// <summary>
    /// Only Wisdom races use the composed body. Every other race loads a per-race base prefab.
    /// </summary>
    private void UpdateModel()
    {
        if (npc.Race.RaceType == g_emNpcRaceType.Wisdom)
        {
            UpdateWisdomModeModel();
        } else
        {
            UpdateAnimalModeModel();
        }
    }

    /// <summary>
    /// With v true the weapon is bound to the hand prop bones, otherwise it is stowed on back
    /// points. All four hand and back slots are cleared first unless unbindback is false, which
    /// keeps the back slots.
    /// </summary>
    public void HandWeapon(bool v = true, g_emEquipType type = g_emEquipType.Weapon, string toolname = null,bool unbindback = true)
    {
        this.StaticUnBind("Bip001 Prop1");
        this.StaticUnBind("Bip001 Prop2");

        //npc受伤之类会不显示
        if (v && this.npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) >= 2) return;
        
        //1、检查是否穿着了武器
        ItemThing thing = null;
        // A tool name selects a tool from the equipment instead of the item in the given slot.
        if (!string.IsNullOrEmpty(toolname))
        {
            thing = npc.Equip.FindTool(toolname);
        }
        else
        {
            thing = npc.Equip.GetEquip(type);
        }
        if(unbindback)
        {
            this.StaticUnBind("point weapon1");
            this.StaticUnBind("point weapon2");
            this.StaticUnBind("point weapon3");
        }
        
        // Items without a weapon kind are not bound, so the slots simply stay empty.
        if(thing != null && thing.def.Item.Equip.WeaponKind != g_emWeaponKind.None)
        {
            if (v)
            {
                switch(thing.def.Item.Equip.WeaponKind)
                {
                    case g_emWeaponKind.Sword:
                    case g_emWeaponKind.Spear:
                        StaticBindAsync(thing.GetEquptMod(), "Bip001 Prop1", color: thing.GetEquptColor());
                        break;
                    case g_emWeaponKind.Bow:
                        StaticBindAsync(thing.GetEquptMod(), "Bip001 Prop2", color: thing.GetEquptColor());
                        break;
                    case g_emWeaponKind.Glove:
                    case g_emWeaponKind.Double:
                        // Dual items skip the hand whose forearm is broken. They pass
                        // checklefthand false, so the left-handed bone swap does not apply.
                        if (!npc.PropertyMgr.BodyData.PartIsBroken("LeftRadiusAndUlna"))
                            StaticBindAsync(thing.GetEquptMod(), "Bip001 Prop2",false,color:thing.GetEquptColor());
                        if(!npc.PropertyMgr.BodyData.PartIsBroken("RightRadiusAndUlna"))
                            StaticBindAsync(thing.GetEquptMod(), "Bip001 Prop1",false,color:thing.GetEquptColor());
                        break;
                }
            }
            else
            {
                switch (thing.def.Item.Equip.WeaponKind)
                {
                    case g_emWeaponKind.Spear:
                        StaticBindAsync(thing.GetEquptMod(), "point weapon3", color: thing.GetEquptColor());
                        break;
                    case g_emWeaponKind.Sword:
                        StaticBindAsync(thing.GetEquptMod(), "point weapon1", color: thing.GetEquptColor());
                        break;
                    case g_emWeaponKind.Bow:
                        StaticBindAsync(thing.GetEquptMod(), "point weapon3", color: thing.GetEquptColor());
                        break;
                    case g_emWeaponKind.Glove:
                    case g_emWeaponKind.Double:
                        StaticBindAsync(thing.GetEquptMod(), "point weapon1", color: thing.GetEquptColor());
                        StaticBindAsync(thing.GetEquptMod(), "point weapon2", color: thing.GetEquptColor());
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Toggles the body, the shadow and every static prop. Per-animation props are left as they
    /// are.
    /// </summary>
    public void SetVisable(bool b)
    {
        if (skinrender != null) this.skinrender.enabled = b;
        if (shaderrender != null) this.shaderrender.enabled = b;
        foreach(var bind in this.StaticBipBind)
        {
            if (bind.Value != null) bind.Value.SetActive(b);
        }
        this.visable = b;
    }

    /// <summary>
    /// Legacy Animation is preferred, and an Animator is looked up only when no Animation component
    /// exists. The shadow copy is unnamed here, so the old one is removed as the first child of
    /// ShadowHandle.
    /// </summary>
    private void UpdateAnimalModeModel()
    {
        if (!npc.IsValid) return;

        ResourceLoader.Inst.NewGameObjectAsync(string.Format("Mod/Npc/{0}/Base",npc.Race.Name), (obj) =>
        {
            if (this.RotHandle == null) { GameObject.Destroy(obj); return; }
            this.mainani = obj.GetComponent<Animation>();
            if (this.mainani == null) this.mainanir = obj.GetComponent<Animator>();

            if (RotHandle.transform.childCount > 0)
            {
                var mod = RotHandle.transform.Find("Mod");
                if (mod != null)
                    GameObject.Destroy(mod.gameObject);
            }

            obj.name = "Mod";
            obj.transform.SetParent(RotHandle.transform);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            obj.transform.localScale = Vector3.one;

            this.skinrender = obj.GetComponentInChildren<SkinnedMeshRenderer>();
            this.skinrender.receiveShadows = false;
            this.skinrender.shadowCastingMode = ShadowCastingMode.Off;
            this.skinrender.gameObject.layer = 10;

            if (ShadowHandle.transform.childCount > 0)
            {
                var shadow = ShadowHandle.transform.GetChild(0);
                if (shadow != null)
                    GameObject.Destroy(shadow.gameObject);
            }

            var shadowcopy = GameObject.Instantiate(obj);
            shadowcopy.transform.SetParent(ShadowHandle.transform);
            shadowcopy.transform.localPosition = Vector3.zero;
            shadowcopy.transform.localRotation = Quaternion.identity;
            shadowcopy.transform.localScale = Vector3.one;

            this.shadowani = shadowcopy.GetComponent<Animation>();
            if (this.shadowani == null) this.shadowanir = shadowcopy.GetComponent<Animator>();

            this.shaderrender = shadowcopy.GetComponentInChildren<SkinnedMeshRenderer>();
            this.shaderrender.receiveShadows = false;
            this.shaderrender.shadowCastingMode = ShadowCastingMode.TwoSided;
            this.shaderrender.quality = SkinQuality.Auto;

            this.shaderrender.sharedMaterial = RenderPool.Instance.ShadowMat;
            this.shaderrender.gameObject.layer = 8;

            // The bone map is rebuilt only for Animator models. Legacy-animated models keep the
            // previous map.
            if(this.mainanir != null)
                UpdateBip(obj);

            this.inited = true;

            PlayAnimation(LastAni);

            SetVisable(visable);

            if(OnRenderFinished != null) OnRenderFinished();
        });
    }

	/// <summary>
	/// Loads synchronously and attaches the prop at the given bone. Any prop already bound there in
	/// the same dictionary is recycled first, so each bone holds at most one static and one
	/// per-animation prop.
	/// </summary>
	public GameObject BindMod(string path, string bipname, bool isstatic = false, bool checklefthand = true, Color? color = null)
	{
        GException.G_Assert(inited);

		GameObject obj = ResourceLoader.Inst.NewGameObject(path);

        GException.G_Assert(obj != null, path);

        if (obj != null)
        {
            GameObject oldbind = null;
            if (!isstatic)
            {
                if(BipBind.TryGetValue(bipname, out oldbind))
                {
                    ResourceLoader.Inst.Recycle(oldbind);
                    BipBind[bipname] = null;
                }
            } else
            {
                if (StaticBipBind.TryGetValue(bipname, out oldbind))
                {
                    ResourceLoader.Inst.Recycle(oldbind);
                    StaticBipBind[bipname] = null;
                }
            }

            obj.layer = 10;//武器渲染层级

            // Left-handed NPCs have the hand and prop bones swapped here unless checklefthand is
            // false.
            Transform stage = GetBip(bipname, checklefthand);

            GException.G_Assert(stage != null, bipname);

            obj.transform.SetParent(stage);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;

            // Only the first renderer found is tinted. Without a colour it is reset to white,
            // because recycled objects may still carry an earlier tint.
            var render = obj.GetComponentInChildren<Renderer>();

            if (render != null)
            {
                if (color != null)
                {
                    render.material.color = color.Value;
                } else
                {
                    render.material.color = Color.white;
                }
            }
            // The layer override replaces the fixed layer set above.
            if (this.layerid > 0)
            {
                obj.layer = layerid;
            }


            if (!isstatic)
                BipBind[bipname] = obj;
            else
            {
                StaticBipBind[bipname] = obj;
            }
            
        }
        return obj;
    }

    /// <summary>
    /// Same binding as BindMod, but the old prop is looked up when the load completes. When two
    /// loads target one bone, the one finishing last stays and the earlier one is recycled.
    /// </summary>
    public void BindModAsync(string path, string bipname, bool isstatic = false, bool checklefthand = true, Color? color = null)
    {
        GException.G_Assert(inited);

        ResourceLoader.Inst.NewGameObjectAsync(path, (obj) =>
        {
            GException.G_Assert(obj != null, path);

            if (obj != null)
            {
                GameObject oldbind = null;
                if (!isstatic)
                {
                    if (BipBind.TryGetValue(bipname, out oldbind))
                    {
                        ResourceLoader.Inst.Recycle(oldbind);
                        BipBind[bipname] = null;
                    }
                }
                else
                {
                    if (StaticBipBind.TryGetValue(bipname, out oldbind))
                    {
                        ResourceLoader.Inst.Recycle(oldbind);
                        StaticBipBind[bipname] = null;
                    }
                }

                obj.layer = 10;//武器渲染层级
                if (this.layerid > 0)
                {
                    obj.layer = layerid;
                }

                Transform stage = GetBip(bipname, checklefthand);

                GException.G_LogProcessError(stage != null, bipname);

                obj.transform.SetParent(stage);
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localRotation = Quaternion.identity;

                var render = obj.GetComponentInChildren<Renderer>();

                if(render != null)
                {
                    if(color != null)
                    {
                        render.material.color = color.Value;
                    }
                    else
                    {
                        render.material.color = Color.white;
                    }
                }


                if (!isstatic)
                    BipBind[bipname] = obj;
                else
                {
                    StaticBipBind[bipname] = obj;
                }
            }
        });
    }

    /// <summary>
    /// Example: for a left-handed NPC, GetBip("Bip001 Prop1") returns the Prop2 transform. Names
    /// not in the map return null.
    /// </summary>
    public Transform GetBip(string name,bool checklefthand = true)
    {
        if(checklefthand && npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_LEFTHANDED))
        {
            if (name == "Bip001 R Hand") name = "Bip001 L Hand";
            else if (name == "Bip001 L Hand") name = "Bip001 R Hand";
            else if (name == "Bip001 Prop2") name = "Bip001 Prop1";
            else if (name == "Bip001 Prop1") name = "Bip001 Prop2";
        }

        Transform stage;
        Bipmap.TryGetValue(name, out stage);

        return stage;
    }

    /// <summary>
    /// A new dictionary replaces the old one so that bones of a destroyed model are not kept. Add
    /// throws on a duplicate name, so matching names under the model must be unique.
    /// </summary>
    private void UpdateBip(GameObject obj)
    {
        Bipmap = new Dictionary<string, Transform>();
        var list = obj.transform.GetComponentsInChildren<Transform>();
        foreach(var t in list)
        {
            if (t.name.StartsWith("Bip") || t.name.StartsWith("point") || t.name == "Dummy001")
            {
                this.Bipmap.Add(t.name, t);
            }
        }
        // Lets effects bind to the rotating root by name, as UpdateGongEffect does for some
        // levels.
        this.Bipmap.Add("RotHandle", this.RotHandle);
    }

    public void UpdateData()
    {
        this.fogunit.radius = npc.PropertyMgr.GetProperty("VisionRadius");
    }

    /// <summary>
    /// objs[0] is a bool and objs[1] an optional hit position. When the bool is false the shield
    /// reacts and shows its hit effect, and when it is true a different hit effect is spawned.
    /// </summary>
    void OnFightBodyBeHit(Thing t, object[] objs)
    {
        if (t != this.npc) return;

        bool shield = (bool)objs[0];
        Vector3? pos = objs[1] as Vector3?;

        if (!shield)
        {
            ShieldHit(pos);
        }
        else
        {
            var hiteff = EffectPool.Instance.GetEffect(10001, pos!= null ? pos : Pos, 2, false);
        }
    }

    void OnNpcPracticeChange(Thing t, object[] objs)
    {
        if(t != npc)return;
        if (!inited) return;
        UpdateGongEffect();
    }

    /// <summary>
    /// Removes every handler registered in OnInit. The null check covers the event manager already
    /// being gone.
    /// </summary>
    protected override void OnPickUp()
    {
        TrunOffLight();
        if(EventMgr.Instance != null)
        {
            EventMgr.Instance.RemoveEvent(g_emEvent.NpcPropertyChange, OnNpcPropertyModifier);

            EventMgr.Instance.RemoveEvent(g_emEvent.UpdateNpcView, OnUpdateNpcView);

            EventMgr.Instance.RemoveEvent(g_emEvent.UpdateNpcWeapon, OnUpdateNpcWeapon);

            EventMgr.Instance.RemoveEvent(g_emEvent.FightBodyBeHit, OnFightBodyBeHit);

            EventMgr.Instance.RemoveEvent(g_emEvent.NpcPracticeChange, OnNpcPracticeChange);
        }
    }

    /// <summary>
    /// Only a change to the vision radius refreshes the fog radius. Other fields are ignored.
    /// </summary>
    void OnNpcPropertyModifier(Thing t, object[] objs)
    {
        if (t != npc) return;
        string field = (string)objs[0];
        if(field == "VisionRadius")
        {
            this.fogunit.radius = npc.PropertyMgr.GetProperty("VisionRadius");
        }
    }

    /// <summary>
    /// Only renderers under RotHandle change. The shadow copy under ShadowHandle keeps its layer.
    /// </summary>
    public void SetLayer(int layer)
    {
        if (layer == this.layerid) return;

        var list = RotHandle.GetComponentsInChildren<Renderer>();
        foreach(var render in list)
        {
            render.gameObject.layer = layer;
        }

        this.layerid = layer;
    }

    /// <summary>
    /// Only sets the carry flag. DoPlayAnimation reads it to choose the carrying walk.
    /// </summary>
    public void ChangeItemInHand(ThingDef def)
    {
        if(def == null)
        {
            this.npc.SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, (int)g_emNpcCarryKind.None);
        } else
        {
            this.npc.SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, (int)g_emNpcCarryKind.Thing);
        }
    }

    /// <summary>
    /// Depth is derived from height on the map. Example: map size 100 and pos (5, 20, 0) give z =
    /// 20 - 100 - 0.1 = -80.1.
    /// </summary>
    public void SetPostion(Vector3 pos)
    {
        //z = -ypos
        pos.z = pos.y - npc.map.Size - 0.1f + pos.z;

        if (this.transform != null)
            this.transform.position = pos;

        // The shadow is placed at the same x and y but always at z 0.
        pos.z = 0;

        if (ShadowHandle != null && ShadowHandle.transform != null)
            ShadowHandle.transform.position = pos;
    }

    /// <summary>
    /// Without a hand bone the body centre is used with z dropped.
    /// </summary>
    public Vector3 HandPos
    {
        get
        {
            if (Rhand != null) return Rhand.position;
            //use body center
            return (Vector2)RotHandle.position;
        }
    }

    public Vector3 Pos { get { return RotHandle != null ? (Vector2)RotHandle.position : (Vector2)npc.Pos; } }

    public void SetCMDIcon(string name)
    {
        this.SetIcon(name);
    }

    public void RemoveCMDIcon()
    {
        RemoveIcon();
    }

    /// <summary>
    /// Attaches a flight mount at the spine, then tweens the body up and larger and the shadow
    /// smaller over 0.5 s. Before the model exists it only records the request.
    /// </summary>
    public void EnterFly()
    {
        if (!inited)
        {
            flying = true;
            return;
        }
        var wea = npc.Equip.GetEquipReal(g_emEquipType.Weapon);
        string path = "Mod/FlyPoint/fly_Normal" + World.RandomRange(1, 12);
        bool mutilfly = false;
        // With a weapon, a 95% roll picks the mount matching the weapon kind. A kind without a
        // mount keeps the random normal one and skips the weapon copy.
        if (wea != null && World.RandomRate(0.95f))
        {
            mutilfly = true;
            switch (wea.def.Item.Equip.WeaponKind)
            {
                case g_emWeaponKind.Bow: path = "Mod/FlyPoint/fly_Bow"; break;
                case g_emWeaponKind.Double: path = "Mod/FlyPoint/fly_Double"; break;
                case g_emWeaponKind.Glove: path = "Mod/FlyPoint/fly_Glove"; break;
                case g_emWeaponKind.Spear: path = "Mod/FlyPoint/fly_Spear"; break;
                case g_emWeaponKind.Sword: path = "Mod/FlyPoint/fly_Sword"; break;
                default: mutilfly = false; break;
            }
        }
        flyobj = this.StaticBind(path, "Bip001 Spine");

        // A copy of the weapon model rides on the mount, drawn with the flight material and the
        // weapon's own texture.
        if (mutilfly && wea != null && !string.IsNullOrEmpty(wea.GetEquptMod()))
        {
            var mod = ResourceLoader.Inst.NewGameObject(wea.GetEquptMod(), "WH");
            mod.transform.SetParent(flyobj.transform);
            mod.transform.localRotation = Quaternion.identity;
            mod.transform.localPosition = Vector3.zero;

            var modrender = mod.GetComponentInChildren<Renderer>();
            if(modrender != null)
            {
                modrender.gameObject.layer = 10;
                var tex = modrender.sharedMaterial.mainTexture;
                modrender.material = RenderPool.Instance.FlyObjMat;
                modrender.material.mainTexture = tex;
            }
        }

        ((RotHandle as Transform)).DOScale(1.3f, 0.5f);
        ((RotHandle as Transform)).DOLocalJump(new Vector3(0, 5, 0), 2, 1, 0.5f);
        ((ShadowHandle as Transform)).DOScale(0.7f, 0.5f);

        // The fog line-of-sight mask is cleared while airborne, and LeaveFly restores it.
        fogunit.lineOfSightMask.value = 0;
    }

    /// <summary>
    /// Reverses EnterFly's tweens over 0.5 s. The mount plays its "Leave" state and is destroyed
    /// after the same 0.5 s.
    /// </summary>
    public void LeaveFly()
    {
        if (!inited)
        {
            flying = false;
            return;
        }
        ((RotHandle as Transform)).DOScale(1f, 0.5f);
        ((RotHandle as Transform)).DOLocalMove(Vector3.zero, 0.5f);
        ((ShadowHandle as Transform)).DOScale(1f, 0.5f);

        fogunit.lineOfSightMask.value = (1 << 28);

        if(flyobj != null)
        {
            flyobj.GetComponentInChildren<Animator>().Play("Leave");
            Destroy(flyobj, 0.5f);
            flyobj = null;
        }
    }

    /// <summary>
    /// Sets the target heading in degrees measured from +y. Update eases toward it unless im
    /// applies it at once. Example: a target to the right gives 90, one to the left gives -90,
    /// because the cross product's z sign flips the angle.
    /// </summary>
    public void Face2Pos(Vector3 pos,bool im = false)
    {
        pos.z = npc.Pos.z;

        Vector3 distvt = pos - npc.Pos;
        distvt.z = 0;

        float angle = Vector3.Angle(Vector3.up, distvt);

        //cross to check left or right of forward 
        if (Vector3.Cross(Vector3.up, distvt).z > 0) angle = -angle;

        targetdir = angle;

        if (im)
        {
            this.RotHandle.localEulerAngles = new Vector3(0, targetdir, 0);
            ShadowHandle.transform.localEulerAngles = RotHandle.localEulerAngles;
        }
    }

    /// <summary>
    /// Applies the given heading to both body and shadow at once, with no easing.
    /// </summary>
    public void Face2Pos(float ang)
    {
        targetdir = ang;

        this.RotHandle.localEulerAngles = new Vector3(0, ang, 0);
        ShadowHandle.transform.localEulerAngles = RotHandle.localEulerAngles;
    }

    /// <summary>
    /// Only queues the request, so several calls in one frame keep just the last one. Null or empty
    /// names are ignored and leave any queued request untouched.
    /// </summary>
    public void PlayAnimation(string name,float nt = 0)
    {
        if (string.IsNullOrEmpty(name)) return;

        nextAni = name;
        nextNt = nt;
    }

    /// <summary>
    /// Maps a generic action name to a clip chosen from flight, fighting, weapon kind, carrying,
    /// injuries and building, then hands it to _PlayAnimation. Legacy Animation models take the
    /// short path.
    /// </summary>
    public void DoPlayAnimation(string name, float nt = 0)
    {
        if (npc == null) return;
        nextAni = null;
        LastAni = name;

        if (this.mainani != null)
        {
            #region mod
            // "Down" has no clip of its own on legacy models and plays "Die". Any clip the model
            // lacks falls back to Idle.
            RealAni = name;
            if (name == "Down") name = "Die";
            //检查当前有无此动画 否则播放Idle
            if (this.mainani.GetClip(name) != null)
            {
                this.mainani.CrossFade(name, 0.3f);
                if (this.shadowani != null)
                    this.shadowani.CrossFade(name, 0.3f);
            }
            else
            {
                this.mainani.CrossFade("Idle", 0.3f);
                if (this.shadowani != null)
                    this.shadowani.CrossFade("Idle", 0.3f);
            }
            #endregion
            return;
        }

        if (this.mainanir == null || string.IsNullOrEmpty(name)) return;

        // Animator parameters are refreshed on every play so handedness, limp and logical sex are
        // picked up after flag changes.
        SetAniBool("Mirror", this.npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_LEFTHANDED));
        SetAniFloat("Lame", this.npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_LAME)?1f:0f);
        int isf = npc.GetLogicSex() == g_emNpcSex.Female ? 1 : 0;
        SetAniFloat("IsF", isf);
        

        //分析规则 id
        RealAni = name;
        // Set only for Run. _PlayAnimation then plays the Run layer and gives it full weight.
        bool san_check = false;

        #region find ani
        if (name == "Run")
        {
            //飞行状态使用飞行模式
            if(this.npc.IsFlying)
            {
                name = "FlyIdle";
            }
            else
            if (npc.FightBody != null && npc.FightBody.IsFighting && npc.Equip != null)
            {
                // Each weapon kind has its own combat run. A kind without a case keeps the name
                // "Run", and unarmed fighters use the dual run.
                ItemThing weapon = npc.Equip.GetWeapon();
                if (weapon != null)
                {
                    switch (weapon.def.Item.Equip.WeaponKind)
                    {
                        case g_emWeaponKind.Sword: name = "LJrun"; break;
                        case g_emWeaponKind.Spear: name = "SSrun"; break;
                        case g_emWeaponKind.Bow: name = "GGrun"; break;
                        case g_emWeaponKind.Double: name = "SDrun"; break;
                        default: break;
                    }
                }
                else
                {
                    name = "SDrun";
                }

                //枷锁之类动画
                if(npc.BodyPuppet || npc.IsZombie)
                {
                    name = "jswalk";
                }    
            }
            else
            {
                switch ((g_emNpcCarryKind)npc.CheckSpecialFlag(g_emNpcSpecailFlag.CarryKind))
                {
                    case g_emNpcCarryKind.Thing:
                        // The heavy carry is used for at least 5 of a Material item, at least 30
                        // of anything, or items tagged CarryHold, and only with both hands.
                        // Example: 10 of a non-material item uses the light carry.
                        if(npc.ItemInHand != null &&
                            ((npc.ItemInHand.def.Item.Kind == g_emItemKind.Material && npc.ItemInHand.Count >= 5) || 
                            npc.ItemInHand.Count >= 30 || npc.ItemInHand.TagData.CheckTag("CarryHold") > 0) &&
                            !npc.HasSpecialFlag(g_emNpcSpecailFlag.LostHand))
                            name = "banxiangzi1";
                        else
                            name = "banxiangzi2";

                        break;
                    case g_emNpcCarryKind.Npc: name = "bannpc"; break;
                    case g_emNpcCarryKind.Water: name = "TSwalk"; break;
                    case g_emNpcCarryKind.Explore: name = "carefulWalk"; break;
                    case g_emNpcCarryKind.BodyPuppet: name = "jswalk"; break;
                }
            }
            san_check = true;
        }
        else if (name == "Idle")
        {
            if(this.npc != null && this.npc.IsFlying)
            {
                name = "FlyIdle";
            } 
            else
            if (this.npc != null && this.npc.FightBody != null && this.npc.FightBody.IsFighting)
            {
                ItemThing weapon = npc.Equip.GetWeapon();
                if (weapon != null)
                {
                    switch (weapon.def.Item.Equip.WeaponKind)
                    {
                        case g_emWeaponKind.Sword: name = "LJIdle"; break;
                        case g_emWeaponKind.Spear: name = "SSidle"; break;
                        case g_emWeaponKind.Bow: name = "GGidle"; break;
                        case g_emWeaponKind.Double: name = "SDidle"; break;
                        default: name = "kszdidle"; break;
                    }
                }
                else
                {
                    name = "kszdidle";
                }
            } else
            switch (g_emNpcAniIdleKind.None)
            {
                case g_emNpcAniIdleKind.Fight: name = "kszdidle"; break;
                case g_emNpcAniIdleKind.RH_Fight: name = "LJIdle"; break;
                case g_emNpcAniIdleKind.DB_Fight: name = "SSidle"; break;
                case g_emNpcAniIdleKind.BOW_FIGHT: name = "GGidle"; break;
                default: name = "ksxxIdle"; break;
            }
        }
        else if(name == "Eat")
        {
            // LostHand 1 and 2 choose one-hand and no-hand eating. Inside a building the NPC eats
            // seated.
            int r = npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand);
            if (npc.InBuilding != null)
            {
                switch (r)
                {
                    case 1: name = "sitReat"; break;
                    case 2: name = "sitNohandeat"; break;
                    default:name = "siteat"; break;
                }
            }
            else
            {
                switch (r)
                {
                    case 1: name = "standReat"; break;
                    case 2: name = "sitNohandeat"; break;
                    default: name = "standeat"; break;
                }
            }
                
        }
        else if (name == "Drink")
        {
            // LostHand 2 or more uses the no-hand clip, even outside a building.
            int r = npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand);
            if (r >= 2)
            {
                name = "sitNohandeat";
            }
            else if (npc.InBuilding != null)
            {
                name = "sitDrink";
            }
            else
            {
                name = "standDrink";
            }
        }
        else if (name == "EatSmall")
        {
            int r = npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand);
            if (r >= 2)
            {
                name = "sitNohandeat";
            }
            else if (npc.InBuilding != null)
            {
                name = "eatsmallsit";
            }
            else
            {
                name = "eatsmallstand";
            }
        }
        else if (name == "Die")
        {
            name = "sleep002";
        }
        else if (name == "Down")
        {
            name = "sleep002";
        }
        else if (name == "Bat")
        {

            // A hit reaction chosen by weapon kind, with a generic clip for other kinds or for no
            // weapon.
            ItemThing weapon = npc.Equip.GetWeapon();
            if (weapon != null)
            {
                switch (weapon.def.Item.Equip.WeaponKind)
                {
                    case g_emWeaponKind.Sword: name = "LJbeiji"; break;
                    case g_emWeaponKind.Spear: name = "SSbeiji"; break;
                    case g_emWeaponKind.Bow: name = "GGbeiji1"; break;
                    case g_emWeaponKind.Double: name = "SDbeiji1"; break;
                    default: name = "kszdbeiji"; break;
                }
            }
            else
            {
                name = "kszdbeiji";
            }
        }
        #endregion

        _PlayAnimation(name, san_check,nt);
    }

    /// <summary>
    /// Bones missing from the new map give a null parent, which detaches the prop. Null entries
    /// left by unbinding are skipped.
    /// </summary>
    void RestBind()
    {
        foreach(var bind in this.StaticBipBind)
        {
            var tran = GetBip(bind.Key);
            if(bind.Value != null)
            {
                bind.Value.transform.SetParent(tran);
                bind.Value.transform.localPosition = Vector3.zero;
                bind.Value.transform.localRotation = Quaternion.identity;
            }
        }

        foreach (var bind in this.BipBind)
        {
            var tran = GetBip(bind.Key);
            if (bind.Value != null)
            {
                bind.Value.transform.SetParent(tran);
                bind.Value.transform.localPosition = Vector3.zero;
                bind.Value.transform.localRotation = Quaternion.identity;
            }
        }
    }
    /// <summary>
    /// Looks up clip data for the mapped name, which supplies sound, a real clip name, a female
    /// variant flag, eye state, umbrella permission and per-animation props. It then plays the
    /// result on layer 0 of both animators and on the movement layer 1.
    /// </summary>
    void _PlayAnimation(string name,  bool isrun,float nt = 0)
	{
        if (this.npc == null) return;

        NpcAnimations.AniData data = NpcMgr.Instance.AniData.GetAnimationData(name);
        bool extgirl = false;
        if(data != null)
        {
            if (!string.IsNullOrEmpty(data.sound))
                PlayAudio(data.sound, data.loop);
            else
                PlayAudio(null);

            name = data.ani;

            // Females use the "@F" variant unless FLAG_OPPOSITESEXANI_F is set, and males only
            // with FLAG_OPPOSITESEXANI_M. Example: clip "walk" with hasf set becomes "walk@F".
            bool checksex = false;
            if(npc.Sex == g_emNpcSex.Female)
            {
                checksex = !npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_OPPOSITESEXANI_F);
            } else
            {
                checksex = npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_OPPOSITESEXANI_M);
            }

            if (data.hasf && checksex)
                name = name + "@F";

            // Puppet bodies keep their eyes open. Other clips either close the eyes or resume
            // blinking.
            if (npc.BodyPuppet)
                this.OpenEye();
            else if (data.eye)
                this.CloseEye();
            else this.BeginEye();
            extgirl = data.san;
        }
        

        // Plain Run and Idle always allow the umbrella, even without clip data.
        if (name == "Run" || name == "Idle") extgirl = true;

        BindAniMod(data);

        this.mainanir.speed = 1;
        this.shadowanir.speed = 1;

        // A positive normalized time jumps straight into the state so a rebuilt model resumes
        // mid-clip. Zero cross-fades over 0.1 s.
        if(nt > 0)
        {
            this.mainanir.Play(name, 0, nt);
            this.shadowanir.Play(name, 0, nt);
        }
        else
        {
            this.mainanir.CrossFade(name, 0.1f);
            this.shadowanir.CrossFade(name, 0.1f);
        }

        // Flight entry clips also drive layer 1. Otherwise layer 1 plays Run while moving on the
        // ground and Idle in all other cases.
        if(name.StartsWith("FlyEnter"))
        {
            if (nt > 0)
            {
                this.mainanir.Play(name, 0, nt);
                this.shadowanir.Play(name, 0, nt);
            }
            else
            {
                this.mainanir.CrossFade(name, 0.1f, 1);
                this.shadowanir.CrossFade(name, 0.1f, 1);
            }
        }else
        if(isrun && !this.npc.IsFlying)
        {
            this.mainanir.Play("Run", 1, nt);
            this.shadowanir.Play("Run", 1, nt);
        }
        else
        {
            this.mainanir.Play("Idle", 1, nt);
            this.shadowanir.Play("Idle", 1, nt);
        }

        // Layer 1 has full weight when running or flying and none otherwise.
        if(isrun || npc.IsFlying)
        {
            this.mainanir.SetLayerWeight(1, 1);
            this.shadowanir.SetLayerWeight(1, 1);
        }else
        {
            this.mainanir.SetLayerWeight(1, 0);
            this.shadowanir.SetLayerWeight(1, 0);
        }

        // The umbrella is shown outdoors only when the clip allows it, the NPC owns one and has
        // both hands, and either the weather weight is above 0.2 or a female-style NPC is in light
        // above 120. Layer 2 weight follows it.
        if(extgirl && this.npc.AtRoom == null &&
            this.npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_HAVEUMBRELLA) && npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) == 0 &&
            ((npc.world.Weather.CurWeather != g_emWeatherKind.None && npc.world.Weather.CurWeatherWeight > 0.2f) ||
            ((npc.Sex == g_emNpcSex.Female || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_OPPOSITESEXANI_M)) && npc.world.Weather.GetLight() > 120)))
        {
            if (sanobj == null)
            {
                var item = npc.Equip.FindTool("Item_Umbrella");
                sanobj = StaticBind("Mod/Prop/Other/mod_san", "Bip001 Prop2", color: item.GetEquptColor());
                this.mainanir.SetLayerWeight(2, 1);
                this.shadowanir.SetLayerWeight(2, 1);
            }
        } else
        {
            // Unbinding Prop2 removes whatever static prop is on that bone, including a weapon
            // bound there.
            if(sanobj != null)
            {
                this.StaticUnBind("Bip001 Prop2");
                sanobj = null;
                this.mainanir.SetLayerWeight(2, 0);
                this.shadowanir.SetLayerWeight(2, 0);
            }
        }
    }

    /// <summary>
    /// A carried NPC's view hangs from this NPC's right hand, left for left-handed NPCs, with a
    /// fixed pose and a sleep clip. Putting down detaches it and snaps it to the grid cell under
    /// its current position.
    /// </summary>
    public void OnPickUpNpc(Npc him, bool putdown = false)
    {
        if (him == null || him.view == null || him.view.transform == null) return;
        if (!putdown)
        {
            him.view.transform.SetParent(GetBip("Bip001 R Hand"));
            him.view.transform.localPosition = new Vector3(-0.187f, 0.357f, 0.078f);
            him.view.transform.localEulerAngles = new Vector3(-51.128f, -43.567f, -23.494f);

            him.PlayAnimation("sleep002", true);
        }
        else
        {
            him.view.transform.SetParent(null);
            him.view.transform.localEulerAngles = Vector3.zero;

            him.SetPostion(GridMgr.Inst.Postion2Key(him.view.transform.position, false), true, true);
        }
    }

    /// <summary>
    /// Per-animation props are replaced on every play, and an empty bind list just clears them. A
    /// non-empty bone map is asserted, so this needs a built model.
    /// </summary>
    void BindAniMod(NpcAnimations.AniData data)
    {
        GException.G_Assert(this.Bipmap.Count > 0);

        ClearAniBinds();
        //没有绑定关系 不绑定
        if (data == null || data.bind.Count <= 0) return;

        foreach(var bind in data.bind)
        {
            BindModAsync(bind.path, bind.bone);
        }
    }

    void ClearAniBinds()
    {
        foreach(var bind in BipBind)
        {
            ResourceLoader.Inst.Recycle(bind.Value);
        }

        BipBind.Clear();
    }

    /// <summary>
    /// Before the model loads, a coroutine waits for inited and then binds, which lets callers bind
    /// during setup.
    /// </summary>
    public void StaticBindAsync(string path, string bip,bool checklefthand = true, Color? color =null)
    {
        if (!inited)
        {
            StartCoroutine(_StaticBindAsync(path, bip,checklefthand,color));
        } else
        {
            BindModAsync(path, bip, true, checklefthand, color);
        }
    }

    System.Collections.IEnumerator _StaticBindAsync(string path, string bip, bool checklefthand = true, Color? color = null)
    {
        yield return new WaitUntil(() => { return inited; });
        BindModAsync(path, bip, true,checklefthand,color);
    }

    /// <summary>
    /// Synchronous, and returns the object. Callers need the model loaded first, because inited is
    /// asserted.
    /// </summary>
    public GameObject StaticBind(string path, string bip, bool checklefthand = true, Color? color = null)
    {
        GException.G_Assert(inited);

        return BindMod(path, bip, true, checklefthand, color);
    }

    /// <summary>
    /// Unknown bones are ignored. A known bone keeps its key with a null value after its prop is
    /// recycled.
    /// </summary>
    public void StaticUnBind(string bip)
    {
        GameObject oldbind = null;
        if (this.StaticBipBind.TryGetValue(bip, out oldbind))
        {
            ResourceLoader.Inst.Recycle(oldbind);
            StaticBipBind[bip] = null;
        }
    }
    /// <summary>
    /// Freezes the audio and both animators. Legacy models freeze the speed of their default clip
    /// state instead.
    /// </summary>
    public void PauseAni()
    {
        if(this.Audio != null)
        this.Audio.Pause();

        if (this.mainanir != null)
        {
            oldspeed = this.mainanir.speed;
            this.mainanir.speed = 0;
            this.shadowanir.speed = 0;
        }
        else if(this.mainani != null)
        {
            oldspeed = this.mainani[this.mainani.clip.name].speed;
            this.mainani[this.mainani.clip.name].speed = 0;
            this.shadowani[this.shadowani.clip.name].speed = 0;
        }
    }

    /// <summary>
    /// A saved speed of 0 leaves playback frozen.
    /// </summary>
    public void ContinueAni()
    {
        if (this.Audio != null)
            this.Audio.UnPause();

        if (this.mainanir != null && oldspeed != 0)
        {
            this.mainanir.speed = oldspeed;
            this.shadowanir.speed = oldspeed;
        }
        else if (this.mainani != null && oldspeed != 0)
        {
            this.shadowani[this.shadowani.clip.name].speed = oldspeed;
            this.mainani[this.mainani.clip.name].speed = oldspeed;
        }
    }
    /// <summary>
    /// Runs the fog enable step once, on the first update. Audio pitch follows the time scale so
    /// sounds match sped-up or slowed game time.
    /// </summary>
    protected override void OnUpdate(float dt)
    {
        if(this.fogwait > 0)
        {
            if(npc.IsPlayerThing)this.fogunit.enabled = true;
            this.fogwait = 0;
        }

        if(this.Audio != null)
        {
            this.Audio.pitch = Time.timeScale;
        }
    }

    /// <summary>
    /// Handles a pending rebuild first, then teach-flag icons, visibility in darkness, the queued
    /// animation, age scale, eased facing, path line, tint, shield position and hair. Show-only
    /// views stop after the rebuild.
    /// </summary>
    void Update()
    {
        if (needUpdateMod)
        {
            UpdateModel();
            needUpdateMod = false;
        }
        if (JustShow)
        {
            return;
        }
        

        // The flag icon changes only when the value differs from the last seen one. Until the
        // model loads the change is not recorded, so it is handled after loading.
        int newcheck = npc.CheckSpecialFlag(g_emNpcSpecailFlag.TeachFlag);
        if (newcheck != lastteachflag && inited)
        {
            lastteachflag = newcheck;
            if (newcheck > 0)
            {
                if (taskflagobj == null)
                {
                    taskflagobj = EffectPool.Instance.GetEffect(90033, null, 0f, true);
                    taskflagobj.transform.SetParent(GetBip("Dummy001"));
                    taskflagobj.transform.localPosition = Vector3.zero;
                    taskflagobj.transform.localRotation = Quaternion.identity;
                }
            } else
            {
                if (taskflagobj != null)
                {
                    ResourceLoader.Inst.Recycle(taskflagobj);
                    taskflagobj = null;
                }
            }
        }

        // NPCs not owned by the player are shown only in lit cells. Wisdom enemies, fighters and
        // NPCs unable to act are always shown, on layer 27 when in darkness or flying.
        if (!npc.IsPlayerThing)
        {
            bool oldvisable = this.visable;
            bool visable = npc.map.IsInLight(npc.Key);

            if (npc.Camp == ObnoVo.Fight.g_emFightCamp.Enemy && npc.Race.RaceType == g_emNpcRaceType.Wisdom || npc.FightBody.IsFighting || !npc.CanDoAction)
            {
                if (npc.InDark || npc.IsFlying)
                {
                    SetLayer(27);
                }
                else
                {
                    SetLayer(10);
                }
                visable = true;
            } else
            {
                SetLayer(10);
            }

            // On becoming visible the queued animation is re-queued. PlayAnimation ignores a null
            // name, so nothing changes if none is waiting.
            if (visable != oldvisable)
            {
                SetVisable(visable);
                if (visable)
                {
                    PlayAnimation(nextAni);
                }
                    
            }

            if (!visable) return;
        }
        
        //update ani
        if (nextAni != null && visable)
        {
            // Queued animations wait while hidden and play once the view is visible again.
            DoPlayAnimation(nextAni , nextNt);
        }
        RotHandle.localScale = Vector3.one * npc.AgeScale;
        ShadowHandle.localScale = RotHandle.localScale;

        //update faceing
        //每个动作都是对准+y轴方向的角度 调整物体角度就能调整动作朝向
        float distpc = Mathf.Abs(Mathf.DeltaAngle(RotHandle.localEulerAngles.y, targetdir) / 180);
        // The turn step grows with the remaining angle. Example: 180° left turns 30° this frame,
        // 90° turns 20°, and a small gap turns about 10°.
        RotHandle.localEulerAngles = new Vector3(0, Mathf.MoveTowardsAngle(RotHandle.localEulerAngles.y, targetdir, Mathf.Lerp(10,30,distpc)), 0);

        ShadowHandle.transform.localEulerAngles = RotHandle.localEulerAngles;

        fogunit.transform.localPosition = RotHandle.localPosition;

        //check path line
        if (npc != null && npc.IsSelected)
        {
            if (npc.JobEngine != null && npc.JobEngine.CurJob != null &&
                npc.JobEngine.CurJob.GetCurToil() != null &&
                npc.JobEngine.CurJob.GetCurToil() is ToilGoto)
            {
                var togoto = npc.JobEngine.CurJob.GetCurToil() as ToilGoto;
                LineView.SetLine(togoto.GetCurPath());
            }
            else
                LineView.SetLine(0);
        }
        else LineView.SetLine(0);

       
        //update sate color
        if (skinrender != null)
        {
            Color maincolor = Color.white;
            //根据状态修改材质颜色
            if (npc.IsPuppet && npc.StuffDef != null && npc.StuffDef.Item.BeMaterial != null)
            {
                maincolor = npc.StuffDef.Item.BeMaterial.ColorWhenBeMain;
            }
            // Puppets take their material's colour. Inside a room and not flying the tint is
            // halved by the multiplication with grey.
            this.skinrender.material.color = npc.AtRoom != null && !npc.IsFlying ? maincolor * Color.gray : maincolor;
        }

        // The shield root follows the spine each frame, so the shield tracks body animation.
        if (Spine != null) ShieldRoot.transform.position = Spine.position;

        UpdateHair();
    }

    /// <summary>
    /// Rebuilds practice-stage effects when the level changes. The God2 level rebuilds on every
    /// call, so its orb count follows GodCount. Puppets and zombies get none, and corpses only have
    /// old effects removed.
    /// </summary>
    public void UpdateGongEffect()
    {
        if (npc.IsPuppet || npc.IsZombie) return;
        var level = npc.PropertyMgr.Practice.GongStateLevel;
        if (level == lastgonglevel)
        {
            if (level != g_emGongStageLevel.God2) return;
        }

        lastgonglevel = level;

        if (GongEffect != null)
        {
            ResourceLoader.Inst.Recycle(GongEffect);
            GongEffect = null;
        }

        // The orbs are destroyed outright rather than recycled, unlike the main effect.
        foreach(var obj in GodBall)
        {
            GameObject.Destroy(obj);
        }
        GodBall.Clear();

        if (npc.IsCorpse) return;

        switch (level)
        {
            case g_emGongStageLevel.Dan1:
                //筑基期特效
                GongEffect = EffectPool.Instance.BindEffect(90025, npc, "Bip001 Spine");
                break;
            case g_emGongStageLevel.Dan2:
                //结丹特效
                GongEffect = EffectPool.Instance.BindEffect(90026, npc, "Bip001 Spine");
                break;
            case g_emGongStageLevel.God:
                //化神特效 这个点是对齐眼睛的
                if (npc.GetLogicSex() == g_emNpcSex.Female)
                    GongEffect = EffectPool.Instance.BindEffect(90032, npc, "RotHandle");
                else
                    GongEffect = EffectPool.Instance.BindEffect(90031, npc, "RotHandle");
                break;
            case g_emGongStageLevel.God2:
                GongEffect = EffectPool.Instance.BindEffect(90030, npc, "RotHandle");
                //分身特效
                for(int i=0;i <npc.PropertyMgr.Practice.GodCount; i++)
                {
                    var future2 = EffectPool.Instance.BindEffect(90027, npc, "Bip001 Spine");
                    GodBall.Add(future2);
                }
                break;

        }
    }

    /// <summary>
    /// Removes practice effects without touching lastgonglevel. UpdateGongEffect returns early for
    /// corpses, so none are recreated.
    /// </summary>
    public void OnChangeToCorpse()
    {
        if (GongEffect != null)
        {
            ResourceLoader.Inst.Recycle(GongEffect);
            GongEffect = null;
        }

        foreach (var obj in GodBall)
        {
            GameObject.Destroy(obj);
        }
        GodBall.Clear();
    }

    /// <summary>
    /// Greys the hair in the shared material with age. Between 60% and 90% of the maximum age the
    /// colour moves from black to half white.
    /// </summary>
    private void UpdateHair()
    {
        if(this.skinrender != null)
        {
            if ((MainManager.Instance != null && (MainManager.Instance.Runing || !updatehair)) || this.JustShow)
            {
                updatehair = true;
                float maxage = npc.MaxAge;
                // Example: maximum age 100 gives d = 0 at age 60 and d = 1 at age 90. Color.Lerp
                // clamps d, so hair stays black below 60 and half white above 90.
                float d = (npc.Age - maxage * 0.6f) / (maxage * 0.3f);
                this.skinrender.sharedMaterial.SetColor("_ColorHair", Color.Lerp(Color.black, Color.white * 0.5f, d));
            }
        }
    }
}
