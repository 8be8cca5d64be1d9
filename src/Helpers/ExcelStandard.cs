/*
 * Turns lists of objects into Excel workbook bytes with ClosedXML. Each list becomes a DataTable
 * by reflection over its first item's public properties, and that table is inserted on a worksheet
 * at A1. Column headers come from a Display attribute name or else the property name. Numeric
 * properties are stored as rounded, grouped text rather than numbers. Small string helpers support
 * that formatting, and a separate helper renders dates in the Persian calendar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Mvc;

namespace Valmedex.Corelib.Helpers
{
 
 public static class ExcelStandard
 {
    
  /// <summary>
  /// Single-sheet export; the workbook is saved to memory and returned as a byte array, with one
  /// sheet named "0".
  /// </summary>
  public static byte[] ListToExcel<T>(this IEnumerable<T> enumerable)
  {
  DataTable dataTable = ListToDataTable(enumerable);
      using (XLWorkbook wb = new XLWorkbook())
      {
          var ws = wb.Worksheets.Add("0");

           
          ws.Cell(1, 1).InsertTable(dataTable);
 
          
          using (MemoryStream stream = new MemoryStream())
          {
            wb.SaveAs(stream);
            return stream.ToArray();
          }
      }
    }
    
      /// <summary>
      /// Each inner list becomes its own sheet named by its index ("0", "1", ...), so element types
      /// may differ between lists. The IList overload of ListToDataTable is the one used here.
      /// </summary>
      public static byte[] GetExcel(this List<IList> enumerable)
  {
      using (XLWorkbook wb = new XLWorkbook())
      {
        for (int i=0;i<enumerable.Count;i++)
         {
 
          DataTable dataTable = ListToDataTable(enumerable[i]);
          var ws = wb.Worksheets.Add(i.ToString());
          ws.Cell(1, 1).InsertTable(dataTable);
         }
          using (MemoryStream stream = new MemoryStream())
          {
            wb.SaveAs(stream);
            return stream.ToArray();
          }
      }
    }
 
  /// <summary>
  /// Columns are fixed by the first element's runtime type, and every later element must expose the
  /// same properties or GetValue throws. A null list, or one with no items, gives an empty table.
  /// </summary>
  public static DataTable ListToDataTable<T>(this IEnumerable<T> varlist)
  {
      DataTable dtReturn = new DataTable();
 
      PropertyInfo[] oProps = null;
 
      if (varlist == null) return dtReturn;
 
      foreach (T rec in varlist)
      {
          // Use reflection to get property names, to create table, Only first time, others will follow
          if (oProps == null)
          {
              oProps = rec.GetType().GetProperties();
 
              foreach (PropertyInfo pi in oProps)
              {
                  Type colType = pi.PropertyType;
 
                  // DataColumn cannot hold Nullable<T>, so int? becomes an int column that takes
                  // DBNull for nulls.
                  if (colType.IsGenericType && colType.GetGenericTypeDefinition() == typeof(Nullable<>)) colType = colType.GetGenericArguments()[0];
                  // Two properties with the same display name collide, and Columns.Add throws.
                  var displayName =
                   pi.GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>()?.Name
                   ?? pi.Name;
                  // Numeric columns are string-typed because their cells hold the formatted text
                  // built below.
                  if (IsNumber(colType))
                      dtReturn.Columns.Add(new DataColumn(displayName, typeof(string)));
                  else
                      dtReturn.Columns.Add(new DataColumn(displayName, colType));
              }
          }
 
          DataRow dr = dtReturn.NewRow();
 
          // Null values in either branch become DBNull.Value, an empty cell.
          foreach (PropertyInfo pi in oProps)
          {
              var displayName =
                   pi.GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>()?.Name
                   ?? pi.Name;
              // Numbers go value, text, decimal, "N0": 1234567.8 becomes "1,234,568" under en-US;
              // text with an exponent, such as 1E-07, parses too.
              if (IsNumber(pi.PropertyType))
                  dr[displayName] = (pi.GetValue(rec, null)?.ToString().ToDecimal().ToNumeric() ?? (object)pi.GetValue(rec, null)) ?? DBNull.Value;
              else
                  dr[displayName] = (pi.GetValue(rec, null) ?? DBNull.Value);
 
 
          }
 
          dtReturn.Rows.Add(dr);
      }
      return dtReturn;
  }




  /// <summary>
  /// Works like the generic overload but for untyped lists; an IList does not match
  /// IEnumerable&lt;T&gt;, so calls with one land here.
  /// </summary>
  public static DataTable ListToDataTable(this IList varlist)
  {
      DataTable dtReturn = new DataTable();
 
      PropertyInfo[] oProps = null;
 
      if (varlist == null) return dtReturn;
 
      foreach (System.Object  rec in varlist)
      {
          // Use reflection to get property names, to create table, Only first time, others will follow
          if (oProps == null)
          {
              oProps = rec.GetType().GetProperties();
 
              foreach (PropertyInfo pi in oProps)
              {
                  Type colType = pi.PropertyType;
 
                  if (colType.IsGenericType && colType.GetGenericTypeDefinition() == typeof(Nullable<>)) colType = colType.GetGenericArguments()[0];
                  var displayName =
                   pi.GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>()?.Name
                   ?? pi.Name;
                  if (IsNumber(colType))
                      dtReturn.Columns.Add(new DataColumn(displayName, typeof(string)));
                  else
                      dtReturn.Columns.Add(new DataColumn(displayName, colType));
              }
          }
 
          DataRow dr = dtReturn.NewRow();
 
          foreach (PropertyInfo pi in oProps)
          {
              var displayName =
                   pi.GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>()?.Name
                   ?? pi.Name;
              if (IsNumber(pi.PropertyType))
                  dr[displayName] = (pi.GetValue(rec, null)?.ToString().ToDecimal().ToNumeric() ?? (object)pi.GetValue(rec, null)) ?? DBNull.Value;
              else
                  dr[displayName] = (pi.GetValue(rec, null) ?? DBNull.Value);
 
 
          }
 
          dtReturn.Rows.Add(dr);
      }
      return dtReturn;
  }
 
 
  /// <summary>
  /// Tested against the declared type, nullable forms included; byte, short and other numeric types
  /// are not listed and keep their own column type.
  /// </summary>
  private static bool IsNumber(Type colType)
  {
      return colType == typeof(Int32) || colType == typeof(Int32?) || colType == typeof(Int64) || colType == typeof(Int64?) ||  
          colType == typeof(float)|| ( colType == typeof(float?)) || 
          colType == typeof(double) || (colType == typeof(double?)) ||
          colType == typeof(decimal) || colType == typeof(decimal?);
  }

        /// <summary>
        /// Parses with the current culture, the same one ToString used; a double beyond decimal's
        /// range, about 7.9E28, throws OverflowException.
        /// </summary>
        public static decimal ToDecimal(this string value)
        {
            // Exponent forms such as "1E-07", which double and float print, are numbers too.
            return decimal.Parse(value, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent);
        }

        /// <summary>
        /// N0 rounds to a whole number and adds the culture's group separator.
        /// </summary>
        public static string ToNumeric(this decimal value)
        {
            return value.ToString("N0");
        }

        /// <summary>
        /// Formats a date in the Persian calendar as year/month/day-hour:minute:second with no zero
        /// padding; for example, 2021-03-21 09:05:07 gives "1400/1/1-9:5:7".
        /// </summary>
        public static string ExcellDateTimeFormat(DateTime? dateTime) 
        {

        if (dateTime.HasValue){
            if (dateTime.Value.Year>623)
            {
                System.Globalization.PersianCalendar persianCalendar = new System.Globalization.PersianCalendar();
                return persianCalendar.GetYear(dateTime.Value) + "/" + persianCalendar.GetMonth(dateTime.Value) + "/" + persianCalendar.GetDayOfMonth(dateTime.Value) + "-" + persianCalendar.GetHour(dateTime.Value) + ":" + persianCalendar.GetMinute(dateTime.Value) + ":" + persianCalendar.GetSecond(dateTime.Value);
            }
        }

        // Null and years up to 623 both give "--".
        return "--"; 
    
        }

 }

 
}
