namespace SelreRa
{
    /// <summary>
    /// Shared display formats for dates and times.
    /// </summary>
    public static class Constants
    { 
        /// <summary>
        /// Строка формата времени
        /// </summary>
        public static string CrTimeF = "HH:mm:sszzz";
        /// <summary>
        /// Строка формата даты
        /// </summary>
        public static string CrDateF = "dd.MM.yyyy";
        /// <summary>
        /// Строка формата даты и времени
        /// </summary>
        public static string CrDateTimeF = CrDateF + " " + CrTimeF;
        /// <summary>
        /// Время не указано
        /// </summary>
        public static string CrNullDate = "Время не указано";
    }
}
