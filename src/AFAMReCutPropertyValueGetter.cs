/*
 * Works out one property value for one cut of a crude assay by re-cutting the assay on a fresh
 * table that holds one cut and one property. The constructor picks the cut set of the named branch
 * from the case's PIMS tables. The tag lists sort the cut codes into normal cuts, pure components
 * and others. GetCutPropertyValue routes each request: a normal cut becomes a temperature-range
 * cut with the PIMS-mapped property, and any other cut tag either becomes a whole-crude
 * composition for a balance tag or is read straight from the component list. Cut and property
 * descriptions travel as information objects that the static helpers turn into unit-resolved
 * instances and table entries, and ReCut and ReCutPropertyAdjustment then fill the table. The
 * Unity container must be injected through UnityContainer before any step that resolves services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Utility;
using BelneLia.TorroRex.UI.Infrastructure;

namespace BelneLia.TorroRex.TaskWorker
{
    /// <summary>
    /// Each instance holds one case and one branch's cut set. The tag lists are rebuilt on every
    /// read, so a cut set swapped in through CutCrudesObject shows up at once.
    /// </summary>
    public class AFAMReCutPropertyValueGetter
    {
        /// <summary>
        /// Filled by Unity property injection through UnityContainer, not by the constructor, so it
        /// stays null until the container sets it.
        /// </summary>
        private IUnityContainer _container;
        private IAfamCutCrudes _cutCrudesObject;
        /// <summary>
        /// Cached on first use by the AfamUnitTable property.
        /// </summary>
        private IAfamUnitTable _afamUnitTable;

        /// <summary>
        /// PimsTable has to be assigned before the branch lookup, because
        /// GetCutCrudeObjectOfCurrentBranch reads it and returns null when it is unset. A missing
        /// table or an unknown branch leaves CutCrudesObject null, and every tag list then comes
        /// back empty.
        /// </summary>
        public AFAMReCutPropertyValueGetter( IAfamCase curcase, string branch, IAfamAssay assay)
        {
            this.PimsTable = curcase.PIMSTables;
            _cutCrudesObject = GetCutCrudeObjectOfCurrentBranch(branch);
            this.AfamCase = curcase;
        }

        /// <summary>
        /// [Dependency] makes Unity set this property when it builds the object. AfamUnitTable,
        /// UseComponentName, FindComponentNameByCutTag, GetPureNonBALPropertyValue and
        /// GetNormalCutDescriptionInformation all use it.
        /// </summary>
        [Dependency]
        public IUnityContainer UnityContainer
        {
            get { return _container; }
            set { this._container = value; }
        }

        private IAfamCase AfamCase { get; set; }

        private IAfamPIMSTables PimsTable { get; set; }
        /// <summary>
        /// PIMS property codes that have an assay-manager property instance attached; entries
        /// without one are left out. Returns an empty list when the PIMS table or its property list
        /// is missing. FindCompositionPropertyNameByBALTag checks it to choose the composition type
        /// for DBAL.
        /// </summary>
        public IEnumerable<string> MappedPropertyTags
        {
            get
            {
                var propertyTags = new List<string>();

                if (this.PimsTable != null && this.PimsTable.PropInfoList != null)
                {
                    this.PimsTable.PropInfoList.Where(x=>x.AssayManagerPropInstance!=null).Select(x => x.PIMSPropertyCode).ToList().ForEach(tag => { propertyTags.Add(tag); });
                }
                return propertyTags;
            }
        }
        /// <summary>
        /// Codes of every cut that is neither a non-distillation cut nor a loss stream, pure
        /// components included. NormalCutTags is the same set minus the pure components.
        /// </summary>
        public IEnumerable<string> CutTags
        {
            get
            {
                List<string> tags = new List<string>();
                if (this.CutCrudesObject == null || this.CutCrudesObject.CutInfoList == null)
                {
                    return tags;
                }
                this.CutCrudesObject.CutInfoList.ToList().ForEach(x =>
                {
                    if (!x.IsNonDistillationCut && !x.IsLossStream)
                    {
                        tags.Add(x.PIMSCutCode);
                    }
                });
                return tags;
            }
        }
        /// <summary>
        /// Starts as the branch's cut set found by the constructor. The setter lets a caller swap
        /// it, and all tag lists and lookups read the current value.
        /// </summary>
        public IAfamCutCrudes CutCrudesObject
        {
            get
            {
                return _cutCrudesObject;   
            }
            set
            {
                _cutCrudesObject = value;
            }
        }
       
        /// <summary>
        /// Returns the cut set of the first assay table whose name matches branch exactly, using an
        /// ordinal, case-sensitive comparison. A null branch never matches and gives null, as do a
        /// missing table, an empty assay list or no match.
        /// </summary>
        private IAfamCutCrudes GetCutCrudeObjectOfCurrentBranch(string branch)
        {
            if (PimsTable == null)
            {
                return null;
            }
            if (PimsTable.PIMSTableAssays == null || PimsTable.PIMSTableAssays.Count == 0)
            {
                return null;
            }
            foreach (var assayTable in PimsTable.PIMSTableAssays)
            {
                if (branch != null && string.Equals(assayTable.PIMSTableAssayName, branch))
                {
                    return assayTable.CutCrudes;
                }
            }
            return null;  
        }
        /// <summary>
        /// Looks the pair up in a two-level dictionary keyed first by cut tag, then by property
        /// tag. A missing cut set, an empty dictionary or a missing key at either level gives false
        /// rather than an exception.
        /// </summary>
        public bool GetCutPropertyIsChecked(string cutTag, string propertyTag)
        {
            bool result = false;
            if (CutCrudesObject != null && CutCrudesObject.PropertyCutTableInfoDic != null && CutCrudesObject.PropertyCutTableInfoDic.Count>0)
            {
                if (CutCrudesObject.PropertyCutTableInfoDic.ContainsKey(cutTag))
                {
                    var dic = CutCrudesObject.PropertyCutTableInfoDic[cutTag];
                    if (dic.ContainsKey(propertyTag))
                    {
                        result = dic[propertyTag].IsChecked;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Codes of cuts flagged as pure components, whatever their other flags.
        /// </summary>
        public IEnumerable<string> PureComponentTags
        {
            get
            {
                List<string> pureComponentTags = new List<string>();
                if (this.CutCrudesObject != null && this.CutCrudesObject.CutInfoList != null)
                {
                    this.CutCrudesObject.CutInfoList.Where(x => x.IsPureComponent).Select(x => x.PIMSCutCode).ToList().ForEach(x => { pureComponentTags.Add(x); });
                }
                return pureComponentTags;
            }
        }

        /// <summary>
        /// Codes of distillation cuts that are neither loss streams nor pure components.
        /// GetCutPropertyValue treats exactly these as hypothetical cuts with a temperature range.
        /// </summary>
        public IEnumerable<string> NormalCutTags
        {
            get
            {
                List<string> normalCutTags = new List<string>();
                if (this.CutCrudesObject != null && this.CutCrudesObject.CutInfoList != null)
                {
                    this.CutCrudesObject.CutInfoList.Where(x => (!x.IsNonDistillationCut && !x.IsLossStream && !x.IsPureComponent)).Select(x => x.PIMSCutCode).ToList().ForEach(x => { normalCutTags.Add(x); });
                }
                return normalCutTags;
            }
        }

        /// <summary>
        /// Balance tags that GetCutPropertyValue sends to the whole-crude composition path when the
        /// cut is not a normal cut. Each read builds a new list.
        /// </summary>
        private IEnumerable<string> BALPropertyTags 
        {
            get 
            {
                return new List<string>() {"VBAL","WBAL","DBAL"};
            }
        }

        /// <summary>
        /// Unit name of the instance mapped to propertyTag in the PIMS property list. It is an
        /// empty string when the tag is not mapped or when the instance or its unit is missing. The
        /// balance path uses it as the composition property's unit.
        /// </summary>
        private string GetPropertyUnitFromPropertyTag(string propertyTag)
        {
            string result = String.Empty;
            if (this.PimsTable != null && this.PimsTable.PropInfoList != null)
            {
                if (PimsTable == null || PimsTable.PropInfoList == null)
                {
                    return string.Empty;
                }

                IAfamCutCrudesPropertyInfo pimsTablePropertyInfo = PimsTable.PropInfoList.Find(x => x.PIMSPropertyCode == propertyTag);
                if (pimsTablePropertyInfo != null)
                {
                    IAfamPropertyInstance instance = pimsTablePropertyInfo.AssayManagerPropInstance;
                    if (instance != null && instance.UnitValue != null)
                    {
                        result = instance.UnitValue.Name;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Marker value. A computed result equal to it is treated like NaN, and GetCutPropertyValue
        /// reports it as null.
        /// </summary>
        public double FEMPTY
        {
            get
            {
                return -32767.0;
            }
        }
        /// <summary>
        /// Reads the value for the first cut and the first property of the table, which after a
        /// re-cut are the only ones. Gives NaN when the table has no cut or no property.
        /// </summary>
        private double GetCutPropertyValueForOneCutProperty(IAfamPropertiesForCutsTable table)
        {
            double result=double.NaN;
            IAfamCutDescription cut=null;
            IAfamPropertyInstance instance=null;
            if (table.Cuts.Cuts.Count() != 0)
            {
                cut = table.Cuts.Cuts.First();
            }
            if (table.Properties.PropertyInstances.Count() != 0)
            {
                instance = table.Properties.PropertyInstances.First();
            }
            if (cut != null && instance != null)
            {
                result = GetCutPropertyValue(table, cut, instance);
            }
            return result;
        }

        /// <summary>
        /// A value comes back only when it is a Float. With a unit dimension the value is converted
        /// to the instance's unit, and it is NaN if the instance has a dimension but no unit.
        /// Without a dimension the SI value is returned. Anything else, a missing value included,
        /// gives NaN.
        /// </summary>
        private static double GetCutPropertyValue(IAfamPropertiesForCutsTable table, IAfamCutDescription cut, IAfamPropertyInstance ins)
        {
            double result = double.NaN;
            if (cut != null && ins != null)
            {
                IAfamPropertyValue value = table[cut,ins];
                if (value != null && value.VType == AfamValueType.Float)
                {
                    if (ins.UnitDimension != null)
                    {
                        if (ins.UnitValue != null)
                        {
                            result = value.GetValueInUnits(ins.UnitValue);
                        }
                    }
                    else
                    {
                        result = value.ValueSI;
                    }
                }


            }
            return result;
        }
        /// <summary>
        /// Resolved from the container on first read and cached, so later reads reuse the same
        /// table.
        /// </summary>
        private IAfamUnitTable AfamUnitTable
        {
            get
            {
                if (_afamUnitTable == null)
                {
                    _afamUnitTable = UnityContainer.Resolve<IAfamUnitTable>();
                }
                return _afamUnitTable;
            }
        }
        /// <summary>
        /// Works out the value of one property for one cut, or null when it cannot. A normal cut is
        /// re-cut over its temperature range. For any other cut tag, a balance property (VBAL, WBAL
        /// or DBAL) is re-cut as a composition of the whole crude with the cut's component as
        /// parameter. Any other property is read straight from the component without re-cutting.
        /// </summary>
        public double? GetCutPropertyValue(IAfamAssay assay, string cutTag, string propertyTag)
        {
            double? result;
            result = null;
            // isHypo ends true only when cutTag is in NormalCutTags. The pure-component check
            // leaves it false, and tags in neither list also take the non-hypo path.
            bool isHypo = false;
            if (this.PureComponentTags.Contains(cutTag))
            {
                isHypo = false;
            }
            if (this.NormalCutTags.Contains(cutTag))
            {
                isHypo = true;
            }
            bool isBALTag = this.BALPropertyTags.Contains(propertyTag);
            AFAMCutDescriptionInformation cutDescriptionInformation=null;
            AFAMPropertyInstanceInformation propertyInformation=null;
            if (!isHypo)
            {
                if (isBALTag)
                {
                    cutDescriptionInformation = GetCutDescriptionInformation();
                    propertyInformation=this.GetPropertyInstanceInformation(cutTag, propertyTag);
                }
                else
                {
                    // Pure-component values come from the component list directly. FEMPTY and NaN
                    // both mean no value, and the method returns here without building a table.
                    double pureNonBALValue=GetPureNonBALPropertyValue(cutTag, propertyTag);
                    if (pureNonBALValue != FEMPTY && !double.IsNaN(pureNonBALValue))
                    {
                        result = pureNonBALValue;
                    }
                    return result;
                }
            }
            else
            {
                // For example, a normal cut whose NewIBP and NewFBP are 150 and 250 in its
                // temperature unit becomes a hypo cut spanning 150 to 250. The property comes from
                // the PIMS mapping of propertyTag.
                cutDescriptionInformation = GetCutDescriptionInformation(isHypo,cutTag);
                propertyInformation = this.GetPropertyInstanceInformation(propertyTag);
                // For GC properties the parameter may hold a display name. UseComponentName swaps
                // it for the component name before the instance is built.
                if (propertyInformation != null) this.UseComponentName(propertyInformation);
            }
            // A fresh table is built for each call and ends with at most one cut and one property.
            var assayTable = assay.CreatePropertiesForCutsTable(string.Empty);
            AddCutDescriptionToAssayTable(assayTable,AfamUnitTable,cutDescriptionInformation);
            AddPropertyInstanceToTable(assayTable, AfamCase, AfamUnitTable, propertyInformation);
            // Either add step does nothing when its information is null, such as for an unknown
            // cut, a missing component or an unmapped property. The count check then skips the
            // re-cut, and null is returned.
            if (assayTable.Cuts.Length == 1 && assayTable.Properties.Length == 1)
            {
                try
                {
                    // ReCut must run before ReCutPropertyAdjustment, because the adjustment acts
                    // on the values the re-cut has just filled in. An exception from either call
                    // gives null, so an unadjusted value is never returned as a result.
                    assay.ReCut(assayTable);
                    String curBranchName = CutCrudesObject.GetAssayBranchName(AfamCase);
                    assay.ReCutPropertyAdjustment(assayTable, curBranchName, null);
                }
                catch (Exception) { return result; }
                // A value of FEMPTY or NaN read from the table also gives null.
                double cutPropertyValue = GetCutPropertyValueForOneCutProperty(assayTable);
                if (cutPropertyValue != FEMPTY && !double.IsNaN(cutPropertyValue))
                {
                    result = cutPropertyValue;
                }
            }
            return result;
        }
        /// <summary>
        /// Changes propertyInformation in place. Only properties in the GC Properties group are
        /// touched, and only when ParameterValue is not already a component name. In that case it
        /// is taken as a display name and replaced by the name the component list returns for it.
        /// </summary>
        private void UseComponentName(AFAMPropertyInstanceInformation propertyInformation)
        {
            var propList = this.UnityContainer.Resolve<IAfamPropertyList>();
            IAfamProperty theProperty = propList.Find(propertyInformation.PropertyName);
            if (theProperty != null)
            {
                if (theProperty.GroupName == "GC Properties")
                {
                    var compList = this.UnityContainer.Resolve<IAfamComponentList>();
                    if (!compList.ComponentNames.Contains(propertyInformation.ParameterValue))
                    {
                        var name = compList.GetComponentNameByDisplayName(propertyInformation.ParameterValue);
                        propertyInformation.ParameterValue = name;
                    }
                }
            }
        }
       
        /// <summary>
        /// Builds a source instance from the information through the case, then creates a
        /// same-named instance on the table and copies units, method and parameter onto it. When
        /// GetPropertyInstance returns null because a unit is missing, the table instance is still
        /// created but gets none of the copied settings.
        /// </summary>
        public static void AddPropertyInstanceToTable(IAfamPropertiesForCutsTable assayTable,
            IAfamCase afamCase,
            IAfamUnitTable afamUnitTable,
            AFAMPropertyInstanceInformation piInformation)
        {
            if (piInformation != null)
            {
                IAfamPropertyInstance sourceInstance = AFAMReCutPropertyValueGetter.GetPropertyInstance(afamCase, afamUnitTable, piInformation);
                IAfamPropertyInstance destInstance = assayTable.Properties.CreatePropertyInstance(piInformation.PropertyName);
                AFAMReCutPropertyValueGetter.CopyPropertyInstance(afamUnitTable, sourceInstance, destInstance);
            }
        }
        /// <summary>
        /// Order matters here. The parameter unit has to be on the destination before
        /// CopyPropertyInstanceParameter runs, because its Float branch converts into the
        /// destination's ParameterUnitValue. If either instance is null, nothing is changed.
        /// </summary>
        public static void CopyPropertyInstance(IAfamUnitTable afamUnitTable, IAfamPropertyInstance insSource, IAfamPropertyInstance insDestination)
        {
            if (insSource == null || insDestination == null)
            {
                return;
            }
            CopyPropertyInstanceUnitValue(afamUnitTable, insSource, insDestination);
            CopyPropertyInstanceParameterUnitValue(afamUnitTable, insSource, insDestination);
            CopyPropertyInstanceMethod(insSource, insDestination);
            CopyPropertyInstanceParameter(insSource, insDestination);
        }
        private static void CopyPropertyInstancePropertyPIMSTag(IAfamPropertyInstance insSource, IAfamPropertyInstance insDestination)
        {
            insDestination.Property.PIMSTag = insSource.Property.PIMSTag;
        }
        /// <summary>
        /// Looks the source unit up again by dimension and unit name in the given unit table, so
        /// the destination gets that table's unit object of the same name. Nothing is copied when
        /// the source has no unit dimension.
        /// </summary>
        private static void CopyPropertyInstanceUnitValue(IAfamUnitTable afamUnitTable, IAfamPropertyInstance insSource, IAfamPropertyInstance insDestination)
        {
            if (insSource.UnitDimension != null)
            {
                string dimensionName = insSource.UnitDimensionName;
                string unitName = insSource.UnitValue.Name;
                insDestination.UnitValue = AFAMReCutPropertyValueGetter.GetUnitValueFromDimensionAndUnit(afamUnitTable, dimensionName, unitName);
            }
        }
        /// <summary>
        /// Does the same lookup as for the main unit, but only when the property has a parameter
        /// and its parameter unit dimension is named.
        /// </summary>
        private static void CopyPropertyInstanceParameterUnitValue(IAfamUnitTable afamUnitTable, IAfamPropertyInstance insSource, IAfamPropertyInstance insDestination)
        {

            if ((insSource.Property.ParameterType != AfamValueType.Null) && (!String.IsNullOrEmpty(insSource.Property.ParameterUnitDimensionName)))
            {
                string dimensionName = insSource.Property.ParameterUnitDimensionName;
                string unitName = insSource.ParameterUnitValue.Name;
                insDestination.ParameterUnitValue = AFAMReCutPropertyValueGetter.GetUnitValueFromDimensionAndUnit(afamUnitTable, dimensionName, unitName);
            }
        }
        /// <summary>
        /// A null or empty method on the source leaves the destination's method as it was.
        /// </summary>
        private static void CopyPropertyInstanceMethod( IAfamPropertyInstance insSource, IAfamPropertyInstance insDestination)
        {
            if (!string.IsNullOrEmpty(insSource.Method))
            {
                insDestination.Method = insSource.Method;
            }
        }
        /// <summary>
        /// Each branch copies the value for the property's parameter type and marks the destination
        /// Set. Integer, String, Boolean and DateTime skip when the source parameter is Null. Types
        /// not listed, Null included, copy nothing.
        /// </summary>
        private static void CopyPropertyInstanceParameter(IAfamPropertyInstance insSource, IAfamPropertyInstance insDestination)
        {
            AfamValueType parameterType = insSource.Property.ParameterType;
            switch (parameterType)
            {
                case AfamValueType.Integer:
                    {
                        if (insSource.Parameter.VType != AfamValueType.Null)
                        {
                            insDestination.Parameter.IntegerValue = insSource.Parameter.IntegerValue;
                            insDestination.Parameter.State = AfamValueState.Set;
                            return;
                        }
                        return;
                    }
                case AfamValueType.Float:
                    {
                        // The value is read in the source's parameter unit when the property names
                        // a parameter dimension, and as SI otherwise. For example, a source
                        // parameter of 350 in its unit is read as 350. Because
                        // CopyPropertyInstanceParameterUnitValue gave the destination the unit of
                        // the same name, it is written back as 350 in that unit.
                        double floatValue = double.NaN;
                        if (!string.IsNullOrEmpty(insSource.Property.ParameterUnitDimensionName))
                        {
                            if (insSource.Parameter.VType != AfamValueType.Null)
                            {
                                floatValue = insSource.Parameter.GetValueInUnits(insSource.ParameterUnitValue);
                            }
                        }
                        else if (insSource.Parameter.VType != AfamValueType.Null)
                        {
                            floatValue = insSource.Parameter.ValueSI;
                        }
                        if (!double.IsNaN(floatValue))
                        {
                            // The value is converted to the destination's parameter unit when it
                            // has one, and stored as SI otherwise. A Float parameter is marked Set
                            // even when no value was copied (floatValue still NaN).
                            if (insDestination.Property.ParameterUnitDimensionName != null && insDestination.ParameterUnitValue != null)
                            {
                                insDestination.Parameter.SetValueInUnits(floatValue, insDestination.ParameterUnitValue);
                            }
                            else
                            {
                                insDestination.Parameter.ValueSI = floatValue;
                            }
                        }
                        insDestination.Parameter.State = AfamValueState.Set;
                        return;
                    }
                case AfamValueType.String:
                    {
                        if (insSource.Parameter.VType != AfamValueType.Null)
                        {
                            insDestination.Parameter.StringValue = insSource.Parameter.StringValue;
                            insDestination.Parameter.State = AfamValueState.Set;
                            return;
                        }
                        return;
                    }
                case AfamValueType.Boolean:
                    {
                        if (insSource.Parameter.VType != AfamValueType.Null)
                        {
                            insDestination.Parameter.BooleanValue = insSource.Parameter.BooleanValue;
                            insDestination.Parameter.State = AfamValueState.Set;
                            return;
                        }
                        return;
                    }
                case AfamValueType.DateTime:
                    {
                        if (insSource.Parameter.VType != AfamValueType.Null)
                        {
                            insDestination.Parameter.DateTimeValue = insSource.Parameter.DateTimeValue;
                            insDestination.Parameter.State = AfamValueState.Set;
                            return;
                        }
                        return;
                    }
                default:
                    {
                        return;
                    }
            }
        }


        /// <summary>
        /// Turns information into a live instance that the case creates from the property name.
        /// Returns null when the case cannot create it, or when the property needs a unit or
        /// parameter unit that the information leaves empty. Units are set before the parameter so
        /// that a Float parameter can be stored in its parameter unit.
        /// </summary>
        public static IAfamPropertyInstance GetPropertyInstance(IAfamCase afamCase, IAfamUnitTable afamUnitTable, AFAMPropertyInstanceInformation propInsInfo)
        {
            IAfamPropertyInstance result = null;
            if (propInsInfo == null)
            {
                return result;
            }
            result = afamCase.CreatePropertyInstance(propInsInfo.PropertyName);
            if (result == null)
            {
                return result;
            }
            AFAMReCutPropertyValueGetter.SetPropertyInstancePropertyPIMSTag(propInsInfo, result);
            if (!AFAMReCutPropertyValueGetter.SetPropertyInstanceUnitValue(afamUnitTable, result, propInsInfo))
            {
                return null;
            }
            if (!AFAMReCutPropertyValueGetter.SetPropertyInstanceParameterUnitValue(afamUnitTable, result, propInsInfo))
            {
                return null;
            }
            AFAMReCutPropertyValueGetter.SetPropertyInstanceMethod(result, propInsInfo);
            AFAMReCutPropertyValueGetter.SetPropertyInstanceParameter(result, propInsInfo);
            return result;
        }

        /// <summary>
        /// An empty PimsTag leaves the instance's tag as the case created it.
        /// </summary>
        private static void SetPropertyInstancePropertyPIMSTag(AFAMPropertyInstanceInformation propInsInfo, IAfamPropertyInstance ins)
        {
            if (!string.IsNullOrEmpty(propInsInfo.PimsTag))
            {
                ins.Property.PIMSTag = propInsInfo.PimsTag;
            }
        }

        /// <summary>
        /// False means a unit is needed but missing: the instance has a dimension other than
        /// Unitless and PropertyUnit is empty. Unitless dimensions and instances without a
        /// dimension keep their unit as created and count as success.
        /// </summary>
        private static bool SetPropertyInstanceUnitValue(IAfamUnitTable afamUnitTable, IAfamPropertyInstance ins, AFAMPropertyInstanceInformation propInsInfo)
        {
            if (ins.UnitDimension != null)
            {
                string dimensionName = ins.UnitDimensionName;
                if (string.Equals(dimensionName, "Unitless"))
                {
                    return true;
                }
                string propertyUnit = propInsInfo.PropertyUnit;
                if (string.IsNullOrEmpty(propertyUnit))
                {
                    return false;
                }
                ins.UnitValue = AFAMReCutPropertyValueGetter.GetUnitValueFromDimensionAndUnit(afamUnitTable, dimensionName, propertyUnit);
            }
            return true;
        }

        /// <summary>
        /// Does a two-step lookup by name, first the dimension and then the unit inside it. Every
        /// unit lookup in this class goes through it.
        /// </summary>
        public static IAfamUnitValue GetUnitValueFromDimensionAndUnit(IAfamUnitTable unitTable, string unitDimensionName, string unitValueName)
        {
            return unitTable.FindDimension(unitDimensionName).FindValue(unitValueName);
        }
        /// <summary>
        /// Mirrors SetPropertyInstanceUnitValue for the parameter unit. A named parameter dimension
        /// other than Unitless needs ParameterUnit, and an empty one makes GetPropertyInstance
        /// return null.
        /// </summary>
        private static bool SetPropertyInstanceParameterUnitValue(IAfamUnitTable afamUnitTable, IAfamPropertyInstance ins, AFAMPropertyInstanceInformation propInsInfo)
        {

            if ((ins.Property.ParameterType != AfamValueType.Null) && (!String.IsNullOrEmpty(ins.Property.ParameterUnitDimensionName)))
            {
                string dimensionName = ins.Property.ParameterUnitDimensionName;
                if (string.Equals(dimensionName, "Unitless"))
                {
                    return true;
                }
                string paramUnit = propInsInfo.ParameterUnit;
                if (string.IsNullOrEmpty(paramUnit))
                {
                    return false;
                }
                ins.ParameterUnitValue = AFAMReCutPropertyValueGetter.GetUnitValueFromDimensionAndUnit(afamUnitTable, dimensionName, paramUnit);
            }
            return true;
        }
        private static void SetPropertyInstanceMethod(IAfamPropertyInstance ins, AFAMPropertyInstanceInformation propInsInfo)
        {

            if (!string.IsNullOrEmpty(propInsInfo.Method))
            {
                ins.Method = propInsInfo.Method;
            }
        }
        /// <summary>
        /// Parses the text ParameterValue into the type the property expects and marks the
        /// parameter Set. Text that does not parse leaves the parameter as it was.
        /// </summary>
        private static void SetPropertyInstanceParameter(IAfamPropertyInstance ins, AFAMPropertyInstanceInformation propInsInfo)
        {
            AfamValueType parameterType = ins.Property.ParameterType;
            switch (parameterType)
            {
                case AfamValueType.Integer:
                    {
                        int integerValue = Int32.MinValue;
                        if (!int.TryParse(propInsInfo.ParameterValue, out integerValue))
                        {
                            return;
                        }
                        ins.Parameter.IntegerValue = integerValue;
                        ins.Parameter.State = AfamValueState.Set;
                        return;
                    }
                case AfamValueType.Float:
                    {
                        // double.TryParse uses the current culture, as does the ToString in the
                        // static GetPropertyInstanceInformation that produces this text. For
                        // example, "350" is stored as 350 in the parameter unit when one was set,
                        // and as 350 SI otherwise.
                        double floatValue = double.NaN;
                        if (!double.TryParse(propInsInfo.ParameterValue, out floatValue))
                        {
                            return;
                        }
                        if (ins.Property.ParameterUnitDimensionName != null && ins.ParameterUnitValue != null)
                        {
                            ins.Parameter.SetValueInUnits(floatValue, ins.ParameterUnitValue);
                        }
                        else
                        {
                            ins.Parameter.ValueSI = floatValue;
                        }
                        ins.Parameter.State = AfamValueState.Set;
                        return;
                    }
                case AfamValueType.String:
                    {
                        // Null or empty text leaves the string parameter unset.
                        if (string.IsNullOrEmpty(propInsInfo.ParameterValue))
                        {
                            return;
                        }
                        ins.Parameter.StringValue = propInsInfo.ParameterValue;
                        ins.Parameter.State = AfamValueState.Set;
                        return;
                    }
                case AfamValueType.Boolean:
                    {
                        // bool.TryParse accepts "true" and "false" in any letter case; any other
                        // text leaves the parameter unset.
                        bool booleanValue = false;
                        if (!bool.TryParse(propInsInfo.ParameterValue, out booleanValue))
                        {
                            return;
                        }
                        ins.Parameter.BooleanValue = booleanValue;
                        ins.Parameter.State = AfamValueState.Set;
                        return;
                    }
                case AfamValueType.DateTime:
                    {
                        // TryParse always overwrites the starting value, so only a successfully
                        // parsed date is stored.
                        DateTime dateTimeValue = DateTime.Now;
                        if (DateTime.TryParse(propInsInfo.ParameterValue, out dateTimeValue))
                        {
                            ins.Parameter.DateTimeValue = dateTimeValue;
                            ins.Parameter.State = AfamValueState.Set;
                            return;
                        }
                        return;
                    }
                default:
                    {
                        return;
                    }
            }
        }

        /// <summary>
        /// Adds one cut to the table. A hypo cut gets its lower and upper temperatures set in the
        /// named unit of the Temperature dimension, and any other cut gets only its component name.
        /// Null information adds no cut, which makes GetCutPropertyValue skip the re-cut.
        /// </summary>
        public static void AddCutDescriptionToAssayTable(IAfamPropertiesForCutsTable assayTable, IAfamUnitTable afamUnitTable, AFAMCutDescriptionInformation cutInformation)
        {
            if (cutInformation != null)
            {
                IAfamCutDescription cutDescription = assayTable.Cuts.CreateCut();
                cutDescription.Name = cutInformation.CutName;
                if (cutInformation.IsHypo)
                {
                    IAfamUnitValue temperatureUnit = AFAMReCutPropertyValueGetter.GetUnitValueFromDimensionAndUnit(afamUnitTable, "Temperature", cutInformation.Unit);
                    cutDescription.LowerTemperature.SetValueInUnits(cutInformation.LowerTemperature, temperatureUnit);
                    cutDescription.UpperTemperature.SetValueInUnits(cutInformation.UpperTemperature, temperatureUnit);
                    return;
                }
                cutDescription.ComponentName = cutInformation.ComponentName;
            }
        }
        /// <summary>
        /// Uses the first PIMS property entry whose code equals propertyTag and records its
        /// assay-manager instance. Gives null when the table, the list, the entry or the instance
        /// is missing.
        /// </summary>
        public AFAMPropertyInstanceInformation GetPropertyInstanceInformation(string propertyTag)
        {
            AFAMPropertyInstanceInformation result = null;
            if (this.PimsTable != null && this.PimsTable.PropInfoList != null)
            {
                var pimsTablePropertyInfo = PimsTable.PropInfoList.Find(x => x.PIMSPropertyCode == propertyTag);
                if (pimsTablePropertyInfo != null)
                {
                    result = AFAMReCutPropertyValueGetter.GetPropertyInstanceInformation(pimsTablePropertyInfo.AssayManagerPropInstance);
                }
            }
            return result;
        }

        /// <summary>
        /// Records the instance as plain text: property name, unit name (empty when there is none),
        /// method and, for Float and String parameters, the parameter value. Integer, Boolean and
        /// DateTime parameters are not written into the information.
        /// </summary>
        public static AFAMPropertyInstanceInformation GetPropertyInstanceInformation(IAfamPropertyInstance ins)
        {
            if (ins == null)
            {
                return null;
            }
            if (ins.Property == null)
            {
                return null;
            }
            var propInsInfo = new AFAMPropertyInstanceInformation
            {
                PropertyName = ins.Property.Name,
                PropertyUnit = ins.UnitValue != null ? ins.UnitValue.Name : string.Empty
            };

            //set parameter
            switch (ins.Property.ParameterType)
            {
                case AfamValueType.Float:
                    {
                        // With a parameter unit, the value is written in that unit and the unit
                        // name is kept even when the value is Null. Without one, the SI value is
                        // written with an empty unit name. For example, 0.5 in a named unit gives
                        // ParameterValue "0.5" and that unit's name.
                        if (ins.Property.ParameterUnitDimensionName != null && ins.ParameterUnitValue != null)
                        {
                            if (ins.Parameter.VType != AfamValueType.Null)
                            {
                                propInsInfo.ParameterValue = ins.Parameter.GetValueInUnits(ins.ParameterUnitValue).ToString();
                            }
                            propInsInfo.ParameterUnit = ins.ParameterUnitValue.Name;
                        }
                        else
                        {
                            if (ins.Parameter.VType != AfamValueType.Null)
                            {
                                propInsInfo.ParameterValue = ins.Parameter.ValueSI.ToString();
                                propInsInfo.ParameterUnit = string.Empty;
                            }
                        }
                        break;
                    }
                case AfamValueType.String:
                    {
                        if (ins.Parameter.VType != AfamValueType.Null)
                        {
                            propInsInfo.ParameterValue = ins.Parameter.StringValue;
                        }
                        break;
                    }
            }

            //set method
            propInsInfo.Method = ins.Method;
            return propInsInfo;
        }

        /// <summary>
        /// Describes a whole-crude cut from the predefined IBP to FBP in C. It is flagged hypo so
        /// that AddCutDescriptionToAssayTable sets its temperatures. Balance tags on non-normal
        /// cuts are re-cut over this range.
        /// </summary>
        private AFAMCutDescriptionInformation GetCutDescriptionInformation()
        {
            return new AFAMCutDescriptionInformation
            {
                CutName = "Whole Crude",
                LowerTemperature = AFAMPreDefineValue.IBP,
                UpperTemperature = AFAMPreDefineValue.FBP,
                Unit = "C",
                IsHypo = true
            };           
        }
        /// <summary>
        /// Builds a composition property for a balance tag, with the cut's component name as
        /// parameter. For example, WBAL on a pure-component cut gives PropertyName MassComposition,
        /// the unit mapped to WBAL in the PIMS table, and the component name found for the cut. An
        /// unknown tag leaves the property name empty, and an unknown cut leaves the parameter
        /// empty.
        /// </summary>
        private AFAMPropertyInstanceInformation GetPropertyInstanceInformation(string cutTag, string propertyTag)
        {
            string compositionPropertyName = this.FindCompositionPropertyNameByBALTag(propertyTag);
            string componentName = this.FindComponentNameByCutTag(cutTag);
            string propertyUnitFromPropertyTag = this.GetPropertyUnitFromPropertyTag(propertyTag);
            return new AFAMPropertyInstanceInformation
            {
                PropertyName = compositionPropertyName,
                PropertyUnit = propertyUnitFromPropertyTag,
                ParameterValue = componentName,
                ParameterUnit = string.Empty
            };
        }

        /// <summary>
        /// Takes the description of the first pure-component cut with this code as the display
        /// name, or an empty string when there is none. It then maps that to a component name
        /// through AFAMComponentMap, even when the display name is empty.
        /// </summary>
        private string FindComponentNameByCutTag(string cutTag)
        {
            string compDisplayName = String.Empty;
            if (this.CutCrudesObject != null && this.CutCrudesObject.CutInfoList != null)
            {
                var cutInfo = this.CutCrudesObject.CutInfoList.FirstOrDefault(x => x.IsPureComponent && x.PIMSCutCode == cutTag);
                if (cutInfo != null)
                {
                    compDisplayName = cutInfo.PIMSCutDescription;
                }
            }
            return getCompNameByDisplayName(UnityContainer, compDisplayName);
        }
        public static string getCompNameByDisplayName(IUnityContainer container, string compDisplayName)
        {
            AFAMComponentMap map = new AFAMComponentMap(container);
            return map.GetAfamComponentNameByDisplayName(compDisplayName);
        }
        /// <summary>
        /// VBAL maps to VolumeComposition and WBAL to MassComposition. DBAL follows VBAL when VBAL
        /// is a mapped property tag, and gives MassComposition otherwise. Any other tag gives an
        /// empty string.
        /// </summary>
        private string FindCompositionPropertyNameByBALTag(string propertyTag)
        {
            string compositionPropertyName = string.Empty;
            if (propertyTag == "VBAL")
            {
                compositionPropertyName = "VolumeComposition";
            }
            else if (propertyTag == "WBAL")
            {
                compositionPropertyName = "MassComposition";
            }
            else if (propertyTag == "DBAL")
            {
                if (this.MappedPropertyTags.Contains("VBAL"))
                {
                    compositionPropertyName = "VolumeComposition";
                }
                else
                {
                    compositionPropertyName = "MassComposition";
                }
            }
            return compositionPropertyName;
        }

        /// <summary>
        /// Finds the pure component for the cut and reads the raw value of the mapped property from
        /// it. That value and an instance built from the same mapping are passed to
        /// AFAMUtility.GetPropertyValue, whose result is returned. The result is NaN when the cut
        /// has no component name, the component is not in the list or the tag is not mapped.
        /// </summary>
        private double GetPureNonBALPropertyValue(string cutTag, string propertyTag)
        {
            double result = double.NaN;
            string compName = string.Empty;
            AFAMCutDescriptionInformation cDescInfo = GetCutDescriptionInformation(false, cutTag);
            if (cDescInfo != null)
            {
                compName = cDescInfo.ComponentName;
            }
            IAfamComponentList compList = this.UnityContainer.Resolve<IAfamComponentList>();
            if (!string.IsNullOrEmpty(compName))
            {
                IAfamComponent component = compList.FindComponent(compName);
                if (component != null)
                {
                    AFAMPropertyInstanceInformation propertyInformation = this.GetPropertyInstanceInformation(propertyTag);
                    if (propertyInformation != null)
                    {

                        IAfamPropertyValue compValue = component.GetPropertyByName(propertyInformation.PropertyName);
                        IAfamPropertyInstance pIns = AFAMReCutPropertyValueGetter.GetPropertyInstance(this.AfamCase, this.AfamUnitTable, propertyInformation);
                        result = AFAMUtility.GetPropertyValue(compValue, pIns);

                    }
                }
            }
            return result;
        }
        /// <summary>
        /// false picks the pure-component description, and true picks the normal temperature-range
        /// cut.
        /// </summary>
        private AFAMCutDescriptionInformation GetCutDescriptionInformation(bool isHypo, string cutTag)
        {
            AFAMCutDescriptionInformation cDescInfo = null;
            if (isHypo == false)
            {
                cDescInfo = GetPureComponentCutDescriptionInformation(cutTag);
            }
            else
            {
                cDescInfo = this.GetNormalCutDescriptionInformation(cutTag);
            }
            return cDescInfo;
        }

        /// <summary>
        /// Uses the first cut whose code equals cutName. When NewIBP equals AFAMPreDefineValue.PC,
        /// the lower bound becomes the cut set's maximum boiling point. The upper bound is NewFBP,
        /// and the unit is the cut's temperature unit. Gives null when the cut set, its list or the
        /// cut is missing.
        /// </summary>
        private AFAMCutDescriptionInformation GetNormalCutDescriptionInformation(string cutName)
        {
            AFAMCutDescriptionInformation result = null;
            if (this.CutCrudesObject != null && this.CutCrudesObject.CutInfoList != null)
            {
                var cutInformation = this.CutCrudesObject.CutInfoList.Find(x => x.PIMSCutCode == cutName);
                if (cutInformation != null)
                {
                    result = new AFAMCutDescriptionInformation
                   
                {
                    IsHypo = true,
                    CutName = cutName,
                    LowerTemperature = cutInformation.NewIBP == AFAMPreDefineValue.PC ? this.CutCrudesObject.GetMaxBoilingPoint(UnityContainer) : cutInformation.NewIBP,
                    UpperTemperature = cutInformation.NewFBP,
                    Unit = cutInformation.TemperatureUnit
                }; 
                }
            }
            return result;
        }
        /// <summary>
        /// Gives null when no component name is found for the tag, which GetPureNonBALPropertyValue
        /// turns into NaN.
        /// </summary>
        private AFAMCutDescriptionInformation GetPureComponentCutDescriptionInformation(string cutTag)
        {
            AFAMCutDescriptionInformation result = null;
            string compName = this.FindComponentNameByCutTag(cutTag);
            if (!string.IsNullOrEmpty(compName))
            {
                result = new AFAMCutDescriptionInformation
                {
                    IsHypo = false,
                    CutName = cutTag,
                    ComponentName = compName
                };
            }
            return result;
        }
    }
}
