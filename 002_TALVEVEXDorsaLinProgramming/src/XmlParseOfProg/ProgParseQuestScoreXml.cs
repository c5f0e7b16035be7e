using TALVEVEX.DorsaLin.Programming.QuestItem;
using SYNETOR.QB.FileOperationItem.Mark;
using SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData;
using TALVEVEX.DorsaLin.CommonUtils;
using TALVEVEX.DorsaLin.Welsavio12Quest;
using TALVEVEX.DorsaLin.DorsaLinRule;
using TALVEVEX.DorsaLin.DorsaLinRule.XmlParse;
using TALVEVEX.DorsaLin.ScoringRule;
using System;
using System.Collections.Generic;
using System.Xml;

namespace TALVEVEX.DorsaLin.Programming.XmlParseOfProg
{
    /// <summary>
    /// 根据试题评分XML配置， 构造试题评分对象
    ///     C语言的解析类
    /// </summary>
    public class ProgParseQuestScoreXml
    {
        /// <summary>
        /// 解析Xml
        /// </summary>
        /// <param name="xmlDoc">xmlDoc</param>
        /// <returns>C语言的试题</returns>
        public Quest ParseXml(XmlDocument xmlDoc, int isDecrypt = 0)
        {
            // A QuestOfCLang is built whatever the subject type, whether C, C++, Java, VB or Web.
            var questOfPoint = new QuestOfCLang();

            //根节点
            XmlNode xnRoot = xmlDoc.SelectSingleNode(XmlScoringResource.RootNodeName);
            string questCode = (xnRoot as XmlElement).GetAttribute(XmlScoringResource.QuestCode);
            questOfPoint.QuestCode = questCode;

            questOfPoint.SubjectType = (xnRoot as XmlElement).GetAttribute(XmlScoringResource.SubjectType);

            XmlNodeList xnlstScorePointGroup = xnRoot.ChildNodes;
            List<ScorePointGroup> lstScorePointGroup = new List<ScorePointGroup>();
            foreach (XmlNode xnSPGroup in xnlstScorePointGroup)
            {
                var scorePointGroup = new ScorePointGroup();

                var xleSPGroup = xnSPGroup as XmlElement;
                if (xleSPGroup == null)
                    continue;

                string strFileName = xleSPGroup.GetAttribute(XmlScoringResource.FileName);
                scorePointGroup.FileName = strFileName;
                string strDetermineFile = xleSPGroup.GetAttribute(XmlScoringResource.DetermineFile);
                scorePointGroup.DetermineFile = strDetermineFile;

                // QuestType is read from the FuncType attribute. Both values go through
                // StringUtils.SetFindParam, whereas the rule parsers use ScoringConst.
                scorePointGroup.QuestType = StringUtils.SetFindParam(xleSPGroup.GetAttribute(XmlScoringResource.FuncType));
                scorePointGroup.ParseType = StringUtils.SetFindParam(xleSPGroup.GetAttribute(XmlScoringResource.ParseType));

                List<IScorePointDefine> lstScorePointDefine = new List<IScorePointDefine>();
                foreach (XmlNode xnSPDef in xleSPGroup.ChildNodes)
                {
                    var xleSPDef = xnSPDef as XmlElement;
                    if (xleSPDef == null)
                        continue;

                    //得分点类型，比如文本、图形
                    string progType = xleSPDef.GetAttribute(XmlScoringResource.ProgType);
                    var scorePointDefOffice = new ScorePointDefineOfMsOffice();

                    IScoringRule scoringRule = null;
                    // If there are several MarkRuleGroup children, only the last one decides the
                    // rule.
                    foreach (XmlNode xn in xleSPDef.ChildNodes)
                    {
                        var xleSP = xn as XmlElement;
                        if (xleSP == null)
                            continue;

                        if (!xn.Name.Equals(XmlScoringResource.MarkRuleGroup, StringComparison.OrdinalIgnoreCase))
                            continue;
                        // Children that are not MarkRuleGroup are skipped before the factory is
                        // called, so an unsupported type only throws when a rule group is actually
                        // present.
                        ParseScoringRuleBase parseSR = XmlProgSimpFactory.GetParserByType(questOfPoint.SubjectType, progType);
                        if (parseSR == null)
                        {
                            throw new IllegalMarkParamException("ProgParseQuestScoreXml", "暂不支持题型'" + progType + "'的解析");
                        }

                        //构建评分规则
                        scoringRule = parseSR.PaseSrXml(xleSP);
                    }

                    // A score point with no MarkRuleGroup child aborts the whole question rather
                    // than being skipped.
                    if (scoringRule == null)
                        throw new IllegalMarkParamException("OfficeParseQuestScoreXml", "解析评分规则对象为空");
                    scorePointDefOffice.ScoringRule = scoringRule;

                    lstScorePointDefine.Add(scorePointDefOffice);
                        //得分点定义结束

                }//foreach progscpoint
                scorePointGroup.ScorePointDefineLst = lstScorePointDefine;

                lstScorePointGroup.Add(scorePointGroup);
            }//foreach quest progscpoint group
            questOfPoint.SpGroupLst = lstScorePointGroup;

            return questOfPoint;
        }

    }


}
