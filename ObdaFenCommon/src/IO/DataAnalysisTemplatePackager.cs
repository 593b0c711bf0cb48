/*
 * Saves and loads a DataAnalysisTemplate as a System.IO.Packaging zip package that holds two
 * parts, Template.xml and Data.mat. Create has the template write each part to a fixed folder
 * under the user's temp path. It then copies each file into the package, opening, adding and
 * closing the package once per file. Load reads the data part first and reads the template part,
 * built from that data, only when the data is non-null; otherwise it returns null.
 */
using System;
using System.IO;
using System.IO.Packaging;

namespace ObdaFen.Common.IO {

  public abstract class DataAnalysisTemplatePackager {

    /// <summary>
    /// Exposed through the Version property.
    /// </summary>
    public const int CURRENT_VERSION = 1;

    #region Public Methods

    public static DataAnalysisTemplate Load(string fileName) {
      string tempFilePath = Path.Combine(Path.GetTempPath(), "ObdaFen Data Analysis Import");
      if(!Directory.Exists(tempFilePath)) {
        Directory.CreateDirectory(tempFilePath);
      }
      var data = DataAnalysisTemplate.ReadDataPart(fileName);
      return data != null ? DataAnalysisTemplate.ReadTemplatePart(fileName, data) : null;
    }

    public static void Create(string fileName, DataAnalysisTemplate template) {
      string tempDataFilePath = Path.Combine(Path.GetTempPath(), "ObdaFen Data Analysis Export");
      if(!Directory.Exists(tempDataFilePath)) {
        Directory.CreateDirectory(tempDataFilePath);
      }
      string tempTemplateFile = Path.Combine(tempDataFilePath, "Template.xml");
      string tempDataFile = Path.Combine(tempDataFilePath, "Data.mat");
      DataAnalysisTemplate.WriteTemplatePart(template, tempTemplateFile);
      DataAnalysisTemplate.WriteDataPart(template, tempDataFile);
      AddFileToZip(fileName, tempTemplateFile);
      AddFileToZip(fileName, tempDataFile);
    }

    #endregion

    #region Public Properties

    public static int Version {
      get { return CURRENT_VERSION; }
    }

    #endregion

    #region Private Methods

    private static void AddFileToZip(string zipFileName, string fileToAdd) {
      // OpenOrCreate keeps an existing package's other parts. A part with the same name is deleted
      // and recreated, so calling Create again overwrites Template.xml and Data.mat.
      using(Package zip = Package.Open(zipFileName, FileMode.OpenOrCreate)) {
        // The part name is the bare file name at the package root, so Data.mat becomes the part
        // "/Data.mat".
        string destFilename = ".\\" + Path.GetFileName(fileToAdd);
        Uri uri = PackUriHelper.CreatePartUri(new Uri(destFilename, UriKind.Relative));
        if(zip.PartExists(uri)) {
          zip.DeletePart(uri);
        }
        // Parts are created with an empty content type string.
        PackagePart part = zip.CreatePart(uri, "", CompressionOption.Normal);
        using(FileStream fileStream = new FileStream(fileToAdd, FileMode.Open, FileAccess.Read)) {
          using(Stream dest = part.GetStream()) {
            CopyStream(fileStream, dest);
          }
        }
      }
    }

    private const long BUFFER_SIZE = 0x1000L;

    private static void CopyStream(FileStream inputStream, Stream outputStream) {
      // The buffer is 4096 bytes, or the file length when that is smaller. For example, a 100-byte
      // file gets a 100-byte buffer and one read copies all of it.
      long bufferSize = inputStream.Length < BUFFER_SIZE ? inputStream.Length : BUFFER_SIZE;
      byte[] buffer = new byte[bufferSize];
      int bytesRead = 0;
      long bytesWritten = 0;
      while((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0) {
        outputStream.Write(buffer, 0, bytesRead);
        bytesWritten += bufferSize;
      }
    }

    #endregion
  }
}
