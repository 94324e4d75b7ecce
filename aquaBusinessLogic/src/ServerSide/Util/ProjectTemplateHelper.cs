/*
 * Works out which base object fields a project template's layout shows, as a set of field mapping
 * names. The layout comes from DevExpress layout XML loaded through ConfigCacheDataManager, or,
 * when no XML reference is set, from the web layout JSON. Name and, except for defect pools,
 * Description are then always added.
 */
using aqua.DataAccess;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Fields;
using aqua.Utils.Layout;


using DevExpress.Utils.Serializing.Helpers;
using DevExpress.XtraLayout.Utils;

using Newtonsoft.Json;


using System.Collections.Generic;
using System.Linq;

namespace aqua.BusinessLogic.ServerSide.Util
{
  public class ProjectTemplateHelper
  {
    public static HashSet<string> GetVisibleFields(BaseObjectTemplate boTemplate, ReferenceFieldSet referenceFieldSet, ObjectType objectType)
    {
      HashSet<string> populatedFields;

      if (boTemplate.LayoutXmlData != null)
      {
        var layoutXMLData = ConfigCacheDataManager.GetLongStringData(boTemplate.LayoutXmlData).Data;
        IXtraPropertyCollection propertyCollection = new LayoutXmlXtraSerializer().DeserializeLayout(layoutXMLData);

        XtraPropertyInfo propertyInfo = propertyCollection["Items"];
        var titles = new List<string>();

        // Only LayoutControlItem entries that are always visible and not under the Customization
        // parent count; Enum.Parse throws on a Visibility value the enum does not define.
        foreach (XtraPropertyInfo prop in propertyInfo.ChildProperties)
        {
          string typeName = prop.ChildProperties["TypeName"].Value.ToString();
          string parentName = prop.ChildProperties["ParentName"].Value.ToString();
          var visibilityProp = (LayoutVisibility)System.Enum.Parse(typeof(LayoutVisibility), prop.ChildProperties["Visibility"].Value.ToString());
          if (typeName == "LayoutControlItem" && visibilityProp == LayoutVisibility.Always && parentName != "Customization")
          {
            // Captions are matched by title, so surrounding whitespace and every trailing colon
            // are removed: "  Priority:" becomes "Priority".
            string title = prop.ChildProperties["Text"].Value.ToString().Trim().TrimEnd(':');
            titles.Add(title);
          }
        }

        // Titles without a matching field are dropped, and the HashSet removes duplicates.
        populatedFields = titles.Select(t => referenceFieldSet.GetFieldForTitle(objectType, t))
          .Where(f => f != null).Select(f => f.BaseObjectFieldMapping.Name)
          .ToHashSet();
      }
      else
      {
        // Only field entries count, matched by property name rather than caption; unmatched ones
        // are dropped.
        populatedFields = JsonConvert.DeserializeObject<List<BaseObjectTemplateLayoutWebEntry>>(boTemplate.LayoutWebJSON)
          .Where(a => a is BaseObjectTemplateLayoutWebEntryField)
          .Select(a => referenceFieldSet.GetFieldByPropertyName(((BaseObjectTemplateLayoutWebEntryField)a).PropertyName, objectType))
          .Where(a => a != null).Select(a => a.BaseObjectFieldMapping.Name)
          .ToHashSet();
      }

      // Some fields are always populated in the UI and so need to be added in this list.
      populatedFields.Add(nameof(aquaBaseObject.Name));
      if (objectType != ObjectType.DefectPool)
      {
        populatedFields.Add(nameof(aquaBaseObject.Description));
      }

      return populatedFields;
    }
  }
}
