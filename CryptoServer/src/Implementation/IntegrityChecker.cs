/*
 * Checks plugin files against hash lists. Each plugin maps to a list file of name|hash lines, and
 * the files named there sit in the same directory as the list. CheckFiles parses every list,
 * stores the parsed entries per plugin and records errors per plugin. CalcHash then verifies the
 * stated hashes and fills in lists that carry no hashes at all, while RecalcHash rewrites the
 * lists of plugins that have errors. The entries, errors and file map are static, so all instances
 * and calls share them, and CheckFiles must run first because the other two enumerate the map it
 * stores.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using log4net;
using SelreRa.Securty;
using CryptoServer.Abstract;

using System.Security.Cryptography;


namespace CryptoServer.Implementation {

    /// <summary>Проверка целостности файлов.</summary>
    public class IntegrityChecker : IIntegrityChecker {

        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoServer));

        /// <summary>
        /// Parsed list entries per plugin key, filled by CheckFiles and read by CalcHash and
        /// RecalcHash; entries with an empty hash are kept so they can be computed later.
        /// </summary>
        private static readonly Dictionary<string, List<HashCalc>> HashCalcs = 
            new Dictionary<string, List<HashCalc>>();

        /// <summary>
        /// Errors per plugin key; a key is added together with at least one error, and CheckFiles
        /// returns false while any key remains.
        /// </summary>
        private static Dictionary<string, List<IntegrityCheckError>> _errors =
            new Dictionary<string, List<IntegrityCheckError>>();

        /// <summary>
        /// One parsed list line: full path of the named file, its stated hash (possibly empty), the
        /// plugin key and the bare name as written in the list.
        /// </summary>
        internal struct HashCalc {
            public HashCalc(string path, string hash, string plugin, string name)
                : this() {
                Path = path;
                Hash = hash;
                Plugin = plugin;
                Name = name;
            }

            internal string Path { get; set; }
            internal string Hash { get; set; }
            internal string Plugin { get; set; }
            internal string Name { get; set; }
        }

        /// <summary>
        /// Identifier passed to ScrtUtils.CalcHash for new hashes; VerifyHash also accepts a match
        /// under OldHashAlgOid.
        /// </summary>
        private const string HashAlgOid = "1.2.643.7.1.1.2.2";
        private const string OldHashAlgOid = "1.2.643.2.2.9";
        /// <summary>
        /// Plugin key to list file path, as last passed to CheckFiles; null until then.
        /// </summary>
        private static Dictionary<string, string> _files;

        /// <summary>Проверяет файлы на соответствие хэшам.</summary>
        /// <param name="files">Пара плагин - файл с соответствием хэшей.</param>
        public bool CheckFiles(Dictionary<string, string> files)
        {
            _files = files;

            foreach (KeyValuePair<string, string> f in files) {
                var errors = new List<IntegrityCheckError>();
                // A missing or blank list path gives a single NotFound error and the plugin is
                // skipped.
                if (string.IsNullOrWhiteSpace(f.Value) || !File.Exists(f.Value)) {
                    errors.Add(
                        new IntegrityCheckError(ErrorType.NotFound, $"У плагина {f.Key} отсутствует файл со значениями хэшей."));

                    Log.Error($"У плагина {f.Key} отсутствует файл со значениями хэшей.");
                    _errors.Add(f.Key, errors);
                    continue;
                }

                Log.InfoFormat("Проверяется файл {0} плагина {1}.", f.Value, f.Key);
                string[] readAllLines;
                // A read failure gives one NotRead error and an empty file one Empty error; either
                // one skips the plugin.
                try {
                    readAllLines = File.ReadAllLines(f.Value);
                }
                catch (Exception ex) {
                    errors.Add(
                        new IntegrityCheckError(ErrorType.NotRead, $"Ошибка при чтении файла {f.Value}. {ex.Message}"));

                    Log.Error(
                        $"Ошибка при чтении файла {f.Value}. {ex.Message}", ex);
                    _errors.Add(f.Key, errors);
                    continue;
                }

                if (readAllLines.Length == 0) {
                    errors.Add(
                        new IntegrityCheckError(ErrorType.Empty, $"Ошибка при чтении файла {f.Value}. Файл не содержит данных."));
                    _errors.Add(f.Key, errors);
                    continue;
                }

                var noHashes = 0;
                var innerErrors = new List<IntegrityCheckError>();
                var hashCalcs = new List<HashCalc>();

                // Names in the list are resolved against the list file's own directory, e.g. list
                // plugins/x/hashes.txt with line a.dll|X checks plugins/x/a.dll.
                var path = Path.GetDirectoryName(f.Value);
                if (path == null) {
                    Log.Error("Не удалось определить директорию с плагинами.");
                    continue;
                }

                // A usable line has a dotted name, a '|' and then the hash, e.g. a.dll|ABCD; the
                // pattern is unanchored, and a non-matching line becomes a NotExist error.
                var pattern = @"\w*\.\w*\|.*";
                var reg = new Regex(pattern);
                for (var i = 0; i < readAllLines.Length; i++) {
                    var line = readAllLines[i];
                    if (!reg.IsMatch(line)) {
                        var errMsg = $"Строка {line} не соответствует регулярному выражению {pattern}";
                        Log.Error(errMsg);
                        var err = new IntegrityCheckError(ErrorType.NotExist, errMsg);
                        errors.Add(err);
                        continue;
                    }

                    // Only the first two '|'-separated parts are used; for a.dll| the hash is
                    // empty.
                    var name = line.Split('|')[0];
                    var filePath = Path.Combine(path, name);
                    var hash = line.Split('|')[1];

                    if (!File.Exists(filePath)) {
                        var errMsg = $"Файл {filePath} не существует.";
                        Log.Error(errMsg);
                        var err = new IntegrityCheckError(ErrorType.NotExist, errMsg);
                        errors.Add(err);
                        continue;
                    }

                    // An empty hash is kept as an entry so CalcHash can fill it, and it is
                    // reported as NoHash only if some other line breaks the all-empty case below.
                    if (string.IsNullOrWhiteSpace(hash)) {
                        Log.WarnFormat("Для файла {0} не задан хэш.", filePath);
                        innerErrors.Add(
                            new IntegrityCheckError(ErrorType.NoHash, $"Для файла {name} не задан хэш."));
                        noHashes++;
                        hashCalcs.Add(new HashCalc(filePath, hash, f.Key, name));
                        continue;
                    }

                    hashCalcs.Add(new HashCalc(filePath, hash, f.Key, name));
                    Log.InfoFormat("Для файла {0} указано значение хэша {1}", name, hash);
                }

                // Every line failed the pattern or named a missing file, so errors already holds
                // one entry per line and nothing is stored in HashCalcs.
                if (hashCalcs.Count == 0) {
                    Log.Error($"Файл не содержит строк, пригодных для проверки хэшей.");
                    _errors.Add(f.Key, errors);
                    continue;
                }

                HashCalcs[f.Key] = hashCalcs;

                // Example: three lines all of the form x.dll| give noHashes 3, equal to the line
                // count, so the per-line NoHash errors are replaced by one NoHashRecordsInFile
                // error, which CalcHash treats as a request to compute the whole list; one line
                // with a hash or one invalid line breaks the equality.
                if (noHashes == readAllLines.Length) {
                    Log.Warn($"Файл {f.Value} не содержит ни одной записи о хэшах.");
                    errors.Add(
                        new IntegrityCheckError(ErrorType.NoHashRecordsInFile, $"Файл {f.Value} не содержит ни одной записи о хэшах."));
                    innerErrors.Clear();
                }
                else if (innerErrors.Count > 0) {
                    errors.AddRange(innerErrors);
                }

                if (errors.Count > 0) {
                    _errors.Add(f.Key, errors);
                }
            }            

            // Counts every key in the shared dictionary, including keys left there by earlier
            // calls.
            if (_errors.Values.Count > 0)
                return false;

            return true;
        }

        /// <summary>
        /// Вычисляет хэши для тех файлов, для которых хэши не заданы в файлах с хешами.
        /// </summary>
        public void CalcHash()
        {
            // Throws if CheckFiles has not run yet, since _files is null until then.
            foreach (KeyValuePair<string, string> file in _files) {
                var recalc = false;
                // A list with no hashes at all switches this plugin to compute mode and clears its
                // errors, so the write check below can pass.
                if (_errors.ContainsKey(file.Key)) {
                    var errors = _errors[file.Key];
                    if (errors.Any(err => err.ErrorType == ErrorType.NoHashRecordsInFile)) {
                        Log.WarnFormat("Для файла {0} необходимо рассчитать значения хэшей.", _files[file.Key]);
                        recalc = true;
                        _errors.Remove(file.Key);
                    }
                }

                List<HashCalc> hashCalcs;
                if (!HashCalcs.TryGetValue(file.Key, out hashCalcs)) {
                    continue;
                }
                var sb = new StringBuilder();
                for (var i = 0; i < hashCalcs.Count; i++) {
                    var data = hashCalcs[i];
                    // Outside compute mode empty hashes are only logged; in compute mode every
                    // entry is empty, so each one is computed and none is verified.
                    if (string.IsNullOrWhiteSpace(data.Hash) && !recalc) {
                        var msg = $"Для файла {data.Path} встречено пустое значение хэша.";
                        Log.Error(msg);
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(data.Hash)) {
                        var newLine = CalcNewHash(file, data);
                        sb.AppendLine(newLine);
                        continue;
                    }

                    // Entries with a stated hash are verified; a mismatch or failure adds an error
                    // under this plugin, which also blocks the write below.
                    VerifyHash(data);
                }

                // Nothing was computed, or a hash could not be computed: the list file is left untouched.
                if (sb.Length == 0 || _errors.ContainsKey(file.Key)) {
                    continue;
                }

                try {
                    // The list is overwritten with only the computed name|hash lines; a write
                    // failure is logged but not recorded as an error.
                    File.WriteAllText(file.Value, sb.ToString().Trim());
                }
                catch (Exception e) {
                    Log.Error(e);
                }
            }
        }

        /// <summary>
        /// Reads the file and returns name|hash with a freshly computed hash; on a read or hash
        /// failure it records an Exception error for the plugin and returns an empty string.
        /// </summary>
        private static string CalcNewHash(KeyValuePair<string, string> file, HashCalc data)
        {
            byte[] fileContent;

            try {
                fileContent = File.ReadAllBytes(data.Path);
            }
            catch (Exception e) {
                Log.Error(e);
                AppendExceptionError(file.Key, e);
                return string.Empty;
            }

            var sb = new StringBuilder();
            try {
                string resultCodes;
                // The Base64 result of ScrtUtils.CalcHash is decoded into UTF-8 text, and that
                // text is what the list stores and what VerifyHash compares.
                data.Hash = Encoding.UTF8.GetString(Convert.FromBase64String(ScrtUtils.CalcHash(fileContent, HashAlgOid, out resultCodes)));
            }
            catch (Exception e) {
                Log.Error(e);
                AppendExceptionError(file.Key, e);
                return string.Empty;
            }
            if (!string.IsNullOrWhiteSpace(data.Hash)) {
                sb.AppendFormat("{0}|{1}", data.Name, data.Hash);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Adds an Exception error with the exception message, creating the plugin's list when it
        /// has none.
        /// </summary>
        private static void AppendExceptionError(string key, Exception e)
        {
            if (_errors.ContainsKey(key)) {
                _errors[key].Add(new IntegrityCheckError(ErrorType.Exception, e.Message));
                return;
            }

            var err = new List<IntegrityCheckError> { new IntegrityCheckError(ErrorType.Exception, e.Message) };
            _errors.Add(key, err);
        }

        /// <summary>
        /// Recomputes the file's hash under both identifiers and compares each to the stated hash
        /// upper-cased; matching either one passes, otherwise an IncorrectHash error is added under
        /// the plugin.
        /// </summary>
        private static void VerifyHash(HashCalc data)
        {
            byte[] fileContent;

            try {
                fileContent = File.ReadAllBytes(data.Path);
            }
            catch (Exception e) {
                Log.Error(e);
                AppendExceptionError(data.Plugin, e);
                return;
            }

            string oldHashResult;
            string hashResult;

            try {
                string resultCodes;
                hashResult = Encoding.UTF8.GetString(Convert.FromBase64String(ScrtUtils.CalcHash(fileContent, HashAlgOid, out resultCodes)));
                oldHashResult = Encoding.UTF8.GetString(Convert.FromBase64String(ScrtUtils.CalcHash(fileContent, OldHashAlgOid, out resultCodes)));

            } catch (Exception e) {
                Log.Error(e);
                AppendExceptionError(data.Plugin, e);
                return;
            }

            if (hashResult.Equals(data.Hash.ToUpper()) || oldHashResult.Equals(data.Hash.ToUpper())) {
                Log.InfoFormat("Хэш для файла {0} плагина {1} является корректным.", data.Path, data.Plugin);
            }
            else {
                var errMsg = $"Нарушение целостности. Хэш для файла {data.Path} плагина {data.Plugin} не является корректным.";
                Log.Error(errMsg);
                if (!_errors.ContainsKey(data.Plugin))  {
                    _errors.Add(data.Plugin, new List<IntegrityCheckError>());
                }

                _errors[data.Plugin].Add(new IntegrityCheckError(ErrorType.IncorrectHash, errMsg));
            }
        }

        /// <summary>Вохвращает ошибки.</summary>
        public Dictionary<string, List<IntegrityCheckError>> GetErrors()
        {
            // Returns the shared dictionary itself; RecalcHash later replaces it, so a reference
            // taken earlier does not see that change.
            return _errors;
        }

        /// <summary>Пересчёт хэшей с выводом информации.</summary>
        public void RecalcHash()
        {
            Log.Info("Запущена процедура пересчета хэшей.");
            // Only plugins that currently have errors and parsed entries are rewritten, and every
            // entry's hash is recomputed, not just the empty ones.
            foreach (KeyValuePair<string, List<IntegrityCheckError>> kvp in _errors) {
                if (!HashCalcs.ContainsKey(kvp.Key)) {
                    continue;
                }

                var data = HashCalcs[kvp.Key];
                var sb = new StringBuilder();
                for (var i = 0; i < data.Count; i++) {
                    var item = data[i];
                    Log.InfoFormat("Пересчет хэша для файла {0}", item.Path);
                    // The plugin's map entry is passed so that a failure is recorded under the
                    // same plugin key.
                    var newLine = CalcNewHash(_files.SingleOrDefault(item1 => item1.Key.Equals(item.Plugin)), item);
                    // A failed computation still appends an empty line, but the Exception check
                    // below then skips the write.
                    sb.AppendLine(newLine);
                }

                // A hash that could not be computed leaves the list file untouched.
                if (kvp.Value.Any(err => err.ErrorType == ErrorType.Exception))
                    continue;

                try {
                    File.WriteAllText(_files[kvp.Key], sb.ToString().Trim());
                }
                catch (Exception ex) {
                    AppendExceptionError(kvp.Key, ex);
                    Log.Error(ex);
                }
            }

            // After the rewrite, IncorrectHash and NoHash errors are dropped and plugins left with
            // no other errors disappear; e.g. a plugin with IncorrectHash and Exception keeps only
            // Exception.
            var removableEntries = new Dictionary<string, List<IntegrityCheckError>>();
            foreach (KeyValuePair<string, List<IntegrityCheckError>> pair in _errors) {
                List<IntegrityCheckError> toDelete = pair.Value
                    .Where(errMsg => errMsg.ErrorType != ErrorType.IncorrectHash && errMsg.ErrorType != ErrorType.NoHash)
                    .ToList();
                if (!removableEntries.ContainsKey(pair.Key) && toDelete.Count > 0) {
                    removableEntries.Add(pair.Key, toDelete);
                }
            }

            _errors = removableEntries;
        }
    }
}
