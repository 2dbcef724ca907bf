using System;
using System.Collections.Generic;
using System.Data;
using System.Web.Script.Serialization;

namespace BeltaNix
{
    /// <summary>
    /// Gathers the objects of an API reply into dtJson, a table with a column for each field.
    /// </summary>
    public class JSONOpt
    {
        private string FResponseName;
        public string MApiItem1;
        public string MApiItem2;
        public string MJsonStr;
        public DataTable dtJson = new DataTable();

        public JSONOpt(string aStrFields, string aJsonStr, string aResponseName)
        {
            foreach (string field in StringFormat.uf_getFieldList(aStrFields).Split(','))
            {
                dtJson.Columns.Add(field);
            }
            MJsonStr = aJsonStr;
            FResponseName = aResponseName;
        }

        // Adds a row for each object at [response name][MApiItem1][MApiItem2] of MJsonStr, so the
        // rows of several pages gather; a reply without the response name throws with its text.
        public void parseJsonToTable()
        {
            Dictionary<string, object> dictValue = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(MJsonStr);
            if (!dictValue.ContainsKey(FResponseName))
                throw new Exception(MJsonStr);
            dictValue = (Dictionary<string, object>)dictValue[FResponseName];
            if (!dictValue.ContainsKey(MApiItem1))
                return;
            dictValue = (Dictionary<string, object>)dictValue[MApiItem1];
            foreach (Dictionary<string, object> item in (object[])dictValue[MApiItem2])
            {
                DataRow row = dtJson.NewRow();
                foreach (DataColumn col in dtJson.Columns)
                {
                    if (item.ContainsKey(col.ColumnName))
                        row[col] = item[col.ColumnName];
                }
                dtJson.Rows.Add(row);
            }
        }
    }
}
