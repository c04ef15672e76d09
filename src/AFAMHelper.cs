/*
 * Builds a DataTable view of a cut-by-property table. It has a string "Cut" column and one column
 * per property instance. The first row holds the property descriptions, and each following row
 * holds one cut's values. A value is converted to the property's unit when one is set and is
 * otherwise given in SI, and missing values become marker strings.
 */
using BelneLia.TorroRex.Infrastructure;
using System.Data;

namespace BelneLia.TorroRex.TaskWorker
{
    public static class AFAMHelper
    {
        public static DataTable ViewDataInAssayTable(this IAfamPropertiesForCutsTable table)
        {
            DataTable retTable = new DataTable();
            retTable.Columns.Add("Cut", typeof(string));
            int i = 0;
            foreach (IAfamPropertyInstance p in table.Properties.PropertyInstances)
            {
                i++;
                // A running 1-based counter prefixes each column name so repeated properties still
                // get distinct names; for example, a second instance named Density becomes
                // "2-Density".
                retTable.Columns.Add(string.Format("{0}-{1}", i, p.Property.Name), typeof(object));
            }

            DataRow row0 = retTable.NewRow();
            foreach (IAfamPropertyInstance p in table.Properties.PropertyInstances)
            {
                // Adding one skips column 0, which holds cut names, so cell 0 of this description
                // row stays empty.
                int j = table.Properties.IndexOf(p) + 1;
                row0[j] = p.Description;
            }
            retTable.Rows.Add(row0);

            foreach ( IAfamCutDescription cut in table.Cuts.Cuts)
            {
                DataRow row = retTable.NewRow();
                row[0] = cut.Name;
                foreach ( IAfamPropertyInstance p in table.Properties.PropertyInstances )
                {
                    var j = table.Properties.IndexOf(p)+1;
                    var v = table[cut, p];
                    object valueToSet = null;
                    // Placeholder text is written into the same object-typed column as numeric
                    // values, so readers of the table must handle both.
                    if ( v == null )
                    {
                        valueToSet = "Null v";
                    }
                    else if (v.VType == BelneLia.TorroRex.Infrastructure.AfamValueType.None)
                    {
                        valueToSet = "no value";
                    }
                    else if ( p.UnitValue != null )
                    {
                        valueToSet = v.GetValueInUnits(p.UnitValue);
                    }
                    else
                    {
                        valueToSet = v.ValueSI;
                    }
                    row[j] = valueToSet;
                }
                retTable.Rows.Add(row);
            }

            return retTable;
        }
    }
}
