/*
 * Declares the checks of plugin files against hash lists, hash computation and recalculation, and
 * error retrieval per plugin.
 */
using System.Collections.Generic;

namespace CryptoServer.Abstract {
    /// <summary>Проверка целостности файлов.</summary>
    public interface IIntegrityChecker {
        bool CheckFiles(Dictionary<string, string> files);
        void CalcHash();
        Dictionary<string, List<IntegrityCheckError>> GetErrors();
        void RecalcHash();
    }
}
