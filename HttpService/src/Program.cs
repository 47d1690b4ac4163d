/*
 * Runs a console HTTP service that answers card requests from a cash register by handing them to
 * an ICardProcessor found through MEF in the program folder. Main accepts requests one at a time
 * in a loop, passes each path and body to Handle, and writes the Reply back. Failures while
 * handling become a 500 reply, and failures while sending are only logged. Handle maps the last
 * path segment to an entry in _methods, whose parser turns the XML body into a request and returns
 * a call that is then run on the processor. Bitmap results are sent as JPEG and all other results
 * as serialized XML.
 */
namespace HttpService
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition.Hosting;
    using System.Configuration;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    using HttpService.Contracts;

    using NLog;

    /// <summary>
    /// HTTP-сервис карт для FarCards: принимает XML-запросы кассы и отвечает через подключаемый ICardProcessor.
    /// </summary>
    public static class Program
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary> Обработчики FarCards: разбор запроса, затем вызов процессора</summary>
        private static readonly Dictionary<string, Func<XmlDocument, Func<ICardProcessor, object>>> _methods =
            new Dictionary<string, Func<XmlDocument, Func<ICardProcessor, object>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "GetCardInfoEx", doc => { var request = CardRequest(doc); return p => p.GetCardInfo(request); } },
                { "GetCardImageEx", doc => { var request = CardRequest(doc); return p => p.GetCardBitmap(request); } },
                { "FindEmail", doc => { var request = new CardInfoByEmailRequest { Email = doc.GetEmail(), Raw = doc }; return p => p.GetCardInfoByEmail(request); } },
                { "TransactionsEx", doc => { var request = new TransactionRequest { Transactions = doc.GetTransactions(), Raw = doc }; return p => p.Transaction(request); } },
            };

        public static int Main()
        {
            // The prefix comes from app settings, with localhost port 8090 as the fallback;
            // HttpListener requires a prefix to end with a slash.
            var prefix = ConfigurationManager.AppSettings["Prefix"] ?? "http://localhost:8090/";
            var folder = AppDomain.CurrentDomain.BaseDirectory;

            // The catalog loads every assembly in the program folder.
            var container = new CompositionContainer(new DirectoryCatalog(folder));
            // Expects at most one ICardProcessor export; MEF throws if there are several, and
            // finding none ends the program with exit code 1.
            var processor = container.GetExportedValueOrDefault<ICardProcessor>();
            if (processor == null)
            {
                _logger.Error("Не найден обработчик карт (ICardProcessor) в папке {0}", folder);
                return 1;
            }

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                // Ctrl+C cancels process termination and stops the listener instead. The pending
                // GetContext then fails while IsListening is false, and the loop exits normally.
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; listener.Stop(); };
                _logger.Info("Сервис запущен: {0}", prefix);

                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                        break;
                    }

                    Reply reply;
                    try
                    {
                        // Requests are handled in sequence on this thread, so a slow processor
                        // call delays all other clients.
                        reply = Handle(processor, context.Request.Url.AbsolutePath, context.Request.InputStream);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Ошибка обработки запроса {0}", context.Request.Url.AbsolutePath);
                        reply = Reply.Text(500, e.Message);
                    }

                    // Клиент мог уже отключиться (или Mono сам ответил 411 на POST без длины): сервис продолжает работу
                    try
                    {
                        context.Response.StatusCode = reply.Status;
                        context.Response.ContentType = reply.ContentType;
                        // The length is set before writing, so the response is sent with a fixed
                        // length rather than chunked.
                        context.Response.ContentLength64 = reply.Body.Length;
                        context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                        context.Response.Close();
                    }
                    catch (Exception e)
                    {
                        _logger.Warn(e, "Не удалось отправить ответ на запрос {0}", context.Request.Url.AbsolutePath);
                    }
                }
            }

            _logger.Info("Сервис остановлен");
            return 0;
        }

        /// <summary>
        /// Выбирает обработчик по последней части пути (без учёта регистра), разбирает XML из тела и отвечает результатом процессора.
        /// </summary>
        public static Reply Handle(ICardProcessor processor, string path, Stream body)
        {
            Func<XmlDocument, Func<ICardProcessor, object>> method;
            // Only the last non-empty segment counts, e.g. "/api/GetCardInfoEx/" and
            // "/getcardinfoex" both select GetCardInfoEx.
            if (!_methods.TryGetValue(path.TrimEnd('/').Split('/').Last(), out method))
            {
                _logger.Warn("Неизвестный запрос {0}", path);
                return Reply.Text(404, "Неизвестный запрос " + path);
            }

            Func<ICardProcessor, object> call;
            try
            {
                var doc = new XmlDocument();
                doc.Load(body);
                _logger.Info("Запрос {0}: {1}", path, doc.OuterXml);
                // Running the parser here keeps its exceptions inside the 400 filter; the
                // processor call below is outside it.
                call = method(doc);
            }
            catch (Exception e) when (e is XmlException || e is InvalidOperationException || e is FormatException || e is OverflowException)
            {
                _logger.Warn("Неверный запрос {0}: {1}", path, e.Message);
                return Reply.Text(400, e.Message);
            }

            var result = call(processor);
            // A null result from the processor gets a 404 reply, the same code as an unknown path.
            if (result == null)
            {
                _logger.Info("Ответ {0}: не найдено", path);
                return Reply.Text(404, "Не найдено");
            }

            using (var stream = new MemoryStream())
            {
                var bitmap = result as Bitmap;
                if (bitmap != null)
                {
                    // A bitmap is always encoded as JPEG, whatever its source format.
                    bitmap.Save(stream, ImageFormat.Jpeg);
                    _logger.Info("Ответ {0}: изображение {1}x{2}", path, bitmap.Width, bitmap.Height);
                    return new Reply { Status = 200, ContentType = "image/jpeg", Body = stream.ToArray() };
                }

                // UTF8Encoding(false) omits the byte-order mark, in line with the charset named in
                // the content type.
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    new XmlSerializer(result.GetType()).Serialize(writer, result);
                }
                // The writer has been disposed at this point, so all its output is flushed into
                // the stream before the stream is read.
                var text = stream.ToArray();
                _logger.Info("Ответ {0}: {1}", path, Encoding.UTF8.GetString(text));
                return new Reply { Status = 200, ContentType = "text/xml; charset=utf-8", Body = text };
            }
        }

        private static CardInfoRequest CardRequest(XmlDocument doc)
        {
            // The POS element goes into Unit, and every request keeps the raw document for the
            // processor.
            return new CardInfoRequest { Card = doc.GetCard(), Restoran = doc.GetRestoran(), Unit = doc.GetPos(), Raw = doc };
        }
    }

    /// <summary>
    /// Ответ на запрос: код HTTP, тип содержимого и тело.
    /// </summary>
    public class Reply
    {
        public int Status { get; set; }
        public string ContentType { get; set; }
        public byte[] Body { get; set; }

        /// <summary>
        /// Used for all error and not-found replies; GetBytes writes UTF-8 with no byte-order mark.
        /// </summary>
        public static Reply Text(int status, string text)
        {
            return new Reply { Status = status, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(text) };
        }
    }
}
