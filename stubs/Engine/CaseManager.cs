// Part of the assay engine stand-in (see EngineModule.cs): the case manager and its case file, a
// plain XML document (see stubs/sample-case.xml):
// <Case> <Properties> <Property Name Formula Group Dimension ParameterType ParameterDimension/>
//        <Components> <Component Name DisplayName> <Value Property Value/>
//        <PIMSTables> <PropertyMap Code Property Unit Method Parameter ParameterUnit/>
//                     <TableAssay Name TemperatureUnit> <Cut Code Description IBP FBP PureComponent
//                                 LossStream NonDistillation Checked Unchecked/>
//        <Assays> <Assay Name Uuid Status OverWriteType FluidPackage> <Point Property Component Temperature Value/>
// Temperatures of points and cuts are in C or the branch's unit; all other values are in SI.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.Engine
{
    public class CaseManager : IAfamCaseManager
    {
        private readonly UnitTable _units;
        private readonly PropertyList _properties;
        private readonly ComponentList _components;
        private int _runMode;

        public CaseManager(UnitTable units, PropertyList properties, ComponentList components)
        {
            _units = units;
            _properties = properties;
            _components = components;
        }

        public string LicenseCookie { get; set; }

        public void SetAFAMRunMode(int runMode)
        {
            _runMode = runMode;
        }

        public IAfamCase NewCase()
        {
            return new Case(_runMode, _units);
        }

        public IEnumerable<string> GetAllAssayNamesFromFile(string filename)
        {
            return XDocument.Load(filename).Root.Elements("Assays").Elements("Assay").Select(a => (string)a.Attribute("Name")).ToList();
        }

        /// <summary>
        /// Adds the file's assays of that name, and its property definitions, to the case.
        /// </summary>
        public void ImportCaseGuid(IAfamCase afamCase, string assayName, string filename, int position, bool withProperties)
        {
            XElement root = XDocument.Load(filename).Root;
            Case target = (Case)afamCase;
            ReadProperties(root, target);
            target.AssayList.AddRange(root.Elements("Assays").Elements("Assay").Where(a => (string)a.Attribute("Name") == assayName).Select(a => ReadAssay(a, target)));
        }

        /// <summary>
        /// The file's components replace the component list.
        /// </summary>
        public IAfamCase OpenCase(string filename, bool readOnly)
        {
            XElement root = XDocument.Load(filename).Root;
            Case opened = new Case(_runMode, _units);
            ReadProperties(root, opened);
            _components.Components.Clear();
            foreach (XElement c in root.Elements("Components").Elements("Component"))
            {
                Component component = new Component((string)c.Attribute("Name"), (string)c.Attribute("DisplayName"));
                foreach (XElement v in c.Elements("Value"))
                {
                    component.Values[(string)v.Attribute("Property")] = new PropertyValue(AfamValueType.Null) { ValueSI = Number(v, "Value") };
                }
                _components.Components.Add(component);
            }
            XElement pims = root.Element("PIMSTables");
            if (pims != null)
            {
                opened.PIMSTables = ReadPIMSTables(pims, opened);
            }
            opened.AssayList.AddRange(root.Elements("Assays").Elements("Assay").Select(a => ReadAssay(a, opened)));
            return opened;
        }

        /// <summary>
        /// The stand-in holds nothing for an open case.
        /// </summary>
        public void CloseCase(IAfamCase afamCase)
        {
        }

        public void MergeCaseProps(IAfamCase afamCase, bool overwrite)
        {
            _properties.Merge(((Case)afamCase).Properties.Properties);
        }

        /// <summary>
        /// Writes the case's properties and the named assays, in the form that the file is read.
        /// </summary>
        public void ExportCase(IAfamCase afamCase, string filename, IEnumerable<string> assayNames, bool withProperties, string password)
        {
            Case source = (Case)afamCase;
            new XDocument(new XElement("Case",
                new XElement("Properties", source.Properties.Properties.Cast<Property>().Select(p => new XElement("Property",
                    Attribute("Name", p.Name), Attribute("Formula", p.FormulaString), Attribute("Group", p.GroupName),
                    Attribute("Dimension", p.UnitDimensionName), Attribute("ParameterType", p.ParameterType),
                    Attribute("ParameterDimension", p.ParameterUnitDimensionName)))),
                new XElement("Assays", source.AssayList.Where(a => assayNames.Contains(a.Name)).Select(a => new XElement("Assay",
                    Attribute("Name", a.Name), Attribute("Uuid", a.uuid), Attribute("Status", a.Description.Status),
                    Attribute("OverWriteType", a.OverWriteType), Attribute("FluidPackage", a.FluidPackageName),
                    a.Points.Select(p => new XElement("Point", Attribute("Property", p.Property), Attribute("Component", p.Component),
                        p.Component == null ? Attribute("Temperature", p.Temperature) : null, Attribute("Value", p.Value)))))))).Save(filename);
        }

        private static XAttribute Attribute(string name, object value)
        {
            if (value is double)
            {
                value = ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
            return value == null || value as string == string.Empty ? null : new XAttribute(name, value);
        }

        private static double Number(XElement element, string name)
        {
            return double.Parse((string)element.Attribute(name), CultureInfo.InvariantCulture);
        }

        private static bool Flag(XElement element, string name)
        {
            return (bool?)element.Attribute(name) ?? false;
        }

        private static IEnumerable<string> Codes(XElement element, string name)
        {
            return ((string)element.Attribute(name) ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static T Enum<T>(XElement element, string name, T missing)
        {
            string text = (string)element.Attribute(name);
            return text == null ? missing : (T)System.Enum.Parse(typeof(T), text);
        }

        private static void ReadProperties(XElement root, Case target)
        {
            target.Properties.Merge(root.Elements("Properties").Elements("Property").Select(p => new Property
            {
                Name = (string)p.Attribute("Name"),
                FormulaString = (string)p.Attribute("Formula") ?? string.Empty,
                GroupName = (string)p.Attribute("Group"),
                UnitDimensionName = (string)p.Attribute("Dimension"),
                ParameterType = Enum(p, "ParameterType", AfamValueType.Null),
                ParameterUnitDimensionName = (string)p.Attribute("ParameterDimension")
            }));
        }

        private static Assay ReadAssay(XElement element, Case owner)
        {
            Assay assay = new Assay(owner)
            {
                Name = (string)element.Attribute("Name"),
                uuid = (Guid)element.Attribute("Uuid"),
                OverWriteType = (int?)element.Attribute("OverWriteType") ?? 0,
                FluidPackageName = (string)element.Attribute("FluidPackage")
            };
            assay.Description.Status = Enum(element, "Status", AfamAssayStatus.Input);
            assay.Points.AddRange(element.Elements("Point").Select(p => new MeasuredPoint
            {
                Property = (string)p.Attribute("Property"),
                Component = (string)p.Attribute("Component"),
                Temperature = p.Attribute("Temperature") == null ? double.NaN : Number(p, "Temperature"),
                Value = Number(p, "Value")
            }));
            return assay;
        }

        /// <summary>
        /// A cut boundary is a number or one of the predefined values IBP, FBP and PC.
        /// </summary>
        private static double Boundary(XElement cut, string name)
        {
            switch ((string)cut.Attribute(name))
            {
                case null: return double.NaN;
                case "IBP": return AFAMPreDefineValue.IBP;
                case "FBP": return AFAMPreDefineValue.FBP;
                case "PC": return AFAMPreDefineValue.PC;
                default: return Number(cut, name);
            }
        }

        private PIMSTables ReadPIMSTables(XElement pims, Case owner)
        {
            PIMSTables tables = new PIMSTables();
            foreach (XElement map in pims.Elements("PropertyMap"))
            {
                tables.PropInfoList.Add(new CutCrudesPropertyInfo { PIMSPropertyCode = (string)map.Attribute("Code"), AssayManagerPropInstance = ReadMappedInstance(map, owner) });
            }
            foreach (XElement table in pims.Elements("TableAssay"))
            {
                string unit = (string)table.Attribute("TemperatureUnit") ?? "C";
                CutCrudes cutCrudes = new CutCrudes((string)table.Attribute("Name"), unit);
                foreach (XElement cut in table.Elements("Cut"))
                {
                    string code = (string)cut.Attribute("Code");
                    cutCrudes.CutInfoList.Add(new CutInfo
                    {
                        PIMSCutCode = code,
                        PIMSCutDescription = (string)cut.Attribute("Description"),
                        IsPureComponent = Flag(cut, "PureComponent"),
                        IsLossStream = Flag(cut, "LossStream"),
                        IsNonDistillationCut = Flag(cut, "NonDistillation"),
                        NewIBP = Boundary(cut, "IBP"),
                        NewFBP = Boundary(cut, "FBP"),
                        TemperatureUnit = unit
                    });
                    Dictionary<string, IAfamPropertyCutTableInfo> cells = new Dictionary<string, IAfamPropertyCutTableInfo>();
                    foreach (string property in Codes(cut, "Checked"))
                    {
                        cells[property] = new PropertyCutTableInfo { IsChecked = true };
                    }
                    foreach (string property in Codes(cut, "Unchecked"))
                    {
                        cells[property] = new PropertyCutTableInfo { IsChecked = false };
                    }
                    cutCrudes.PropertyCutTableInfoDic[code] = cells;
                }
                tables.PIMSTableAssays.Add(new PIMSTableAssay { PIMSTableAssayName = cutCrudes.GetAssayBranchName(owner), CutCrudes = cutCrudes });
            }
            return tables;
        }

        /// <summary>
        /// Null where the case does not define the mapped property.
        /// </summary>
        private IAfamPropertyInstance ReadMappedInstance(XElement map, Case owner)
        {
            IAfamPropertyInstance instance = owner.CreatePropertyInstance((string)map.Attribute("Property"));
            if (instance == null)
            {
                return null;
            }
            if (map.Attribute("Unit") != null)
            {
                instance.UnitValue = instance.UnitDimension.FindValue((string)map.Attribute("Unit"));
            }
            instance.Method = (string)map.Attribute("Method");
            string parameter = (string)map.Attribute("Parameter");
            if (parameter != null && instance.Property.ParameterType == AfamValueType.String)
            {
                instance.Parameter.StringValue = parameter;
            }
            else if (parameter != null)
            {
                instance.ParameterUnitValue = _units.Find(instance.Property.ParameterUnitDimensionName).FindValue((string)map.Attribute("ParameterUnit"));
                instance.Parameter.SetValueInUnits(Number(map, "Parameter"), instance.ParameterUnitValue);
            }
            return instance;
        }
    }
}
