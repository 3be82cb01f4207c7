namespace CryptoServer {
    /// <summary>Тип ошибки при проверке целостности файла.</summary>
    public enum ErrorType {
        /// <summary>
        /// The hash list is missing or its path is blank. The plugin is then skipped without
        /// reading anything.
        /// </summary>
        NotFound,
        /// <summary>Некорректный хэш.</summary>
        IncorrectHash,
        /// <summary>Ошибка при чтении файла.</summary>
        NotRead,
        /// <summary>Файл не содержит данных.</summary>
        Empty,
        /// <summary>Не удалось прочитать строку из файла.</summary>
        ReadLineError,
        ///<summary>Объект не обнаружен на диске.</summary>
        NotExist,
        /// <summary>Для файла не задан хэш.</summary>
        NoHash,
        /// <summary>Файл не содержит ни одной записи о хэшах.</summary>
        NoHashRecordsInFile,
        /// <summary>Исключительная ситуация.</summary>
        Exception
    }
}
