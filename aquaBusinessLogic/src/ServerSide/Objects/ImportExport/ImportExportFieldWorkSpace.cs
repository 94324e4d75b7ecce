/*
 * Binds one import/export column to a property that is read by reflection, either on an object
 * type's report item or on a special field's sub-item, and writes its value into a worksheet cell.
 * When the property's PropertyAttribute names a plain-text companion, the field is treated as rich
 * text. The cell then gets the plain text, and optionally a hyperlink to a separate file.
 * WriteRtfAsFileToZip writes that rich content as a zip entry under the same name pattern, with
 * screenshots filled in through the attachment data manager.
 */
using aqua.DI;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Dto.Export;
using aqua.Dto.Utils;
using aqua.Utils;
using DevExpress.Spreadsheet;
using Microsoft.Extensions.DependencyInjection;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace aqua.BusinessLogic.ServerSide.Objects.ImportExport
{
  public class ImportExportFieldWorkSpace
  {
    private readonly aqua.DataAccess.IAttachmentDataManager _attachmentDataManager;

    public ImportExportFieldHolder FieldHolder { get; }
    public PropertyInfo PropertyInfo { get; }
    public bool IsRtf { get; }
    public PropertyInfo PlainTextPropertyInfo { get; }

    public string Name { get { return FieldHolder.Name; } }
    public string DisplayName { get { return FieldHolder.DisplayName; } }
    public int Index { get { return FieldHolder.Index; } }

    /// <summary>
    /// Resolves the column's property by FieldHolder.Name on the report item type, so that name
    /// must be a property of that type; otherwise PropertyInfo is null and the attribute lookup
    /// throws. The first PropertyAttribute found, inherited ones included, decides whether the
    /// field is rich text.
    /// </summary>
    public ImportExportFieldWorkSpace(ImportExportFieldHolder fieldHolder, ObjectType objectType, aqua.DataAccess.IAttachmentDataManager attachmentDataManager) : this(attachmentDataManager)
    {
      FieldHolder = fieldHolder;
      PropertyInfo = objectType.GetReportItemType().GetProperty(fieldHolder.Name);
      PropertyAttribute attribute = (PropertyAttribute)PropertyInfo.GetCustomAttributes(true).FirstOrDefault(a => a is PropertyAttribute);
      if (attribute != null && !string.IsNullOrWhiteSpace(attribute.PlainTextProperty))
      {
        IsRtf = true;
        PlainTextPropertyInfo = objectType.GetReportItemType().GetProperty(attribute.PlainTextProperty);
      }
      else
        IsRtf = false;
    }

    public ImportExportFieldWorkSpace(ImportExportFieldHolder fieldHolder, ImportExportSpecialFieldType fieldType, aqua.DataAccess.IAttachmentDataManager attachmentDataManager) : this(attachmentDataManager)
    {
      FieldHolder = fieldHolder;
      // For Rtf sub-item fields no property is resolved: PropertyInfo and PlainTextPropertyInfo
      // stay null and IsRtf stays false.
      if (fieldHolder.SubitemFieldType != SubitemFieldType.Rtf)
      {
        PropertyInfo = fieldType.GetSubItemType().GetProperty(fieldHolder.Name);
        PropertyAttribute attribute = (PropertyAttribute)PropertyInfo.GetCustomAttributes(true).FirstOrDefault(a => a is PropertyAttribute);
        if (attribute != null && !string.IsNullOrWhiteSpace(attribute.PlainTextProperty))
        {
          IsRtf = true;
          PlainTextPropertyInfo = fieldType.GetSubItemType().GetProperty(attribute.PlainTextProperty);
        }
        else
          IsRtf = false;
      }
    }

    /// <summary>
    /// Both public constructors chain here so the attachment manager is stored whichever one is
    /// used.
    /// </summary>
    private ImportExportFieldWorkSpace(aqua.DataAccess.IAttachmentDataManager attachmentDataManager)
    {
      _attachmentDataManager = attachmentDataManager;
    }

    /// <summary>
    /// Returns true only for a rich-text field whose plain text is non-blank; every other path
    /// writes the raw value or nothing and returns false. Example: path "Out/Item1", DisplayName
    /// "Description", non-RTF content gives the link "Out/Item1.Description.html"; with
    /// subItemIndex 4 the link becomes "Out/Item1.{SpecialFieldType}.005.{Name}.html", since the
    /// index is shown 1-based with three digits.
    /// </summary>
    public bool SetValueInCell(Worksheet sheet, int row, object item, bool includeRtfFile = false, string path = null, int subItemIndex = -1)
    {
      if (IsRtf)
      {
        string plainText = PlainTextPropertyInfo.GetGetMethod().Invoke(item, null).ToExcelString();
        Cell cell = sheet[row, Index];
        if (!string.IsNullOrWhiteSpace(plainText))
        {
          if (includeRtfFile)
          {
            string rtfText = PropertyInfo.GetGetMethod().Invoke(item, null).ToExcelString();
            if (subItemIndex < 0)
              sheet.Hyperlinks.Add(cell, $"{path}.{DisplayName}{GetFileExtensionByContent(rtfText)}", true);
            else
              sheet.Hyperlinks.Add(cell, $"{path}.{FieldHolder.SpecialFieldType.ToString()}.{subItemIndex + 1:d3}.{Name}{GetFileExtensionByContent(rtfText)}", true, plainText);
          }
          // Assigned after the hyperlink is added, so the cell shows the plain text in both link
          // branches.
          cell.Value = plainText;
          return true;
        }
      }
      else
      {
        sheet[row, Index].Value = PropertyInfo.GetGetMethod().Invoke(item, null).ToExcelString();
      }
      return false;
    }

    public void WriteRtfAsFileToZip(ZipArchive zip, object item, string pathinZip, ImportExportWorkspace workspace, int subItemIndex = -1)
    {
      // The null-conditional call turns a null value into a null string, which the blank check
      // below then skips, so no entry is written.
      string rtfText = PropertyInfo.GetGetMethod().Invoke(item, null)?.ToString();
      if (!string.IsNullOrWhiteSpace(rtfText))
      {
        // GetScreenShotData is passed as the callback that supplies the content for each
        // screenshot reference.
        string html = RtfScreenShotsHelper.FillRtfWithScreenShots(rtfText, workspace.ScreenShotInfos, GetScreenShotData);
        // The extension is chosen from the stored content, not from the filled-in result, so the
        // entry name matches the hyperlink that SetValueInCell builds for the same path.
        if (subItemIndex < 0)
          zip.AddEntry($"{pathinZip}.{DisplayName}{GetFileExtensionByContent(rtfText)}", html);
        else
          zip.AddEntry($"{pathinZip}.{FieldHolder.SpecialFieldType.ToString()}.{subItemIndex + 1:d3}.{Name}{GetFileExtensionByContent(rtfText)}", html);
      }
    }

    /// <summary>
    /// Any content that IsTextRtf does not recognise, including HTML, gets ".html".
    /// </summary>
    private string GetFileExtensionByContent(string content)
    {
      if (!content.IsTextRtf())
        return ".html";
      return ".rtf";
    }

    /// <summary>
    /// Returns null when the attachment manager has no bytes for the screenshot's Id and checksum.
    /// Non-RTF screenshots become a data image built from the Base64 bytes and file extension; RTF
    /// screenshots are converted with their IsCompressed flag.
    /// </summary>
    private string GetScreenShotData(aqua.Dto.Attachments.ScreenShotInfo screenShotInfo)
    {
      byte[] bytes = _attachmentDataManager.GetScreenShotImage(screenShotInfo.Id, screenShotInfo.CheckSum);
      if (bytes == null)
        return null;
      if (!RtfScreenShotsHelper.IsRtfScreenshot(screenShotInfo))
      {
        return ServiceLocator.ServiceProvider.GetRequiredService<aqua.Utils.TextExtraction.IScreenshotHelper>().CreateDataImage(System.Convert.ToBase64String(bytes), screenShotInfo.FileExtension);
      }
      else
      {
        return RtfScreenShotsHelper.ScreenShotBytesToString(bytes, screenShotInfo.IsCompressed);
      }
    }
  }
}
