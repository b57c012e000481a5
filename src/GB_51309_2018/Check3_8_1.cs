/*
 * Checks that each refuge space, refuge storey and each power distribution, fire control, fire
 * pump and emergency generator room contains all three kinds of lighting: emergency lighting,
 * evacuation lamps and exit signs. Inspect gathers the lights and rooms, then HasEvacuationObjs
 * tests one room or storey and builds its description, and one OK or NG component per object goes
 * into the returned model.
 */
namespace FENBEVO.IDBAlgorithm.GB_51309_2018
{
    using FENBEVO.IDBCommon;
    using FENBEVO.IDBModel.DataDefinition;
    using System.Collections.Generic;

    [ClauseIndex(Number = "GB 51309-2018-3.8.1")]
    public class Check3_8_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();
            var allLightings = _data.Get<Lighting>();
            // The three lists are split by LightingType and cast to GraphicElement so they can be
            // passed to SpaceUtils.IsObjsInBuildSpace.
            var allEmergeLights = allLightings.FindAll(o => o.LightingType == LightingType.EmergencyLighting).ConvertAll(o => o as GraphicElement);
            var allEvacLamps = allLightings.FindAll(o => o.LightingType == LightingType.EvacuationIlluminationLamp).ConvertAll(o => o as GraphicElement);
            var allEvacLights = allLightings.FindAll(o => o.LightingType == LightingType.ExitSign).ConvertAll(o => o as GraphicElement);

            // Spaces and storeys share one list; a space returned under more than one category is
            // checked once per category.
            List<IDBObject> allRefugeSpace = new List<IDBObject>();
            allRefugeSpace.AddRange(_data.GetSpaces(SpaceCategory.Shelter));
            allRefugeSpace.AddRange(_data.GetSpaces(SpaceCategory.PowerDistributionRoom));
            allRefugeSpace.AddRange(_data.GetSpaces(SpaceCategory.FireControlRoom));
            allRefugeSpace.AddRange(_data.GetSpaces(SpaceCategory.FirePumpRoom));
            allRefugeSpace.AddRange(_data.GetSpaces(SpaceCategory.EmergencyGeneratorRoom));
            allRefugeSpace.AddRange(StoreyUtils.GetRefugeStoreys());

            Description evaDes = new Description("避难间（层）及配电室、消防控制室、消防水泵房、自备发电机房等发生火灾时" +
                                                          "仍需工作、值守的区域应同时设置备用照明、疏散照明和疏散指示标志");
            foreach (IDBObject obj in allRefugeSpace)
            {
                Description compoDes;
                bool isCheckRes = HasEvacuationObjs(obj, allEmergeLights,
                                        allEvacLamps, allEvacLights, out compoDes);
                Component compo = IssueModelUtils.GetComponent(isCheckRes ?
                                  ComponentResult.OK : ComponentResult.NG, obj, compoDes);
                issueDic.AddComponent(new IssueCaseInfo("0", evaDes), compo);
            }

            return new IssueModel(issueDic);
        }

        /// <summary>
        /// Returns the negation of IsValid on the accumulated description, and through compoDes
        /// returns either a passing text or the list of missing light kinds.
        /// </summary>
        bool HasEvacuationObjs(IDBObject obj, List<GraphicElement> emergeLights,
                               List<GraphicElement> evacLamps, List<GraphicElement> evacLights,
                               out Description compoDes)
        {
            // Stays empty for an object that is neither a Space nor a Storey, so the text then
            // starts without a name.
            string objName = string.Empty;
            if (obj is Space)
            {
                objName = (obj as Space).Name;
            }
            else if (obj is Storey)
            {
                objName = (obj as Storey).StoreyName;
            }

            compoDes = new Description(objName + "没有设置", true);

            bool hasEmergeLight = SpaceUtils.IsObjsInBuildSpace(obj, emergeLights);
            if (!hasEmergeLight)
            {
                compoDes.Append("备用照明灯", "");
            }

            bool hasEvacLamp = SpaceUtils.IsObjsInBuildSpace(obj, evacLamps);
            if (!hasEvacLamp)
            {
                // The semicolon is chosen from IsValid on what has been appended so far.
                compoDes.Append("疏散照明灯", compoDes.IsValid() ? Separator.Semicolon : Separator.None);
            }

            bool hasEvacLight = SpaceUtils.IsObjsInBuildSpace(obj, evacLights);
            if (!hasEvacLight)
            {
                compoDes.Append("疏散指示标志", compoDes.IsValid() ? Separator.Semicolon : Separator.None);
            }

            // When this is true, the accumulated text is replaced with a single passing sentence.
            bool isOk = !compoDes.IsValid();
            if (isOk)
            {
                compoDes = new Description(objName + "同时设置了备用照明、疏散照明和疏散指示标志，满足要求", true);
                return isOk;
            }

            // On failure the closing wording is appended after a semicolon.
            compoDes.Append("不满足要求", Separator.Semicolon);
            return isOk;
        }
    }
}
