using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using log4net;
using NPOI.XWPF.UserModel;
using System.Linq;

namespace SyncPlugin.Wizards
{
    /// <summary>
    /// Fills #name# and $name$ markers in a Word template. A table row is removed when it carries
    /// $RemovableRow$ and none of its markers got a value.
    /// </summary>
    public class PrintForm
    {
        private readonly Dictionary<string, object> _customAttributes;
        private readonly string                     _templatePath;
        private const    string DateTimeFormat     = "dd.MM.yyyy";
        private const    string RemovableRowMarker = "$RemovableRow$";

        /// <summary>
        /// Non-greedy, so "#a##b#" yields two markers, not one.
        /// </summary>
        private readonly static Regex AttrMarkerRegex =
            new Regex(@"#\w+?#|\$\w+?\$");

        private static readonly ILog Log = LogManager.GetLogger(typeof(SkziDocumentWizard));

        private enum TextMarkers
        {
            TextReplaced,
            HasRemovableRow
        }

        public PrintForm(Dictionary<string, object> customAttributes, string templatePath)
        {
            _customAttributes = customAttributes;
            _templatePath     = templatePath;
            Log.InfoFormat("Шаблон для создания печатной формы: {0}", _templatePath);
            Log.DebugFormat("Параметры для заполнения печатной формы:\r\n{0}",
                            string.Join("\r\n",
                                        _customAttributes.Select(x => x.Key + "=" + x.Value?.ToString())
                                                         .ToArray()));
        }

        public byte[] Generate()
        {
            Log.Info("Выполняется создание печатной формы");

            if (!File.Exists(_templatePath))
            {
                throw new Exception("Не найден файл с шаблоном документа - " + _templatePath);
            }

            // The document is written out while the template stream is still open.
            using (var fs = new FileStream(_templatePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var doc = new XWPFDocument(fs);
                var replacements = Utils.GetReplacements(_customAttributes, DateTimeFormat);

                SearchAndReplace(doc, replacements);

                Log.Info("Замена маркеров в шаблоне выполнена. Выполняется сохранение файла");

                using (var ms = new MemoryStream())
                {
                    doc.Write(ms);
                    return ms.ToArray();
                }
            }
        }

        private HashSet<TextMarkers> SearchAndReplace(IBody body, Dictionary<string, string> replacements)
        {
            var result = new HashSet<TextMarkers>();
            foreach (var item in body.Paragraphs)
            {
                result.UnionWith(SearchAndReplace(item, replacements));
            }

            foreach (var tblPR in body.Tables)
            {
                var rows = tblPR.Rows;
                // Rows are walked from last to first, so RemoveRow(i) does not shift rows that
                // have not been visited yet.
                for (var i = rows.Count - 1; i >= 0; i--)
                {
                    var row = rows[i];
                    var rowResult = new HashSet<TextMarkers>();
                    foreach (var cell in row.GetTableCells())
                    {
                        rowResult.UnionWith(SearchAndReplace(cell, replacements));
                    }
                    // A row is kept as soon as any marker in it got a non-blank value.
                    if (!rowResult.Contains(TextMarkers.TextReplaced)
                        && rowResult.Contains(TextMarkers.HasRemovableRow))
                    {
                        tblPR.RemoveRow(i);
                        // A removed row's flag is not passed up, so enclosing tables do not drop
                        // their rows because of it.
                        rowResult.Remove(TextMarkers.HasRemovableRow);
                    }
                    result.UnionWith(rowResult);
                }
            }

            return result;
        }

        private static HashSet<TextMarkers> SearchAndReplace(XWPFParagraph paragraph, Dictionary<string, string> replacements)
        {
            var result = new HashSet<TextMarkers>();
            var runs = paragraph.Runs;

            var segments = new List<TextSegment>();
            var fields   = new List<Tuple<string, string>>();

            var paragraphText = paragraph.Text;

            // Markers are found in the paragraph text as a whole, because Word may split one
            // marker over several runs.
            var match = AttrMarkerRegex.Match(paragraph.Text);
            var pos = new PositionInParagraph();

            for (; match.Success; match = match.NextMatch())
            {
                var beginIdx = match.Index;
                var length = match.Length;
                var fieldName = paragraphText.Substring(beginIdx, length);
                var fieldValue = replacements.GetValueOrDefault(fieldName);
                fields.Add(Tuple.Create(fieldName, fieldValue));
                var runSegment = TextRangeToTextSegement(beginIdx, beginIdx + length, runs, pos);

                // Searching for the next marker resumes from this segment, so the runs before it
                // are not scanned again.
                pos = runSegment.BeginPos;
                segments.Add(runSegment);

                if (!string.IsNullOrWhiteSpace(fieldValue))
                {
                    result.Add(TextMarkers.TextReplaced);
                }
                else if (fieldName.Equals(RemovableRowMarker, StringComparison.CurrentCultureIgnoreCase))
                {
                    result.Add(TextMarkers.HasRemovableRow);
                }
            }

            // Replacement goes from last to first, so edits do not shift the run indices of
            // earlier segments. The joined text is put in the first run of each segment.
            for (var i = segments.Count - 1; i >= 0; i--)
            {
                var segment = segments[i];
                var field   = fields[i];
                var text    = new StringBuilder(runs[segment.BeginRun].ToString());
                for (var j = segment.BeginRun + 1; j <= segment.EndRun; j++)
                {
                    text.Append(runs[j]);
                }

                var runText  = text.ToString();
                // Missing markers are replaced with an empty string, because field.Item2 is null
                // and string concatenation treats null as empty.
                var fieldIdx = runText.IndexOf(field.Item1, StringComparison.OrdinalIgnoreCase);
                if (fieldIdx >= 0)
                {
                    runText = runText.Substring(0, fieldIdx) + field.Item2 + runText.Substring(fieldIdx + field.Item1.Length);
                }

                runs[segment.BeginRun].SetText(runText, 0);
            }

            // After the text has been merged into the first run, the other runs of the segment are
            // removed, highest index first.
            for (var i = segments.Count - 1; i >= 0; i--)
            {
                var segment = segments[i];
                for (var j = segment.EndRun; j > segment.BeginRun; j--)
                {
                    paragraph.RemoveRun(j);
                }
            }

            return result;
        }

        /// <summary>
        /// Maps character offsets [start, end) to run indices. For runs "ab","#x","#c" and start=2,
        /// end=5, the result is BeginRun=1, EndRun=2.
        /// </summary>
        private static TextSegment TextRangeToTextSegement(int start, int end, IList<XWPFRun> runs, PositionInParagraph startPos)
        {
            var res = new TextSegment();
            for (int i = startPos.Char, j = startPos.Run; i <= start && j < runs.Count; i += runs[j].ToString().Length, j++)
            {
                res.BeginChar = i;
                res.BeginRun  = j;
            }

            for (int i = res.BeginChar, j = res.BeginRun; i < end && j < runs.Count; i += runs[j].ToString().Length, j++)
            {
                res.EndChar = i;
                res.EndRun  = j;
            }

            return res;
        }
    }
}
