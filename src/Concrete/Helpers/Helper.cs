/*
 * Static helpers that convert JSON and XML text into ADO.NET DataTable and DataSet objects,
 * serialize a DataTable back to JSON, and compute an age from a birth date. The JSON converters
 * either wrap the text under a root node and let DataSet.ReadXml infer tables, or hand it to
 * Newtonsoft's DataTable and DataSet converters.
 */
using System.Data;
using System.IO;
using System.Xml;

using Newtonsoft.Json;
using Microsoft.AspNetCore.Hosting;
using System;
using Microsoft.AspNetCore.Http;
using Nexus.Helpers;



namespace DorlaNia.Payment.Api.Services.Concrete.Helpers
{
    public static class Helper
    {
        public static DataTable JsonStringToDataTable(string jsonString, int iFormat = 0)
        {
            DataTable dt = new DataTable();
            try
            {

                if (iFormat == 0)
                {
                    // The object is wrapped whole, nested braces included; {"a":1} becomes
                    // {"rootnode":{"a":1} }. A top-level array does not fit this shape.
                    var xd = JsonConvert.DeserializeXmlNode("{\"rootnode\":" + jsonString.Trim() + " }");
                    var dataSet = new DataSet();
                    dataSet.ReadXml(new XmlNodeReader(xd));
                    // Only the first table that ReadXml infers is returned; nested objects land in
                    // further tables that are dropped here. With no table inferred, the empty table
                    // is returned.
                    if (dataSet.Tables.Count > 0)
                        dt = dataSet.Tables[0];
                }
                else
                {
                    dt = JsonConvert.DeserializeObject<DataTable>(jsonString);
                }

                return dt;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static DataSet JsonStringToDataSet(string jsonString, int iFormat = 0)
        {
            DataSet ds = null;
            try
            {
                if (iFormat == 0)
                {
                    // Same wrapping as JsonStringToDataTable, but every inferred table is kept, so
                    // nested objects can be reached by name, as Tables["data"]; a null jsonString
                    // throws at Trim.
                    XmlDocument xd = JsonConvert.DeserializeXmlNode("{\"rootnode\":" + jsonString.Trim() + " }");
                    ds = new DataSet();
                    ds.ReadXml(new XmlNodeReader(xd));
                }
                else
                {
                    // Any non-zero iFormat takes this path, which expects an object whose
                    // properties are arrays of row objects.
                    ds = JsonConvert.DeserializeObject<DataSet>(jsonString);
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public static DataTable XmltoDataTable(string XmlRequest, string TableName)
        {
            try
            {
                if (string.IsNullOrEmpty(XmlRequest))
                {
                    throw new Exception("Invalid Xml format found to datatable");
                }

                XmlTextReader xtr = new XmlTextReader(new StringReader(XmlRequest));
                // A null resolver stops the reader from loading external resources the document
                // refers to, such as DTDs.
                xtr.XmlResolver = null;
                // Moves the reader onto the first node before ReadXml takes over.
                xtr.Read();
                DataSet ds = new DataSet();
                ds.ReadXml(xtr, XmlReadMode.Auto);
                if (ds.Tables.Count > 0)
                {
                    // Returns null both when no table was inferred and when none is named
                    // TableName, since the collection's string indexer yields null for an unknown
                    // name; empty input throws instead.
                    return ds.Tables[TableName];
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        public static DataSet XmltoDataSet(string XmlRequest)
        {
            try
            {
                if (string.IsNullOrEmpty(XmlRequest))
                {
                    throw new Exception("Invalid Xml format found to dataset");
                }

                XmlTextReader xtr = new XmlTextReader(new StringReader(XmlRequest));
                xtr.XmlResolver = null;
                xtr.Read();
                DataSet ds = new DataSet();
                ds.ReadXml(xtr, XmlReadMode.Auto);
                if (ds.Tables.Count > 0)
                {
                    // A document that yields no tables returns null rather than an empty DataSet.
                    return ds;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        public static string DataTableToJson(DataTable objDT)
        {
            try
            {
                return JsonConvert.SerializeObject(objDT, Newtonsoft.Json.Formatting.None);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static string CalculateYourAge(DateTime Dob, short iFormat = 1)
        {
            string sAge = "";


            int years = 0;
            int months = 0;

            try
            {
                int dd;
                //store the current date value into someVariable 
                DateTime currentDate = DateTime.Now;

                //calulate the age in years 
                years = currentDate.Year - Dob.Year;
                // Subtracts one year when this year's birthday is still ahead of now, so years
                // counts only completed years.
                if (Dob.AddYears(years) > currentDate)
                    years--;
                DateTime pastYearDate = Dob.AddYears(years);
                // Finds the whole months since the last birthday, 0 to 11; month 12 is the next
                // birthday, which lies after now, so the loop always breaks.
                for (int i = 1; i <= 12; i++)
                {
                    if (pastYearDate.AddMonths(i) == currentDate)
                    {
                        months = i;
                        break;
                    }
                    else if (pastYearDate.AddMonths(i) >= currentDate)
                    {
                        months = i - 1;
                        break;
                    }
                }
                // Leftover whole days after the last completed month.
                dd = currentDate.Subtract(pastYearDate.AddMonths(months)).Days;
                // iFormat 1 returns only the years, 2 returns years, months and days in one
                // sentence, and any other value returns an empty string.
                if (iFormat == 1)
                {
                    sAge = years.ToString();
                }
                else if (iFormat == 2)
                {
                    sAge = string.Format("Age: {0} Year(s) {1} Month(s) {2} Day(s)", years, months, dd);
                }
                return sAge;
            }
            catch (Exception)
            {
                throw;
            }

        }



    }
}
