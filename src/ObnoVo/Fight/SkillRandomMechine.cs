/*
 * Generates a random fight skill definition. It first chooses a kind, biased toward damage, and
 * copies that kind's template skill. It then rolls an element and a target selector allowed for
 * the kind, and a shape that the selector permits. Missile curve parameters, radius and visual
 * effects follow from the shape and selector. Last, the template's numbers are scaled by random
 * factors and a level-based multiplier before the kind's own adjustment hook runs.
 */
using ObnoVo;

using System.Collections.Generic;
namespace ObnoVo.Fight
{
    public class SkillRandomMechine
    {
        /// <summary>
        /// Only these selector names can be drawn for each kind, and each must exist in
        /// FightDefine.SelectHelpers, since the selected name is looked up there.
        /// </summary>
        static Dictionary<g_emFightSkillKind, List<string>> Kind2SelectType = new Dictionary<g_emFightSkillKind, List<string>>
        {
            {g_emFightSkillKind.Damage,new List<string>{"AllNpc","LowLing","Nearest" }},
            {g_emFightSkillKind.Health,new List<string>{"Self","SelectThing","AllNpc","LowLing","Nearest"}},
            {g_emFightSkillKind.Fabao,new List<string>{"Self","AllNpc"}},
            {g_emFightSkillKind.Skill,new List<string>{"Self","AllNpc"}},
            {g_emFightSkillKind.Sheild,new List<string>{"Self","AllNpc"}},
        };
        public static FightSkillDef RandomSkill(int Glevel = 1)
        {
            // A uniform kind is drawn first and then replaced by Damage half the time, so Damage
            // ends up at least 50% likely.
            g_emFightSkillKind kind = (g_emFightSkillKind)World.RandomRange(1, 6);
            if (World.RandomRate(0.5f)) kind = g_emFightSkillKind.Damage;
            string template_name = string.Empty;
            System.Action<FightSkillDef,float> rand = null;
            switch (kind)
            {
                case g_emFightSkillKind.Damage:
                    template_name = "TDamageSkill";
                    rand = RandomDamageSkill;
                    break;
                case g_emFightSkillKind.Health:
                    template_name = "THealthSkill";
                    rand = RandomHealthSkill;
                    break;
                case g_emFightSkillKind.Fabao:
                    template_name = "TFabaoSkill";
                    rand = RandomFabaoSkill;
                    break;
                case g_emFightSkillKind.Skill:
                    template_name = "TSkillSkill";
                    rand = RandomSkillSkill;
                    break;
                case g_emFightSkillKind.Sheild:
                    template_name = "TSheildSkill";
                    rand = RandomSheildSkill;
                    break;
                default:
                    GException.G_Assert(false);
                    break;
            }
            FightSkillDef templateDef = FightMgr.Instance.SkillTemplate.GetBaseDef(template_name);
            FightSkillDef tmp = new FightSkillDef();
            // The new definition starts as a copy of the template's values, then is marked as a
            // child of that template and as a non-template.
            tmp = GameUlt.InheritClass(tmp, templateDef);
            tmp.Parent = template_name;
            tmp.IsTemplate = 0;
            //元素
            tmp.Element = (g_emElementKind)World.RandomRange(1, 6);
            //选择器
            List<string> selectArgs = Kind2SelectType[kind];
            // The roll is used as a list index, so every selector in the kind's list can be
            // chosen.
            string selectArg = selectArgs[World.RandomRange(0, selectArgs.Count)];
            tmp.SelectType = selectArg;
            var sh = FightDefine.SelectHelpers[selectArg];
            
            // Area selectors rule out the missile shape; Self selectors raise the lower shape
            // bound. Only when neither applies does the 40% direct Missile chance below apply.
            bool canShapeMissile = true;
            if (sh.Type == g_emFightSkillTargetType.Area) canShapeMissile = false;
            bool canShapeSingle = false;
            if (sh.Type == g_emFightSkillTargetType.Self) canShapeSingle = true;
            //形状
            if (canShapeMissile && !canShapeSingle && World.RandomRate(0.4f))
            {
                tmp.Shape = g_emSkillShape.Missile;
            }
            else
            {
                // The lower bound is 2 for Self and 1 otherwise; the upper bound is 3 when
                // missiles are allowed and 4 for Area selectors.
                tmp.Shape = (g_emSkillShape)World.RandomRange(canShapeSingle ? 2 : 1, canShapeMissile ? 3 : 4);
            }
            //导弹形状
            if (tmp.Shape == g_emSkillShape.Missile || tmp.Shape == g_emSkillShape.Link)
            {
                // Each of p1..p4 is set with an independent 50% chance; p2 draws from 5–10, the
                // others from -5–5, and unrolled ones keep MissileData's defaults.
                tmp.Missile = new MissileData();
                if (World.RandomRate(0.5f)) tmp.Missile.p1 = World.RandomRange(-5f, 5f);
                if (World.RandomRate(0.5f)) tmp.Missile.p2 = World.RandomRange(5f, 10f);
                if (World.RandomRate(0.5f)) tmp.Missile.p3 = World.RandomRange(-5f, 5f);
                if (World.RandomRate(0.5f)) tmp.Missile.p4 = World.RandomRange(-5f, 5f);
            }
            //如果是作用于一块区域或X米范围的
            if (sh.Type == g_emFightSkillTargetType.Point || sh.Type == g_emFightSkillTargetType.Thing || sh.Type == g_emFightSkillTargetType.Area)
            {
                // Area and Point selectors and Aoe shapes always get a radius, Thing selectors 30%
                // of the time. The value is truncated to an integer, so a roll of 2.7 becomes 2.
                if (tmp.Shape == g_emSkillShape.Aoe || sh.Type == g_emFightSkillTargetType.Area || sh.Type == g_emFightSkillTargetType.Point || World.RandomRate(0.3f))
                    tmp.Radius = (int)World.RandomRange(1f, 3f);
                // This 20% bonus also applies when no radius was set above, so a Thing selector
                // can get its only radius from this roll.
                if (World.RandomRate(0.2f))
                    tmp.Radius += (int)World.RandomRange(0f, 2f);
            }
            //////////// 特效ID
            g_emFightSkillTargetTeam camp = g_emFightSkillTargetTeam.None;
            // Effect camp follows the template's Kind: Damage is Enemy, Health/Sheild/Fabao are
            // Friendly, and any other kind, Skill included, stays None.
            if (tmp.Kind == g_emFightSkillKind.Damage) camp = g_emFightSkillTargetTeam.Enemy;
            if (tmp.Kind == g_emFightSkillKind.Health ||
                tmp.Kind == g_emFightSkillKind.Sheild ||
                tmp.Kind == g_emFightSkillKind.Fabao) camp = g_emFightSkillTargetTeam.Friendly;

            switch (tmp.Shape)
            {
                case g_emSkillShape.Missile:
                    tmp.MissileEffect = EffectPool.Instance.RandomEffect(g_emSkillShape.Missile, camp, tmp.Element);
                    tmp.HitEffect = EffectPool.Instance.RandomEffect(g_emSkillShape.Single, camp, tmp.Element);
                    if(tmp.Radius > 0)
                        tmp.BombEffect = EffectPool.Instance.RandomEffect(g_emSkillShape.Aoe, camp, tmp.Element);
                    break;
                case g_emSkillShape.Single:
                    tmp.HitEffect = EffectPool.Instance.RandomEffect(g_emSkillShape.Single, camp, tmp.Element);
                    break;
                case g_emSkillShape.Aoe:
                    tmp.BombEffect = EffectPool.Instance.RandomEffect(g_emSkillShape.Aoe, camp, tmp.Element);
                    break;
                case g_emSkillShape.Link:
                    tmp.MissileEffect = EffectPool.Instance.RandomEffect(g_emSkillShape.Link, camp, tmp.Element);
                    break;
            }
            //属性
            float scale = 1;
            // Level bands: 1–3 give ×1, 4–6 ×1.2, 7–9 ×1.6, 10 and above ×2.5.
            if (Glevel >= 10) scale = 2.5f;
            else if (Glevel >= 7) scale = 1.6f;
            else if (Glevel >= 4) scale = 1.2f;
            // Only Value gets the level scale, e.g. template Value 100 at level 8 with a 1.1 roll
            // becomes 176. Duration, cooldown, cost and cast time vary by 0.5–1.5 regardless of
            // level.
            tmp.Value *= World.RandomRange(0.8f, 1.2f)*scale;
            tmp.Value2 *= World.RandomRange(0.5f, 1.5f);
            tmp.CD *= World.RandomRange(0.5f, 1.5f);
            tmp.LingCost *= World.RandomRange(0.5f, 1.5f);
            tmp.SingTime *= World.RandomRange(0.5f, 1.5f);
            // The kind-specific hook runs last, after every generic roll, and receives the same
            // level scale.
            rand(tmp, scale);
            return tmp;
        }

        private static void RandomDamageSkill(FightSkillDef def,float scale)
        {
        }
        private static void RandomHealthSkill(FightSkillDef def,float scale)
        {
        }
        private static void RandomFabaoSkill(FightSkillDef def,float scale)
        {
        }
        private static void RandomSkillSkill(FightSkillDef def,float scale)
        {
        }
        private static void RandomSheildSkill(FightSkillDef def,float scale)
        {
        }
    }
}
