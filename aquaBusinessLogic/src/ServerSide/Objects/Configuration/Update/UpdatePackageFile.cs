/*
 * Loads and saves update packages as XML files, and lets the derived ProjectConfigElementFile
 * round-trip through the base type's serializer. The derived type keeps its payloads as compressed
 * Base64 strings, so they fit in XML text fields, and its get/set pairs convert between those
 * strings and raw bytes.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using aqua.Utils;

namespace aqua.BusinessLogic.ServerSide.Objects.Configuration.Update {
  [Serializable]
  public class UpdatePackageFile {

    public const string UPDATEFILE_EXTENSION = "up";
    public const string PROCESSED_UPDATEFILE_EXTENSION = "pup";
    public const string FAILED_UPDATEFILE_EXTENSION = "fup";

    public static UpdatePackageFile ReadXml(string _FilePath) {
      // The extra type list lets the serializer accept a ProjectConfigElementFile where an
      // UpdatePackageFile is declared. Without it, serializing a derived instance throws and its
      // XML cannot be read back.
      XmlSerializer xs = new XmlSerializer(typeof(UpdatePackageFile), new Type[] { typeof(ProjectConfigElementFile) });

      // Read file
      StreamReader read = new StreamReader(_FilePath);
      UpdatePackageFile obj = (UpdatePackageFile)xs.Deserialize(read);
      read.Close();

      return obj;
    }

    public void WriteXml(string _FilePath) {
      // Serialize the classe
      XmlSerializer xs = new XmlSerializer(typeof(UpdatePackageFile), new Type[] { typeof(ProjectConfigElementFile) });

      // Write file
      StreamWriter write = new StreamWriter(_FilePath);
      xs.Serialize(write, this);
      write.Close();
    }
  }

  [Serializable]
  public class ProjectConfigElementFile : UpdatePackageFile {

    public string CustomerName;
    public string ProjectName;

    /// <summary>
    /// ~ ProjectPlanElement.Path
    /// </summary>
    public string Path;

    /// <summary>
    /// Compressed XML of the new (updated) data 
    /// </summary>
    public string Data;

    /// <summary>
    /// Compressed XML of the old data that was exchanged by the new data 
    /// </summary>
    public string ExistingData;

    /// <summary>
    /// Reverses SetData, so Data must hold Base64 text produced by the compression helper.
    /// </summary>
    public byte[] GetData() {
      return CompressionHelper.ExpandByteArrayFromBase64(Data);
    }

    public void SetData(byte[] _data) {
      Data = CompressionHelper.CompressByteArrayToBase64(_data);
    }

    public byte[] GetExistingData() {
      return CompressionHelper.ExpandByteArrayFromBase64(ExistingData);
    }

    public void SetExistingData(byte[] _exData) {
      ExistingData = CompressionHelper.CompressByteArrayToBase64(_exData);
    }
  }
}
