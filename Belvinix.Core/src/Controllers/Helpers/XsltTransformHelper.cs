namespace Belvinix.Core.Controllers.Helpers
{
  using System.IO;
  using System.Text;
  using System.Xml;
  using System.Xml.Xsl;

  /// <summary>
  /// Класс для трансформации XML средствами XSLT
  /// </summary>
  public static class XsltTransformHelper
  {
    /// <summary>
    /// Выполняет трансформацию XML-документа
    /// </summary>
    /// <param name="source">Исходная строка в формате XML</param>
    /// <param name="xsltTemplatePath">Путь к XSLT шаблону</param>
    /// <param name="encoding">Кодировка выходного файла</param>
    /// <param name="output">Результат трансформации XML в строковом формате</param>
    /// <param name="level">Уровень соответствия XML для процесса создания выходной XML</param>
    public static void Transform(string source, string xsltTemplatePath, Encoding encoding, out string output, ConformanceLevel level)
    {
      // Blank input or a blank template path gives an empty result without loading anything.
      if (string.IsNullOrWhiteSpace(source) || string.IsNullOrWhiteSpace(xsltTemplatePath))
      {
        output = string.Empty;
        return;
      }

      var stream = new MemoryStream();
      var document = new System.Xml.XmlDocument();
      // A null resolver keeps the source document from loading external resources.
      document.XmlResolver = null;
      document.LoadXml(source);
      XslCompiledTransform transform = new XslCompiledTransform(true);
      using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { CloseOutput = true, Encoding = encoding, Indent = true, IndentChars = "\t", NewLineOnAttributes = false, OmitXmlDeclaration = false, ConformanceLevel = level }))
      {
        transform.Load(xsltTemplatePath);
        transform.Transform(document, writer);
        // Reading from the start lets the reader detect and skip any byte order mark the writer emitted.
        stream.Position = 0;
        // The reader runs inside the using block so the stream is still open when the writer has
        // flushed its data.
        output = new StreamReader(stream, encoding, true).ReadToEnd();
      }
    }
  }
}
