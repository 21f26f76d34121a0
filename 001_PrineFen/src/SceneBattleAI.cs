/*
 * Scores one candidate AI action by computing its effect on each target and adding or subtracting
 * weighted damage or healing, depending on whether the target is an ally of the active battler.
 */
namespace PrineFen
{
    #region Using Directives

    using System;
    using System.Xml.Schema;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using ValsaRel;
    #endregion

    public partial class SceneBattle : SceneBase
    {
        #region AI

        /// <summary>
        /// Skill actions start at minus the MP cost factor. Effects are computed from the last tile
        /// of preActionPath, so that path must not be empty.
        /// </summary>
        private double GetScore(Character battler, BattleAction aiAction, List<Character> targets, HTRandom aiRng)
        {
            double actionScore = 0;
            
            //メイン対象スキルのスキルデータ
            SkillData mainTargetSkillData;
            Damage damage;

            if (aiAction.Type == BattleActionType.Skill)
            {
                //スキル行動なら
                //メイン対象のスキルデータを取得
                mainTargetSkillData = ((Hartacon)Game).db.SkillData(aiAction.SkillId);

                //消費MPのマイナス加点
                actionScore -= MpConsumptionFactor(battler, mainTargetSkillData.mpCost);

                foreach (Character target in targets)
                {
                    damage = target.SkillEffect(activeBattler, mainTargetSkillData, targets.Count, aiAction.preActionPath[aiAction.preActionPath.Count - 1], true);
                    // Offensive skills add the damage factor for enemies and subtract it for
                    // allies. Other skills do the opposite with the heal factor. For example,
                    // healing an ally worth 3 and an enemy worth 2 scores +1 before the MP factor.
                    if (mainTargetSkillData.IsOffensive())
                    {
                        //スキル行動で攻撃系ならダメージによる天秤式判定
                        double df = DamageFactor(target, damage);
                        if (!AreAllies(activeBattler, target))
                        {
                            //敵にはダメージで加点
                            actionScore += df;
                        }
                        else
                        {
                            //味方を攻撃した場合は減点
                            actionScore -= df;
                        }
                    }
                    else
                    {
                        //スキル行動で回復系なら回復量による天秤式判定
                        double hf = HealFactor(target, damage);
                        if (AreAllies(activeBattler, target))
                        {
                            //味方には回復量で加点
                            actionScore += hf;
                        }
                        else
                        {
                            //敵を回復した場合は減点
                            actionScore -= hf;
                        }
                    }
                }
            }

            // This is a separate check. An action that is neither a skill nor an attack scores 0
            // before scaling.
            if (aiAction.Type == BattleActionType.Attack)
            {
                //スキル行動でなく攻撃行動なら
                foreach (Character target in targets)
                {
                    damage = target.AttackEffect(activeBattler, aiAction.preActionPath[aiAction.preActionPath.Count - 1], false, true);
                    //攻撃行動でもダメージによる天秤式判定
                    //味方への攻撃の場合はマイナス加点
                    if (AreAllies(battler, target))
                    {
                        actionScore -= DamageFactor(target, damage);
                    }
                    else
                    {
                        actionScore += DamageFactor(target, damage);
                    }
                }

            }

            int aiThinkingIndex = 0;
            // The score is multiplied by (100 - k + r) / 100, where r comes from aiRng.Next(2k). A
            // larger k widens the random spread around the raw score, and here k is set to 0.
            return actionScore * (100 - aiThinkingIndex + aiRng.Next(2 * aiThinkingIndex)) / 100;
        }
        #endregion
    }
}
